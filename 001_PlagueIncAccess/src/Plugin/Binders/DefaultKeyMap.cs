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
        /// </summary>
        public static void Apply(AccessibleScreen s, MonoBehaviour gameScreen = null, bool tabCyclesGroups = false, bool horizontalArrows = false)
        {
            var ctx = s.Context;
            ctx.Bind(UnityEngine.KeyCode.UpArrow, LogicalAction.MovePrev);
            ctx.Bind(UnityEngine.KeyCode.DownArrow, LogicalAction.MoveNext);
            if (horizontalArrows)
            {
                ctx.Bind(UnityEngine.KeyCode.LeftArrow, LogicalAction.MovePrev);
                ctx.Bind(UnityEngine.KeyCode.RightArrow, LogicalAction.MoveNext);
            }
            ctx.Bind(UnityEngine.KeyCode.Home, LogicalAction.MoveFirst);
            ctx.Bind(UnityEngine.KeyCode.End, LogicalAction.MoveLast);
            ctx.Bind(UnityEngine.KeyCode.Tab, tabCyclesGroups ? LogicalAction.NextGroup : LogicalAction.NextScreenTab);
            ctx.BindShift(UnityEngine.KeyCode.Tab, tabCyclesGroups ? LogicalAction.PrevGroup : LogicalAction.PrevScreenTab);
            // Judging by line 252, the second flag marks Control and the first Shift, so this is
            // Control+Tab.
            ctx.Bind(new KeyChord(UnityEngine.KeyCode.Tab, false, true, false), LogicalAction.NextScreenTab);
            ctx.Bind(new KeyChord(UnityEngine.KeyCode.Tab, true, true, false), LogicalAction.PrevScreenTab);
            ctx.Bind(UnityEngine.KeyCode.Return, LogicalAction.Activate);
            ctx.Bind(UnityEngine.KeyCode.KeypadEnter, LogicalAction.Activate);
            ctx.Bind(UnityEngine.KeyCode.Space, LogicalAction.ReadContext);
            ctx.BindShift(UnityEngine.KeyCode.Space, LogicalAction.ReadCurrent);
            ctx.Bind(UnityEngine.KeyCode.Backspace, LogicalAction.Back);
            ctx.BindShift(UnityEngine.KeyCode.UpArrow, LogicalAction.ReadCurrent);
            ctx.BindShift(UnityEngine.KeyCode.DownArrow, LogicalAction.ReadContext);
            ctx.Bind(UnityEngine.KeyCode.F11, LogicalAction.ToggleHelp);
            // Both Control keys are bound because each is a separate key code.
            ctx.Bind(UnityEngine.KeyCode.LeftControl, LogicalAction.SilenceSpeech);
            ctx.Bind(UnityEngine.KeyCode.RightControl, LogicalAction.SilenceSpeech);

            // A back action set before Apply is kept. Otherwise the game's back handler is tried
            // first and the back button click second.
            if (gameScreen != null && s.BackAction == null)
                s.BackAction = GsBack.ResolveBack(gameScreen) ?? BackButtonHelper.ResolveClickBack(gameScreen);
        }
    }
}
