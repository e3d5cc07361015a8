/// <summary>Controller action sets; the names are the action set names Steam Input knows.</summary>
public enum ESteamControllerActionSet
{
    Menu,
    MainGame,
    WorldScreen,
    DiseaseScreen
}
