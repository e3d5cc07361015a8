/// <summary>
/// Connects managed simulation data to routines in the native PlagueExternal library through
/// P/Invoke. Each extern declaration takes raw pointers. Each managed overload of the same name
/// pins its SPDiseaseData, SPCountryData or SPLocalDiseaseData argument with a pinned GCHandle,
/// passes AddrOfPinnedObject to the native routine, then frees the handle. Anything the native side
/// writes through that pointer lands directly in the managed object's fields. The update routines
/// come in four parallel families: a base set plus _Cure, _FakeNews and _Vampire variants. Each
/// family has update, prepare-totals, per-country, post-country and post-local steps, alongside int
/// getters and setters for evolution points and turn.
/// </summary>
public class SPDiseaseExternal
{
	/// <summary>
	/// Binds by library name only, so the runtime resolves the platform-specific file when the
	/// entry point is first called. A missing library or entry point shows up then as
	/// DllNotFoundException or EntryPointNotFoundException, not when the class loads.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseTest(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseUpdate(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePrepareTotals(System.IntPtr d);

	/// <summary>
	/// The three pointers must be the disease, country and local-disease objects in that order.
	/// IntPtr carries no type, so swapping them still compiles and hands the native code the wrong
	/// layout.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseCountryUpdate(System.IntPtr d, System.IntPtr c, System.IntPtr ld);

	/// <summary>
	/// countryCount is marshaled as a 32-bit integer and totalPop as a 64-bit one, so the native
	/// parameters must have exactly these widths or later arguments are read misaligned.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostCountryUpdate(System.IntPtr d, int countryCount, long totalPop);

	/// <summary>
	/// Takes only totalPop, with no country count, the same shape as the _FakeNews and _Vampire
	/// post-local steps.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostLocalUpdate(System.IntPtr d, long totalPop);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseInitialise(System.IntPtr d);

	/// <summary>
	/// Returns a plain int that the managed wrapper hands back unchanged, unlike CheckEvo and
	/// CheckTurn, whose int results are reduced to bool.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern int GetGeneticDriftCost(System.IntPtr d, int cost);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern int CheckEvo(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void SetEvoPoints(System.IntPtr d, int points);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern int CheckTurn(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void SetTurn(System.IntPtr d, int turn);

	/// <summary>
	/// The _Cure family repeats the base family's update, totals, per-country and post-country
	/// signatures one for one.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseUpdate_Cure(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePrepareTotals_Cure(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseCountryUpdate_Cure(System.IntPtr d, System.IntPtr c, System.IntPtr ld);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostCountryUpdate_Cure(System.IntPtr d, int countryCount, long totalPop);

	/// <summary>
	/// Unlike the base, _FakeNews and _Vampire post-local steps, both _Cure post-local entry points
	/// also take countryCount ahead of totalPop.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostLocalUpdate_Cure(System.IntPtr d, int countryCount, long totalPop);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostLocalUpdate_Cure2(System.IntPtr d, int countryCount, long totalPop);

	/// <summary>
	/// The _FakeNews family matches the base family's five signatures exactly, including a
	/// post-local step with only totalPop.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseUpdate_FakeNews(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePrepareTotals_FakeNews(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseCountryUpdate_FakeNews(System.IntPtr d, System.IntPtr c, System.IntPtr ld);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostCountryUpdate_FakeNews(System.IntPtr d, int countryCount, long totalPop);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostLocalUpdate_FakeNews(System.IntPtr d, long totalPop);

	/// <summary>
	/// The _Vampire family likewise matches the base family's five signatures exactly.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseUpdate_Vampire(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePrepareTotals_Vampire(System.IntPtr d);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseaseCountryUpdate_Vampire(System.IntPtr d, System.IntPtr c, System.IntPtr ld);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostCountryUpdate_Vampire(System.IntPtr d, int countryCount, long totalPop);

	[System.Runtime.InteropServices.DllImport("PlagueExternal")]
	public static extern void DiseasePostLocalUpdate_Vampire(System.IntPtr d, long totalPop);

	/// <summary>
	/// The managed overloads share names with the extern declarations. Because the body passes an
	/// IntPtr, overload resolution picks the extern version, so these wrappers do not call
	/// themselves.
	/// </summary>
	public static void DiseaseTest(SPDiseaseData d)
	{
		// Pinning stops the garbage collector from moving d while native code holds its address.
		// GCHandle.Alloc with Pinned throws ArgumentException when the type has reference or other
		// non-blittable fields, so SPDiseaseData must stay blittable.
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseTest(gCHandle.AddrOfPinnedObject());
		// Once the handle is freed the object may be moved, so the native routine must not keep
		// the pointer after it returns.
		gCHandle.Free();
	}

