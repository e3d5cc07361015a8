using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Hands country and local-disease data to the native PlagueExternalCoop library, which reads or
/// updates it in place. Each managed wrapper pins its object so the garbage collector cannot move
/// it, passes the pinned address to the matching extern, then releases the pin.
/// </summary>
public class CoopCountryExternal
{

    [DllImport("PlagueExternalCoop")]
    public static extern void CountryTest(System.IntPtr c);

    [DllImport("PlagueExternalCoop")]
    public static extern double GetPublicOrderEffect(System.IntPtr ld);

    [DllImport("PlagueExternalCoop")]
    public static extern void UpdatePublicOrder(System.IntPtr c, double infectedPublicOrder, double difficultyVariable);

    /// <summary>
    /// Unlike the other two wrappers, this one has no try/catch, so any exception reaches the
    /// caller.
    /// </summary>
    public static void CountryTest(CoopCountryData c)
    {
        GCHandle gch = GCHandle.Alloc(c, GCHandleType.Pinned);
        System.IntPtr ptrC = gch.AddrOfPinnedObject();
        CountryTest(ptrC);
        gch.Free();
    }

    /// <summary>
    /// Returns 0 when pinning or the native call throws; the exception is logged rather than passed
    /// on.
    /// </summary>
    public static double GetPublicOrderEffect(CoopLocalDiseaseData ld)
    {
        double val = 0;
        try
        {
            GCHandle gch = GCHandle.Alloc(ld, GCHandleType.Pinned);
            System.IntPtr ptrL = gch.AddrOfPinnedObject();
            val = GetPublicOrderEffect(ptrL);
            gch.Free();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Exception in unmanaged code: " + e);
        }
        return val;
    }

    public static void UpdatePublicOrder(CoopCountryData c, double infectedPublicOrder, double difficultyVariable)
    {
        try
        {
            GCHandle gch = GCHandle.Alloc(c, GCHandleType.Pinned);
            System.IntPtr ptrC = gch.AddrOfPinnedObject();
            UpdatePublicOrder(ptrC, infectedPublicOrder, difficultyVariable);
            gch.Free();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Exception in unmanaged code: " + e);
        }
    }
}
