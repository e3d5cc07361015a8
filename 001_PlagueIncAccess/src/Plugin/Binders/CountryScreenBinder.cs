/*
 * Exposes the country stats panel as a list of readouts, government actions and buttons. Bind
 * first tries the windowless country panel model, fed from the panel's Country property. If the
 * model gives no rows, a hand-built set of stat readouts is added instead. The multiplayer screen
 * type adds gated per-player readouts, and the zombie and cure readouts, the active government
 * action children and the navigation buttons are added in every case. Stat values come from
 * reflection providers called at read time, so Refresh does nothing and items report current label
 * text; Unbind only drops references.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binder for the CCountryScreen, a HUD readout showing the currently
    /// selected country's stats. Surfaces stat labels via property
    /// readouts and government actions as a list.
    /// </summary>
    public sealed class CountryScreenBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CCountryScreen"; } }

        private AccessibleScreen _screen;
        private MonoBehaviour _target;

        // Preferred path: the windowless country panel model renders this
        // sub-panel from a Country object.
        private static readonly WindowlessCountryPanelScreen PanelModel = new WindowlessCountryPanelScreen();

        /// <summary>
        /// Returns false, so that Bind falls back to the hand-built readouts, when there is no
        /// target, the public Country property is missing or null, the model has no rows, or
        /// anything throws (that is logged). Rows are added as static text whose detail is fetched
        /// when read.
        /// </summary>
        private bool TryBuildCountryLayers(AccessibilityCore core)
        {
            try
            {
                if (_target == null) return false;
                object country = _target.GetType().GetProperty("Country",
                    BindingFlags.Public | BindingFlags.Instance)?.GetValue(_target, null);
                if (country == null) return false;

                PanelModel.Country = country;
                PanelModel.Attach(core);
                PanelModel.Refresh();
                // Nothing has been added to the screen yet at this point, so on false the fallback
                // starts from an empty list.
                if (PanelModel.Count == 0) return false;

                foreach (ModelRow row in PanelModel.Rows)
                {
                    ModelRow captured = row;
                    _screen.AddItem(new AccessibleItem(
                        captured.Label,
                        ItemRole.StaticText)
                    {
                        DescriptionProvider = () => captured.Detail?.Invoke()
                    });
                }
                return true;
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); return false; }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _target = gameScreen;
            _screen = new AccessibleScreen("Country Panel", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, allowTabCycle: false, hasSlider: false);

            Type t = gameScreen.GetType();

            // The field is looked up once, when the provider is made; the returned function reads
            // the component's current "text" on every call. A missing field, a null component, no
            // text property or any exception gives an empty string. Only public instance fields
            // are found.
            Func<string, Func<string>> labelText = (string fieldName) =>
            {
                FieldInfo field = t.GetField(fieldName,
                    BindingFlags.Instance | BindingFlags.Public);
                return () =>
                {
                    try
                    {
                        object comp = field != null ? field.GetValue(_target) : null;
                        if (comp == null) return string.Empty;
                        PropertyInfo txt = comp.GetType().GetProperty("text");
                        return (txt != null ? txt.GetValue(comp, null) : null) as string ?? string.Empty;
                    }
                    catch { return string.Empty; }
                };
            };

            // The button component is read once, at bind time; when the field is missing or null,
            // no item is added, so buttons that a screen variant lacks just don't appear.
            Action<string, string> addButton = (string label, string fieldName) =>
            {
                FieldInfo field = t.GetField(fieldName,
                    BindingFlags.Instance | BindingFlags.Public);
                object btn = field != null ? field.GetValue(_target) : null;
                if (btn == null) return;
                _screen.AddItem(new AccessibleItem(label, ItemRole.Button,
                    () => NguiClick.Click(btn)));
            };

            // Layered path: when this panel is showing a Country, we render
            // the panel model's rows. The hand-coded stat-label list below
            // is the fallback path.
            bool panelEngaged = TryBuildCountryLayers(core);
            if (!panelEngaged)
            {
                // The description is built at read time: each non-empty stat adds "Label: value"
                // joined by ". ". For example, Population "7.8B" and Dead "0", with the other
                // stats empty, give "Population: 7.8B. Dead: 0".
                _screen.AddItem(new AccessibleItem("Country", ItemRole.StaticText)
                {
                    ValueProvider = labelText("TitleText"),
                    DescriptionProvider = () =>
                    {
                        var sb = new System.Text.StringBuilder();
                        Action<string, string> add = (label, fieldName) =>
                        {
                            string v = labelText(fieldName)();
                            if (string.IsNullOrEmpty(v)) return;
                            if (sb.Length > 0) sb.Append(". ");
                            sb.Append(label);
                            sb.Append(": ");
                            sb.Append(v);
                        };
                        add("Population", "chartPopulation");
                        add("Healthy", "statsHealthyValue");
                        add("Infected", "statsInfectedValue");
                        add("Dead", "statsDeadValue");
                        add("Cure funding", "cureFunding");
                        add("Cure rank", "cureRank");
                        return sb.ToString();
                    }
                });
                _screen.AddItem(new AccessibleItem("Tag", ItemRole.StaticText)
                {
                    ValueProvider = labelText("TagText")
                });
                _screen.AddItem(new AccessibleItem("Population", ItemRole.StaticText)
                {
                    ValueProvider = labelText("chartPopulation")
                });
                _screen.AddItem(new AccessibleItem("Healthy", ItemRole.StaticText)
                {
                    ValueProvider = labelText("statsHealthyValue")
                });
                _screen.AddItem(new AccessibleItem("Infected", ItemRole.StaticText)
                {
                    ValueProvider = labelText("statsInfectedValue")
                });
                _screen.AddItem(new AccessibleItem("Dead", ItemRole.StaticText)
                {
                    ValueProvider = labelText("statsDeadValue")
                });
            }

            // MP-only fields: on the multiplayer screen, surface the
            // per-player infected/dead counts, each shown only while its
            // gate GameObject is active.
            if (((MemberInfo)t).Name == "CCountryScreenMP")
            {
                // Each multiplayer readout is empty unless its gate object exists and is active in
                // the hierarchy.
                _screen.AddItem(new AccessibleItem("Your infected", ItemRole.StaticText)
                {
                    ValueProvider = GatedLabel("statsDefaultObj", "statsInfectedValueP1")
                });
                _screen.AddItem(new AccessibleItem("Your dead", ItemRole.StaticText)
                {
                    ValueProvider = GatedLabel("statsDefaultObj", "statsDeadValueP1")
                });
                _screen.AddItem(new AccessibleItem("Opponent infected", ItemRole.StaticText)
                {
                    ValueProvider = GatedLabel("statsDefaultObj", "statsInfectedValueP2")
                });
                _screen.AddItem(new AccessibleItem("Opponent dead", ItemRole.StaticText)
                {
                    ValueProvider = GatedLabel("statsDefaultObj", "statsDeadValueP2")
                });
                // These two are gated on statsUnkownObj, spelled as the game field is.
                _screen.AddItem(new AccessibleItem("No intel. Healthy or opponent infected", ItemRole.StaticText)
                {
                    ValueProvider = GatedLabel("statsUnkownObj", "statsUnknown")
                });
                _screen.AddItem(new AccessibleItem("No intel. Total dead", ItemRole.StaticText)
                {
                    ValueProvider = GatedLabel("statsUnkownObj", "statsUnknownDead")
                });
            }

            // Zombie stat is hidden while the statsZombieObject GameObject
            // exists but is inactive.
            _screen.AddItem(new AccessibleItem("Zombie", ItemRole.StaticText)
            {
                ValueProvider = ZombieStatProvider()
            });

            _screen.AddItem(new AccessibleItem("Cure funding", ItemRole.StaticText)
            {
                ValueProvider = labelText("cureFunding")
            });
            _screen.AddItem(new AccessibleItem("Cure rank", ItemRole.StaticText)
            {
                ValueProvider = labelText("cureRank")
            });

            // The action children are read once, at bind time; since Refresh does nothing,
            // children that change later are not picked up until the next bind.
            FieldInfo actionsField = t.GetField("actionsParent",
                BindingFlags.Instance | BindingFlags.Public);
            GameObject actionsParent = actionsField != null
                ? actionsField.GetValue(_target) as GameObject
                : null;
            if (actionsParent != null)
            {
                _screen.AddItem(new AccessibleItem("Government Actions", ItemRole.GroupHeader));
                int childCount = actionsParent.transform.childCount;
                for (int i = 0; i < childCount; i++)
                {
                    Transform child = actionsParent.transform.GetChild(i);
                    if (child == null) continue;
                    // activeSelf tests only the child's own flag, not whether its parents are
                    // active.
                    if (!child.gameObject.activeSelf) continue;
                    // Uses the first non-empty UILabel text found under the child, or the child's
                    // GameObject name when there is none.
                    string text = ExtractFirstUILabel(child) ?? child.name;
                    _screen.AddItem(new AccessibleItem(text, ItemRole.ListItem));
                }
            }

            addButton("Previous country", "buttonCountryPrev");
            addButton("Next country", "buttonCountryNext");
            addButton("View graph", "buttonGraph");
            addButton("View cure graph", "buttonCureGraph");
            addButton("Back to map", "buttonMap");

            core.SetActiveScreen(_screen);
        }

        public void Unbind()
        {
            // Providers read _target through this instance, so after Unbind their GetValue on a
            // null target throws inside their try and they return empty text.
            _screen = null;
            _target = null;
        }

        /// <summary>
        /// Values are read on demand through the providers, so the item list is never rebuilt here.
        /// </summary>
        public void Refresh() { }

        /// <summary>
        /// Returns a label provider that reads the named <c>UILabel.text</c>
        /// only when the sibling <c>gateFieldName</c> GameObject is currently
        /// active. Used to expose MP-only fields (statsInfectedValueP1, etc.).
        /// </summary>
        private Func<string> GatedLabel(string gateFieldName, string labelFieldName)
        {
            Type t = _target.GetType();
            FieldInfo gateField = t.GetField(gateFieldName,
                BindingFlags.Instance | BindingFlags.Public);
            FieldInfo labelField = t.GetField(labelFieldName,
                BindingFlags.Instance | BindingFlags.Public);

            return () =>
            {
                try
                {
                    GameObject gate = gateField != null ? gateField.GetValue(_target) as GameObject : null;
                    // A missing gate counts as hidden here, unlike in ZombieStatProvider, where a
                    // missing object leaves the stat shown.
                    if (gate == null || !gate.activeInHierarchy) return string.Empty;
                    object comp = labelField != null ? labelField.GetValue(_target) : null;
                    PropertyInfo txt = comp != null ? comp.GetType().GetProperty("text") : null;
                    return (txt != null ? txt.GetValue(comp, null) : null) as string ?? string.Empty;
                }
                catch { return string.Empty; }
            };
        }

        /// <summary>
        /// Returns a label provider for the Zombie stat: empty while the
        /// <c>statsZombieObject</c> GameObject exists but is inactive.
        /// </summary>
        private Func<string> ZombieStatProvider()
        {
            Type t = _target.GetType();
            FieldInfo objField = t.GetField("statsZombieObject",
                BindingFlags.Instance | BindingFlags.Public);
            FieldInfo labelField = t.GetField("statsZombieValue",
                BindingFlags.Instance | BindingFlags.Public);

            return () =>
            {
                try
                {
                    GameObject zombieObj = objField != null ? objField.GetValue(_target) as GameObject : null;
                    if (zombieObj != null && !zombieObj.activeInHierarchy) return string.Empty;
                    object comp = labelField != null ? labelField.GetValue(_target) : null;
                    PropertyInfo txt = comp != null ? comp.GetType().GetProperty("text") : null;
                    return (txt != null ? txt.GetValue(comp, null) : null) as string ?? string.Empty;
                }
                catch { return string.Empty; }
            };
        }

        /// <summary>
        /// Searches root and all of its descendants, inactive ones included, with an explicit
        /// stack, and returns the first non-empty text of a component whose type is named UILabel.
        /// It returns null if none is found.
        /// </summary>
        private static string ExtractFirstUILabel(Transform root)
        {
            var stack = new Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                Component[] comps = t.GetComponents<Component>();
                foreach (Component c in comps)
                {
                    if (c == null) continue;
                    // Matches by type name only, so any type named UILabel qualifies whatever its
                    // namespace.
                    if (((MemberInfo)c.GetType()).Name != "UILabel") continue;
                    try
                    {
                        PropertyInfo p = c.GetType().GetProperty("text");
                        string val = p != null ? p.GetValue(c, null) as string : null;
                        if (!string.IsNullOrEmpty(val)) return val;
                    }
                    catch { }
                }
                // Children are pushed in index order and popped in reverse, so with children A
                // then B, B's subtree is searched before A's.
                for (int i = 0; i < t.childCount; i++) stack.Push(t.GetChild(i));
            }
            return null;
        }
    }
}
