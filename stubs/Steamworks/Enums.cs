// Stand-in for the Steam client API (Steamworks): the enums the game names (results, workshop item states and query kinds, visibility, gamepad text input, Steam Input origins, lobbies, peer-to-peer sends, friends and persona states).
namespace Steamworks
{
    /// <summary>Outcome of a request. Only the outcomes this stand-in gives are listed.</summary>
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultFileNotFound = 9,
    }

    /// <summary>Bit flags describing a workshop item on this machine; zero means none apply.</summary>
    [System.Flags]
    public enum EItemState
    {
        k_EItemStateNone = 0,
        k_EItemStateSubscribed = 1,
        k_EItemStateLegacyItem = 2,
        k_EItemStateInstalled = 4,
        k_EItemStateNeedsUpdate = 8,
        k_EItemStateDownloading = 16,
        k_EItemStateDownloadPending = 32,
    }

    public enum EItemUpdateStatus
    {
        k_EItemUpdateStatusInvalid = 0,
    }

    // Query kinds the game passes through unchanged; it names no value of these.
    public enum EUGCQuery { }
    public enum EUserUGCList { k_EUserUGCList_Subscribed }
    public enum EUserUGCListSortOrder { k_EUserUGCListSortOrder_SubscriptionDateDesc }

    public enum EUGCMatchingUGCType
    {
        k_EUGCMatchingUGCType_UsableInGame,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeCommunity = 0,
    }

    /// <summary>The game casts its own Public/FriendsOnly/Private (0/1/2) straight to this.</summary>
    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic = 0,
        k_ERemoteStoragePublishedFileVisibilityFriendsOnly = 1,
        k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
    }

    public enum EGamepadTextInputMode
    {
        k_EGamepadTextInputModeNormal = 0,
    }

    public enum EGamepadTextInputLineMode
    {
        k_EGamepadTextInputLineModeSingleLine = 0,
        k_EGamepadTextInputLineModeMultipleLines = 1,
    }

    public enum ESteamInputType
    {
        k_ESteamInputType_SteamController,
    }

    /// <summary>
    /// Physical controls an action can be bound to. The game keys a lookup table on these, so each
    /// has its own value; <c>k_EInputActionOrigin_None</c> is zero and <c>_Count</c> is last.
    /// </summary>
    public enum EInputActionOrigin
    {
        k_EInputActionOrigin_None = 0,
        k_EInputActionOrigin_SteamController_A,
        k_EInputActionOrigin_SteamController_B,
        k_EInputActionOrigin_SteamController_Back,
        k_EInputActionOrigin_SteamController_Gyro_Move,
        k_EInputActionOrigin_SteamController_Gyro_Pitch,
        k_EInputActionOrigin_SteamController_Gyro_Roll,
        k_EInputActionOrigin_SteamController_Gyro_Yaw,
        k_EInputActionOrigin_SteamController_LeftBumper,
        k_EInputActionOrigin_SteamController_LeftGrip,
        k_EInputActionOrigin_SteamController_LeftPad_Click,
        k_EInputActionOrigin_SteamController_LeftPad_DPadEast,
        k_EInputActionOrigin_SteamController_LeftPad_DPadNorth,
        k_EInputActionOrigin_SteamController_LeftPad_DPadSouth,
        k_EInputActionOrigin_SteamController_LeftPad_DPadWest,
        k_EInputActionOrigin_SteamController_LeftPad_Swipe,
        k_EInputActionOrigin_SteamController_LeftPad_Touch,
        k_EInputActionOrigin_SteamController_LeftStick_Click,
        k_EInputActionOrigin_SteamController_LeftStick_DPadEast,
        k_EInputActionOrigin_SteamController_LeftStick_DPadNorth,
        k_EInputActionOrigin_SteamController_LeftStick_DPadSouth,
        k_EInputActionOrigin_SteamController_LeftStick_DPadWest,
        k_EInputActionOrigin_SteamController_LeftStick_Move,
        k_EInputActionOrigin_SteamController_LeftTrigger_Click,
        k_EInputActionOrigin_SteamController_LeftTrigger_Pull,
        k_EInputActionOrigin_SteamController_RightBumper,
        k_EInputActionOrigin_SteamController_RightGrip,
        k_EInputActionOrigin_SteamController_RightPad_Click,
        k_EInputActionOrigin_SteamController_RightPad_DPadEast,
        k_EInputActionOrigin_SteamController_RightPad_DPadNorth,
        k_EInputActionOrigin_SteamController_RightPad_DPadSouth,
        k_EInputActionOrigin_SteamController_RightPad_DPadWest,
        k_EInputActionOrigin_SteamController_RightPad_Swipe,
        k_EInputActionOrigin_SteamController_RightPad_Touch,
        k_EInputActionOrigin_SteamController_RightTrigger_Click,
        k_EInputActionOrigin_SteamController_RightTrigger_Pull,
        k_EInputActionOrigin_SteamController_Start,
        k_EInputActionOrigin_SteamController_X,
        k_EInputActionOrigin_SteamController_Y,
        k_EInputActionOrigin_XBoxOne_A,
        k_EInputActionOrigin_XBoxOne_B,
        k_EInputActionOrigin_XBoxOne_DPad_East,
        k_EInputActionOrigin_XBoxOne_DPad_North,
        k_EInputActionOrigin_XBoxOne_DPad_South,
        k_EInputActionOrigin_XBoxOne_DPad_West,
        k_EInputActionOrigin_XBoxOne_LeftBumper,
        k_EInputActionOrigin_XBoxOne_LeftTrigger_Click,
        k_EInputActionOrigin_XBoxOne_Menu,
        k_EInputActionOrigin_XBoxOne_RightBumper,
        k_EInputActionOrigin_XBoxOne_RightStick_Click,
        k_EInputActionOrigin_XBoxOne_RightTrigger_Click,
        k_EInputActionOrigin_XBoxOne_View,
        k_EInputActionOrigin_XBoxOne_X,
        k_EInputActionOrigin_XBoxOne_Y,
        k_EInputActionOrigin_SteamDeck_A,
        k_EInputActionOrigin_SteamDeck_B,
        k_EInputActionOrigin_SteamDeck_DPad_East,
        k_EInputActionOrigin_SteamDeck_DPad_North,
        k_EInputActionOrigin_SteamDeck_DPad_South,
        k_EInputActionOrigin_SteamDeck_DPad_West,
        k_EInputActionOrigin_SteamDeck_L1,
        k_EInputActionOrigin_SteamDeck_R1,
        k_EInputActionOrigin_SteamDeck_RightPad_Click,
        k_EInputActionOrigin_SteamDeck_X,
        k_EInputActionOrigin_SteamDeck_Y,
        k_EInputActionOrigin_Count,
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
    }

    public enum EP2PSend
    {
        k_EP2PSendReliable = 2,
    }

    [System.Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 4,
    }

    public enum EPersonaState
    {
        k_EPersonaStateOffline = 0,
        k_EPersonaStateOnline = 1,
    }

    /// <summary>Answer to joining a lobby, carried as a number in <see cref="LobbyEnter_t"/>.</summary>
    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
    }
}
