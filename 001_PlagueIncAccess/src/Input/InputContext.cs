using System.Collections.Generic;

namespace PlagueIncAccess.Input
{
    /// <summary>
    /// A named set of key bindings. A chord bound here is consumed by this context; an unbound
    /// chord goes on to the next context below only when FallThrough is set, otherwise this
    /// context blocks it.
    /// </summary>
    public sealed class InputContext
    {
        readonly Dictionary<KeyChord, LogicalAction> _bindings = new Dictionary<KeyChord, LogicalAction>();

        public InputContext(string name) { Name = name; }

        public string Name { get; }
        public bool FallThrough { get; set; }

        // Binding a chord again replaces its earlier action.
        public void Bind(KeyChord chord, LogicalAction action) { _bindings[chord] = action; }
        public void Bind(int keyCode, LogicalAction action) { Bind(new KeyChord(keyCode), action); }
        public void Bind(UnityEngine.KeyCode keyCode, LogicalAction action) { Bind((int)keyCode, action); }
        public void BindShift(int keyCode, LogicalAction action) { Bind(new KeyChord(keyCode, shift: true), action); }
        public void BindShift(UnityEngine.KeyCode keyCode, LogicalAction action) { BindShift((int)keyCode, action); }

        public bool TryGetAction(KeyChord chord, out LogicalAction action) => _bindings.TryGetValue(chord, out action);
    }
}
