using PlagueIncAccess.Speech;
using PlagueIncAccess.Input;

namespace PlagueIncAccess.Menu
{
    // Role assigned to each flat item for screen-reader output cues
    // (button vs. toggle vs. tab vs. list item etc.).
    public enum ItemRole
    {
        /// <summary>
        /// Drives the spoken type cue for each item; the role is announced separately from the item
        /// label.
        /// </summary>
        Button,         // Plain action
        Toggle,         // Checkbox / radio with checked state
        Tab,            // Tab within a tab group
        ListItem,       // Leaf in a list/tree
        GroupHeader,    // Container; reads expanded/collapsed state
        Slider,         // Numeric value with arrow-key adjust
        TextInput,      // Free-text input box
        StaticText,     // Read-only label/info text
        Link            // Navigates somewhere when activated
    }

    // Interface for screens that want to participate in the engine's
    // logical-action vocabulary.
    public interface AccessibleUI
    {
        /// <summary>
        /// Returns whether the action was consumed, as OnKey's result does for keys.
        /// </summary>
        bool HandleAccessibleInput(LogicalAction action);
        string GetAccessibleHelp();
        string GetFocusAnnouncement();

        // Receives printable characters typed while the screen is active.
        void HandleAccessibleText(char ch);
    }
}
