using System.Runtime.InteropServices;

/// <summary>
/// One partner's disease in one country of a co-op game. The country step is the versus one
/// (MPLocalDisease); coopData is the co-op record, which starts with the versus record's fields in
/// the same order and types and adds the co-op counters. After the step it takes the versus
/// record's values, and the country's public order becomes the one both partners leave together,
/// worked out by the co-op library from their co-op records.
/// </summary>
public class CoopLocalDisease : MPLocalDisease
{
    public CoopLocalDiseaseData coopData = new CoopLocalDiseaseData();

    public override void GameUpdate()
    {
        base.GameUpdate();
        GCHandle pin = GCHandle.Alloc(coopData, GCHandleType.Pinned);
        Marshal.StructureToPtr(mData, pin.AddrOfPinnedObject(), false);
        pin.Free();

        CoopCountryData countryData = ((MPCountry)country).mData as CoopCountryData;
        if (countryData != null)
        {
            double damage = 0;
            foreach (LocalDisease ld in country.localDiseases)
            {
                damage += ld.GetPublicOrderEffect();
            }
            CoopCountryExternal.UpdatePublicOrder(countryData, damage, disease.difficultyVariable);
        }
    }

    public override float GetPublicOrderEffect()
    {
        return (float)CoopCountryExternal.GetPublicOrderEffect(coopData);
    }
}
