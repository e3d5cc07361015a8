// Stand-in for the Steam client API (Steamworks): SteamUtils, app id, Steam Deck check and the gamepad text entry overlay (which never opens).
namespace Steamworks
{
    public static class SteamUtils
    {
        /// <summary>Zero (no app id): this stand-in is not told which Steam app it runs as.</summary>
        public static AppId_t GetAppID()
        {
            return AppId_t.Invalid;
        }

        public static bool IsSteamRunningOnSteamDeck()
        {
            return false;
        }

        /// <summary>False: there is no overlay, so it does not open and no
        /// <see cref="GamepadTextInputDismissed_t"/> is posted.</summary>
        public static bool ShowGamepadTextInput(EGamepadTextInputMode inputMode, EGamepadTextInputLineMode lineInputMode, string description, uint charMax, string existingText)
        {
            return false;
        }

        /// <summary>Zero: no text is ever entered.</summary>
        public static uint GetEnteredGamepadTextLength()
        {
            return 0;
        }

        public static bool GetEnteredGamepadTextInput(out string text, uint maxLength)
        {
            text = string.Empty;
            return false;
        }
    }
}
