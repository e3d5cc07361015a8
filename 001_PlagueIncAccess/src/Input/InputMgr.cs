using System;
using System.Collections.Generic;

namespace PlagueIncAccess.Input
{
    /// <summary>
    /// The stack of global input contexts, searched from the top. A chord bound in a context
    /// raises OnAction; a chord that falls through every context is left for the active screen.
    /// While the gate is closed (IsBlocked, between two screens) screens ignore their keys.
    /// </summary>
    public sealed class InputMgr
    {
        readonly List<InputContext> _stack = new List<InputContext>();

        public event Action<LogicalAction> OnAction;

        public bool IsBlocked { get; set; }

        public InputContext Top => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        public void Push(InputContext ctx)
        {
            if (ctx != null) _stack.Add(ctx);
        }

        /// <summary>
        /// Result: Handled when a context bound the chord (OnAction was raised), Blocked when a
        /// context without FallThrough stopped it, Unhandled when it passed every context.
        /// </summary>
        public KeyRoute Route(KeyChord chord)
        {
            for (int i = _stack.Count - 1; i >= 0; i--)
            {
                InputContext ctx = _stack[i];
                if (ctx.TryGetAction(chord, out LogicalAction action))
                {
                    Raise(action);
                    return KeyRoute.Handled;
                }
                if (!ctx.FallThrough) return KeyRoute.Blocked;
            }
            return KeyRoute.Unhandled;
        }

        public void Raise(LogicalAction action) { OnAction?.Invoke(action); }
    }

    public enum KeyRoute { Unhandled, Handled, Blocked }
}
