using System;
using System.Runtime.InteropServices;

/// <summary>
/// Multiplayer twin of SPDiseaseExternal: each managed wrapper pins its data objects, passes their
/// raw addresses to the matching entry point of the multiplayer native library, then unpins them.
/// Native code changes the objects in place, so callers read results back from the same instances.
/// SetDiseases is the exception: the diseases it registers stay pinned until the next SetDiseases
/// call, so the native side may keep their addresses and read both players' data during updates.
/// </summary>
public class MPDiseaseExternal
{
	private const string LIBRARY = "PlagueExternalMP";

	/// <summary>
	/// The entry point names and parameter order here must match the exports of the native library
	/// exactly. A mismatch surfaces only at call time, as an EntryPointNotFoundException or
	/// corrupted data.
	/// </summary>
	[DllImport(LIBRARY)]
	public static extern void DiseaseTest(IntPtr d);

	[DllImport(LIBRARY)]
	public static extern void DiseaseInitialise(IntPtr d);

	[DllImport(LIBRARY)]
	public static extern void DiseaseUpdate(IntPtr d, long totalPop);

	/// <summary>
	/// Per-country step run by MPLocalDisease.GameUpdate: this disease, the country, this disease's
	/// local data there and the opponent's local data in the same country (IntPtr.Zero when there is
	/// no opponent in that country).
	/// </summary>
	[DllImport(LIBRARY)]
	public static extern void DiseaseCountryUpdate(IntPtr d, IntPtr c, IntPtr ld, IntPtr otherLd);

	/// <summary>
	/// controlledInfectedAll is the controlled infected summed over every local disease of every
	/// country, both players included.
	/// </summary>
	[DllImport(LIBRARY)]
	public static extern void DiseasePostLocalUpdate(IntPtr d, long totalPop, long controlledInfectedAll);

	[DllImport(LIBRARY)]
	public static extern int GetGeneticDriftCost(IntPtr d, int cost);

	[DllImport(LIBRARY)]
	public static extern int CheckEvo(IntPtr d);

	[DllImport(LIBRARY)]
	public static extern int CheckTurn(IntPtr d);

	/// <summary>
	/// Hands the native side the addresses of all diseases in play, in disease id order. count 0
	/// clears the list.
	/// </summary>
	[DllImport(LIBRARY)]
	public static extern void SetDiseases(IntPtr[] diseases, int count);

	private static MPDiseaseData[] registered = new MPDiseaseData[0];
	private static GCHandle[] registeredHandles = new GCHandle[0];

	public static void DiseaseTest(MPDiseaseData d)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		DiseaseTest(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	public static void DiseaseInitialise(MPDiseaseData d)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		DiseaseInitialise(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	public static void DiseaseUpdate(MPDiseaseData d, long totalPop)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		DiseaseUpdate(gCHandle.AddrOfPinnedObject(), totalPop);
		gCHandle.Free();
	}

	/// <summary>
	/// otherLd may be null. The argument order is disease, country, local data, opponent's local
	/// data, matching the extern signature.
	/// </summary>
	public static void DiseaseCountryUpdate(MPDiseaseData d, MPCountryData c, MPLocalDiseaseData ld, MPLocalDiseaseData otherLd)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		GCHandle gCHandle2 = GCHandle.Alloc(c, GCHandleType.Pinned);
		GCHandle gCHandle3 = GCHandle.Alloc(ld, GCHandleType.Pinned);
		GCHandle gCHandle4 = otherLd != null ? GCHandle.Alloc(otherLd, GCHandleType.Pinned) : default(GCHandle);
		DiseaseCountryUpdate(gCHandle.AddrOfPinnedObject(), gCHandle2.AddrOfPinnedObject(), gCHandle3.AddrOfPinnedObject(), otherLd != null ? gCHandle4.AddrOfPinnedObject() : IntPtr.Zero);
		gCHandle.Free();
		gCHandle2.Free();
		gCHandle3.Free();
		if (otherLd != null)
		{
			gCHandle4.Free();
		}
	}

	public static void DiseasePostLocalUpdate(MPDiseaseData d, long totalPop, long controlledInfectedAll)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		DiseasePostLocalUpdate(gCHandle.AddrOfPinnedObject(), totalPop, controlledInfectedAll);
		gCHandle.Free();
	}

	public static int GetGeneticDriftCost(MPDiseaseData d, int cost)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		int result = GetGeneticDriftCost(gCHandle.AddrOfPinnedObject(), cost);
		gCHandle.Free();
		return result;
	}

	/// <summary>
	/// Any positive native result reads as true.
	/// </summary>
	public static bool CheckEvo(MPDiseaseData d)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		int num = CheckEvo(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
		return num > 0;
	}

	public static bool CheckTurn(MPDiseaseData d)
	{
		GCHandle gCHandle = GCHandle.Alloc(d, GCHandleType.Pinned);
		int num = CheckTurn(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
		return num > 0;
	}

	/// <summary>
	/// Registers the diseases in play with the native side. The previous registration is released
	/// first; the new objects stay pinned until the next call (an empty or null array just releases).
	/// </summary>
	public static void SetDiseases(MPDiseaseData[] diseases)
	{
		if (registered.Length == 0 && (diseases == null || diseases.Length == 0))
		{
			return;
		}
		for (int i = 0; i < registeredHandles.Length; i++)
		{
			if (registeredHandles[i].IsAllocated)
			{
				registeredHandles[i].Free();
			}
		}
		registered = diseases != null ? (MPDiseaseData[])diseases.Clone() : new MPDiseaseData[0];
		registeredHandles = new GCHandle[registered.Length];
		IntPtr[] pointers = new IntPtr[registered.Length];
		for (int i = 0; i < registered.Length; i++)
		{
			registeredHandles[i] = GCHandle.Alloc(registered[i], GCHandleType.Pinned);
			pointers[i] = registeredHandles[i].AddrOfPinnedObject();
		}
		SetDiseases(pointers, pointers.Length);
	}

	/// <summary>
	/// The address the native side knows d by, or IntPtr.Zero while d is not registered through
	/// SetDiseases. logMissing reports the unregistered case as a warning.
	/// </summary>
	public static IntPtr GetPointer(MPDiseaseData d, bool logMissing)
	{
		for (int i = 0; i < registered.Length; i++)
		{
			if (registered[i] == d && registeredHandles[i].IsAllocated)
			{
				return registeredHandles[i].AddrOfPinnedObject();
			}
		}
		if (logMissing)
		{
			UnityEngine.Debug.LogWarning("MP disease data is not registered with the native library");
		}
		return IntPtr.Zero;
	}
}
