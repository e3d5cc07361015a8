/*
 * Makes the multiplayer plague editor speakable, preferring rows supplied by a shared windowless
 * data model and falling back to a menu read from the editor's public fields. Bind arms the
 * lobby-enter guard both immediately and from a deferred callback, fills the screen through
 * Rebuild, activates it, then speaks the model's brief if it has one; Unbind schedules the guard's
 * release and drops all references. Rebuild clears the items and calls TryBuildFromModel, and only
 * when that returns false does it add labels, slot tabs, grid entries, detail panels and the
 * accept button. Activating tabs, grid entries, model rows with a commit and detail confirm
 * buttons all call Rebuild afterwards, so the list follows the game's new selection.
 */
using System;
using System.Reflection;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Windowless;
using UnityEngine;
using Accessibility;

namespace PlagueIncAccess.Plugin.Binders
{
    // Bind for LobbyPlagueEditorUI — the multiplayer plague genotype editor.
    //
    // The editor has four slot tabs (disease + three genes), a grid of the items in the currently
    // selected slot, and disease/gene details for whatever's highlighted.
    //
    // This class renders from PlagueIncAccess.Windowless.WindowlessPlagueEditorScreen (the data
    // model). The hand-built _screen below runs only as a fallback when the model finds no rows.
    public sealed class PlagueEditorBinder : IScreenBinder
    {
        // The windowless data model — shared across all editor binder instances, re-Attach()ed on each Bind.
        private static readonly WindowlessPlagueEditorScreen EditorModel = new WindowlessPlagueEditorScreen();

        /// <summary>
        /// Emptied and refilled by every Rebuild; null after Unbind, which turns Rebuild into a
        /// no-op.
        /// </summary>
        private AccessibleScreen _screen;
        private MonoBehaviour _editor;
        /// <summary>
        /// Needed to attach the data model; while it is null TryBuildFromModel returns false.
        /// </summary>
        private AccessibilityCore _core;

        public string TargetTypeName => "LobbyPlagueEditorUI";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            // Both fields are set before Rebuild, because TryBuildFromModel and every fallback
            // helper read them.
            _core = core;
            _editor = gameScreen;

            // Entering this editor arms the lobby-selection guard, now and again next frame.
            try
            {
                // A null lobby object simply skips arming here; the deferred callback gets a
                // second chance.
                var enterLobbyGo = MpLobbyEnterGuard.ResolveLobbyGameObject();
                if (enterLobbyGo != null) MpLobbyEnterGuard.Arm(enterLobbyGo);

                // The lobby object is resolved again inside the callback rather than reusing
                // enterLobbyGo, so whatever the resolver returns at that later point is what gets
                // armed.
                AccessibilityMgr.RunAfterDelay(0f, () =>
                {
                    try
                    {
                        var lobbyGo = MpLobbyEnterGuard.ResolveLobbyGameObject();
                        if (lobbyGo != null) MpLobbyEnterGuard.Arm(lobbyGo);
                    }
                    catch (Exception e)
                    {
                        // This catch is separate because the callback runs after the outer try
                        // block has already finished.
                        AccessibilityUtils.LogFatalError(e);
                    }
                });
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }

            _screen = new AccessibleScreen("Plague Editor", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);

            // The items are built before the screen is activated, so it never becomes active while
            // empty.
            Rebuild();
            core.SetActiveScreen(_screen);

            // Opening brief on entry, spoken once if the model composes one.
            try
            {
                // Read after Rebuild, by which point TryBuildFromModel has attached and refreshed
                // the model even when the fallback menu was used; any exception is logged and
                // nothing is spoken.
                var entryBrief = EditorModel.Brief();
                if (!string.IsNullOrEmpty(entryBrief))
                    core.Output(entryBrief, PlagueIncAccess.Speech.SpeechPriority.UI);
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
        }

        public void Refresh() => Rebuild();

        public void Unbind()
        {
            // Pairs with the Arm calls made in Bind.
            MpLobbyEnterGuard.ScheduleRelease();

            _screen = null;
            _editor = null;
            _core = null;
        }

