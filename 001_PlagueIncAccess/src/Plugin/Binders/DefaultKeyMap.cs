using UnityEngine;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Default key map for an accessible screen. Arrows move within the list, Home and End jump to its ends, Tab cycles groups
    /// or screen tabs, Enter activates, Space reads, Backspace goes back, F11 toggles help and either Control key silences speech.
    /// When a game screen is given and no back action is set, the game's own back action is resolved.
    /// </summary>
    internal static class DefaultKeyMap
    {
        /// <summary>
        /// tabCyclesGroups makes plain Tab move between groups instead of screen tabs. With either
        /// setting, Control+Tab and Control+Shift+Tab still switch screen tabs. horizontalArrows
        /// adds Left and Right as extra previous and next keys.
        /// allowNavigation and listNav off leave the arrows unbound; isList off leaves Home and End
        /// unbound. allowTabCycle off or skipPanelTab on leave plain Tab unbound, hasTabs off the
        /// Control+Tab chords. hasSlider and hasDropdowns put Left and Right on the nudge actions.
        /// allowExit or includeBack off, or skipBack on, leave the screen without a back key;
        /// escapeBack adds Escape as one. includeGoToMain off keeps the game's own back (which
        /// leads out towards the main menu) from being resolved. A timed screen (hasTimeouts) has
        /// no key of its own.
        /// </summary>
        public static void Apply(AccessibleScreen s, MonoBehaviour gameScreen = null, bool tabCyclesGroups = false, bool horizontalArrows = false,
            bool allowNavigation = true, bool listNav = true, bool isList = true,
            bool allowTabCycle = true, bool skipPanelTab = false, bool hasTabs = true,
            bool hasSlider = false, bool hasDropdowns = false,
            bool allowExit = true, bool includeBack = true, bool skipBack = false, bool escapeBack = false,
            bool includeGoToMain = true, bool hasTimeouts = false)
        {
            var ctx = s.Context;
            bool navigation = allowNavigation && listNav;
            bool back = allowExit && includeBack && !skipBack;
            if (navigation)
            {
                ctx.Bind(UnityEngine.KeyCode.UpArrow, LogicalAction.MovePrev);
                ctx.Bind(UnityEngine.KeyCode.DownArrow, LogicalAction.MoveNext);
            }
            if (navigation && horizontalArrows)
            {
                ctx.Bind(UnityEngine.KeyCode.LeftArrow, LogicalAction.MovePrev);
                ctx.Bind(UnityEngine.KeyCode.RightArrow, LogicalAction.MoveNext);
            }
            else if (hasSlider || hasDropdowns)
            {
                ctx.Bind(UnityEngine.KeyCode.LeftArrow, LogicalAction.NudgeLeft);
                ctx.Bind(UnityEngine.KeyCode.RightArrow, LogicalAction.NudgeRight);
            }
            if (navigation && isList)
            {
                ctx.Bind(UnityEngine.KeyCode.Home, LogicalAction.MoveFirst);
                ctx.Bind(UnityEngine.KeyCode.End, LogicalAction.MoveLast);
            }
            if (allowTabCycle && !skipPanelTab)
            {
                ctx.Bind(UnityEngine.KeyCode.Tab, tabCyclesGroups ? LogicalAction.NextGroup : LogicalAction.NextScreenTab);
                ctx.BindShift(UnityEngine.KeyCode.Tab, tabCyclesGroups ? LogicalAction.PrevGroup : LogicalAction.PrevScreenTab);
            }
            // The second flag marks Control and the first Shift, so this is Control+Tab.
            if (hasTabs)
            {
                ctx.Bind(new KeyChord(UnityEngine.KeyCode.Tab, false, true, false), LogicalAction.NextScreenTab);
                ctx.Bind(new KeyChord(UnityEngine.KeyCode.Tab, true, true, false), LogicalAction.PrevScreenTab);
            }
            ctx.Bind(UnityEngine.KeyCode.Return, LogicalAction.Activate);
            ctx.Bind(UnityEngine.KeyCode.KeypadEnter, LogicalAction.Activate);
            ctx.Bind(UnityEngine.KeyCode.Space, LogicalAction.ReadContext);
            ctx.BindShift(UnityEngine.KeyCode.Space, LogicalAction.ReadCurrent);
            if (back) ctx.Bind(UnityEngine.KeyCode.Backspace, LogicalAction.Back);
            if (back && escapeBack) ctx.Bind(UnityEngine.KeyCode.Escape, LogicalAction.Back);
            ctx.BindShift(UnityEngine.KeyCode.UpArrow, LogicalAction.ReadCurrent);
            ctx.BindShift(UnityEngine.KeyCode.DownArrow, LogicalAction.ReadContext);
            ctx.Bind(UnityEngine.KeyCode.F11, LogicalAction.ToggleHelp);
            // Both Control keys are bound because each is a separate key code.
            ctx.Bind(UnityEngine.KeyCode.LeftControl, LogicalAction.SilenceSpeech);
            ctx.Bind(UnityEngine.KeyCode.RightControl, LogicalAction.SilenceSpeech);

            // A back action set before Apply is kept. Otherwise the game's back handler is tried
            // first and the back button click second.
            if (back && includeGoToMain && gameScreen != null && s.BackAction == null)
                s.BackAction = GsBack.ResolveBack(gameScreen) ?? BackButtonHelper.ResolveClickBack(gameScreen);
        }
    }
}
