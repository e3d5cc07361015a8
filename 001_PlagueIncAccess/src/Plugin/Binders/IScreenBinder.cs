/*
 * Binds a core to a game screen, refreshes it, and detaches on Unbind.
 */
using UnityEngine;
using PlagueIncAccess;

namespace PlagueIncAccess.Plugin.Binders
{
    public interface IScreenBinder
    {
        string TargetTypeName { get; }
        void Bind(AccessibilityCore core, MonoBehaviour gameScreen);
        void Unbind();
        void Refresh();
    }
}