	public static void DiseaseUpdate(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseUpdate(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	public static void DiseasePrepareTotals(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePrepareTotals(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	/// <summary>
	/// All three objects are pinned for the whole native call, because a per-country step may read
	/// or write any of them. Each handle is independent, so the order of the three Free calls has
	/// no effect.
	/// </summary>
	public static void DiseaseCountryUpdate(SPDiseaseData d, SPCountryData c, SPLocalDiseaseData ld)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle2 = System.Runtime.InteropServices.GCHandle.Alloc(c, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle3 = System.Runtime.InteropServices.GCHandle.Alloc(ld, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseCountryUpdate(gCHandle.AddrOfPinnedObject(), gCHandle2.AddrOfPinnedObject(), gCHandle3.AddrOfPinnedObject());
		gCHandle.Free();
		gCHandle2.Free();
		gCHandle3.Free();
	}

	/// <summary>
	/// Only the disease object is pinned. The count and population are plain values copied into the
	/// call.
	/// </summary>
	public static void DiseasePostCountryUpdate(SPDiseaseData dat, int countryCount, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostCountryUpdate(gCHandle.AddrOfPinnedObject(), countryCount, totalPop);
		gCHandle.Free();
	}

	public static void DiseasePostLocalUpdate(SPDiseaseData dat, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostLocalUpdate(gCHandle.AddrOfPinnedObject(), totalPop);
		gCHandle.Free();
	}

	/// <summary>
	/// Follows the same pin, call, free pattern. Any setup the native routine does is visible only
	/// through the fields of d afterwards.
	/// </summary>
	public static void DiseaseInitialise(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseInitialise(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	/// <summary>
	/// cost is passed by value, and whatever int the native routine computes is returned as is.
	/// Nothing is written back into cost.
	/// </summary>
	public static int GetGeneticDriftCost(SPDiseaseData d, int cost)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		int result = SPDiseaseExternal.GetGeneticDriftCost(gCHandle.AddrOfPinnedObject(), cost);
		gCHandle.Free();
		return result;
	}

	/// <summary>
	/// Reduces the native int to a yes/no answer without exposing the raw value.
	/// </summary>
	public static bool CheckEvo(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		int num = SPDiseaseExternal.CheckEvo(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
		// Any positive result maps to true, while 0 or a negative value such as -1 maps to false.
		// A native 1 and a native 5 therefore look the same to callers.
		return num > 0;
	}

	/// <summary>
	/// Nothing is read back on the managed side, so the effect of points can be seen only through
	/// the fields of d or through later native calls such as CheckEvo.
	/// </summary>
	public static void SetEvoPoints(SPDiseaseData d, int points)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.SetEvoPoints(gCHandle.AddrOfPinnedObject(), points);
		gCHandle.Free();
	}

	/// <summary>
	/// Uses the same positive-means-true rule as CheckEvo: a native 2 gives true, and a native 0 or
	/// -3 gives false.
	/// </summary>
	public static bool CheckTurn(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		int num = SPDiseaseExternal.CheckTurn(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
		return num > 0;
	}

	/// <summary>
	/// Like SetEvoPoints, this passes turn by value and returns nothing. Any change shows up only
	/// in d or in later CheckTurn results.
	/// </summary>
	public static void SetTurn(SPDiseaseData d, int turn)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.SetTurn(gCHandle.AddrOfPinnedObject(), turn);
		gCHandle.Free();
	}

	public static void DiseaseUpdate_Cure(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseUpdate_Cure(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	public static void DiseasePrepareTotals_Cure(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePrepareTotals_Cure(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	/// <summary>
	/// Same three-object pinning as DiseaseCountryUpdate, but it targets the _Cure entry point. The
	/// argument order must stay disease, country, local-disease.
	/// </summary>
	public static void DiseaseCountryUpdate_Cure(SPDiseaseData d, SPCountryData c, SPLocalDiseaseData ld)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle2 = System.Runtime.InteropServices.GCHandle.Alloc(c, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle3 = System.Runtime.InteropServices.GCHandle.Alloc(ld, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseCountryUpdate_Cure(gCHandle.AddrOfPinnedObject(), gCHandle2.AddrOfPinnedObject(), gCHandle3.AddrOfPinnedObject());
		gCHandle.Free();
		gCHandle2.Free();
		gCHandle3.Free();
	}

	public static void DiseasePostCountryUpdate_Cure(SPDiseaseData dat, int countryCount, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostCountryUpdate_Cure(gCHandle.AddrOfPinnedObject(), countryCount, totalPop);
		gCHandle.Free();
	}

	/// <summary>
	/// Forwards countryCount as well as totalPop, since the _Cure post-local entry point declares
	/// both.
	/// </summary>
	public static void DiseasePostLocalUpdate_Cure(SPDiseaseData dat, int countryCount, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostLocalUpdate_Cure(gCHandle.AddrOfPinnedObject(), countryCount, totalPop);
		gCHandle.Free();
	}

	/// <summary>
	/// Same signature and pinning as DiseasePostLocalUpdate_Cure, but it calls the separate _Cure2
	/// native entry point. The two are not interchangeable.
	/// </summary>
	public static void DiseasePostLocalUpdate_Cure2(SPDiseaseData dat, int countryCount, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostLocalUpdate_Cure2(gCHandle.AddrOfPinnedObject(), countryCount, totalPop);
		gCHandle.Free();
	}

	public static void DiseaseUpdate_FakeNews(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseUpdate_FakeNews(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	public static void DiseasePrepareTotals_FakeNews(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePrepareTotals_FakeNews(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	/// <summary>
	/// Pins the same three objects as the other per-country wrappers. Each handle is freed once the
	/// native call returns.
	/// </summary>
	public static void DiseaseCountryUpdate_FakeNews(SPDiseaseData d, SPCountryData c, SPLocalDiseaseData ld)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle2 = System.Runtime.InteropServices.GCHandle.Alloc(c, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle3 = System.Runtime.InteropServices.GCHandle.Alloc(ld, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseCountryUpdate_FakeNews(gCHandle.AddrOfPinnedObject(), gCHandle2.AddrOfPinnedObject(), gCHandle3.AddrOfPinnedObject());
		gCHandle.Free();
		gCHandle2.Free();
		gCHandle3.Free();
	}

	public static void DiseasePostCountryUpdate_FakeNews(SPDiseaseData dat, int countryCount, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostCountryUpdate_FakeNews(gCHandle.AddrOfPinnedObject(), countryCount, totalPop);
		gCHandle.Free();
	}

	/// <summary>
	/// Takes only totalPop, matching the two-argument extern for _FakeNews.
	/// </summary>
	public static void DiseasePostLocalUpdate_FakeNews(SPDiseaseData dat, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostLocalUpdate_FakeNews(gCHandle.AddrOfPinnedObject(), totalPop);
		gCHandle.Free();
	}

	public static void DiseaseUpdate_Vampire(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseUpdate_Vampire(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	public static void DiseasePrepareTotals_Vampire(SPDiseaseData d)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePrepareTotals_Vampire(gCHandle.AddrOfPinnedObject());
		gCHandle.Free();
	}

	/// <summary>
	/// The _Vampire per-country wrapper. It keeps the disease, country, local-disease pointer order
	/// that the extern expects.
	/// </summary>
	public static void DiseaseCountryUpdate_Vampire(SPDiseaseData d, SPCountryData c, SPLocalDiseaseData ld)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(d, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle2 = System.Runtime.InteropServices.GCHandle.Alloc(c, System.Runtime.InteropServices.GCHandleType.Pinned);
		System.Runtime.InteropServices.GCHandle gCHandle3 = System.Runtime.InteropServices.GCHandle.Alloc(ld, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseaseCountryUpdate_Vampire(gCHandle.AddrOfPinnedObject(), gCHandle2.AddrOfPinnedObject(), gCHandle3.AddrOfPinnedObject());
		gCHandle.Free();
		gCHandle2.Free();
		gCHandle3.Free();
	}

	/// <summary>
	/// Only the disease object is pinned, and the count and population go across as plain values.
	/// </summary>
	public static void DiseasePostCountryUpdate_Vampire(SPDiseaseData dat, int countryCount, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostCountryUpdate_Vampire(gCHandle.AddrOfPinnedObject(), countryCount, totalPop);
		gCHandle.Free();
	}

	/// <summary>
	/// Takes only totalPop, matching the two-argument extern for _Vampire. Like every wrapper here,
	/// it frees the handle right after the call.
	/// </summary>
	public static void DiseasePostLocalUpdate_Vampire(SPDiseaseData dat, long totalPop)
	{
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(dat, System.Runtime.InteropServices.GCHandleType.Pinned);
		SPDiseaseExternal.DiseasePostLocalUpdate_Vampire(gCHandle.AddrOfPinnedObject(), totalPop);
		gCHandle.Free();
	}
}
