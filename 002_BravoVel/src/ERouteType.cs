/// <summary>How a travel route crosses between countries, in the order of CountryBorder.Type.</summary>
public enum ERouteType
{
    Land,
    Sea,
    Air
}