        // Builds the screen entirely from the data model. Returns false if the model has no rows
        // or fails — the caller then falls back to the hand-built menu.
        private bool TryBuildFromModel()
        {
            try
            {
                if (_core == null || _editor == null) return false;
                // Attach, SetEditor and Refresh run on every rebuild, so the shared model always
                // reflects the currently bound editor and its present state.
                EditorModel.Attach(_core);
                EditorModel.SetEditor(_editor);
                EditorModel.Refresh();
                // Nothing has been added yet at this point, so returning false leaves the screen
                // empty for the fallback menu.
                if (EditorModel.Count == 0) return false;

                foreach (var row in EditorModel.Rows)
                {
                    // Per-iteration copy captured by the closures below.
                    var captured = row;
                    // Rows with a commit become buttons and rows without one become static text;
                    // the action is passed as null and supplied through OnActivate instead.
                    _screen.AddItem(new AccessibleItem(
                        captured.Label,
                        captured.Commit != null ? ItemRole.Button : ItemRole.StaticText,
                        null)
                    {
                        Group = captured.Group,
                        DescriptionProvider = () => captured.Detail != null ? captured.Detail() : null,
                        OnActivate = () =>
                        {
                            // Rows without a commit do nothing on activation and do not trigger a
                            // rebuild.
                            if (captured.Commit == null) return;
                            captured.Commit();
                            // Rebuilding after the commit refreshes the model, so labels and
                            // details reflect the change that was just made.
                            Rebuild();
                        }
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                return false;
            }
        }

        private void Rebuild()
        {
            if (_screen == null || _editor == null) return;
            _screen.ClearItems();

            // A successful model build ends the method here, so none of the fallback items below
            // are mixed in with model rows.
            if (TryBuildFromModel()) return;

            // Title / progress labels
            AddLabelItem("Title", "titleLabel");
            // The fallback helpers look up public fields only; any that are missing just drop
            // their item.
            AddLabelItem("Unlocks", "unlockedLabel");
            AddLabelItem("Unlock progress", "unlockedPerLabel");

            // Slot tabs
            _screen.AddItem(new AccessibleItem("Slots", ItemRole.GroupHeader));
            AddMenuTab("Disease", "menuDiseaseItem");
            AddMenuTab("Gene 1", "menuGene1Item");
            AddMenuTab("Gene 2", "menuGene2Item");
            AddMenuTab("Gene 3", "menuGene3Item");

            // Grid entries
            _screen.AddItem(new AccessibleItem("Available options", ItemRole.GroupHeader));
            // The count covers only the entries actually added, which decides whether the
            // empty-tab notice is shown.
            int gridCount = EnumerateGrid();
            if (gridCount == 0)
                _screen.AddItem(new AccessibleItem("No options on this tab.", ItemRole.StaticText));

            // Details
            EnumerateDetails("diseaseDetailsUI", "Selected disease");
            EnumerateDetails("geneDetailsUI", "Selected gene");

            // Accept button
            AddRootButton("Accept changes", "acceptChangesBtn");
        }

        private void AddLabelItem(string display, string fieldName)
        {
            FieldInfo f = _editor.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public);
            if (f == null) return;
            _screen.AddItem(new AccessibleItem(display, ItemRole.StaticText)
            {
                ValueProvider = () =>
                {
                    try
                    {
                        var v = f.GetValue(_editor) as Component;
                        return v?.GetType().GetProperty("text")?.GetValue(v, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            });
        }

        private void AddMenuTab(string label, string fieldName)
        {
            FieldInfo f = _editor.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public);
            // A missing field or a non-Component value drops the tab entirely.
            Component menuItem = f?.GetValue(_editor) as Component;
            if (menuItem == null) return;

            // The menu item's toggle gives "selected"; its name label gives the slot's current value.
            var mainTgl = GetMember(menuItem, "mainTgl") as Component;
            // Either member may be null; activation and the spoken value both handle that case.
            var liveLbl = GetMember(menuItem, "nameLbl") as Component;

            var item = new AccessibleItem(label, ItemRole.Tab, () =>
            {
                if (mainTgl != null)
                {
                    try
                    {
                        // When the tab has a toggle, it is selected by setting the toggle's value
                        // to true rather than clicking, and a click is used only when there is no
                        // toggle.
                        var prop = mainTgl.GetType().GetProperty("value");
                        prop?.SetValue(mainTgl, true, null);
                    }
                    catch { }
                }
                else
                {
                    NguiClick.Click(menuItem);
                }
                // Rebuilt because the grid shows the items of whichever slot is selected.
                Rebuild();
            })
            {
                ValueProvider = () =>
                {
                    string selectedSuffix = null;
                    try
                    {
                        // With no toggle, or with the value false, no suffix is added.
                        object v = mainTgl?.GetType().GetProperty("value")?.GetValue(mainTgl, null);
                        if (v is bool b && b) selectedSuffix = "selected";
                    }
                    catch { }
                    string liveName = null;
                    try
                    {
                        // A missing label yields an empty string rather than null.
                        liveName = liveLbl?.GetType().GetProperty("text")?.GetValue(liveLbl, null) as string ?? "";
                    }
                    catch { liveName = ""; }

                    // A selected tab showing "Gene A" reads "selected, Gene A", an unselected one
                    // reads "Gene A", and a selected tab with an empty name reads just "selected".
                    if (!string.IsNullOrEmpty(selectedSuffix) && !string.IsNullOrEmpty(liveName))
                        return selectedSuffix + ", " + liveName;
                    return selectedSuffix ?? liveName;
                }
            };
            _screen.AddItem(item);
        }

        // Enumerates each active child of the editor's itemGrid as an announceable item. Click forwards
        // via NguiClick.
        private int EnumerateGrid()
        {
            FieldInfo f = _editor.GetType().GetField("itemGrid",
                BindingFlags.Instance | BindingFlags.Public);
            Component grid = f?.GetValue(_editor) as Component;
            if (grid == null) return 0;
            int count = 0;
            // Iterating a Transform visits direct children only, so entries nested deeper in the
            // grid are not listed.
            foreach (Transform child in grid.transform)
            {
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                // Concrete type varies by slot — disease items vs gene items.
                var baseItem = child.GetComponent("LobbyPlagueEditorBaseItem")
                            ?? child.GetComponent("LobbyPlagueEditorDiseaseItem")
                            ?? child.GetComponent("LobbyPlagueEditorGeneItem");
                // Children carrying none of the three component types are skipped and not counted.
                if (baseItem == null) continue;
                // Falls back to the child's GameObject name when the name label is missing or
                // null.
                string name = ReadLabel(baseItem, "nameLbl") ?? child.name;
                var coreBtn = GetMember(baseItem, "coreBtn") as Component;
                var item = new AccessibleItem(name, ItemRole.Button, () =>
                {
                    // Clicks the inner core button when there is one, otherwise the item component
                    // itself, then rebuilds so selection and details update.
                    if (coreBtn != null) NguiClick.Click(coreBtn);
                    else NguiClick.Click(baseItem);
                    Rebuild();
                })
                {
                    ValueProvider = () =>
                    {
                        try
                        {
                            // The property is looked up on the runtime type; if it is missing or
                            // false, nothing is spoken as a value.
                            PropertyInfo p = baseItem.GetType().GetProperty("isSelected");
                            object v = p?.GetValue(baseItem, null);
                            if (v is bool b && b) return "selected";
                        }
                        catch { }
                        return null;
                    }
                };
                _screen.AddItem(item);
                count++;
            }
            return count;
        }

        // Read the disease/gene details if they are currently active: title, description and unlock
        // labels, plus the details panel's confirm button when it is shown.
        private void EnumerateDetails(string fieldName, string headerLabel)
        {
            FieldInfo f = _editor.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public);
            Component details = f?.GetValue(_editor) as Component;
            if (details == null) return;
            // An inactive panel adds nothing, not even its group header.
            if (!details.gameObject.activeInHierarchy) return;

            _screen.AddItem(new AccessibleItem(headerLabel, ItemRole.GroupHeader));

            AddSubLabel(details, "Name", "titleLbl");
            AddSubLabel(details, "Description", "descriptionLbl");
            AddSubLabel(details, "Unlock", "unlockLbl");

            FieldInfo btnF = details.GetType().GetField("confirmBtn",
                BindingFlags.Instance | BindingFlags.Public);
            Component confirmBtn = btnF?.GetValue(details) as Component;
            // The confirm button is offered only if it is active at build time; later changes show
            // up after the next Rebuild.
            if (confirmBtn != null && confirmBtn.gameObject.activeInHierarchy)
            {
                // Uses the panel's own button caption when it is readable, otherwise "Confirm".
                string label = ReadLabel(details, "confirmBtnLbl") ?? "Confirm";
                _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () =>
                {
                    NguiClick.Click(confirmBtn);
                    Rebuild();
                }));
            }
        }

        private void AddSubLabel(Component owner, string display, string fieldName)
        {
            FieldInfo f = owner.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public);
            if (f == null) return;
            _screen.AddItem(new AccessibleItem(display, ItemRole.StaticText)
            {
                ValueProvider = () =>
                {
                    try
                    {
                        var v = f.GetValue(owner) as Component;
                        return v?.GetType().GetProperty("text")?.GetValue(v, null) as string ?? "";
                    }
                    catch { return ""; }
                }
            });
        }

