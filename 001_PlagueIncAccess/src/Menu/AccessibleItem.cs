namespace PlagueIncAccess.Menu
{
    using System;
    using System.Text;
    using PlagueIncAccess.Input;

    public class AccessibleItem
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public Func<string> ValueProvider { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Lazy selection-state provider. When non-null, evaluated on every
        /// speak rather than latched at item creation, for controls whose
        /// state can flip after the item has been added.
        /// </summary>
        public Func<bool> IsSelectedProvider { get; set; }

        public bool CurrentSelected
        {
            get
            {
                if (IsSelectedProvider == null) return IsSelected;
                // A provider that throws falls back to the latched IsSelected value.
                try { return IsSelectedProvider(); }
                catch { return IsSelected; }
            }
        }

        /// <summary>
        /// Optional descriptive text shown alongside label+value+type.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Lazy-evaluated equivalent of <see cref="Description"/>, for
        /// descriptions that can grow stale after the item is created.
        /// </summary>
        public Func<string> DescriptionProvider { get; set; }

        public string CurrentDescription
        {
            get
            {
                if (DescriptionProvider == null) return Description;
                // Unlike the Description fallback, a provider result of null becomes an empty
                // string.
                try { return DescriptionProvider() ?? string.Empty; }
                catch { return Description ?? string.Empty; }
            }
        }

        /// <summary>
        /// Optional group tag. Screens that set this render AccessibleItems
        /// between group headers.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Text whose first letter is the type-ahead jump target. Falls back
        /// to <c>Label</c> when not set.
        /// </summary>
        public string TypeAheadText { get; set; }

        /// <summary>
        /// Resolves the type-ahead letter for this item. Subclasses can
        /// override to provide richer state-driven access keys.
        /// </summary>
        public virtual char TypeAheadChar
        {
            get
            {
                var source = string.IsNullOrEmpty(TypeAheadText) ? Label : TypeAheadText;
                // Returns '\0' when neither text is set, so the item matches no typed letter.
                return string.IsNullOrEmpty(source)
                    ? '\0'
                    : char.ToLowerInvariant(source[0]);
            }
        }

        // Action to run when the user presses Enter while this item is focused.
        public Action OnActivate { get; set; }

        // Action to run when the user presses Left or Right while this item is
        // focused. Used for sliders / steppers / number pickers.
        public Action OnLeft { get; set; }
        public Action OnRight { get; set; }

        // Invoked when the item gains focus. null for items where focus has
        // no side effects.
        public Action OnFocus { get; set; }

        public ItemRole Role { get; set; } = ItemRole.Button;

        // Blank ctor for the object-initialiser style
        // (new AccessibleItem { Label = ..., OnActivate = ... }).
        public AccessibleItem() { }

        public AccessibleItem(
            string label,
            ItemRole role = ItemRole.Button,
            Action onActivate = null)
        {
            Label = label;
            Role = role;
            OnActivate = onActivate;
        }

        public string CurrentValue =>
            ValueProvider != null ? SafeProvide() : Value;

        public virtual string ToSpeech()
        {
            return ToSpeech(verbose: false);
        }

        // verbose mode emits "name, value, role, [disabled|selected]".
        // Non-verbose speaks the role only for the roles picked by
        // RoleIsSpokenLean so the sentence stays short.
        public virtual string ToSpeech(bool verbose)
        {
            var sb = new StringBuilder();
            sb.Append(Label ?? string.Empty);

            // Evaluated again on each call. A throwing provider is spoken as if it had no value.
            var val = ValueProvider != null ? SafeProvide() : Value;
            if (!string.IsNullOrEmpty(val))
            {
                sb.Append(", ");
                sb.Append(val);
            }

            // Always speak the role when verbose; otherwise only for the
            // roles that are spoken in lean mode.
            var roleSpoken = verbose || RoleIsSpokenLean(Role);
            if (roleSpoken)
            {
                sb.Append(", ");
                sb.Append(RoleWord(Role));
            }

            // Disabled takes precedence, and a disabled item is never announced as selected.
            if (IsDisabled)
            {
                sb.Append(", disabled");
            }
            else if (CurrentSelected)
            {
                sb.Append(", selected");
            }

            return sb.ToString();
        }

        private static bool RoleIsSpokenLean(ItemRole r)
        {
            return r == ItemRole.Toggle
                || r == ItemRole.Tab
                || r == ItemRole.Slider
                || r == ItemRole.TextInput;
        }

        private string SafeProvide()
        {
            try { return ValueProvider?.Invoke() ?? string.Empty; }
            catch { return string.Empty; }
        }

        public static string RoleWord(ItemRole r)
        {
            switch (r)
            {
                case ItemRole.Button:     return "button";
                case ItemRole.Toggle:     return "toggle";
                case ItemRole.Tab:        return "tab";
                case ItemRole.ListItem:   return "item";
                case ItemRole.GroupHeader: return "group";
                case ItemRole.Slider:     return "slider";
                case ItemRole.TextInput:  return "edit";
                case ItemRole.StaticText: return "text";
                case ItemRole.Link:       return "link";
                default:                  return "item";
            }
        }
    }
}
