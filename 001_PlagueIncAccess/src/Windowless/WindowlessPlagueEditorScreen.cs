/*
 * Presents the game's plague editor as a list of rows and drives it through reflection, without
 * using the editor's own window. BuildRows adds the rows in a fixed order: the Finish action, one
 * row for the disease and one for each of the three gene slots, the choices for whichever tab the
 * editor's state says is open, and a progress row. Each row's Detail and Commit closures capture
 * the editor object that was read when the list was built. Commits fetch the editor again,
 * re-check the same gates the labels used, call the editor's own confirm methods, and then re-read
 * the editor so the spoken result matches what really changed. Reflection failures are caught and
 * become null, -1 or false, so a member that cannot be read turns into fallback wording instead of
 * an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Accessibility;
using HarmonyLib;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// The plague editor, as lists you step through rather than dragging.
    /// </summary>
    public sealed class WindowlessPlagueEditorScreen : WindowlessScreen
    {
        /// <summary>
        /// Instance lookups include non-public members, so the game UI classes' private fields can
        /// be read and their private methods called.
        /// </summary>
        private const BindingFlags BF = BindingFlags.Instance | BindingFlags.Public
                                        | BindingFlags.NonPublic;
        /// <summary>
        /// Static counterpart, used for the lobby's instance field, the Gene constants and
        /// CGameManager's static helpers.
        /// </summary>
        private const BindingFlags SF = BindingFlags.Static | BindingFlags.Public
                                        | BindingFlags.NonPublic;

        // The editor's state, as plain numbers.
        private const int StNone = 0;
        /// <summary>
        /// State() reads these numbers from the editor's "state" member, and InvokeUpdateState
        /// turns them back into the nested EState enum with Enum.ToObject, so each value must equal
        /// the matching enum value.
        /// </summary>
        private const int StDisease = 1;
        /// <summary>
        /// BuildLoadoutRows computes StGene1 + slot and BuildChoiceRows computes state - StGene1,
        /// so the three gene states must stay consecutive: slot 0 maps to 2 and slot 2 maps to 4.
        /// </summary>
        private const int StGene1 = 2, StGene2 = 3, StGene3 = 4;

        // Gene.ID_EMPTY / Gene.ID_INDEV, used only if the constant cannot be read.
        private const string EmptyIdFallback = "_empty";
        /// <summary>
        /// EmptyId() and IndevId() use these when the Gene field cannot be read or comes back null
        /// or empty.
        /// </summary>
        private const string IndevIdFallback = "_indev";

        /// <summary>
        /// A fixed row at the top of the list. Label and What supply the row text and its detail,
        /// Available is a gate that is checked both when the row is built and again on commit, and
        /// Run is the work done.
        /// </summary>
        private sealed class EditorAction
        {
            /// <summary>
            /// Called on every build and every commit; SafeLabel turns a null or throwing Label
            /// into "Action".
            /// </summary>
            public Func<string> Label;
            public string What;
            /// <summary>
            /// Null means always available; see Evaluate.
            /// </summary>
            public Func<Gate> Available;
            public Action Run;
            public string Group;
        }

        /// <summary>
        /// Only the constructor adds to this list, so every rebuild emits the same action rows in
        /// the same order.
        /// </summary>
        private readonly List<EditorAction> _actions = new List<EditorAction>();

        // The editor the hook handed over, if any; otherwise Editor() finds one.
        private UnityEngine.Object _bound;

        public override string Title { get { return "Plague editor"; } }

        // Gives each row key one shared tag string, so rebuilt rows keep their identity.
        private string TagFor(string key)
        {
            // A null or empty key shares the empty-list tag. For any other key the first string
            // seen is stored and returned on every later call, so two rebuilds that both ask for
            // "gene.x" get back the same string instance.
            if (string.IsNullOrEmpty(key)) return TagEmptyList;
            string got;
            if (_tags.TryGetValue(key, out got)) return got;
            _tags[key] = key;
            return key;
        }
        /// <summary>
        /// Ordinal keys; the dictionary gains one entry per distinct disease or gene key and is
        /// never cleared here.
        /// </summary>
        private readonly Dictionary<string, string> _tags =
            new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Registers the single Finish action. Its gate and its Run both look up the editor and
        /// lobby again when they are used.
        /// </summary>
        public WindowlessPlagueEditorScreen()
        {
            _actions.Add(new EditorAction
            {
                Group = GFinish,
                Label = () => "Finish and close the plague editor",
                What = "Saves your disease and genes, closes the editor and returns you to the lobby. "
                       + "You cannot ready up until the editor is closed, so this is how you get back to the match. "
                       + "Escape does the same thing.",
                Available = FinishGate,
                Run = CommitFinish,
            });
        }

        /// <summary>
        /// Point the screen at the editor the hook captured. Safe to call with null — the
        /// screen then locates the editor for itself when something needs doing.
        /// </summary>
        public void SetEditor(UnityEngine.Object editor)
        {
            // Not checked here; Editor() runs Alive on it each time, so a destroyed object is
            // passed over in favour of the other lookups.
            _bound = editor;
        }

        // ---------------------------------------------------------------------- list model

        protected override void BuildRows(List<ModelRow> rows)
        {
            // Read once per build. The row closures below capture this instance, while the commit
            // methods fetch it again through Editor().
            object ed = Editor();
            foreach (EditorAction act in _actions)
            {
                EditorAction captured = act;   // the actions are fixed, but keep it honest
                // This gate only shapes the label. Commit evaluates it again before running, so a
                // label that has gone stale cannot let a blocked action run.
                Gate gate = Evaluate(captured);
                string label = SafeLabel(captured);
                rows.Add(new ModelRow
                {
                    Label = gate.Ok ? label : label + ", unavailable, " + (gate.Reason ?? "not available right now"),
                    Group = captured.Group,
                    Tag = captured,
                    Detail = () => Describe(captured),
                    Commit = () => Commit(captured),
                });
            }

            // The action rows have already been added at this point, so Finish stays in the list
            // even when the editor cannot be found; FinishGate answers yes when the editor is
            // null.
            if (ed == null)
            {
                // Has no Commit, so pressing Enter on it does nothing here.
                rows.Add(new ModelRow
                {
                    Label = "The plague editor could not be read",
                    Group = GLoadout,
                    Tag = TagEmptyList,
                    Detail = () => "Your disease and gene choices are not readable right now. "
                                   + "Finish and close, above, still works, and so does Escape.",
                });
                return;
            }

            // Each builder reads State(ed) for itself. The loadout rows come first so the choice
            // list appears below them, which the detail texts rely on when they say "below".
            BuildLoadoutRows(rows, ed);
            BuildChoiceRows(rows, ed);
            BuildProgressRow(rows, ed);
        }

        private const string GFinish = "Finish";
        private const string GLoadout = "Your plague";
        private const string GChoices = "Choices";
        private const string GStatus = "Progress";

        private void BuildLoadoutRows(List<ModelRow> rows, object ed)
        {
            // State is read once. The "open" suffix, and the disease row's Detail text, reflect
            // the build moment; GeneSlotDetail re-reads the state when asked.
            int state = State(ed);

            rows.Add(new ModelRow
            {
                Label = "Disease, " + (DiseaseName(InsertedDiseaseType(ed)) ?? "not chosen")
                        + (state == StDisease ? ", open" : ""),
                Group = GLoadout,
                Tag = TagSlotDisease,
                Detail = () => "Your disease type is " + (DiseaseName(InsertedDiseaseType(ed)) ?? "not chosen")
                               + ". " + (state == StDisease
                                   ? "The disease list is below."
                                   : "Press Enter to list the diseases you can choose."),
                Commit = () => CommitTab(StDisease, "Diseases"),
            });

            // Three gene slots are hard-coded, matching the loops in Loadout and GeneUsedInSlot.
            for (int slot = 0; slot < 3; slot++)
            {
                // A copy of the loop variable, so that each closure keeps its own slot instead of
                // the shared counter, which ends at 3.
                int s = slot;
                int tabState = StGene1 + s;
                object gene = InsertedGene(ed, s);
                // A null gene counts as empty, because GeneIsEmpty returns true for null.
                string chose = GeneIsEmpty(gene) ? "empty" : (GeneName(gene) ?? "chosen");
                rows.Add(new ModelRow
                {
                    Label = "Gene slot " + (s + 1) + ", " + chose + (state == tabState ? ", open" : ""),
                    Group = GLoadout,
                    Tag = s == 0 ? TagSlotGene1 : s == 1 ? TagSlotGene2 : TagSlotGene3,
                    Detail = () => GeneSlotDetail(ed, s, tabState),
                    Commit = () => CommitTab(tabState, "Gene slot " + (s + 1)),
                });
            }
        }

        /// <summary>
        /// Built only when the detail is asked for. It re-reads both the gene and the state, so it
        /// describes the editor as it is now, not as it was when the label was made.
        /// </summary>
        private string GeneSlotDetail(object ed, int slot, int tabState)
        {
            StringBuilder b = new StringBuilder(192);
            object gene = InsertedGene(ed, slot);
            if (GeneIsEmpty(gene))
            {
                b.Append("Gene slot ").Append(slot + 1)
                 .Append(" is empty. Empty slots are allowed; the game simply drops them ")
                 .Append("(GetConvertedGenes keeps only the filled ones).");
            }
            else
            {
                b.Append("Gene slot ").Append(slot + 1).Append(" holds ")
                 .Append(GeneName(gene) ?? "a gene").Append('.');
                string extra = GeneDescription(gene);
                if (!string.IsNullOrEmpty(extra)) { b.Append(' '); b.Append(extra); }
            }
            // Compares against the live state rather than the value captured in BuildLoadoutRows.
            b.Append(State(ed) == tabState
                ? " The gene list for this slot is below."
                : " Press Enter to list the genes you can put here.");
            return b.ToString();
        }

        /// <summary>
        /// A state of 0 (none) or -1 (could not be read) falls to the placeholder row.
        /// </summary>
        private void BuildChoiceRows(List<ModelRow> rows, object ed)
        {
            int state = State(ed);
            if (state == StDisease)
                BuildDiseaseChoices(rows, ed);
            else if (state >= StGene1 && state <= StGene3)
                BuildGeneChoices(rows, ed, state - StGene1);
            else
                rows.Add(new ModelRow
                {
                    Label = "No slot is open yet",
                    Group = GChoices,
                    Tag = TagEmptyList,
                    Detail = () => "Choose Disease or one of the gene slots above to see what you can pick.",
                });
        }

        private void BuildDiseaseChoices(List<ModelRow> rows, object ed)
        {
            // ListOf returns a snapshot copy, or null when the member is missing or is not an
            // IList; either case leads to the "no diseases" row.
            List<object> list = ListOf(Get(ed, "availableDiseaseTypes"));
            if (list == null || list.Count == 0)
            {
                rows.Add(new ModelRow
                {
                    Label = "No diseases are listed", Group = GChoices, Tag = TagEmptyList,
                    Detail = () => "The editor has not been given a disease list yet.",
                });
                return;
            }

            // Read once for every row. object.Equals compares boxed enum values by value, so the
            // same disease matches even when it is boxed separately.
            object inserted = InsertedDiseaseType(ed);
            foreach (object item in list)
            {
                object type = item;
                if (type == null) continue;

                // When neither a localised name nor an enum name can be found, the label falls
                // back to the plain word "Disease".
                string name = DiseaseName(type) ?? EnumName(type) ?? "Disease";
                bool isMine = object.Equals(type, inserted);
                // Null means unknown; only an explicit false adds "locked", so an unreadable
                // unlock state is listed as choosable.
                bool? unlocked = DiseaseUnlocked(ed, type);

                string label = name;
                // "Your disease" takes precedence, so the current disease is never also marked
                // locked.
                if (isMine) label += ", your disease";
                else if (unlocked.HasValue && !unlocked.Value) label += ", locked";

                // Keyed on the enum name when there is one, so the tag does not change with the
                // display language between rebuilds.
                rows.Add(new ModelRow
                {
                    Label = label, Group = GChoices,
                    Tag = TagFor("disease." + (EnumName(type) ?? name)),
                    Detail = () => DiseaseChoiceDetail(ed, type),
                    Commit = () => CommitDisease(ed, type),
                });
            }
        }

        private string DiseaseChoiceDetail(object ed, object type)
        {
            StringBuilder b = new StringBuilder(256);
            b.Append(DiseaseName(type) ?? "Disease").Append(". ");
            // Checked first, so a disease that is already chosen is described as such even if its
            // unlock lookup says locked.
            if (object.Equals(type, InsertedDiseaseType(ed)))
                b.Append("This is already your disease. ");
            else
            {
                bool? unlocked = DiseaseUnlocked(ed, type);
                if (unlocked.HasValue && !unlocked.Value)
                    b.Append("Locked. You unlock multiplayer diseases by playing ")
                     .Append(ModeName(ed) ?? "multiplayer").Append(". ");
                else
                    b.Append("Press Enter to make this your disease. ");
            }
            // Appended last and cleaned of markup; when no text comes back, nothing is added.
            string desc = InvokeStatic("CGameManager", "GetDiseaseDescriptionMPLoc", type) as string;
            if (!string.IsNullOrEmpty(desc)) b.Append(Clean(desc));
            return b.ToString();
        }

        private void BuildGeneChoices(List<ModelRow> rows, object ed, int slot)
        {
            // Same snapshot and empty handling as the disease list. This list includes the "leave
            // empty" entry, which the progress row accounts for.
            List<object> list = ListOf(Get(ed, "availableGenes"));
            if (list == null || list.Count == 0)
            {
                rows.Add(new ModelRow
                {
                    Label = "No genes are listed", Group = GChoices, Tag = TagEmptyList,
                    Detail = () => "The editor has not been given a gene list yet.",
                });
                return;
            }

            // Compared later with ==, which is reference equality on object. A gene counts as "in
            // this slot" only when the slot holds the very instance found in the list.
            object inserted = InsertedGene(ed, slot);
            foreach (object item in list)
            {
                object gene = item;
                if (gene == null) continue;
                bool empty = GeneIsEmpty(gene);
                bool here = gene == inserted;
                // The empty entry never counts as used in another slot; -1 means the gene is not
                // used anywhere else.
                int elsewhere = empty ? -1 : GeneUsedInSlot(ed, gene);
                bool? unlocked = GeneUnlocked(ed, gene);

                // Name fallback order: localised name, prettified id (inside GeneName), raw id,
                // then the word "Gene".
                string name = empty ? "Leave this slot empty" : (GeneName(gene) ?? Str(gene, "id") ?? "Gene");
                string label = name;
                // Suffix precedence: already in this slot, then in another slot, then locked. Only
                // one suffix is applied.
                if (here) label += empty ? ", already empty" : ", in this slot";
                else if (elsewhere >= 0) label += ", already in gene slot " + (elsewhere + 1);
                else if (unlocked.HasValue && !unlocked.Value) label += ", locked";

                rows.Add(new ModelRow
                {
                    Label = label, Group = GChoices,
                    Tag = TagFor("gene." + (Str(gene, "id") ?? name)),
                    Detail = () => GeneChoiceDetail(ed, gene, slot),
                    Commit = () => CommitGene(ed, gene, slot),
                });
            }
        }

        private string GeneChoiceDetail(object ed, object gene, int slot)
        {
            StringBuilder b = new StringBuilder(256);
            bool empty = GeneIsEmpty(gene);
            b.Append(empty ? "Leave this slot empty" : (GeneName(gene) ?? "Gene")).Append(". ");

            // Uses the same gate that CommitGene applies, so the reason given here matches the one
            // spoken when Enter is refused.
            Gate gate = GeneGate(ed, gene, slot);
            if (!gate.Ok) b.Append("Unavailable: ").Append(gate.Reason).Append(". ");
            else if (empty) b.Append("Press Enter to take the gene out of gene slot ").Append(slot + 1).Append(". ");
            else b.Append("Press Enter to put this gene in gene slot ").Append(slot + 1).Append(". ");

            // GeneCategory returns null for a missing category or "NONE", so the sentence is
            // skipped.
            string cat = GeneCategory(gene);
            if (!string.IsNullOrEmpty(cat)) b.Append("Category ").Append(cat).Append(". ");

            string desc = GeneDescription(gene);
            if (!string.IsNullOrEmpty(desc)) b.Append(desc);
            return b.ToString();
        }

        /// <summary>The "this mode is X percent unlocked" line.</summary>
        private void BuildProgressRow(List<ModelRow> rows, object ed)
        {
            // Only the open tab is counted. With no tab open, total stays 0 and no row is added.
            int state = State(ed);
            int have = 0, total = 0;
            string what = "options";
            try
            {
                if (state == StDisease)
                {
                    what = "diseases";
                    List<object> list = ListOf(Get(ed, "availableDiseaseTypes"));
                    if (list != null)
                    {
                        total = list.Count;
                        foreach (object t in list)
                        {
                            bool? u = DiseaseUnlocked(ed, t);
                            // Unknown unlock state counts as unlocked, in line with the list rows,
                            // which mark only an explicit false as locked.
                            if (!u.HasValue || u.Value) have++;
                        }
                    }
                }
                else if (state >= StGene1 && state <= StGene3)
                {
                    what = "genes";
                    List<object> list = ListOf(Get(ed, "availableGenes"));
                    if (list != null)
                    {
                        // The list count minus one leaves out the empty entry, and the loop skips
                        // it too. For example, 10 entries including the empty one, with 6 of the
                        // rest unlocked, gives "6 of 9".
                        total = list.Count - 1;   // the empty entry is always free
                        foreach (object g in list)
                        {
                            // Null entries and the empty entry are not counted toward have.
                            if (g == null || GeneIsEmpty(g)) continue;
                            bool? u = GeneUnlocked(ed, g);
                            if (!u.HasValue || u.Value) have++;
                        }
                    }
                }
            }
            catch (Exception e) { PIALog.Error("WindowlessPlagueEditor progress", e); }

            // No row when nothing could be counted, whether because the list was missing, the tab
            // has no list, or an exception left total at 0.
            if (total <= 0) return;
            // AwayFromZero rounds halves up. For example, 1 of 8 is 12.5 and becomes 13, where
            // banker's rounding would give 12; 6 of 9 is 66.67 and becomes 67.
            int pct = (int)Math.Round(have * 100.0 / total, MidpointRounding.AwayFromZero);
            // have, total and pct are captured as the values computed now; the detail text does
            // not recount.
            rows.Add(new ModelRow
            {
                Label = "Unlocked, " + have + " of " + total + " " + what,
                Group = GStatus, Tag = TagProgress,
                Detail = () => "You have unlocked " + have + " of " + total + " " + what
                               + " for " + (ModeName(ed) ?? "this mode") + ", "
                               + pct.ToString(CultureInfo.InvariantCulture)
                               + " percent. Locked entries are still listed so you know they exist.",
            });
        }

        /// <summary>
        /// Fixed tags for rows whose identity does not depend on their content; gene and disease
        /// choices use TagFor instead.
        /// </summary>
        private static readonly string TagSlotDisease = "plagueeditor.slot.disease";
        private static readonly string TagSlotGene1 = "plagueeditor.slot.gene1";
        private static readonly string TagSlotGene2 = "plagueeditor.slot.gene2";
        private static readonly string TagSlotGene3 = "plagueeditor.slot.gene3";
        private static readonly string TagProgress = "plagueeditor.progress";
        private static readonly string TagEmptyList = "plagueeditor.empty";

        // ---------------------------------------------------------------------------- brief

        /// <summary>
        /// A short overview of the editor. Speaks the same current values the list does —
        /// the disease, and whatever is in each gene slot.
        /// </summary>
        public string Brief()
        {
            // The instructions are always spoken. The current choices follow only when the editor
            // can be read.
            StringBuilder b = new StringBuilder(288);
            try
            {
                b.Append("Plague editor. Choose your disease and up to three genes. ");
                b.Append("Finish and close, at the top of the list, saves and returns you to the lobby; ")
                 .Append("you cannot ready up until you do. Escape does the same. ");

                object ed = Editor();
                // The early return keeps the instructions already appended, then adds a note that
                // the choices could not be read.
                if (ed == null) { b.Append("Your current choices could not be read."); return b.ToString(); }

                b.Append(Loadout(ed));
            }
            catch (Exception e)
            {
                PIALog.Error("WindowlessPlagueEditor Brief", e);
                // The fallback sentence is used only when nothing was appended before the
                // exception; otherwise the partial text is returned.
                if (b.Length == 0) return "Plague editor. Use Finish and close, or Escape, to return to the lobby.";
            }
            return b.ToString();
        }

        /// <summary>
        /// Disease first, then the filled gene names, then a count of empty slots. For example, one
        /// gene "X" and two empty slots gives "Name, with X, and two empty gene slots."
        /// </summary>
        private string Loadout(object ed)
        {
            StringBuilder b = new StringBuilder(160);
            b.Append(DiseaseName(InsertedDiseaseType(ed)) ?? "No disease chosen");
            List<string> genes = new List<string>(3);
            int empty = 0;
            for (int i = 0; i < 3; i++)
            {
                object g = InsertedGene(ed, i);
                // An unreadable slot (null) is counted as empty, the same as a real empty gene.
                if (g == null || GeneIsEmpty(g)) { empty++; continue; }
                genes.Add(GeneName(g) ?? "a gene");
            }
            if (genes.Count > 0) b.Append(", with ").Append(string.Join(", ", genes.ToArray()));
            // When there are no empty slots, nothing is added after the list of gene names.
            if (empty == 3) b.Append(", no genes chosen yet");
            else if (empty == 1) b.Append(", and one empty gene slot");
            else if (empty == 2) b.Append(", and two empty gene slots");
            b.Append('.');
            return b.ToString();
        }

        // --------------------------------------------------------------------------- commit

        private void Commit(EditorAction a)
        {
            // The gate is re-evaluated at commit time, since the label may predate a change in the
            // editor.
            Gate gate = Evaluate(a);
            if (!gate.Ok) { Say(SafeLabel(a) + " is unavailable. " + (gate.Reason ?? "It cannot be used right now") + ".", true); return; }
            if (a.Run == null) { Say(SafeLabel(a) + " cannot be used from here.", true); return; }

            // Exceptions from Run are logged and spoken, so a reflection failure does not escape
            // the list's commit.
            try { a.Run(); }
            catch (Exception ex)
            {
                AccessibilityUtils.LogFatalError(ex);
                Say(SafeLabel(a) + " failed.", true);
            }
        }

        /// <summary>
        /// Close the editor through the lobby's FinishEditPlague. Once it has closed, the
        /// active screen is rebound if needed, and the spoken confirmation names what the
        /// editor ended up holding.
        /// </summary>
        private void CommitFinish()
        {
            // Both are looked up fresh. If the lobby is missing, the method stops without touching
            // the editor.
            object lobby = Lobby();
            object ed = Editor();
            if (lobby == null)
            {
                Say("The lobby could not be reached, so the editor cannot be closed safely. "
                    + "Press Escape — the game closes the editor itself and re-enables ready up.", true);
                return;
            }

            // Captured before the call only to choose between the two failure messages further
            // down.
            bool wasOpen = EditorOpen(ed);
            bool threw = false;
            // Invoke0 throws MissingMethodException when the method is absent. That is caught here
            // like any other failure and only marks threw.
            try { Invoke0(lobby, "FinishEditPlague"); }
            catch (Exception ex) { threw = true; AccessibilityUtils.LogFatalError(ex); }

            // Re-read it so the spoken answer is true.
            bool stillOpen = EditorOpen(Editor());
            if (!stillOpen)
            {
                // Scheduled through RunAfterDelay with zero delay rather than run inline. It
                // rebinds only if no healthy active screen exists, and failures are logged both
                // inside and outside the callback.
                try { AccessibilityMgr.RunAfterDelay(0f, () => { try { if (!AccessibilityMgr.HasHealthyActiveScreen()) AccessibilityMgr.ForceRebindActiveScreen(); } catch (Exception rb) { AccessibilityUtils.LogFatalError(rb); } }); }
                catch (Exception de) { AccessibilityUtils.LogFatalError(de); }
                // Loadout reads the pre-close editor reference ed, so it still names what the
                // editor held.
                Say("Plague editor closed. " + Loadout(ed) + " You can ready up now.", true);
            }
            else if (wasOpen && threw) Say("The editor did not close. Press Escape to close it.", true);
            else Say("The editor did not close. Press Escape to close it, then ready up.", true);
        }

        /// <summary>
        /// wanted is one of the St constants, and spokenName is used only in speech.
        /// </summary>
        private void CommitTab(int wanted, string spokenName)
        {
            object ed = Editor();
            if (ed == null) { Say("The plague editor is not ready yet.", true); return; }

            // Stops early so that pressing Enter on an open tab does not toggle it again.
            if (State(ed) == wanted)
            {
                Say(spokenName + " is already open.", true);
                return;
            }

            // Switch the matching toggle on; if that does not change the state, call
            // UpdateState directly.
            object tgl = TabToggle(ed, wanted);
            // Sets the toggle's "value" property through reflection. A missing property or an
            // exception leaves the state unchanged, and the next check handles that.
            if (tgl != null)
            {
                try
                {
                    PropertyInfo value = tgl.GetType().GetProperty("value", BF);
                    if (value != null) value.SetValue(tgl, true, null);
                }
                catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            }
            // The UpdateState fallback runs only when the toggle did not switch the state. It
            // returns false when EState or UpdateState cannot be found or the call throws.
            if (State(ed) != wanted && !InvokeUpdateState(ed, wanted))
            {
                Say(spokenName + " could not be opened.", true);
                return;
            }
            // Even after UpdateState reports success, the state is read again, and the tab is
            // announced as open only if it really changed.
            if (State(ed) != wanted) { Say(spokenName + " could not be opened.", true); return; }

            Say(spokenName + " open.", true);
        }

        private void CommitDisease(object ed, object type)
        {
            // The live editor is preferred over the one captured at build time; the captured one
            // is used only when no live editor can be found.
            ed = Editor() ?? ed;
            if (ed == null) { Say("The plague editor is not ready yet.", true); return; }

            // The same checks as the list labels: already your disease, or explicitly locked.
            Gate gate = DiseaseGate(ed, type);
            if (!gate.Ok)
            {
                Say((DiseaseName(type) ?? "That disease") + " is unavailable. " + gate.Reason + ".", true);
                return;
            }

            // InvokeOn picks the first OnDiseaseConfirmed overload with one parameter that accepts
            // the boxed disease value.
            try { InvokeOn(ed, "OnDiseaseConfirmed", new object[] { type }); }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                Say("That disease could not be chosen.", true);
                return;
            }

            // Success is judged by re-reading the inserted disease, not by the call returning, so
            // a silently rejected change is reported as "did not take".
            if (object.Equals(InsertedDiseaseType(ed), type))
                Say((DiseaseName(type) ?? "Disease") + " is now your disease.", true);
            else
                Say("That disease did not take.", true);
        }

        private void CommitGene(object ed, object gene, int slot)
        {
            ed = Editor() ?? ed;
            if (ed == null) { Say("The plague editor is not ready yet.", true); return; }

            // Refuses null genes, a gene already in this slot, a gene used in another slot, and
            // genes that are explicitly locked.
            Gate gate = GeneGate(ed, gene, slot);
            if (!gate.Ok)
            {
                Say((GeneName(gene) ?? "That gene") + " is unavailable. " + gate.Reason + ".", true);
                return;
            }

            // Read before the call, because the spoken result depends on whether this was an
            // emptying.
            bool emptying = GeneIsEmpty(gene);
            // Arguments are the slot, then the gene. InvokeOn converts the int slot if the
            // parameter is a different primitive type.
            try { InvokeOn(ed, "OnGeneConfirmed", new object[] { slot, gene }); }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                Say("That gene could not be used.", true);
                return;
            }

            object now = InsertedGene(ed, slot);
            // Reference comparison: the slot must now hold the very instance that was chosen from
            // the list.
            bool ok = now == gene;
            if (ok && emptying) Say("Gene slot " + (slot + 1) + " is now empty.", true);
            else if (ok) Say((GeneName(gene) ?? "Gene") + " is now in gene slot " + (slot + 1) + ".", true);
            else Say("That gene did not take.", true);
        }

        // ------------------------------------------------------------------------- gating

        /// <summary>
        /// Why Finish is not offered, if it is not: either the editor is already closed, or
        /// the lobby cannot be reached and the screen has nothing to hand control back to.
        /// </summary>
        private Gate FinishGate()
        {
            object ed = Editor();
            // FinishGate is passed as the Finish action's Available, so it also decides whether
            // the row is labelled unavailable.
            if (ed == null) return Gate.Yes();   // nothing to gate on; CommitFinish says so
            // EditorOpen is false when isActive cannot be read, so an unreadable flag also blocks
            // Finish.
            if (!EditorOpen(ed)) return Gate.No("the editor is already closed");
            if (Lobby() == null) return Gate.No("the lobby cannot be reached; press Escape instead");
            return Gate.Yes();
        }

        /// <summary>
        /// Why a disease cannot be chosen: it is already chosen, or it is locked.
        /// </summary>
        private Gate DiseaseGate(object ed, object type)
        {
            // Equality by value, as in the list, so the current disease is refused before its lock
            // state is checked.
            if (object.Equals(InsertedDiseaseType(ed), type))
                return Gate.No("it is already your disease");
            bool? unlocked = DiseaseUnlocked(ed, type);
            // Only an explicit false blocks the disease; null (unknown) lets it through.
            if (unlocked.HasValue && !unlocked.Value)
                return Gate.No("it is locked; unlock it by playing " + (ModeName(ed) ?? "multiplayer"));
            return Gate.Yes();
        }

        /// <summary>
        /// Why a gene cannot go in this slot. Emptying a slot is always allowed; otherwise the
        /// same gene cannot be in two slots, and a locked gene is kept locked.
        /// </summary>
        private Gate GeneGate(object ed, object gene, int slot)
        {
            // A null gene is the only case where the empty-slot rule below does not apply.
            if (gene == null) return Gate.No("that gene could not be read");
            bool empty = GeneIsEmpty(gene);
            // Reference equality. An empty slot is refused when the same empty entry is already
            // there.
            if (InsertedGene(ed, slot) == gene)
                return empty ? Gate.No("this slot is already empty")
                             : Gate.No("it is already in this slot; choose Leave this slot empty to take it out");

            // Emptying skips the duplicate and lock checks, so it is allowed whenever the slot is
            // not already empty.
            if (!empty)
            {
                int elsewhere = GeneUsedInSlot(ed, gene);
                if (elsewhere >= 0)
                    return Gate.No("it is already in gene slot " + (elsewhere + 1) + "; a gene can only be used once");
                bool? unlocked = GeneUnlocked(ed, gene);
                if (unlocked.HasValue && !unlocked.Value)
                    return Gate.No("it is locked; unlock it by playing " + (ModeName(ed) ?? "multiplayer"));
            }
            return Gate.Yes();
        }

        /// <summary>
        /// default(Gate) has Ok false and a null Reason. Callers that may see a null Reason
        /// substitute their own wording.
        /// </summary>
        private struct Gate { public bool Ok; public string Reason; public static Gate Yes() { return new Gate { Ok = true }; } public static Gate No(string why) { return new Gate { Ok = false, Reason = why }; } }

        /// <summary>
        /// A null Available, or one that throws, is treated as yes. A broken gate therefore never
        /// hides an action, and Commit still catches failures in Run.
        /// </summary>
        private static Gate Evaluate(EditorAction a)
        {
            if (a.Available == null) return Gate.Yes();
            try { return a.Available(); }
            catch (Exception e) { PIALog.Error("WindowlessPlagueEditor gate", e); return Gate.Yes(); }
        }

        private static string SafeLabel(EditorAction a)
        {
            try { return a.Label == null ? "Action" : (a.Label() ?? "Action"); }
            catch { return "Action"; }
        }

        /// <summary>
        /// Label, then the unavailable reason if any, then the What text; this is the detail shown
        /// for action rows.
        /// </summary>
        private static string Describe(EditorAction a)
        {
            StringBuilder b = new StringBuilder(224);
            b.Append(SafeLabel(a)).Append(". ");
            Gate gate = Evaluate(a);
            if (!gate.Ok) b.Append("Unavailable: ").Append(gate.Reason ?? "not available right now").Append(". ");
            if (!string.IsNullOrEmpty(a.What)) b.Append(a.What);
            return b.ToString();
        }

        // ----------------------------------------------------------- editor state helpers

        private static int State(object ed)
        {
            // -1 means the state could not be read. It never equals a state constant, so
            // BuildChoiceRows shows the placeholder and CommitTab goes on to switch tabs.
            try
            {
                object st = Get(ed, "state");
                if (st == null) return -1;
                // A boxed enum converts to its underlying number, so an EState value maps straight
                // onto the St constants.
                return Convert.ToInt32(st, CultureInfo.InvariantCulture);
            }
            catch { return -1; }
        }

        private static bool EditorOpen(object ed)
        {
            // False when the editor is null or the member is not a bool, because Flag accepts only
            // a real bool true.
            return Flag(ed, "isActive");
        }

        private static object InsertedDiseaseType(object ed)
        {
            return Get(ed, "insertedDiseaseType");
        }

        private static object InsertedGene(object ed, int slot)
        {
            try
            {
                Array arr = Get(ed, "insertedGenes") as Array;
                // A non-array member or an out-of-range slot gives null, which GeneIsEmpty treats
                // as empty.
                if (arr == null || slot < 0 || slot >= arr.Length) return null;
                return arr.GetValue(slot);
            }
            catch { return null; }
        }

        private static int GeneUsedInSlot(object ed, object gene)
        {
            if (gene == null || GeneIsEmpty(gene)) return -1;
            // Reference equality; returns the first slot that holds this instance. The slot being
            // edited is included, but GeneGate handles that case first.
            for (int i = 0; i < 3; i++) if (InsertedGene(ed, i) == gene) return i;
            return -1;
        }

        /// <summary>
        /// Unlock state from the local player's PlayerInfo. Null when it cannot be read.
        /// </summary>
        private static bool? DiseaseUnlocked(object ed, object type)
        {
            try
            {
                // The cheat flag answers true before player info is looked up.
                if (Flag(ed, "isCheatUnlockAll")) return true;
                object info = LocalPlayerInfo();
                if (info == null || type == null) return null;
                // Co-op and versus use different unlock methods on the player info.
                string method = IsCoop(ed) ? "GetMP_Coop_DiseaseUnlocked" : "GetMP_VS_DiseaseUnlocked";
                object r = InvokeOn1(info, method, type);
                // Convert.ToBoolean can throw on a return that is not a bool; that is caught and
                // gives null, meaning unknown.
                return r == null ? (bool?)null : Convert.ToBoolean(r);
            }
            catch { return null; }
        }

        private static bool? GeneUnlocked(object ed, object gene)
        {
            try
            {
                if (gene == null) return null;
                if (Flag(ed, "isCheatUnlockAll")) return true;
                string id = Str(gene, "id");
                // The empty and in-development ids always count as unlocked, without asking the
                // player info.
                if (id == EmptyId() || id == IndevId()) return true;   // always free
                object info = LocalPlayerInfo();
                if (info == null) return null;
                // The versus path uses GetGeneUnlocked. InvokeOn1 returns null when the method is
                // missing or does not accept this gene.
                string method = IsCoop(ed) ? "GetMP_Coop_GeneUnlocked" : "GetGeneUnlocked";
                object r = InvokeOn1(info, method, gene);
                return r == null ? (bool?)null : Convert.ToBoolean(r);
            }
            catch { return null; }
        }

        /// <summary>
        /// Two sources are tried in order: the network manager's LocalPlayerInfo property, then
        /// CGameManager's static localPlayerInfo field.
        /// </summary>
        private static object LocalPlayerInfo()
        {
            try
            {
                Type net = TypeOf("CNetworkManager");
                // The field is looked up twice, first to test it and then to read it; a missing
                // type or field gives null.
                object net0 = net == null ? null : net.GetField("network", SF) == null
                    ? null : net.GetField("network", SF).GetValue(null);
                // Alive rejects destroyed Unity objects as well as nulls.
                if (Alive(net0))
                {
                    object info = net0.GetType().GetProperty("LocalPlayerInfo", BF) == null
                        ? null : net0.GetType().GetProperty("LocalPlayerInfo", BF).GetValue(net0, null);
                    if (info != null) return info;
                }
            }
            catch { }
            // Reached when the first path yields nothing or throws.
            try
            {
                Type gm = TypeOf("CGameManager");
                FieldInfo f = gm == null ? null : gm.GetField("localPlayerInfo", SF);
                return f == null ? null : f.GetValue(null);
            }
            catch { return null; }
        }

        private static string DiseaseName(object type)
        {
            if (type == null) return null;
            try
            {
                // The localised name wins when it is non-empty. Otherwise the enum name is
                // prettified, which is null if the value is not an enum.
                string loc = InvokeStatic("CGameManager", "GetDiseaseNameLoc", type) as string;
                if (!string.IsNullOrEmpty(loc)) return Clean(loc);
                return Prettify(EnumName(type));
            }
            catch { return Prettify(EnumName(type)); }
        }

        private static string GeneName(object gene)
        {
            if (gene == null) return null;
            // geneName is treated as a localisation key. If it does not resolve, the prettified id
            // is used.
            string key = Str(gene, "geneName");
            string loc = Localise(key);
            if (!string.IsNullOrEmpty(loc)) return Clean(loc);
            return Prettify(Str(gene, "id"));
        }

        private static string GeneDescription(object gene)
        {
            if (gene == null) return null;
            // A missing key or an empty translation returns null, and callers then leave out the
            // description sentence.
            string desc = Localise(Str(gene, "geneDescription"));
            return string.IsNullOrEmpty(desc) ? null : Clean(desc);
        }

        private static string GeneCategory(object gene)
        {
            // EnumName gives null for non-enum values. "NONE" is suppressed so it is never spoken
            // as a category.
            string cat = EnumName(Get(gene, "geneCategory"));
            if (string.IsNullOrEmpty(cat) || cat == "NONE") return null;
            return Prettify(cat);
        }

        /// <summary>
        /// Whether the editor's game type is co-op; the unlock lookups differ by mode.
        /// </summary>
        private static bool IsCoop(object ed)
        {
            try
            {
                object gt = Get(ed, "gameType");
                // The enum is matched by its member name as a string, so the enum type does not
                // have to be resolved.
                return gt != null && string.Equals(gt.ToString(), "CoopMP", StringComparison.Ordinal);
            }
            catch { return false; }
        }

        private static string ModeName(object ed)
        {
            try
            {
                object gt = Get(ed, "gameType");
                if (gt == null) return null;
                string key = InvokeStatic("CGameManager", "GetGameModeName", gt) as string;
                // With no mode key, the generic words "co-op" or "versus" are used, following
                // IsCoop.
                if (string.IsNullOrEmpty(key)) return IsCoop(ed) ? "co-op" : "versus";
                string loc = Localise(key);
                // Falls back to the raw key when the key has no translation.
                return Clean(string.IsNullOrEmpty(loc) ? key : loc);
            }
            catch { return null; }
        }

        /// <summary>
        /// Null means not yet looked up. After the first call the value is never null, because the
        /// fallback fills it in, so the reflection lookup runs at most once per id.
        /// </summary>
        private static string s_emptyId;
        private static string s_indevId;
        private static string EmptyId()
        {
            if (s_emptyId != null) return s_emptyId;
            try { s_emptyId = TypeOf("Gene") == null ? null
                    : TypeOf("Gene").GetField("ID_EMPTY", SF) == null ? null
                    : TypeOf("Gene").GetField("ID_EMPTY", SF).GetValue(null) as string; }
            catch { }
            // An unreadable or empty constant is replaced by the fallback, so GeneIsEmpty always
            // has a non-empty id to compare with.
            if (string.IsNullOrEmpty(s_emptyId)) s_emptyId = EmptyIdFallback;
            return s_emptyId;
        }
        private static string IndevId()
        {
            if (s_indevId != null) return s_indevId;
            try { s_indevId = TypeOf("Gene") == null ? null
                    : TypeOf("Gene").GetField("ID_INDEV", SF) == null ? null
                    : TypeOf("Gene").GetField("ID_INDEV", SF).GetValue(null) as string; }
            catch { }
            if (string.IsNullOrEmpty(s_indevId)) s_indevId = IndevIdFallback;
            return s_indevId;
        }

        private static bool GeneIsEmpty(object gene)
        {
            if (gene == null) return true;
            // Ordinal comparison of the gene's id; a gene whose id cannot be read is not treated
            // as empty.
            return string.Equals(Str(gene, "id"), EmptyId(), StringComparison.Ordinal);
        }

        /// <summary>
        /// The editor instance. Prefer the one the hook was given; otherwise the lobby's own
        /// plagueEditorUI member, and finally any LobbyPlagueEditorUI in the scene.
        /// </summary>
        private object Editor()
        {
            try
            {
                // The hook's object is used only while it is alive, so a destroyed editor falls
                // through to the lookups below.
                if (Alive(_bound)) return _bound;

                object lobby = Lobby();
                // Get returns null when the lobby is null, so a missing lobby simply falls through
                // to the scene search.
                object fromLobby = Get(lobby, "plagueEditorUI");
                if (Alive(fromLobby)) return fromLobby;

                // Searches by type name, which may return null; any exception along the way also
                // gives null.
                return FindInScene("LobbyPlagueEditorUI");
            }
            catch { return null; }
        }

        private static object Lobby()
        {
            try
            {
                Type lt = TypeOf("MultiplayerLobbyScreen");
                if (lt == null) return null;
                FieldInfo f = lt.GetField("instance", SF);
                object inst = f == null ? null : f.GetValue(null);
                // The static instance field is preferred; otherwise the scene is searched for a
                // loaded lobby object.
                if (Alive(inst)) return inst;
                return FindInScene("MultiplayerLobbyScreen");
            }
            catch { return null; }
        }

        /// <summary>The toggle that switches to the editor's disease list or one of its gene lists.</summary>
        private static object TabToggle(object ed, int state)
        {
            try
            {
                string member;
                switch (state)
                {
                    case StDisease: member = "menuDiseaseItem"; break;
                    case StGene1: member = "menuGene1Item"; break;
                    case StGene2: member = "menuGene2Item"; break;
                    case StGene3: member = "menuGene3Item"; break;
                    // Unknown states have no toggle, so CommitTab goes straight to UpdateState.
                    default: return null;
                }
                object item = Get(ed, member);
                object tgl = Get(item, "mainTgl");
                // Returns the toggle only while it is alive, so CommitTab never sets a value on a
                // destroyed object.
                return Alive(tgl) ? tgl : null;
            }
            catch { return null; }
        }

        /// <summary>PlagueEditorUI.UpdateState(EState), for when the toggle path does not deliver.</summary>
        private static bool InvokeUpdateState(object ed, int state)
        {
            try
            {
                if (ed == null) return false;
                Type t = ed.GetType();
                // EState is looked up as a type nested in the editor's runtime class. If it is not
                // an enum, the method returns false.
                Type eState = t.GetNestedType("EState", BindingFlags.Public | BindingFlags.NonPublic);
                if (eState == null || !eState.IsEnum) return false;
                // Matches UpdateState by its exact single EState parameter, which avoids picking a
                // different overload.
                MethodInfo m = t.GetMethod("UpdateState", BF, null, new Type[] { eState }, null);
                if (m == null) return false;
                // Enum.ToObject maps the St number directly onto the enum value.
                m.Invoke(ed, new object[] { Enum.ToObject(eState, state) });
                return true;
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); return false; }
        }

        private static Type TypeOf(string name)
        {
            // Type resolution goes through TypeCache; any exception is treated as the type not
            // being found.
            try { return TypeCache.Resolve(name); } catch { return null; }
        }

        private static object FindInScene(string typeName)
        {
            try
            {
                Type t = TypeOf(typeName);
                if (t == null) return null;
                // Unity returns one loaded object of that type, or null when there is none.
                UnityEngine.Object o = UnityEngine.Object.FindObjectOfType(t);
                // Unity's overloaded == also treats destroyed objects as null, so those are
                // returned as a plain null.
                return o == null ? null : (object)o;
            }
            catch { return null; }
        }

        /// <summary>
        /// Properties are tried before fields with the same name; a write-only property is skipped
        /// so a field with that name can still be read.
        /// </summary>
        private static object Get(object o, string member)
        {
            if (o == null) return null;
            try
            {
                Type t = o.GetType();
                PropertyInfo p = t.GetProperty(member, BF);
                if (p != null && p.CanRead) return p.GetValue(o, null);
                FieldInfo f = t.GetField(member, BF);
                return f == null ? null : f.GetValue(o);
            }
            catch { return null; }
        }

        private static string Str(object o, string member)
        {
            // A value that is not a string gives null rather than its ToString text.
            try { return Get(o, member) as string; } catch { return null; }
        }

        private static bool Flag(object o, string member)
        {
            // Only a boxed bool true counts; null or any other type gives false.
            try { object v = Get(o, member); return v is bool && (bool)v; }
            catch { return false; }
        }

        /// <summary>Copy an IList-backed property into a list; null when it cannot be read.</summary>
        private static List<object> ListOf(object o)
        {
            // The copy keeps iteration stable if the game changes its list while rows are being
            // built.
            try
            {
                IList il = o as IList;
                if (il == null) return null;
                List<object> copy = new List<object>(il.Count);
                for (int i = 0; i < il.Count; i++) copy.Add(il[i]);
                return copy;
            }
            catch { return null; }
        }

        /// <summary>Invoke an instance method by name, with no parameters.</summary>
        private static void Invoke0(object target, string method)
        {
            // A null target returns quietly, but a missing method throws, so CommitFinish still
            // sees the failure.
            if (target == null) return;
            MethodInfo m = target.GetType().GetMethod(method, BF, null, Type.EmptyTypes, null);
            if (m == null) throw new MissingMethodException(target.GetType().Name + "." + method);
            m.Invoke(target, null);
        }

        /// <summary>Invoke an instance method by name, converting primitive arguments where needed.</summary>
        private static void InvokeOn(object target, string method, object[] args)
        {
            // The first method returned by GetMethods with the right name and count, whose
            // arguments all fit, is invoked. Exceptions thrown by the invoked method come back
            // wrapped in TargetInvocationException.
            if (target == null) throw new ArgumentNullException("target");
            MethodInfo[] all = target.GetType().GetMethods(BF);
            foreach (MethodInfo m in all)
            {
                if (m.Name != method) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                object[] coerced = new object[args.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    Type pt = ps[i].ParameterType;
                    object a = args[i];
                    // A null argument fits only a parameter of reference type.
                    if (a == null) { ok = !pt.IsValueType; continue; }
                    if (pt.IsInstanceOfType(a)) { coerced[i] = a; continue; }
                    // Primitive parameters accept convertible arguments; for example, a boxed int
                    // is converted to a long parameter with invariant culture.
                    if (pt.IsPrimitive && a is IConvertible)
                    {
                        try { coerced[i] = Convert.ChangeType(a, pt, CultureInfo.InvariantCulture); }
                        catch { ok = false; }
                        continue;
                    }
                    ok = false;
                }
                if (ok) { m.Invoke(target, coerced); return; }
            }
            // Reached when no overload fits, so the callers' catch blocks report "could not be
            // chosen" or "could not be used".
            throw new MissingMethodException(target.GetType().Name + "." + method);
        }

        /// <summary>Invoke a one-argument method if it exists; returns null when it does not.</summary>
        private static object InvokeOn1(object target, string method, object arg)
        {
            try
            {
                // No conversion is done here: the parameter must accept the argument instance as
                // it is.
                if (target == null || arg == null) return null;
                MethodInfo[] all = target.GetType().GetMethods(BF);
                foreach (MethodInfo m in all)
                {
                    if (m.Name != method) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1) continue;
                    if (!ps[0].ParameterType.IsInstanceOfType(arg)) continue;
                    return m.Invoke(target, new object[] { arg });
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Static version of InvokeOn's matching, but every failure, including a throwing method,
        /// gives null instead of an exception.
        /// </summary>
        private static object InvokeStatic(string typeName, string method, params object[] args)
        {
            try
            {
                Type t = TypeOf(typeName);
                if (t == null) return null;
                MethodInfo[] all = t.GetMethods(SF);
                foreach (MethodInfo m in all)
                {
                    if (m.Name != method) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) continue;
                    object[] coerced = new object[args.Length];
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                    {
                        Type pt = ps[i].ParameterType;
                        object a = args[i];
                        if (a == null) { ok = !pt.IsValueType; continue; }
                        if (pt.IsInstanceOfType(a)) { coerced[i] = a; continue; }
                        if (pt.IsPrimitive && a is IConvertible)
                        {
                            try { coerced[i] = Convert.ChangeType(a, pt, CultureInfo.InvariantCulture); }
                            catch { ok = false; }
                            continue;
                        }
                        ok = false;
                    }
                    // The first fitting static overload is invoked; its result is returned as it
                    // is, and callers cast it with "as string".
                    if (ok) return m.Invoke(null, coerced);
                }
            }
            catch { }
            return null;
        }

        /// <summary>Enum member name, for showing a type without depending on its enum type's identity.</summary>
        private static string EnumName(object boxedEnum)
        {
            // Returns null for non-enum values, so other boxed types are never turned into a name.
            try { if (boxedEnum == null) return null; if (!boxedEnum.GetType().IsEnum) return null; return boxedEnum.ToString(); }
            catch { return null; }
        }

        private static string Localise(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            // An empty result from the localiser is turned into null, so callers can test with
            // IsNullOrEmpty alone.
            try { string s = AccessibilityMgr.LocaliseGameKey(key); return string.IsNullOrEmpty(s) ? null : s; }
            catch { return null; }
        }

        /// <summary>The markup tags and newline escapes these strings carry mean nothing in speech.</summary>
        private static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            try
            {
                // The literal backslash-n escape is handled first, then real CR and LF. For
                // example, a backslash-n between "A" and "B" becomes "A. B".
                s = s.Replace("\\n", ". ").Replace("\r", " ").Replace("\n", ". ");
                // Only these three markup tags are removed; other bracketed text is left as it is.
                s = s.Replace("[-]", "").Replace("[b]", "").Replace("[/b]", "");
                while (s.Contains("  ")) s = s.Replace("  ", " ");
                // After repeated spaces are collapsed, leading and trailing spaces are trimmed. If
                // anything throws, the input is returned unchanged.
                return s.Trim();
            }
            catch { return s; }
        }

        /// <summary>
        /// Last resort for a raw enum or id with no localised name: underscores become spaces
        /// and each word is capitalised.
        /// </summary>
        private static string Prettify(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            // For example, "ALPHA_BETA" becomes "Alpha Beta". An input made only of underscores
            // becomes empty here, and the raw input is returned.
            string spaced = raw.Replace('_', ' ').Trim();
            if (spaced.Length == 0) return raw;
            string[] words = spaced.Split(' ');
            for (int i = 0; i < words.Length; i++)
            {
                // Empty words left by doubled underscores are kept, so the join keeps the double
                // space.
                if (words[i].Length == 0) continue;
                words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1).ToLowerInvariant();
            }
            return string.Join(" ", words);
        }

        private static bool Alive(object o)
        {
            if (o == null) return false;
            UnityEngine.Object u = o as UnityEngine.Object;
            // A non-Unity object is alive whenever it is not null. A Unity object uses Unity's
            // overloaded !=, which reports destroyed objects as null.
            return ReferenceEquals(u, null) ? true : u != null;
        }
    }
}
