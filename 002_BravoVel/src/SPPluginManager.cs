/*
 * Hands managed random-number and gene-bonus functions to a native library as C-callable function
 * pointers. InitialisePluginCallbacks stores each ModelUtils method in a typed static delegate
 * field, turns it into a pointer with Marshal.GetFunctionPointerForDelegate and passes that
 * pointer to the matching native setter.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SPPluginManager
{
	[DllImport("PlagueExternal",EntryPoint="SetDebugFunction")] 
	public static extern void SetDebugFunction(IntPtr fp);

	[DllImport("PlagueExternal",EntryPoint="SetFloatRandFunction")] 
	public static extern void SetFloatRandFunction(IntPtr fp);

	[DllImport("PlagueExternal",EntryPoint="SetIntRandFunction")] 
	public static extern void SetIntRandFunction(IntPtr fp);

	[DllImport("PlagueExternal",EntryPoint="SetOutbreakGeneBonusValueFunction")] 
	public static extern void SetOutbreakGeneBonusValueFunction(IntPtr fp);
		
	/// <summary>
	/// Cdecl makes the pointers built from these delegates use the C calling convention, which the
	/// native caller has to match.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
	public delegate void ExternalDebug(string str); 
		
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
	public delegate float ExternalFloatRandProvider(float min, float max);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
	public delegate int ExternalIntRandProvider(int min, int max);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
	public delegate int ExternalOutbreakGeneBonusValueFunctionProvider(float val, int seed);


	/// <summary>
	/// These static fields keep the delegates reachable; if the garbage collector reclaimed one,
	/// the native side would be left holding a dangling function pointer.
	/// </summary>
	private static ExternalDebug debugCallback;
	private static ExternalFloatRandProvider floatRandCallback;
	private static ExternalIntRandProvider intRandCallback;
	private static ExternalOutbreakGeneBonusValueFunctionProvider outbreakGeneBonusValueCallback;


	private static void ExternalDebugCallback(string str)
	{
		Debug.Log("::External Debug:: " + str);
	}

    public static void InitialisePluginCallbacks()
    {
		floatRandCallback = ModelUtils.FloatRand;
		SPPluginManager.SetFloatRandFunction(Marshal.GetFunctionPointerForDelegate(floatRandCallback));

		intRandCallback = ModelUtils.IntRand;
		SPPluginManager.SetIntRandFunction(Marshal.GetFunctionPointerForDelegate(intRandCallback));

		outbreakGeneBonusValueCallback = ModelUtils.GeneBonusValueFunction;
		SPPluginManager.SetOutbreakGeneBonusValueFunction(Marshal.GetFunctionPointerForDelegate(outbreakGeneBonusValueCallback));
    }
}
