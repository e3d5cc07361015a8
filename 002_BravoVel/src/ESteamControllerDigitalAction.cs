/// <summary>Button controller actions; the names are the Steam Input action names.</summary>
public enum ESteamControllerDigitalAction
{
    none,
    menu_select,
    menu_back,
    menu_up,
    menu_down,
    menu_left,
    menu_right,
    main_select,
    main_back_deselect,
    main_pan_up,
    main_pan_down,
    main_pan_left,
    main_pan_right,
    world_select,
    world_up,
    world_down,
    world_left,
    world_right,
    disease_select,
    disease_up,
    disease_down,
    disease_left,
    disease_right
}
