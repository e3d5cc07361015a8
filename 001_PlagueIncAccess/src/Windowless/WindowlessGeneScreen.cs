/*
 * Presents the game's genetic code screen as a flat list of rows, reading everything through
 * reflection so that a missing member gives an empty or default value instead of throwing.
 * CgsScreen finds the live screen object again each time it is needed. BuildRows then lists,
 * category by category, each unlocked gene of AllGenes whose category index matches, and marks the
 * one that SelectedGenes holds. Each row's Detail and Commit closures query the screen again when
 * they run, so what is spoken matches the game at that moment; only the scenario lock is taken at
 * build time. Equip and UnequipCurrentCategory call ChooseGene or ClearGene, mirror the change
 * into PlayerPrefs, and read the selection back to report the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Accessibility;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;

namespace PlagueIncAccess.Windowless
{
    // Plague Inc's genetic code screen (CGSScreen) as a list.
    //
    // One row per unlocked gene of each category that applies to this disease, so
    // equipping is move + Enter with no menu.
    //
    //   - geneSubScreen carries one category array per disease type, and a Cure run
    //     uses cureCategories. Which array applies is read off the live instance's
    //     DiseaseType property.
    //
    //   - CGameManager.GeneCategoryNames maps category -> loc key for it, which gives
    //     the heading its name.
    //
    // Categories down the column, genes across it.
    public sealed class WindowlessGeneScreen : WindowlessScreen
    {
        /// <summary>
        /// Instance members of any visibility, for reflective lookups on the game's objects.
        /// </summary>
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic
            | BindingFlags.Instance;

        /// <summary>
        /// Static members of any visibility; used for CUIManager.instance and CGameManager's static
        /// fields and properties.
        /// </summary>
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic
            | BindingFlags.Static;

        // The game's message for a gene you have not unlocked.
        private const string LockedMessageKey = "FE_Disease_Gene_Locked_Message";

        // The locked message used on the Cure Mode gene screen.
        private const string CureLockedMessage =
            "Unlock an advisor everytime you beat a disease in Cure Mode.";

        /// <summary>
        /// The gene screen the game owns. Optional: when unset or gone the screen is
        /// looked up through the UI manager or the scene.
        /// </summary>
        public object Host;

        public override string Title
        {
            get
            {
                // Read on every access, so the title follows the scenario setting of the game
                // currently loaded.
                return ScenarioLocksGenes()
                    ? "Genetic code, fixed by this scenario" : "Genetic code";
            }
        }

        // ----- reflective helpers -----

        private static Type TypeOf(string name)
        {
            // A failed type lookup is turned into null, so each caller only has to check for null
            // rather than catch.
            try { return TypeCache.Resolve(name); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// True for any non-null plain object; for a Unity object it also requires that the object
        /// has not been destroyed.
        /// </summary>
        private static bool Alive(object o)
        {
            if (o == null) return false;
            // The cast separates Unity objects, whose equality operator treats destroyed instances
            // as null, from ordinary CLR objects.
            var obj = o as UnityEngine.Object;
            // A non-Unity object gives a null cast and counts as alive; a Unity object goes
            // through Unity's overloaded != so a destroyed one reads as dead.
            return (object)obj == null ? true : obj != null;
        }

        private static object CUI()
        {
            try
            {
                var t = TypeOf("CUIManager");
                if (t == null) return null;
                // The UI manager singleton is read from its static instance field; a missing type
                // or field gives null.
                var f = t.GetField("instance", SF);
                return f == null ? null : f.GetValue(null);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Reads a static boolean property by name and treats a missing type, a missing property or
        /// a failed conversion as false.
        /// </summary>
        private static bool StaticBool(string typeName, string propertyName)
        {
            try
            {
                var t = TypeOf(typeName);
                if (t == null) return false;
                var p = t.GetProperty(propertyName, SF);
                return p != null && Convert.ToBoolean(p.GetValue(null, null));
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Tries the sources in a fixed order (the Host itself, a field on the Host, the UI
        /// manager's current screen, the named setup screen, then a scene search) and returns the
        /// first live CGSScreen found.
        /// </summary>
        private object CgsScreen()
        {
            // The host handed in first.
            if (Alive(Host))
            {
                try
                {
                    // Matching is by simple type name, so a host of another type falls through to
                    // the field lookup.
                    if (Host.GetType().Name == "CGSScreen") return Host;

                    // A host that holds the screen in a gameSetupScreen or cgsScreen field.
                    var f = Host.GetType().GetField("gameSetupScreen", BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.Instance) ??
                        Host.GetType().GetField("cgsScreen", BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.Instance);
                    // gameSetupScreen is tried first and cgsScreen only when the first field does
                    // not exist at all, not when it holds null.
                    var v = f == null ? null : f.GetValue(Host);
                    // A field value is returned without a CGSScreen name check, unlike the later
                    // routes.
                    if (Alive(v)) return v;
                }
                catch (Exception) { }
            }

            // The UI manager's current screen next, then its screen table by name.
            var cui = CUI();
            if (cui != null)
            {
                try
                {
                    var getCur = cui.GetType().GetMethod("GetCurrentScreen", BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.Instance,
                        null, Type.EmptyTypes, null);
                    var cur = getCur == null ? null : getCur.Invoke(cui, null);
                    // The current screen is only accepted when it is a live CGSScreen; any other
                    // screen falls through to the table lookup.
                    if (Alive(cur) && cur.GetType().Name == "CGSScreen") return cur;
                }
                catch (Exception) { }

                // Cure mode wins over Outbreak when both flags read true; with neither set, the
                // plain GameSetupScreen key is used.
                string key = StaticBool("CGameManager", "IsCureGame")
                    ? "GameSetupScreen_Cure"
                    : (StaticBool("CGameManager", "IsOutbreakGame")
                        ? "GameSetupScreen_Outbreak" : "GameSetupScreen");
                try
                {
                    var getScreen = cui.GetType().GetMethod("GetScreen", BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.Instance, null,
                        new Type[] { typeof(string) }, null);
                    // GetScreen is looked up with a single string parameter, so an overload taking
                    // other arguments is not picked.
                    var v = getScreen == null ? null : getScreen.Invoke(cui, new object[] { key });
                    if (Alive(v) && v.GetType().Name == "CGSScreen") return v;
                }
                catch (Exception) { }
            }

            // Neither route had a live one: search the scene.
            try
            {
                var t = TypeOf("CGSScreen");
                if (t == null) return null;
                // Last resort: a scene search, which returns whatever active instance Unity finds
                // first.
                var o = UnityEngine.Object.FindObjectOfType(t);
                return Alive(o) ? o : null;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Reads a public instance property and returns it only if it implements IList; any other
        /// type, or a failure, gives null.
        /// </summary>
        private static IList ListProp(object cgs, string name)
        {
            try
            {
                var p = cgs == null ? null : cgs.GetType().GetProperty(name,
                    BindingFlags.Public | BindingFlags.Instance);
                // The as cast quietly turns a non-list value into null.
                return p == null ? null : p.GetValue(cgs, null) as IList;
            }
            catch (Exception) { return null; }
        }

        // The category -> gene pairs the screen holds.
        private static IDictionary SelectedGenes(object cgs)
        {
            try
            {
                var p = cgs == null ? null : cgs.GetType().GetProperty("SelectedGenes",
                    BindingFlags.Public | BindingFlags.Instance);
                // A property whose value is not an IDictionary comes back as null, which callers
                // treat as no selection.
                return p == null ? null : p.GetValue(cgs, null) as IDictionary;
            }
            catch (Exception) { return null; }
        }

        // The category is the gene's own geneCategory field, read as a box.
        private static object CategoryOf(object gene)
        {
            try
            {
                var f = gene == null ? null : gene.GetType().GetField("geneCategory",
                    BindingFlags.Public | BindingFlags.Instance);
                // The value comes back boxed, as the enum or other type the field holds, so
                // callers compare it through CatIndex rather than by reference.
                return f == null ? null : f.GetValue(gene);
            }
            catch (Exception) { return null; }
        }

        // A category's index, for matching one boxed value against another.
        private static int CatIndex(object boxedCategory)
        {
            try
            {
                // Convert.ToInt32 handles a boxed enum through its underlying value; null or a
                // value that cannot be converted gives -1.
                return boxedCategory == null ? -1
                    : Convert.ToInt32(boxedCategory);
            }
            catch (Exception) { return -1; }
        }

        /// <summary>
        /// Reads the Host's isCureUIElement flag; a null Host, a missing field or a conversion
        /// error all give false.
        /// </summary>
        private bool IsCureGeneUI()
        {
            try
            {
                // The host's own flag, which decides between the two locked messages.
                if (Host == null) return false;
                var f = Host.GetType().GetField("isCureUIElement",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Only the Host is checked, not the screen found by CgsScreen.
                return f != null && Convert.ToBoolean(f.GetValue(Host));
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Reads a public instance string field; a field of another type gives null through the as
        /// cast.
        /// </summary>
        private static string Str(object o, string field)
        {
            try
            {
                var f = o == null ? null : o.GetType().GetField(field,
                    BindingFlags.Public | BindingFlags.Instance);
                return f == null ? null : f.GetValue(o) as string;
            }
            catch (Exception) { return null; }
        }

        // Resolves a game loc key, falling back to the key itself.
        private static string Localise(string key)
        {
            // A null or empty key yields null, so callers can test for nothing to say.
            if (string.IsNullOrEmpty(key)) return null;
            try
            {
                var s = Accessibility.AccessibilityMgr.LocaliseGameKey(key);
                // When the lookup gives an empty result the key itself is returned, so an
                // unlocalised key is spoken as written.
                return string.IsNullOrEmpty(s) ? key : s;
            }
            catch (Exception) { return key; }
        }

        // The gene's name: the loc key in geneName, resolved.
        private static string GeneName(object gene)
        {
            // Falls back to "Gene" when the field is missing or empty, so a row always has a
            // label.
            string name = Localise(Str(gene, "geneName"));
            return string.IsNullOrEmpty(name) ? "Gene" : name;
        }

        private static string GeneDescription(object gene)
        {
            // May return null; BuildDetail then leaves the description out.
            return Localise(Str(gene, "geneDescription"));
        }

        /// <summary>
        /// Looks the boxed category up in CGameManager.GeneCategoryNames, localises the key it
        /// finds, and otherwise humanises the category's ToString.
        /// </summary>
        private static string CategoryName(object boxedCategory)
        {
            // A null category is spoken with the generic heading "Genes".
            if (boxedCategory == null) return "Genes";
            try
            {
                if (TypeOf("CGameManager") is Type gm)
                {
                    if (gm.GetField("GeneCategoryNames", SF) is FieldInfo f)
                    {
                        var dict = f.GetValue(null) as IDictionary;
                        // The dictionary is probed with the boxed category, so the match depends
                        // on the key's Equals, which for a boxed enum compares by value.
                        if (dict != null && dict.Contains(boxedCategory))
                        {
                            var loc = dict[boxedCategory] as string;
                            var name = Localise(loc);
                            // An empty localisation falls through to the humanised name rather
                            // than returning an empty heading.
                            if (!string.IsNullOrEmpty(name)) return name;
                        }
                    }
                }
            }
            catch (Exception) { }
            // Example: a category whose name has no table entry and is ALLELE_X_Y is spoken as "X
            // y".
            return Humanise(boxedCategory.ToString());
        }

        // Turns an enum name such as ALLELE_FOO_BAR into "Foo bar".
        private static string Humanise(string s)
        {
            if (string.IsNullOrEmpty(s)) return "Genes";
            // The prefix is matched case-sensitively; "allele_foo" is kept whole and becomes
            // "Allele foo".
            if (s.StartsWith("ALLELE_", StringComparison.Ordinal)) s = s.Substring("ALLELE_".Length);
            s = s.Replace('_', ' ').Trim().ToLowerInvariant();
            // A string made only of the prefix, underscores or spaces is empty after trimming and
            // gets the generic heading.
            if (s.Length == 0) return "Genes";
            // Only the first character is upper-cased; the rest stays lower case.
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        // A scenario can fix the genetic code outright through
        // SetupParameters.lockAllGenes.
        private static bool ScenarioLocksGenes()
        {
            try
            {
                // Walks CGameManager.game, then its SetupParameters, then lockAllGenes; a null at
                // any step means no lock.
                var gmType = TypeOf("CGameManager");
                var gameF = gmType == null ? null : gmType.GetField("game", SF);
                var game = gameF == null ? null : gameF.GetValue(null);
                var paramsP = game == null ? null : game.GetType().GetProperty("SetupParameters",
                    BindingFlags.Public | BindingFlags.Instance);
                var setup = paramsP == null ? null : paramsP.GetValue(game, null);
                if (setup == null) return false;
                var f = setup.GetType().GetField("lockAllGenes",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Only a field named lockAllGenes counts; a property of that name would not be
                // found and would read as unlocked.
                return f != null && Convert.ToBoolean(f.GetValue(setup));
            }
            catch (Exception) { return false; }
        }

        // UnlockedGenes is the list the screen already built, so membership is a hash
        // probe. Without it the read falls back to the player's GetGeneUnlocked.
        private static bool IsUnlocked(object gene, HashSet<object> unlockedSet)
        {
            // With a set present, membership is a reference-or-Equals hash lookup on the gene
            // object, and the player fallback is skipped.
            if (unlockedSet != null) return unlockedSet.Contains(gene);
            try
            {
                var gmType = TypeOf("CGameManager");
                var pF = gmType == null ? null : gmType.GetField("localPlayerInfo", SF);
                var p = pF == null ? null : pF.GetValue(null);
                // With no player info available the gene is treated as unlocked.
                if (p == null) return true;
                // Scans every instance method so that the overload taking this gene's type is
                // picked, rather than asking for a single method by name.
                foreach (var m in p.GetType().GetMethods(BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (m.Name != "GetGeneUnlocked") continue;
                    var ps = m.GetParameters();
                    // Skips overloads whose one parameter cannot accept this gene object.
                    if (ps.Length != 1 || !ps[0].ParameterType.IsInstanceOfType(gene)) continue;
                    // The first matching overload decides; later overloads are not consulted.
                    return Convert.ToBoolean(m.Invoke(p, new object[] { gene }));
                }
            }
            catch (Exception) { }
            // No matching overload, or an exception during the call, also counts as unlocked.
            return true;
        }

        /// <summary>
        /// Builds the lookup set once per call from UnlockedGenes, leaving out null entries; null
        /// means the property was unreadable, so IsUnlocked uses its fallback.
        /// </summary>
        private static HashSet<object> UnlockedSet(object cgs)
        {
            var list = ListProp(cgs, "UnlockedGenes");
            if (list == null) return null;
            var set = new HashSet<object>();
            foreach (var g in list) if (g != null) set.Add(g);
            return set;
        }

        /// <summary>
        /// Picks the category array that geneSubScreen keeps for the current mode and returns its
        /// distinct positive categories in array order, or null so the caller falls back to the
        /// catalogue.
        /// </summary>
        private List<object> ApplicableCategories(object cgs)
        {
            try
            {
                object geneScreen = cgs == null ? null
                    : cgs.GetType().GetField("geneSubScreen", BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.Instance)
                      ?.GetValue(cgs);
                // No live geneSubScreen means no array to choose from; null sends callers to
                // CategoriesInCatalogue.
                if (!Alive(geneScreen)) return null;

                string fieldName;
                // Cure mode overrides the disease type; otherwise DiseaseType selects one of the
                // listed arrays.
                if (StaticBool("CGameManager", "IsCureGame")) fieldName = "cureCategories";
                else switch (DiseaseTypeIndex(cgs))
                {
                    case 8: fieldName = "necroaCategories"; break;
                    case 9: fieldName = "simianCategories"; break;
                    case 11: fieldName = "vampireCategories"; break;
                    case 17: fieldName = "xenoLithCategories"; break;
                    // Any other type, including -1 when DiseaseType cannot be read, uses
                    // standardCategories.
                    default: fieldName = "standardCategories"; break;
                }
                var all = geneScreen.GetType().GetField(fieldName, BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(geneScreen)
                    as IEnumerable;
                // A missing field or a value that cannot be enumerated gives null.
                if (all == null) return null;

                var result = new List<object>();
                var seen = new HashSet<int>();
                foreach (var box in all)
                {
                    int i = CatIndex(box);
                    // Categories with an index of zero or below are dropped, as are boxes CatIndex
                    // could not convert.
                    if (i <= 0) continue;
                    // Repeated categories keep only their first position, so each heading appears
                    // once.
                    if (!seen.Add(i)) continue;
                    result.Add(box);
                }
                // An array that has no usable categories is reported as null so that the catalogue
                // fallback applies.
                return result.Count > 0 ? result : null;
            }
            catch (Exception) { return null; }
        }

        private static int DiseaseTypeIndex(object cgs)
        {
            try
            {
                var p = cgs == null ? null : cgs.GetType().GetProperty("DiseaseType",
                    BindingFlags.Public | BindingFlags.Instance);
                var v = p == null ? null : p.GetValue(cgs, null);
                // The boxed DiseaseType is converted by its numeric value; -1 marks it as
                // unreadable.
                return v == null ? -1 : Convert.ToInt32(v);
            }
            catch (Exception) { return -1; }
        }

        // The categories in the catalogue, in order of the first gene of each.
        private static List<object> CategoriesInCatalogue(IList allGenes)
        {
            // Example: genes in categories 3, 1, 3, 2 give the heading order 3, 1, 2.
            var out_ = new List<object>();
            var seen = new HashSet<int>();
            foreach (var g in allGenes)
            {
                if (g == null) continue;
                var box = CategoryOf(g);
                int idx = CatIndex(box);
                // Same filter as ApplicableCategories, so both sources give the same set of
                // headings for the same genes.
                if (idx <= 0) continue;
                if (!seen.Add(idx)) continue;
                out_.Add(box);
            }
            return out_;
        }

        /// <summary>
        /// Rebuilds the list: for each category in order, scans all of AllGenes and adds a row for
        /// each unlocked gene of that category, so a gene appears under its own category only.
        /// </summary>
        protected override void BuildRows(List<ModelRow> rows)
        {
            var cgs = CgsScreen();
            // Without a screen or a gene catalogue the list stays empty.
            if (cgs == null) return;
            var allGenes = ListProp(cgs, "AllGenes");
            if (allGenes == null || allGenes.Count == 0) return;

            var unlockedSet = UnlockedSet(cgs);
            // ApplicableCategories gives null when the mode's array is unusable, and the catalogue
            // order is used then.
            var categories = ApplicableCategories(cgs) ?? CategoriesInCatalogue(allGenes);
            var picked = PickedByCategory(cgs);
            // Read once per build and captured into each Detail closure, so a change to the lock
            // shows in details only after the next rebuild.
            bool scenarioLocked = ScenarioLocksGenes();

            foreach (var category in categories)
            {
                int catIdx = CatIndex(category);
                string catName = CategoryName(category);
                // Each category makes a full pass over AllGenes, which keeps genes in catalogue
                // order within their heading.
                foreach (var g in allGenes)
                {
                    if (g == null) continue;
                    // Compared by index, so a category box from the array matches the gene's own
                    // boxed field even when the two are different objects.
                    if (CatIndex(CategoryOf(g)) != catIdx) continue;

                    // Locals copied per iteration so that each row's closures hold their own gene,
                    // category and heading.
                    object capturedGene = g;
                    object capturedCat = category;
                    string capturedCatName = catName;

                    string gName = GeneName(g);
                    object sel;
                    picked.TryGetValue(catIdx, out sel);
                    // Reference comparison: a gene counts as equipped only when the screen holds
                    // this very object.
                    bool equipped = sel == g;

                    // Locked genes are left out of the list.
                    bool unlocked = IsUnlocked(g, unlockedSet);
                    // The lock test comes after the equipped check, so a locked gene is left out
                    // even when it is the one equipped.
                    if (!unlocked) continue;

                    var label = new StringBuilder(gName);
                    if (equipped) label.Append(", equipped");

                    // Tag keeps the gene object so that UnequipCurrentCategory can read the
                    // category back from the focused row.
                    rows.Add(new ModelRow
                    {
                        Label = label.ToString(),
                        Group = catName,
                        Tag = capturedGene,
                        Detail = () => BuildDetail(capturedGene, capturedCat, capturedCatName,
                            scenarioLocked),
                        Commit = () => Equip(capturedGene, capturedCat, capturedCatName)
                    });
                }
            }
        }

        /// <summary>
        /// Turns SelectedGenes into a map from category index to gene, so BuildRows can find a pick
        /// without comparing boxes.
        /// </summary>
        private static Dictionary<int, object> PickedByCategory(object cgs)
        {
            var map = new Dictionary<int, object>();
            try
            {
                var sel = SelectedGenes(cgs);
                if (sel == null) return map;
                foreach (DictionaryEntry kv in sel)
                {
                    int idx = CatIndex(kv.Key);
                    // Index zero is kept here although rows skip it; a later entry with the same
                    // index replaces an earlier one.
                    if (idx >= 0) map[idx] = kv.Value;
                }
            }
            catch (Exception) { }
            return map;
        }

        /// <summary>
        /// Joins name, heading, state, any scenario lock, and the description or locked message
        /// with ". " into one spoken string.
        /// </summary>
        private string BuildDetail(object gene, object category, string catName,
            bool scenarioLocked)
        {
            var parts = new List<string>();
            parts.Add(GeneName(gene));
            parts.Add(catName);

            // Lock and selection are read again here rather than taken from the row, so the detail
            // matches the game when it is asked for.
            var cgs = CgsScreen();
            bool unlocked = IsUnlocked(gene, UnlockedSet(cgs));
            object current = cgs == null ? null : SelectedGeneOf(cgs, category);

            // Locked outranks equipped, which outranks another gene or an empty slot.
            if (!unlocked) parts.Add("Locked");
            else if (current == gene) parts.Add("Equipped");
            else if (current != null) parts.Add(catName + " currently holds " + GeneName(current));
            else parts.Add(catName + " is empty");
            if (scenarioLocked) parts.Add("This scenario fixes the genetic code, so it cannot be changed");

            // The description for an unlocked gene, the locked message otherwise.
            string unlockMsg = unlocked ? GeneDescription(gene)
                : Localise(IsCureGeneUI() ? CureLockedMessage : LockedMessageKey);
            if (!string.IsNullOrEmpty(unlockMsg)) parts.Add(unlockMsg);

            // Example: an equipped gene named G in heading H with no lock and no description reads
            // "G. H. Equipped".
            return string.Join(". ", parts.ToArray());
        }

        /// <summary>
        /// Asks the screen's GetSelectedGene first and falls back to the SelectedGenes dictionary
        /// if that method is missing or throws.
        /// </summary>
        private static object SelectedGeneOf(object cgs, object boxedCategory)
        {
            if (cgs == null || boxedCategory == null) return null;
            try
            {
                var m = cgs.GetType().GetMethod("GetSelectedGene", BindingFlags.Public | BindingFlags.Instance);
                // When GetSelectedGene exists its result is returned even if it is null, and the
                // dictionary is not consulted.
                if (m != null) return m.Invoke(cgs, new object[] { boxedCategory });
            }
            catch (Exception) { }
            try
            {
                var sel = SelectedGenes(cgs);
                // The dictionary is keyed by the boxed category as given, so a box from the
                // category array must be equal to the screen's own key.
                if (sel != null && sel.Contains(boxedCategory)) return sel[boxedCategory];
            }
            catch (Exception) { }
            return null;
        }

        // Equips the gene through the screen's ChooseGene and reports whether it took.
        private void Equip(object gene, object category, string catName)
        {
            // The screen is found again at the time of the key press, not taken from when the rows
            // were built.
            var cgs = CgsScreen();
            string gName = GeneName(gene);
            if (cgs == null)
            {
                Say("The gene screen is not ready yet.", interrupt: true);
                return;
            }
            if (category == null)
            {
                Say(gName + " has no category, so it cannot be equipped.", interrupt: true);
                return;
            }
            // A scenario that fixes the genetic code keeps its own genes.
            if (ScenarioLocksGenes())
            {
                Say(gName + " cannot be equipped. This scenario fixes the genetic code.",
                    interrupt: true);
                return;
            }

            if (!IsUnlocked(gene, UnlockedSet(cgs)))
            {
                // Only the standard locked key is used here, whatever the Host's cure flag says.
                string msg = Localise(LockedMessageKey);
                Say(gName + " is locked." + (string.IsNullOrEmpty(msg) ? "" : " " + msg),
                    interrupt: true);
                return;
            }

            object current = SelectedGeneOf(cgs, category);
            // Reference comparison, as in BuildRows; an already-equipped gene is announced and
            // ChooseGene is not called.
            if (current == gene)
            {
                Say(gName + " is already equipped in " + catName + ".", interrupt: true);
                return;
            }

            try
            {
                // Only a public instance ChooseGene is found; its one argument is the gene, and
                // the category comes from the gene itself.
                var choose = cgs.GetType().GetMethod("ChooseGene",
                    BindingFlags.Public | BindingFlags.Instance);
                if (choose == null) { Say("Gene selection is not reachable.", interrupt: true); return; }
                choose.Invoke(cgs, new object[] { gene });
            }
            catch (Exception e)
            {
                // The error is logged before the spoken failure, and nothing is saved to
                // PlayerPrefs on this path.
                AccessibilityUtils.LogFatalError(e);
                Say(gName + " did not equip.", interrupt: true);
                return;
            }

            // Save the pick as a preference.
            RememberPick(cgs, gene, category);

            // Check that the pick took.
            object now = SelectedGeneOf(cgs, category);
            if (now == gene)
            {
                PIALog.Info("WindowlessGeneScreen: equipped " + gName + " in " + catName);
                Say(gName + " equipped in " + catName + ".", interrupt: true);
            }
            else
            {
                PIALog.Warn("WindowlessGeneScreen: ChooseGene did not take for " + gName);
                Say(gName + " did not equip.", interrupt: true);
            }
        }

        // Clears the focused row's category through the screen's ClearGene.
        public void UnequipCurrentCategory()
        {
            // Works on whichever row has focus; the row's Tag holds the gene object set in
            // BuildRows.
            var row = Current;
            if (row == null) { Say("Nothing focused.", interrupt: true); return; }

            // The slot is the focused gene's category.
            object capturedCat = CategoryOf(row.Tag);
            string catName = CategoryName(capturedCat);

            var cgs = CgsScreen();
            if (cgs == null || capturedCat == null)
            {
                Say("The gene screen is not ready yet.", interrupt: true);
                return;
            }
            // A scenario that fixes the genetic code cannot be cleared.
            if (ScenarioLocksGenes())
            {
                Say("This scenario fixes the genetic code, so " + catName + " cannot be cleared.",
                    interrupt: true);
                return;
            }

            var current = SelectedGeneOf(cgs, capturedCat);
            // An empty slot is announced without calling ClearGene.
            if (current == null)
            {
                Say(catName + " is already empty.", interrupt: true);
                return;
            }
            // The name is taken before clearing, since the gene may no longer be reachable through
            // the slot afterwards.
            string gName = GeneName(current);

            try
            {
                // Only a public instance ClearGene is found; it receives the boxed category, not a
                // gene.
                var clear = cgs.GetType().GetMethod("ClearGene",
                    BindingFlags.Public | BindingFlags.Instance);
                if (clear == null)
                {
                    Say("Clearing a gene is not reachable.", interrupt: true);
                    return;
                }
                // ClearGene is given the category box read from the gene's own field.
                clear.Invoke(cgs, new object[] { capturedCat });
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                Say(catName + " could not be cleared.", interrupt: true);
                return;
            }

            // Deletes the stored preference before the read-back, in the same order as Equip saves
            // before checking.
            ForgetPick(cgs, capturedCat);

            object after = SelectedGeneOf(cgs, capturedCat);
            // Success is judged by the slot reading null afterwards.
            if (after == null)
            {
                Say(gName + " removed from " + catName + ".", interrupt: true);
            }
            else
            {
                Say(catName + " could not be cleared.", interrupt: true);
            }

            // The rebuild runs whether or not the clear took, so the equipped markers follow the
            // game's state; the early returns skip it.
            Refresh();
        }

        // ----- the saved loadout, by preference name -----
        //
        // Picks are stored as CGSGene-<DiseaseType>-<category> preference strings.
        private static string PrefKey(object cgs, object boxedCategory)
        {
            // Builds "CGSGene-" + DiseaseType + "-" + category through their ToString forms; for
            // values D and C the key is CGSGene-D-C.
            try
            {
                object disease = cgs == null ? null : cgs.GetType().GetProperty("DiseaseType",
                    BindingFlags.Public | BindingFlags.Instance)?.GetValue(cgs, null);
                // Either part missing gives null, which the callers treat as nothing to save or
                // delete.
                if (disease == null || boxedCategory == null) return null;
                return "CGSGene-" + disease + "-" + boxedCategory;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Stores the gene's id string under the category's key; a missing key or an empty id
        /// writes nothing.
        /// </summary>
        private static void RememberPick(object cgs, object gene, object boxedCategory)
        {
            try
            {
                var key = PrefKey(cgs, boxedCategory);
                var id = Str(gene, "id");
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(id)) return;
                // PlayerPrefs is Unity's persistent store, so the value outlives the session once
                // Unity saves it.
                PlayerPrefs.SetString(key, id);
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
        }

        // Deletes the saved pick for the category.
        private static void ForgetPick(object cgs, object boxedCategory)
        {
            // Errors are logged rather than thrown, so a failed delete does not stop the spoken
            // outcome in UnequipCurrentCategory.
            try
            {
                var key = PrefKey(cgs, boxedCategory);
                // DeleteKey is called whether or not a value was stored.
                if (!string.IsNullOrEmpty(key)) PlayerPrefs.DeleteKey(key);
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
        }

        // One loadout slot per category, with the gene in it or empty.
        public IList<LoadoutSlot> ReadLoadout()
        {
            // Returns an empty list when there is no screen; the catch also returns the slots
            // gathered so far.
            var slots = new List<LoadoutSlot>();
            try
            {
                var cgs = CgsScreen();
                if (cgs == null) return slots;
                var allGenes = ListProp(cgs, "AllGenes");
                // Same category order as BuildRows; with no category array and no catalogue, no
                // slots are listed.
                var categories = ApplicableCategories(cgs)
                    ?? (allGenes != null ? CategoriesInCatalogue(allGenes)
                        : new List<object>());
                foreach (var category in categories)
                {
                    // Unlike the rows, locked or not, whatever the screen holds is reported in its
                    // slot.
                    var current = SelectedGeneOf(cgs, category);
                    slots.Add(new LoadoutSlot
                    {
                        Category = CategoryName(category),
                        Gene = current == null ? null : GeneName(current)
                    });
                }
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            return slots;
        }

        // The loadout stated as one sentence per slot.
        public string DescribeLoadout()
        {
            // Speaks a count first, then each slot in order, then the scenario lock if one is set.
            var slots = ReadLoadout();
            // An empty slot list has its own sentence, so no "0 of 0" count is spoken.
            if (slots.Count == 0) return "No gene slots are available.";
            int filled = 0;
            foreach (var s in slots) if (s.Filled) filled++;
            var sb = new StringBuilder();
            // Example: one filled slot out of three gives "1 of 3 slot filled."; two give "2 of 3
            // slots filled.".
            sb.Append(filled).Append(" of ").Append(slots.Count).Append(filled == 1
                ? " slot filled." : " slots filled.");
            foreach (var s in slots)
            {
                // Each slot adds " Heading, gene." or " Heading, empty.", after the count
                // sentence.
                sb.Append(' ').Append(s.Category).Append(", ");
                sb.Append(s.Filled ? s.Gene : "empty");
                sb.Append('.');
            }
            if (ScenarioLocksGenes()) sb.Append(" This scenario fixes the genetic code.");
            return sb.ToString();
        }

        public void AnnounceLoadout()
        {
            // Interrupts any speech in progress so the summary is heard at once.
            Say(DescribeLoadout(), interrupt: true);
        }

        /// <summary>
        /// A plain record of one slot's spoken heading and gene name; Gene is null for an empty
        /// slot.
        /// </summary>
        public sealed class LoadoutSlot
        {
            public string Category;
            public string Gene;
            /// <summary>
            /// Derived from Gene, so setting Gene to null is enough to mark the slot empty.
            /// </summary>
            public bool Filled { get { return Gene != null; } }
        }
    }
}
