// Stand-in for the Steam client API (Steamworks): SteamInput, Steam's controller service; no controller is connected and no action is configured.
namespace Steamworks
{
    public static class SteamInput
    {
        public static bool Init(bool explicitlyCallRunFrame)
        {
            return true;
        }

        public static bool Shutdown()
        {
            return true;
        }

        /// <summary>Zero controllers; the array is left as it is.</summary>
        public static int GetConnectedControllers(InputHandle_t[] handlesOut)
        {
            return 0;
        }

        // Names are not found, so every handle is the zero "none" handle.
        public static InputActionSetHandle_t GetActionSetHandle(string actionSetName) => default(InputActionSetHandle_t);
        public static InputDigitalActionHandle_t GetDigitalActionHandle(string actionName) => default(InputDigitalActionHandle_t);
        public static InputAnalogActionHandle_t GetAnalogActionHandle(string actionName) => default(InputAnalogActionHandle_t);

        public static void ActivateActionSet(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle)
        {
        }

        /// <summary>Inactive, not pressed.</summary>
        public static InputDigitalActionData_t GetDigitalActionData(InputHandle_t inputHandle, InputDigitalActionHandle_t digitalActionHandle)
        {
            return default(InputDigitalActionData_t);
        }

        /// <summary>Inactive, at rest.</summary>
        public static InputAnalogActionData_t GetAnalogActionData(InputHandle_t inputHandle, InputAnalogActionHandle_t analogActionHandle)
        {
            return default(InputAnalogActionData_t);
        }

        /// <summary>Zero origins; the array is left as it is.</summary>
        public static int GetDigitalActionOrigins(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, InputDigitalActionHandle_t digitalActionHandle, EInputActionOrigin[] originsOut)
        {
            return 0;
        }

        /// <summary>Zero origins; the array is left as it is.</summary>
        public static int GetAnalogActionOrigins(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, InputAnalogActionHandle_t analogActionHandle, EInputActionOrigin[] originsOut)
        {
            return 0;
        }

        /// <summary>No equivalent is known: <c>k_EInputActionOrigin_None</c>.</summary>
        public static EInputActionOrigin TranslateActionOrigin(ESteamInputType destinationInputType, EInputActionOrigin sourceOrigin)
        {
            return EInputActionOrigin.k_EInputActionOrigin_None;
        }
    }
}
