/// <summary>
/// Binder for CGSGeneSubScreen.
///
/// CGSGeneSubScreen holds <c>UnlockedGenes</c> (the list the player may pick from) and
/// <c>SelectedGenes</c> (the dictionary from gene category to the gene the player
/// has committed). The accessible screen presents one row per unlocked gene, with the
/// currently-selected gene for each category exposed as selected. <c>ChooseGene(gene)</c>
/// and <c>ClearGene(cat)</c> on the screen are the reflected mutators.
///
/// CGSGeneSubScreen has no Continue method of its own. We synthesise a Continue row
/// that calls OnClickNext on the host setup screen.
/// </summary>

using System;
using System.Collections;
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
    /// Builds the accessible "Genes" list for the game-setup gene step and keeps it tied to the
    /// game's live gene state. Bind finds the host screen through GsContinue, sets up keys and the
    /// back action, detaches four game input actions through a guard, and then builds the rows.
    /// Rows come from the shared windowless model first; if the model yields nothing, the binder
    /// reads UnlockedGenes and SelectedGenes by reflection instead. A Continue row is added last
    /// when the host has OnClickNext, and then the screen is activated and announced. Row
    /// activation, CountPicked and every "N of M" message read the host kept in _cgsScreen and the
    /// category total that the last build computed. Unbind restores the detached inputs and clears
    /// all state.
    /// </summary>
    public sealed class GeneScreenBinder : IScreenBinder
    {
        // Windowless data layer. It presents the screen's own SelectedGenes
        // dictionary, so picks committed elsewhere show here.
        private static readonly WindowlessGeneScreen Model = new WindowlessGeneScreen();

        /// <summary>
        /// The list is created once per Bind and is null after Unbind.
        /// </summary>
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;
        /// <summary>
        /// This is the host resolved from the sub-screen's gameSetupScreen or cgsScreen field. The
        /// fallback reads, ChooseGene, ClearGene and CountPicked all reflect against it, and when
        /// it is null those calls degrade to messages or a count of zero.
        /// </summary>
        private MonoBehaviour _cgsScreen;
        /// <summary>
        /// Holds the input actions detached in Bind until Unbind calls Restore on it.
        /// </summary>
        private CActionMgrGuard _guard;
        private AccessibilityCore _core;
        /// <summary>
        /// The number of distinct categories found by the last build, used as the "of M" in every
        /// spoken count. It is 0 before any build and after Unbind.
        /// </summary>
        private int _totalCategories;

        public string TargetTypeName => "CGSGeneSubScreen";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _cgsScreen = ResolveCgsScreen(gameScreen);

            _screen = new AccessibleScreen("Genes", core.Speech, core.Input);
            // The default key map is applied with Escape as back, and the next line then replaces
            // BackAction with the host's previous or back method. BackAction is null when no host
            // or method resolves.
            DefaultKeyMap.Apply(_screen, gameScreen, listNav: true, escapeBack: true);
            _screen.BackAction = GsBack.ResolveBack(gameScreen);

            try
            {
                // The guard is assigned before Detach runs, so Unbind still restores it even if
                // Detach throws part way through. A failure here is only logged and binding goes
                // on.
                _guard = new CActionMgrGuard();
                _guard.Detach(new[]
                {
                    "INPUT_ACCEPT",
                    "INPUT_GOBACK",
                    "INPUT_CONTINUE",
                    "INPUT_EXIT",
                });
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }

            // Rows are built before the Continue row is added, so Continue always sits after every
            // gene row.
            BuildItems();

            // This is null when there is no host or the host has no public OnClickNext, and in
            // that case no Continue row is added.
            var cont = GsContinue.ResolveContinue(_gameScreen);
            if (cont != null)
            {
                _screen.AddItem(new AccessibleItem(
                    label: "Continue",
                    role: ItemRole.Button,
                    onActivate: cont)
                {
                    ValueProvider = () =>
                    {
                        // Read on each request, so the value follows the live SelectedGenes count.
                        // For example, 2 entries with 6 categories gives "2 of 6 categories
                        // chosen".
                        var n = CountPicked();
                        return n + " of " + _totalCategories + " categories chosen";
                    },
                });
            }

            // The screen is made active before the summary is spoken. The summary uses the
            // singular "category" only when the total is exactly 1.
            core.SetActiveScreen(_screen);
            var picked = CountPicked();
            core.Output(
                "Genes screen. " + picked + " of " + _totalCategories +
                " gene " + (_totalCategories == 1 ? "category" : "categories") + " chosen. " +
                "You can pick ONE gene per category — DNA, Mutation, Travel, Evolution, Environment, " +
                "Outbreak. Enter picks a gene; Enter again on a picked gene un-picks it. " +
                "Tab cycles categories. Continue advances even if not all categories are filled.",
                SpeechPriority.UI, null, false);
        }

        /// <summary>
        /// Rows are built once per Bind. Selection state stays current through the providers, which
        /// read the game's dictionary on demand.
        /// </summary>
        public void Refresh() { }

        public void Unbind()
        {
            // A failing Restore is swallowed so the remaining fields are still cleared.
            try { _guard?.Restore(); } catch { }
            _guard = null;
            _screen = null;
            _gameScreen = null;
            _cgsScreen = null;
            _core = null;
            _totalCategories = 0;
        }

        /// <summary>
        /// Model-driven screen: one row per gene from the windowless model;
        /// activating a row runs the model's commit for it. Returns FALSE when
        /// the model found nothing to show, so the screen falls back to the
        /// reflection walk.
        /// </summary>
        private bool TryBuildFromData()
        {
            // Model is static and shared by every binder instance, so Host is reassigned and
            // Attach and Refresh are rerun on each Bind before its rows are read.
            try
            {
                // When no host resolves, the sub-screen itself is handed to the model.
                Model.Host = _cgsScreen ?? _gameScreen;
                Model.Attach(_core);
                Model.Refresh();
                // An empty model returns false before any row is added, which leaves the list
                // empty for the reflection fallback.
                if (Model.Count == 0) return false;

                // The model's rows carry the category in their Group; the
                // total is the distinct-category count, as the Continue row
                // reads it.
                var categories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var modelRow in Model.Rows)
                {
                    var row = modelRow;
                    // Groups are compared ignoring case, so "Travel" and "travel" count as one
                    // category. Rows without a group add nothing to the total.
                    if (!string.IsNullOrEmpty(row.Group)) categories.Add(row.Group);
                    _screen.AddItem(new AccessibleItem(
                        label: row.Label,
                        role: ItemRole.Button,
                        onActivate: null)
                    {
                        Group = row.Group,
                        DescriptionProvider = () => row.Detail != null ? row.Detail() : null,
                        OnActivate = () => { if (row.Commit != null) row.Commit(); },
                    });
                }
                // The total is the distinct-group count, for example 18 rows in 6 groups gives 6.
                _totalCategories = categories.Count;
                return true;
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                return false;
            }
        }

        /// <summary>
        /// Clears the list, then tries the model and falls back to reflection only when the model
        /// reports no rows or fails.
        /// </summary>
        private void BuildItems()
        {
            _screen.ClearItems();

            if (TryBuildFromData()) return;

            // With no host there is nothing to reflect on, so a single static line is shown and
            // _totalCategories is left as it was.
            if (_cgsScreen == null)
            {
                _screen.AddItem(new AccessibleItem(
                    label: "Gene screen unavailable.",
                    role: ItemRole.StaticText,
                    onActivate: null));
                return;
            }

            // Read UnlockedGenes, the candidate set.
            var unlockedProp = _cgsScreen.GetType()
                .GetProperty("UnlockedGenes", BindingFlags.Instance | BindingFlags.Public);
            var unlockedObj = unlockedProp?.GetValue(_cgsScreen, null);

            // A missing property, a null value, a value that is not an IList and an empty list all
            // end in the same "No genes available" row with a total of 0.
            var unlocked = unlockedObj as IList;
            if (unlocked == null || unlocked.Count == 0)
            {
                _screen.AddItem(new AccessibleItem(
                    label: "No genes available.",
                    role: ItemRole.StaticText,
                    onActivate: null));
                _totalCategories = 0;
                return;
            }

            // Read SelectedGenes, the currently-committed category-to-gene dictionary.
            var selectedProp = _cgsScreen.GetType()
                .GetProperty("SelectedGenes", BindingFlags.Instance | BindingFlags.Public);
            var selectedObj = selectedProp?.GetValue(_cgsScreen, null);
            // selDict may be null. Then every row is built unselected and its providers return
            // false or null.
            var selDict = selectedObj as IDictionary;

            // Track distinct categories so the Continue row can show
            // "N of M categories chosen" rather than just a tick/no-tick state.
            var categorySeen = new HashSet<object>();

            // Build a sorted list of (categoryLabel, geneName, geneDescription, isSelected, gene, categoryEnum).
            var rows = new List<(string cat, string name, string desc, bool selected, object gene, object category)>();
            foreach (var geneObj in unlocked)
            {
                // Null entries are skipped and do not count toward the category total.
                if (geneObj == null) continue;
                var gt = geneObj.GetType();
                // Loc passes null through, so a missing geneName becomes "Gene" and a missing
                // geneDescription becomes "". An untranslated key is kept as the raw key.
                var name = Loc(gt.GetField("geneName", BindingFlags.Instance | BindingFlags.Public)
                    ?.GetValue(geneObj) as string) ?? "Gene";
                var desc = Loc(gt.GetField("geneDescription", BindingFlags.Instance | BindingFlags.Public)
                    ?.GetValue(geneObj) as string) ?? "";
                var catEnum = gt.GetField("geneCategory", BindingFlags.Instance | BindingFlags.Public)
                    ?.GetValue(geneObj);
                var catLabel = HumaniseCategory(catEnum);

                // Boxed enum values are compared by value in the HashSet, so genes that share a
                // category count once. Genes with no category field are not counted.
                if (catEnum != null) categorySeen.Add(catEnum);

                bool sel = false;
                if (selDict != null && catEnum != null)
                {
                    try
                    {
                        // A gene counts as selected only when the dictionary holds the very same
                        // object for its category, because == on object compares references.
                        if (selDict.Contains(catEnum))
                        {
                            var picked = selDict[catEnum];
                            sel = picked == geneObj;
                        }
                    }
                    catch { }
                }

                rows.Add((catLabel, name, desc, sel, geneObj, catEnum));
            }

            // For example, 12 unlocked genes across 6 enum values gives a total of 6.
            _totalCategories = categorySeen.Count;

            // Rows are ordered by category label and then by gene name, both ignoring case, so all
            // genes of one category sit together and "Base color" comes before "Eye color".
            rows.Sort((a, b) =>
            {
                int c = string.Compare(a.cat, b.cat, StringComparison.OrdinalIgnoreCase);
                if (c != 0) return c;
                return string.Compare(a.name, b.name, StringComparison.OrdinalIgnoreCase);
            });

            // The providers below read this dictionary instance, the one read at build time, on
            // every request.
            var selectedRef = selDict;
            foreach (var r in rows)
            {
                // Per-row copies keep each closure bound to its own gene and category.
                var captured = r.gene;
                var capturedCat = r.category;
                var capturedName = r.name;
                var capturedCatLabel = r.cat;

                // Group becomes the category label plus " genes", for example "Base color genes".
                var item = new AccessibleItem(
                    label: r.name,
                    role: ItemRole.ListItem,
                    onActivate: () => ToggleChooseGene(captured, capturedCat, capturedName, capturedCatLabel))
                {
                    Group = r.cat + " genes",
                    Description = r.desc,
                    IsSelectedProvider = () =>
                    {
                        // Live read against the screen's SelectedGenes
                        // dictionary so picks made outside this binder
                        // (game's own selection logic) show up too.
                        try
                        {
                            // Returns false when there is no dictionary, the row has no category,
                            // or the category has no pick. Otherwise it returns true only for the
                            // identical gene object.
                            if (selectedRef == null || capturedCat == null) return false;
                            if (!selectedRef.Contains(capturedCat)) return false;
                            return selectedRef[capturedCat] == captured;
                        }
                        catch { return false; }
                    },
                    ValueProvider = () =>
                    {
                        try
                        {
                            // With no dictionary or no category, no value is spoken. Otherwise the
                            // value says the category is unpicked, is this row, or names the other
                            // pick.
                            if (selectedRef == null || capturedCat == null) return null;
                            if (!selectedRef.Contains(capturedCat)) return capturedCatLabel + ": not picked";
                            var cur = selectedRef[capturedCat];
                            if (cur == captured) return capturedCatLabel + ": this is your current pick";
                            // Reads the current pick's raw geneName field and falls back to
                            // "(unknown)" when that field is missing or null.
                            var curName = cur?.GetType()
                                .GetField("geneName", BindingFlags.Instance | BindingFlags.Public)
                                ?.GetValue(cur) as string ?? "(unknown)";
                            return capturedCatLabel + " currently picks " + curName;
                        }
                        catch { return null; }
                    },
                };

                _screen.AddItem(item);
            }
        }

        /// <summary>
        /// Returns the key unchanged when it is null or empty, when the lookup gives an empty
        /// result, or when the lookup throws.
        /// </summary>
        private static string Loc(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            try
            {
                var t = AccessibilityMgr.LocaliseGameKey(key);
                return string.IsNullOrEmpty(t) ? key : t;
            }
            catch { return key; }
        }

        /// <summary>Convert a GeneCategory enum value like ALLELE_BASE_COLOR into a
        /// prettier label like "Base color".</summary>
        private static string HumaniseCategory(object catEnum)
        {
            // For example, ALLELE_BASE_COLOR loses its prefix, becomes "base color" and then "Base
            // color". A null or empty name gives "Genes".
            if (catEnum == null) return "Genes";
            var raw = catEnum.ToString();
            if (string.IsNullOrEmpty(raw)) return "Genes";
            // Strip "ALLELE_" prefix if present
            if (raw.StartsWith("ALLELE_")) raw = raw.Substring("ALLELE_".Length);
            // Underscores to spaces, lowercase, capitalise first
            raw = raw.Replace('_', ' ').ToLowerInvariant();
            // A raw value of exactly "ALLELE_" leaves an empty string, which is returned as is.
            if (raw.Length > 0) raw = char.ToUpperInvariant(raw[0]) + raw.Substring(1);
            return raw;
        }

        /// <summary>Toggle a gene pick. If the gene at this row is currently the
        /// screen's selection for its category, deselect via ClearGene. Otherwise
        /// select via ChooseGene.</summary>
        private void ToggleChooseGene(object gene, object categoryEnum, string geneName, string categoryLabel)
        {
            if (_cgsScreen == null || gene == null)
            {
                _core?.Output("Gene selection unavailable.", SpeechPriority.UI);
                return;
            }

            try
            {
                // Check if this gene is currently selected for its category
                bool isCurrentlySelected = false;
                // The dictionary is read fresh here rather than taken from the build, so the
                // toggle decides on the current state.
                var selectedProp = _cgsScreen.GetType()
                    .GetProperty("SelectedGenes", BindingFlags.Instance | BindingFlags.Public);
                var selectedObj = selectedProp?.GetValue(_cgsScreen, null) as System.Collections.IDictionary;
                if (selectedObj != null && categoryEnum != null && selectedObj.Contains(categoryEnum))
                {
                    var picked = selectedObj[categoryEnum];
                    isCurrentlySelected = picked == gene;
                }

                // The check is again by reference: the toggle clears only when this exact gene
                // object is the category's pick.
                if (isCurrentlySelected)
                {
                    // Deselect via ClearGene
                    var clearM = _cgsScreen.GetType().GetMethod("ClearGene",
                        BindingFlags.Instance | BindingFlags.Public);
                    // ClearGene needs the category, so when the method or the category is missing
                    // the gene stays picked and this is spoken.
                    if (clearM != null && categoryEnum != null)
                    {
                        clearM.Invoke(_cgsScreen, new object[] { categoryEnum });
                        // CountPicked runs after the invoke, so the spoken count reflects the
                        // change. For example, deselecting from 3 picks reads "2 of 6 chosen" if
                        // ClearGene removes the entry.
                        _core?.Output(geneName + " deselected. " + CountPicked() + " of " + _totalCategories + " chosen.", SpeechPriority.UI);
                        PIALog.Info("GeneScreenBinder: Deselected " + geneName + " (" + categoryLabel + ")");
                    }
                    else
                    {
                        _core?.Output(geneName + " already selected. Cannot deselect.", SpeechPriority.UI);
                    }
                }
                else
                {
                    // Select via ChooseGene
                    var chooseM = _cgsScreen.GetType().GetMethod("ChooseGene",
                        BindingFlags.Instance | BindingFlags.Public);
                    if (chooseM != null)
                    {
                        // Only the gene is passed to ChooseGene, so any replacement of an earlier
                        // pick in the same category is left to the game's method.
                        chooseM.Invoke(_cgsScreen, new[] { gene });
                        _core?.Output(geneName + " selected for " + categoryLabel + ". " + CountPicked() + " of " + _totalCategories + " chosen.", SpeechPriority.UI);
                        PIALog.Info("GeneScreenBinder: Selected " + geneName + " (" + categoryLabel + ")");
                    }
                    else
                    {
                        PIALog.Warn("GeneScreenBinder: ChooseGene method not found");
                        _core?.Output("Gene pick failed: method missing.", SpeechPriority.Critical);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown inside the game method reaches here wrapped by
                // MethodInfo.Invoke in a TargetInvocationException, so the spoken message is the
                // wrapper's text.
                AccessibilityUtils.LogFatalError(ex);
                _core?.Output("Gene pick failed: " + ex.Message, SpeechPriority.Critical);
            }
        }

        /// <summary>
        /// Each dictionary key is a category, so the entry count is the number of categories with a
        /// pick. It returns 0 when there is no host, no property, no dictionary or an error.
        /// </summary>
        private int CountPicked()
        {
            try
            {
                var prop = _cgsScreen?.GetType()
                    .GetProperty("SelectedGenes", BindingFlags.Instance | BindingFlags.Public);
                var dict = prop?.GetValue(_cgsScreen, null) as System.Collections.IDictionary;
                return dict?.Count ?? 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Looks up the gameSetupScreen field first, then cgsScreen, and returns null if neither
        /// holds a MonoBehaviour.
        /// </summary>
        private static MonoBehaviour ResolveCgsScreen(MonoBehaviour gameScreen)
            => GsContinue.ResolveCgsScreen(gameScreen);
    }
}