        // Wraps a root-level button field of the editor.
        private void AddRootButton(string label, string fieldName)
        {
            FieldInfo f = _editor.GetType().GetField(fieldName,
                BindingFlags.Instance | BindingFlags.Public);
            Component btn = f?.GetValue(_editor) as Component;
            // The accept button is left out when the field is missing or not a Component.
            if (btn == null) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () => NguiClick.Click(btn)));
        }

        // ----- reflection helpers ---------------------------------------
        private static object GetMember(object owner, string name)
        {
            // Fields are checked before properties, and public and non-public members are both
            // searched; a field that exists but holds null returns null without falling through to
            // a property.
            if (owner == null) return null;
            try
            {
                FieldInfo f = owner.GetType().GetField(name,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f.GetValue(owner);
                PropertyInfo p = owner.GetType().GetProperty(name,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // Any reflection exception, or a name matching neither a field nor a property,
                // ends in null.
                if (p != null) return p.GetValue(owner, null);
            }
            catch { }
            return null;
        }

        private static string ReadLabel(object obj, string fieldName)
        {
            // Because this goes through GetMember, the label can be a property or a non-public
            // member, which the fallback helpers' public-field lookups do not allow.
            Component c = GetMember(obj, fieldName) as Component;
            if (c == null) return null;
            try
            {
                var prop = c.GetType().GetProperty("text");
                // A missing text property or a non-string value returns null, so callers fall back
                // to another name.
                return prop?.GetValue(c, null) as string;
            }
            catch { return null; }
        }
    }
}
