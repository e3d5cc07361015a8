/// <summary>Analog controller actions; the names are the Steam Input action names.</summary>
public enum ESteamControllerAnalogAction
{
    none,
    menu_cursor_swipe,
    menu_cursor_joystick,
    menu_scroll_swipe,
    menu_scroll_joystick,
    main_cursor_swipe,
    main_cursor_joystick,
    world_cursor_swipe,
    world_cursor_joystick,
    world_scroll_swipe,
    world_scroll_joystick,
    disease_cursor_swipe,
    disease_cursor_joystick,
    disease_scroll_swipe,
    disease_scroll_joystick
}
