using PlagueIncAccess;

namespace PlagueIncAccess.Plugin.Binders
{
    // Marker for screen binders that act as overlays.
    public interface IOverlayBinder : IScreenBinder
    {
        /// <summary>
        /// Overlay binders also satisfy IScreenBinder.
        /// </summary>
        bool BindsAsOverlay { get; }
    }
}
