/*
 * Wraps three functions of the native PlagueExternalMP library so the model can hand them managed
 * country or disease objects. Each managed overload pins its argument, passes the pinned address
 * to the extern of the same name, and then frees the handle. Two of the wrappers catch any
 * exception, log it, and carry on.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MPCountryExternal
{
	[DllImport("PlagueExternalMP", EntryPoint = "CountryTest")]
	public static extern void CountryTest(IntPtr c);

	[DllImport("PlagueExternalMP", EntryPoint = "GetPublicOrderEffect")]
	public static extern double GetPublicOrderEffect(IntPtr ld);

	[DllImport("PlagueExternalMP", EntryPoint = "UpdatePublicOrder")]
	public static extern void UpdatePublicOrder(IntPtr c, double infectedPublicOrder, double difficultyVariable);

	public static void CountryTest(MPCountryData c)
	{
		// Pinning stops the garbage collector from moving the object while native code works
		// through its address.
		GCHandle gchandle = GCHandle.Alloc(c, GCHandleType.Pinned);
		CountryTest(gchandle.AddrOfPinnedObject());
		gchandle.Free();
	}

	public static double GetPublicOrderEffect(MPLocalDiseaseData ld)
	{
		// Stays 0.0 if pinning or the native call throws, so callers get a neutral effect instead
		// of an exception.
		double publicOrderEffect = 0.0;
		try
		{
			GCHandle gchandle = GCHandle.Alloc(ld, GCHandleType.Pinned);
			publicOrderEffect = MPCountryExternal.GetPublicOrderEffect(gchandle.AddrOfPinnedObject());
			gchandle.Free();
		}
		catch (Exception arg)
		{
			Debug.LogError(string.Format("Exception in unmanaged code: {0}", arg));
		}
		return publicOrderEffect;
	}

	public static void UpdatePublicOrder(MPCountryData c, double infectedPublicOrder, double difficultyVariable)
	{
		try
		{
			GCHandle gchandle = GCHandle.Alloc(c, GCHandleType.Pinned);
			MPCountryExternal.UpdatePublicOrder(gchandle.AddrOfPinnedObject(), infectedPublicOrder, difficultyVariable);
			gchandle.Free();
		}
		catch (Exception arg)
		{
			Debug.LogError(string.Format("Exception in unmanaged code: {0}", arg));
		}
	}
}
