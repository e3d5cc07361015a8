// Mirrored field for field, in order, by struct CoopCountryData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// Per-country model of a co-op multiplayer game, handed pinned to the co-op native library by
/// CoopCountryExternal. It is the multiplayer country model (MPCountryData) with no fields of its
/// own, so a co-op country's MPCountry holds one as its mData and the versus day model and the
/// co-op library read the same record. The native side mirrors the fields in this exact order.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public class CoopCountryData : MPCountryData
{
}
