/*
 * Holds one player's disease and the rules for changing it: the technology tree with evolving,
 * de-evolving, costs, padlocks and random mutation, plus per-country LocalDisease records,
 * abilities, cheat and gene flags, and weekly authority history. Evolving goes from EvolveTech to
 * ApplyEvolveTech to ApplyTechChanges, which adds each tech's changeTo values to the stats.
 * De-evolving runs ApplyTechChanges again with sign -1, so the two paths must stay mirror images.
 * Evolved state is the lower-cased id list techEvolved, and techCostPaid and techCostMods use the
 * same keys through TechKey. Game modes supply the daily update, local-disease creation, bubble
 * clicks and scoring.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player's disease: its technologies and DNA, its per-country local diseases, its abilities,
/// cheats and flags, and the global stats the simulation reads and writes. SPDisease and MPDisease
/// override most stats to keep them in the record they hand to the native simulation; the plain
/// properties here hold the value themselves.
/// </summary>
public abstract class Disease
{
    /// <summary>
    /// Member names are used as text. CPlayerInfoSteam.Save builds Steam stat names from them, so
    /// renaming or reordering members changes those stats and the numeric values stored elsewhere.
    /// </summary>
    public enum EDiseaseType
    {
        BACTERIA,
        VIRUS,
        FUNGUS,
        PARASITE,
        PRION,
        NANO_VIRUS,
        BIO_WEAPON,
        NEURAX,
        NECROA,
        SIMIAN_FLU,
        VAMPIRE,
        FROZEN_VIRUS,
        FAKE_NEWS,
        XENOLITH_TYPE,
        CURE,
        TUTORIAL,
        CURETUTORIAL,
        DISEASEX,
        TEST,
        EBOLA,
        GEM_GRUBS,
        GENIE,
        INSECT_HIVE,
        RAVING_BEAST,
        TROLL
    }

    /// <summary>
    /// NONE is zero and has no flag bit; every other cheat owns bit (1 &lt;&lt; value) of cheatFlags.
    /// </summary>
    public enum ECheatType
    {
        NONE,
        UNLIMITED,
        IMMUNE,
        /// <summary>
        /// For example, TURBO has the value 3, so its flag is 1 &lt;&lt; 3 = 8 in cheatFlags.
        /// </summary>
        TURBO,
        SHUFFLE,
        LUCKY_DIP,
        DOUBLE_STRAIN,
        GOLDEN_HANDSHAKE,
        ADVANCE_PLANNING,
        FULL_SUPPORT,
        MAXIMUM_POWER,
        THE_AVENGERS,
        CURE_LUCKY_DIP,
        CURE_SHUFFLE
    }

    /// <summary>
    /// Each member is one bit, so several can be combined in genericFlags. ApplyGene finds members
    /// by name, so a name must match the gene id that sets it.
    /// </summary>
    [Flags]
    public enum EGenericDiseaseFlag
    {
        None = 0,
        CheatShuffle = 1 << 0,
        CheatLuckyDip = 1 << 1,
        CheatAdvancePlanning = 1 << 2,
        CheatFullSupport = 1 << 3,
        CheatMaximumPower = 1 << 4,
        CheatTheAvengers = 1 << 5,
        CheatCureLuckyDip = 1 << 6,
        CheatCureShuffle = 1 << 7,
        /// <summary>
        /// An id such as Technical_Officer reaches this member in ApplyGene: the underscores are
        /// dropped and "Gene" is prefixed, giving GeneTechnicalOfficer, which is parsed ignoring
        /// case.
        /// </summary>
        GeneTechnicalOfficer = 1 << 8,
        GeneConstructionManager = 1 << 9,
        GeneMolecularBiologist = 1 << 10,
        GeneStrategicFundraiser = 1 << 11,
        GeneFastResponseEMTs = 1 << 12,
        /// <summary>
        /// These members keep their underscores, so a matching gene id resolves through ApplyGene's
        /// first, direct parse.
        /// </summary>
        GWF_Gene_Atmospheric_Interference = 1 << 13,
        GWF_Gene_Harmonic_Vibrations = 1 << 14,
        GWF_Gene_Lattice_Shedding = 1 << 15,
        GWF_Gene_Orbital_Abundance = 1 << 16,
        GWF_Gene_Unstable_Trajectory = 1 << 17
    }

    public enum ECureScenario
    {
        /// <summary>
        /// CPlayerInfoSteam.Save turns every member, None included, into a cure-complete Steam stat
        /// name.
        /// </summary>
        None,
        Cure_Standard,
        Cure_Fungus,
        Cure_Prion,
        Cure_Nanovirus,
        Cure_Frozen_Virus
    }

    /// <summary>
    /// Stages in order; code compares them with &gt;= and &lt;, and treats 5 and up as finished
    /// manufacturing.
    /// </summary>
    public enum EVaccineProgressStage
    {
        VACCINE_NONE,
        VACCINE_KNOWLEDGE,
        VACCINE_KNOWLEDGE_FULL,
        VACCINE_DEVELOPMENT,
        VACCINE_MANUFACTURE,
        VACCINE_READY,
        VACCINE_RELEASE
    }

    /// <summary>Xenolith research stages in order; code compares them with &gt;=.</summary>
    public enum EResearchStage
    {
        Investigation,
        Investigating,
        Analysing,
        Research,
        Deployment,
        Complete
    }

    public enum EAuthLoss
    {
        AUTH_LOSS_PANIC,
        AUTH_LOSS_DEATHS,
        AUTH_LOSS_SPREAD,
        AUTH_LOSS_COMPLIANCE
    }

    /// <summary>One cause of lost authority and how much it cost over the period asked for.</summary>
    public class AuthorityLoss
    {
        /// <summary>
        /// Type and amount have private setters, so an instance cannot change after construction.
        /// </summary>
        public AuthorityLoss(EAuthLoss type, float amount)
        {
            this.type = type;
            this.amount = amount;
        }

        public EAuthLoss type { get; private set; }
        public float amount { get; private set; }
    }

    // ------------------------------------------------------------------ technologies

    /// <summary>Every technology of this disease. A field: the accessibility layer reads it by reflection.</summary>
    public List<Technology> technologies = new List<Technology>();

    /// <summary>Lower-case ids of the evolved technologies, in the order they were evolved. A field, read by reflection.</summary>
    public List<string> techEvolved = new List<string>();

    /// <summary>Techs evolved while the multiplayer record had no native data yet.</summary>
    public List<Technology> preload { get; set; }

    /// <summary>Evolve and de-evolve records of this disease, oldest first.</summary>
    public List<History> history { get; private set; }

    /// <summary>Where shuffle cheats moved each tech (id to grid position), for replays.</summary>
    public IDictionary<string, int> shuffleMap { get; set; }
    /// <summary>
    /// Like shuffleMap, it starts empty in the constructor and is not read by the code here.
    /// </summary>
    public IDictionary<string, int> shuffleStartMap { get; set; }

    /// <summary>
    /// The amount taken off a tech's evolve price, keyed by TechKey(id). A missing entry counts as
    /// 0.
    /// </summary>
    private readonly Dictionary<string, int> techCostMods = new Dictionary<string, int>();
    /// <summary>
    /// DNA charged when each tech was evolved, 0 for free ones. The entry is dropped on de-evolve,
    /// and GetDeEvolveCost's refund share is worked out from it.
    /// </summary>
    private readonly Dictionary<string, int> techCostPaid = new Dictionary<string, int>();

    // ------------------------------------------------------------------ countries

    public List<LocalDisease> localDiseases { get; private set; }
    /// <summary>
    /// GetLocalDisease reads this map but does not add to it or to localDiseases.
    /// CreateLocalDisease is therefore where a new record has to be registered, and the totals
    /// below sum over localDiseases.
    /// </summary>
    public Dictionary<Country, LocalDisease> countryData { get; private set; }
    public List<Country> infectedCountries { get; set; }
    public List<Country> apeLabCountries { get; set; }
    public List<Country> apeColonyCountries { get; set; }
    /// <summary>
    /// GetVampires filters this list by currentCountry on every call.
    /// </summary>
    public List<Vampire> vampires { get; private set; }

    // ------------------------------------------------------------------ abilities

    private readonly HashSet<string> activeAbilities = new HashSet<string>();
    /// <summary>
    /// Extra cost per ability, added to the base cost in GetActiveAbilityCost. A missing entry
    /// counts as 0.
    /// </summary>
    private readonly Dictionary<EAbilityType, int> aaCostAdditional = new Dictionary<EAbilityType, int>();
    /// <summary>
    /// Written only by RecordActiveAbilityUse, one increment per use.
    /// </summary>
    private readonly Dictionary<EAbilityType, int> aaUseCount = new Dictionary<EAbilityType, int>();

    // ------------------------------------------------------------------ weekly history

    public MovingAverage infectedPercWeeklyChange { get; private set; }
    /// <summary>
    /// Every history list is a MovingAverage built with the same arguments. The weekly getters read
    /// its Oldest, and the authority-loss code reads Newest, Sum and Count.
    /// </summary>
    public MovingAverage deadPercWeeklyChange { get; private set; }
    public MovingAverage authorityWeeklyChange { get; private set; }
    public MovingAverage researchWeeklyChange { get; private set; }
    public MovingAverage authLossInfectedList { get; private set; }
    public MovingAverage authLossDeadList { get; private set; }
    public MovingAverage authLossOtherList { get; private set; }
    public MovingAverage authLossComplianceList { get; private set; }

    /// <summary>
    /// Every collection is created empty here, so callers can iterate them without null checks from
    /// the start.
    /// </summary>
    protected Disease()
    {
        preload = new List<Technology>();
        history = new List<History>();
        shuffleMap = new Dictionary<string, int>();
        shuffleStartMap = new Dictionary<string, int>();
        localDiseases = new List<LocalDisease>();
        countryData = new Dictionary<Country, LocalDisease>();
        infectedCountries = new List<Country>();
        apeLabCountries = new List<Country>();
        apeColonyCountries = new List<Country>();
        vampires = new List<Vampire>();
        infectedPercWeeklyChange = new MovingAverage(7, 0f);
        deadPercWeeklyChange = new MovingAverage(7, 0f);
        authorityWeeklyChange = new MovingAverage(7, 0f);
        researchWeeklyChange = new MovingAverage(7, 0f);
        authLossInfectedList = new MovingAverage(7, 0f);
        authLossDeadList = new MovingAverage(7, 0f);
        authLossOtherList = new MovingAverage(7, 0f);
        authLossComplianceList = new MovingAverage(7, 0f);
    }

    // ------------------------------------------------------------------ identity

    /// <summary>The name the player gave the disease (a field: the accessibility layer reads it so).</summary>
    public string name;

    /// <summary>The disease's own name, as the end screens show it.</summary>
    public string diseaseName
    {
        // GetTopAuthorityLossReasons puts this same name in place of %s in its lines.
        get { return name; }
    }

    /// <summary>The outbreak mission being played, or null outside outbreak games.</summary>
    public Mission Mission { get; set; }

    /// <summary>
    /// True only while diseaseType is XENOLITH_TYPE.
    /// </summary>
    public bool isXenolithType
    {
        get { return diseaseType == EDiseaseType.XENOLITH_TYPE; }
    }

    public bool zdayOrDone
    {
        // True during Z-day and stays true afterwards through zdayDone.
        get { return zday || zdayDone; }
    }

    // ------------------------------------------------------------------ hooks the game modes provide

    /// <summary>Called once when the disease joins the world. The base needs no setup.</summary>
    public virtual void Initialise()
    {
    }

    /// <summary>One simulation day.</summary>
    public abstract void GameUpdate();

    /// <summary>Creates this disease's state for a country; GetLocalDisease calls it on first use.</summary>
    public abstract LocalDisease CreateLocalDisease(Country c);

    public abstract long GetScore(bool won, bool scenario);

    /// <summary>
    /// StealBonusIcon also calls this with another disease's icon, so implementations receive icons
    /// whose disease is not this one.
    /// </summary>
    public abstract void OnBonusIconClicked(BonusIcon b);

    /// <summary>Integrity check of the DNA total against the native record; nothing to check here.</summary>
    public virtual bool CheckEvo()
    {
        // The base version always passes; overrides compare against their own records.
        return true;
    }

    /// <summary>Integrity check of the turn number against the native record; nothing to check here.</summary>
    public virtual bool CheckTurn()
    {
        return true;
    }

    // Event functions: game events call these by name. A disease without the mechanic ignores them.
    public virtual void BoardGameEndMessage() { }
    public virtual void BoardGameLockDesign() { }
    public virtual void BoardGameLockSymptoms() { }
    public virtual void BoardGameRepeatingHeadline() { }
    public virtual void BoardGameDesignEnforce() { }
    public virtual void CustomForceZComSpawn(Country fortCountry) { }
    public virtual void OnInitCure() { }
    public virtual void CreateInvestigationTeam() { }
    public virtual void ApplyCureGenes() { }
    public virtual void CureAuthFallingPopup() { }
    public virtual void SetFungusInfectedFromCountry(Country c) { }
    public virtual void CureVirusWarnDanger() { }
    public virtual void CureComboCooperation() { }
    public virtual void CureComboSnitches() { }
    public virtual void FakeNewsCreationConfirmation() { }
    public virtual void CreateInitialVampire(Country c) { }
    public virtual void SetVampireNexus(Country c) { }
    public virtual void CreatePurityVampire(Country c) { }
    public virtual void ChooseVampireNarrativePath() { }
    public virtual void CreateDraculaVampire(Country c) { }
    public virtual void TemplarNuke(Country c) { }
    public virtual void CustomCreateVampire(Country c) { }

    /// <summary>Heals every vampire in a country by f, within 0 and its maximum health.</summary>
    public virtual void CustomHealVampires(Country c, float f)
    {
        foreach (Vampire v in GetVampires(c))
        {
            // A negative f damages instead of healing. For example, health 10 with maximum 50: f
            // -15 gives 0 after clamping, and f 60 gives 50.
            v.vampireHealth = Mathf.Clamp(v.vampireHealth + f, 0f, v.vampireHealthMax);
        }
    }

    /// <summary>Heals every vampire by f, within 0 and its maximum health.</summary>
    public virtual void CustomHealVampires(float f)
    {
        foreach (Vampire v in vampires)
        {
            // Same clamp as the per-country version, applied to every vampire in the list.
            v.vampireHealth = Mathf.Clamp(v.vampireHealth + f, 0f, v.vampireHealthMax);
        }
    }

    /// <summary>Whether a random mutation may pick this tech id.</summary>
    public virtual bool CanMutate(string tech)
    {
        // Returning false keeps a tech out of both random evolution (CanMutateInto) and random
        // removal (DeEvolveRandomTech).
        return true;
    }

    // ------------------------------------------------------------------ technology lookup

    private static string TechKey(string id)
    {
        // A null id becomes the empty key, so lookups never throw on null. Invariant lower-casing
        // keeps the keys the same whatever the culture.
        return id == null ? string.Empty : id.ToLowerInvariant();
    }

    /// <summary>The technology with this id, ignoring case (evolved ids are stored lower case); null if none.</summary>
    public Technology GetTechnology(string id)
    {
        // A null or empty id returns null without scanning the list.
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        for (int i = 0; i < technologies.Count; i++)
        {
            // A linear scan ignoring case; if two techs share an id that differs only in case, the
            // first one wins.
            if (string.Equals(technologies[i].id, id, StringComparison.OrdinalIgnoreCase))
            {
                return technologies[i];
            }
        }
        return null;
    }

    public bool IsTechEvolved(string id)
    {
        // The id is lower-cased before the lookup, so "Cough" and "cough" give the same answer.
        // Anything put straight into techEvolved has to be lower case to be found.
        return !string.IsNullOrEmpty(id) && techEvolved.Contains(TechKey(id));
    }

    public bool IsTechEvolved(Technology tech)
    {
        // A null tech is false, so CanDeEvolve never reads fields of a null tech.
        return tech != null && IsTechEvolved(tech.id);
    }

    /// <summary>
    /// True when the tech's requirements hold: every AND tech evolved, one OR tech evolved (start
    /// techs need none), and the NOT lists not triggered. Padlocks and event locks are not checked.
    /// </summary>
    public bool IsTechAvailable(Technology tech)
    {
        if (tech == null)
        {
            return false;
        }
        // Every AND id must be evolved; an empty AND set passes.
        foreach (string id in TechIds(tech.requiredTechAND, tech.techRequirementAnd))
        {
            if (!IsTechEvolved(id))
            {
                return false;
            }
        }
        // The NOT-OR ids come from the list, or else the raw text, and then the extra requirement
        // text. Any one of them being evolved blocks the tech.
        List<string> notOr = TechIds(tech.notTechOR, tech.notRequirementOr);
        notOr.AddRange(TechIds(null, tech.techRequirementNotOr));
        foreach (string id in notOr)
        {
            if (IsTechEvolved(id))
            {
                return false;
            }
        }
        List<string> notAnd = TechIds(tech.notTechAND, tech.notRequirementAnd);
        notAnd.AddRange(TechIds(null, tech.techRequirementNotAnd));
        // The Count check matters because TrueForAll on an empty list is true. Without it, every
        // tech lacking NOT-AND ids would be blocked.
        if (notAnd.Count > 0 && notAnd.TrueForAll(IsTechEvolved))
        {
            return false;
        }
        // Start techs skip only the OR check; the AND and NOT checks above still apply to them.
        if (tech.startPoint == 1)
        {
            return true;
        }
        // When requiredTechOR is null, baseRequiredTechOR is used instead. For example, OR ids
        // "a,b" with only b evolved passes, and an empty OR set always passes.
        List<string> or = TechIds(tech.requiredTechOR ?? tech.baseRequiredTechOR, tech.techRequirementOr);
        return or.Count == 0 || or.Exists(IsTechEvolved);
    }

    /// <summary>A tech the tree offers: not hidden by an event lock and with its requirements met.</summary>
    public bool CanEvolve(Technology tech)
    {
        // The padlock is not checked here; EvolveTech checks it separately for paid evolutions.
        return tech != null && !tech.eventLocked && IsTechAvailable(tech);
    }

    /// <summary>An evolved tech that is allowed to be removed again.</summary>
    public bool CanDeEvolve(Technology tech)
    {
        // A null tech fails at IsTechEvolved before cantDevolve is read.
        return IsTechEvolved(tech) && !tech.cantDevolve;
    }

    /// <summary>The list when it was filled in, else the ids written in the raw requirement text.</summary>
    private static List<string> TechIds(List<string> list, string raw)
    {
        if (list != null && list.Count > 0)
        {
            // A copy is returned, so callers can AddRange to it without changing the tech's own
            // list. A non-empty list wins, and the raw text is then ignored.
            return new List<string>(list);
        }
        return SplitIds(raw);
    }

    private static List<string> SplitIds(string raw)
    {
        List<string> ids = new List<string>();
        if (string.IsNullOrEmpty(raw))
        {
            return ids;
        }
        // Commas, semicolons, pipes and spaces all separate ids, so "a, b;c" gives a, b and c.
        // Trim then strips any tabs or newlines, which are not separators.
        foreach (string part in raw.Split(new char[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            ids.Add(part.Trim());
        }
        return ids;
    }

    /// <summary>Hides or shows a tech that only events may grant.</summary>
    public void EventLockTech(string id, bool locked)
    {
        // An unknown id is ignored without an error, and the same holds in PadlockTech.
        Technology tech = GetTechnology(id);
        if (tech != null)
        {
            tech.eventLocked = locked;
        }
    }

    /// <summary>Shows a padlock on a tech, which then cannot be evolved.</summary>
    public void PadlockTech(string id, bool locked)
    {
        Technology tech = GetTechnology(id);
        if (tech != null)
        {
            tech.padlocked = locked;
        }
    }

    // ------------------------------------------------------------------ costs

    /// <summary>The per-tab surcharge every evolution in that tab pays.</summary>
    private int TypeExtraCost(Technology.ETechType type)
    {
        // Any other grid type, such as all, pays no surcharge.
        switch (type)
        {
            case Technology.ETechType.transmission: return transmissionExtraCost;
            case Technology.ETechType.symptom: return symptomExtraCost;
            case Technology.ETechType.ability: return abilityExtraCost;
        }
        return 0;
    }

    /// <summary>
    /// Devolve costs per tab follow the same pattern, with 0 for other grid types.
    /// </summary>
    private int TypeDevolveCost(Technology.ETechType type)
    {
        switch (type)
        {
            case Technology.ETechType.transmission: return transmissionDevolveCost;
            case Technology.ETechType.symptom: return symptomDevolveCost;
            case Technology.ETechType.ability: return abilityDevolveCost;
        }
        return 0;
    }

    /// <summary>
    /// DNA price of evolving a tech. A tech's cost is stored negative (its change to the DNA pool),
    /// so the price is -cost, plus the tab surcharge unless the tech skips it, minus the cost mod.
    /// </summary>
    public virtual int GetEvolveCost(Technology tech)
    {
        int typeAddedCost = tech.skipIncreaseTypeCost ? 0 : TypeExtraCost(tech.gridType);
        // For example, cost -5, surcharge 2 and mod 1 give 5 + 2 - 1 = 6 DNA.
        return -tech.cost + typeAddedCost - GetTechCostMod(tech);
    }

    /// <summary>
    /// DNA price of removing a tech; negative values are refunds. A tech with a refund share
    /// returns that share of what was paid. Otherwise the tab's devolve cost applies (made positive
    /// and scaled when the tech has a multiplier), never a refund larger than the evolve price.
    /// </summary>
    public virtual int GetDeEvolveCost(Technology tech)
    {
        if (tech.refundPerc != 0f)
        {
            // The refund share applies to what was actually paid. For example, paid 8 with
            // refundPerc 0.5 gives -4, a refund of 4. The cast truncates toward zero, so -4.5
            // becomes -4, and a tech that was evolved free refunds nothing.
            return (int)(-GetTechCostPaid(tech) * tech.refundPerc);
        }
        int cost = TypeDevolveCost(tech.gridType);
        if (tech.devolveCostMultipler > 0f)
        {
            // With a multiplier the cost is made positive before scaling. For example, -3 × 1.5 =
            // 4.5, floored to 4.
            cost = Mathf.FloorToInt(Mathf.Abs(cost) * tech.devolveCostMultipler);
        }
        int evolveCost = GetEvolveCost(tech);
        // This caps any refund at the evolve price. For example, a cost of -10 with an evolve
        // price of 6 becomes -6.
        if (cost < -evolveCost)
        {
            cost = -evolveCost;
        }
        return cost;
    }

    /// <summary>The amount subtracted from a tech's price (a negative mod makes it dearer).</summary>
    public int GetTechCostMod(Technology tech)
    {
        int mod;
        // A null tech or a tech without a mod gives 0.
        return tech != null && techCostMods.TryGetValue(TechKey(tech.id), out mod) ? mod : 0;
    }

    public void SetTechCostMod(Technology tech, int mod)
    {
        if (tech != null)
        {
            // The mod is replaced, not added to, so calling twice with 2 leaves 2.
            techCostMods[TechKey(tech.id)] = mod;
        }
    }

    /// <summary>DNA paid when the tech was evolved; 0 if it was free or is not evolved.</summary>
    public int GetTechCostPaid(Technology tech)
    {
        int paid;
        // The entry exists only while the tech is evolved, because ApplyDeEvolveTech removes it.
        return tech != null && techCostPaid.TryGetValue(TechKey(tech.id), out paid) ? paid : 0;
    }

    /// <summary>Takes DNA from the pool; a negative cost pays DNA back. Prices paid count as spent.</summary>
    public void SpendEvoPoints(int cost)
    {
        // For example, a cost of 6 from a pool of 10 leaves 4 and adds 6 to spent. A cost of -4
        // adds 4 to the pool and leaves spent unchanged.
        evoPoints -= cost;
        if (cost > 0)
        {
            evoPointsSpent += cost;
        }
    }

    // ------------------------------------------------------------------ evolving

    /// <summary>
    /// Evolves a tech. A paid evolution needs a tech the tree offers, without a padlock, that the
    /// DNA pool can afford; a free one (events, mutations) only needs the tech not to be evolved.
    /// </summary>
    public virtual void EvolveTech(Technology tech, bool free)
    {
        // An evolved tech is never evolved again, whether the evolution is paid or free.
        if (tech == null || IsTechEvolved(tech))
        {
            return;
        }
        // A paid evolution fails silently when the tree does not offer the tech, when it is
        // padlocked, or when it is too dear (a price of 6 against a pool of 5 is refused). A free
        // evolution skips all three checks.
        if (!free && (!CanEvolve(tech) || tech.padlocked || GetEvolveCost(tech) > evoPoints))
        {
            return;
        }
        ApplyEvolveTech(tech, free);
    }

    /// <summary>
    /// Evolves a tech unconditionally: pays for it unless free, applies its stat changes, raises its
    /// tab's surcharge, unlocks its ability, padlocks its group, removes the techs it replaces
    /// (unless skipDevolveIDs) and records it.
    /// </summary>
    public virtual void ApplyEvolveTech(Technology tech, bool free, bool skipDevolveIDs = false)
    {
        // This method is public, so it repeats the guard; without it, a second call would charge
        // for the tech and apply its changes twice.
        if (tech == null || IsTechEvolved(tech))
        {
            return;
        }
        string key = TechKey(tech.id);
        // The price is read before any surcharge rise below, so this evolution pays the old rate.
        int cost = free ? 0 : GetEvolveCost(tech);
        if (cost != 0)
        {
            SpendEvoPoints(cost);
        }
        // A free evolution is recorded as paid 0, so a later refund share gives back nothing.
        techCostPaid[key] = cost;
        // The id goes into techEvolved before SetGroupPadlock, which skips evolved techs, so a
        // tech never padlocks itself through its own group.
        techEvolved.Add(key);

        ApplyTechChanges(tech, 1f);

        // The surcharge rises only for paid evolutions of techs that do not skip it, and only when
        // that tab's CostIncrease switch is on.
        if (!free && !tech.skipIncreaseTypeCost)
        {
            // Each paid evolution makes the rest of its tab one DNA dearer.
            if (tech.gridType == Technology.ETechType.transmission && transmissionCostIncrease)
            {
                transmissionExtraCost += 1;
            }
            else if (tech.gridType == Technology.ETechType.symptom && symptomCostIncrease)
            {
                symptomExtraCost += 1;
            }
            else if (tech.gridType == Technology.ETechType.ability && abilityCostIncrease)
            {
                abilityExtraCost += 1;
            }
        }
        // Each ability named in unlockAa, split like requirement text, becomes active.
        foreach (string ability in SplitIds(tech.unlockAa))
        {
            SetAbilityActive(ability);
        }
        SetGroupPadlock(tech.applyPadlockId, true);
        if (!skipDevolveIDs)
        {
            // Techs whose devolveId matches one of this tech's applyDevolveIds are removed free,
            // so no DNA moves and no devolve cost rises. skipDevolveIDs turns this sweep off.
            List<string> devolveIds = SplitIds(tech.applyDevolveIds);
            if (devolveIds.Count > 0)
            {
                foreach (Technology other in technologies.ToArray())
                {
                    if (other != tech && !string.IsNullOrEmpty(other.devolveId) && IsTechEvolved(other)
                        && devolveIds.Exists(id => string.Equals(id, other.devolveId, StringComparison.OrdinalIgnoreCase)))
                    {
                        ApplyDeEvolveTech(other, true);
                    }
                }
            }
        }
        // Paths are rebuilt only when this tech changes the recompute-paths flag, not when the
        // total flag is non-zero.
        if (tech.changeToRecomputePathsFlag != 0f)
        {
            RecalculatePaths();
        }
        // The history record is added and then map modifiers are notified, after all the state
        // changes above.
        RecordTechChange(tech, true);
        MapModsCommon.OnTechEvolved(this, tech, free, true);
    }

    /// <summary>Removes an evolved tech; see ApplyDeEvolveTech.</summary>
    public virtual void DeEvolveTech(Technology tech, bool free = false)
    {
        // Only evolved techs are passed on; anything else is ignored.
        if (tech == null || !IsTechEvolved(tech))
        {
            return;
        }
        ApplyDeEvolveTech(tech, free);
    }

    /// <summary>
    /// Removes an evolved tech: pays its de-evolve cost (or takes the refund) unless free, reverses
    /// its stat changes, raises its tab's devolve cost, and records it.
    /// </summary>
    public virtual void ApplyDeEvolveTech(Technology tech, bool free = false)
    {
        if (tech == null || !IsTechEvolved(tech))
        {
            return;
        }
        string key = TechKey(tech.id);
        // A free removal skips both the charge and the devolve-cost rise. A paid removal may have
        // a negative cost, which is a refund.
        if (!free)
        {
            // The cost is read before the tab's devolve cost rises, so this removal pays the old
            // rate. For example, symptomDevolveCost 2 with an increase of 1 charges 2 now and 3
            // next time.
            int cost = GetDeEvolveCost(tech);
            if (cost != 0)
            {
                SpendEvoPoints(cost);
            }
            if (tech.gridType == Technology.ETechType.transmission)
            {
                transmissionDevolveCost += transmissionDevolveCostIncrease;
            }
            else if (tech.gridType == Technology.ETechType.symptom)
            {
                symptomDevolveCost += symptomDevolveCostIncrease;
            }
            else if (tech.gridType == Technology.ETechType.ability)
            {
                abilityDevolveCost += abilityDevolveCostIncrease;
            }
        }
        // The id leaves techEvolved before the ability check and SetGroupPadlock. The ability
        // check tests other techs, and SetGroupPadlock only touches unevolved techs.
        techEvolved.Remove(key);
        techCostPaid.Remove(key);

        // Sign -1 reverses the earlier ApplyTechChanges exactly only while the tech's changeTo
        // values are unchanged since it was evolved.
        ApplyTechChanges(tech, -1f);

        // An ability stays while another evolved tech still unlocks it.
        foreach (string ability in SplitIds(tech.unlockAa))
        {
            // The ability is removed only if no other evolved tech lists it in its unlockAa.
            if (!technologies.Exists(t => t != tech && IsTechEvolved(t) && SplitIds(t.unlockAa).Contains(ability)))
            {
                activeAbilities.Remove(ability);
            }
        }
        // The group's unevolved techs are released from the padlock.
        SetGroupPadlock(tech.applyPadlockId, false);
        if (tech.changeToRecomputePathsFlag != 0f)
        {
            RecalculatePaths();
        }
        RecordTechChange(tech, false);
        MapModsCommon.OnTechEvolved(this, tech, free, false);
    }

    /// <summary>Padlocks (or frees) the unevolved techs whose padlockId is one of the given ids.</summary>
    private void SetGroupPadlock(string padlockIds, bool locked)
    {
        // A tech with no applyPadlockId gives no ids, so nothing is touched.
        List<string> ids = SplitIds(padlockIds);
        if (ids.Count == 0)
        {
            return;
        }
        foreach (Technology t in technologies)
        {
            // Evolved techs keep their padlock state; only unevolved group members change.
            if (!string.IsNullOrEmpty(t.padlockId) && !IsTechEvolved(t)
                && ids.Exists(id => string.Equals(id, t.padlockId, StringComparison.OrdinalIgnoreCase)))
            {
                t.padlocked = locked;
            }
        }
    }

    private void RecordTechChange(Technology tech, bool evolved)
    {
        // history.Count is read before Add, so it becomes the new record's index.
        history.Add(new TechHistory(tech.id, evolved, turnNumber, history.Count, this));
        IGame game = CGameManager.game;
        // A replay event is recorded only while recording, not while a replay plays back, and only
        // when the game, the replay data and the world all exist.
        if (game != null && !game.IsReplayActive && game.ReplayData != null && World.instance != null)
        {
            game.ReplayData.AddEvent(evolved ? ReplayData.ReplayEventType.TECH_EVOLVED : ReplayData.ReplayEventType.TECH_DEEVOLVED,
                World.instance.DiseaseTurn, World.instance.eventTurn, this, tech.id);
        }
    }

    /// <summary>Adds (sign 1) or removes (sign -1) a tech's changes to this disease's stats.</summary>
    private void ApplyTechChanges(Technology t, float sign)
    {
        // Every line scales by sign, so evolving and then de-evolving cancel out. For example,
        // changeToInfectiousness 2 adds 2 to globalInfectiousnessMax and later takes 2 away.
        globalInfectiousnessMax += sign * t.changeToInfectiousness;
        globalSeverityMax += sign * t.changeToSeverity;
        globalLethalityMax += sign * t.changeToLethality;
        landTransmission += sign * t.changeToLandTransmission;
        seaTransmission += sign * t.changeToSeaTransmission;
        airTransmission += sign * t.changeToAirTransmission;
        corpseTransmission += sign * t.changeToCorpseTransmission;
        wealthy += sign * t.changeToWealthy;
        poverty += sign * t.changeToPoverty;
        urban += sign * t.changeToUrban;
        rural += sign * t.changeToRural;
        hot += sign * t.changeToHot;
        cold += sign * t.changeToCold;
        humid += sign * t.changeToHumid;
        arid += sign * t.changeToArid;
        cureBaseMultiplier += sign * t.changeToCureBaseMultiplier;
        researchInefficiencyMultiplier += sign * t.changeToResearchInefficiencyMultiplier;
        mutation += sign * t.changeToMutation;

        apeXSpeciesInfectiousness += sign * t.changeToApeXSpeciesInfectiousness;
        apeInfectiousness += sign * t.changeToApeInfectiousness;
        apeLethality += sign * t.changeToApeLethality;
        apeRescueAbility += sign * t.changeToApeRescueAbility;
        apeStrength += sign * t.changeToApeStrength;
        apeIntelligence += sign * t.changeToApeIntelligence;
        apeSpeed += sign * t.changeToApeSpeed;
        apeSurvival += sign * t.changeToApeSurvival;
        changeToHumanImmunity += sign * t.changeToHumanImmunity;
        migrationCountryDistanceMax += sign * t.changeToMigrationCountryDistanceMax;
        migrationDistanceLandMod += sign * t.changeToMigrationDistanceLandMod;
        migrationDistanceWaterMod += sign * t.changeToMigrationDistanceWaterMod;
        apeHordeSpeed += sign * t.changeToApeHordeSpeed;
        colonyInfectionBoost += sign * t.changeToColonyInfectionBoost;
        apeColonyBonusPoints += sign * t.changeToApeColonyBonusPoints;
        apeIntelligenceFlag += sign * t.changeToApeIntelligenceFlag;
        recomputePathsFlag += sign * t.changeToRecomputePathsFlag;
        hordeWaterSpeed += sign * t.changeToHordeWaterSpeed;

        sporeCounter += sign * t.changeToSporeCounter;
        nucleicAcidFlag += sign * t.changeToNucleicAcidFlag;
        replicationOverloadFlag += sign * t.changeToReplicationOverloadFlag;
        interceptorOverloadFlag += sign * t.changeToInterceptorOverloadFlag;
        geneCompressionCounter += sign * t.changeToGeneCompressionCounter;
        wormPlaneChance += sign * t.changeToWormPlaneChance;
        // For int stats the product is truncated toward zero. A change of 1.5 adds 1 on evolve and
        // removes 1 on de-evolve, so the pair still cancels.
        transcendenceFlag += (int)(sign * t.changeToTranscendenceFlag);

        zombieCombatStrength += sign * t.changeToZCombatStrength;
        zombieConversionMod += sign * t.changeToZombieConversionMod;
        reanimateZombieCombatStrengthMod += sign * t.changeToLocalZCombatStrengthMod;
        hordeSize += sign * t.changeToHordeSize;
        decayPercentReduction += sign * t.changeToDecayPercReduction;
        zombieTechMummy += sign * t.changeToTechMummy;

        trojanInfectiousness += (int)(sign * t.changeToTrojanInfectiousness);
        trojanLethality += (int)(sign * t.changeToTrojanLethality);
        trojanPublicOrder += sign * t.changeToTrojanPublicOrder;
        trojanDna += (int)(sign * t.changeToTrojanDna);
        trojanInfected += (int)(sign * t.changeToTrojanInfected);

        vampireBonus += (int)(sign * t.changeToVampireBonus);
        vampHealSacrificeMod += sign * t.changeToVampHealSacrificeMod;
        vampireInfectionBoost += (int)(sign * t.changeToVampireInfectionBoost);
        castleHealingMod += sign * t.changeToCastleHealingMod;
        castleColdClimateResearchMod += sign * t.changeToCastleColdClimateResearchMod;
        castleHeatClimateResearchMod += sign * t.changeToCastleHeatClimateResearchMod;
        castleWealthyResearchMod += sign * t.changeToCastleWealthyResearchMod;
        vampireStealthMod += (int)(sign * t.changeToVampireStealthMod);
        vampireConversionMod += sign * t.changeToVampireConversionMod;
        castleDnaCounter += (int)(sign * t.changeToCastleDnaCounter);
        castleReturnSpeed += sign * t.changeToCastleReturnSpeed;
        deadBodyTransmission += sign * t.changeToDeadBodyTransmission;

        // Here the sign is cast to int first and then multiplies an int change, so the result is
        // exact.
        themeQty += (int)sign * t.themeQtyChange;
        mechanicsQty += (int)sign * t.mechanicsQtyChange;
        componentQty += (int)sign * t.componentQtyChange;
        playerQty += (int)sign * t.playerQtyChange;

        globalMedicalCapacityMultiplier += sign * t.changeToGlobalMedicalCapacityMultiplier;
        globalInfectMod += sign * t.changeToGlobalInfectMod;
        globalLethalityMod += sign * t.changeToGlobalLethalityMod;
        contactTracingEffectivenessMult += sign * t.changeToContactTracingEffectivenessMulti;
        medicalCapacityEffectivenessMulti += sign * t.changeToMedicalCapacityEffectivenessMulti;
        lockdownEffectivenessMult += sign * t.changeToLockdownEffectivenessMulti;
        economyDefenseEffectivenessMulti += sign * t.changeToEconomyDefenseEffectivenessMulti;
        globalLocalPriorityMultiplier += sign * t.changeToLocalPriorityMultiplier;
        globalPriorityAlertModifier += sign * t.changeToGlobalPriorityAlertModifier;
        connectedLocalPriorityMultiplier += sign * t.changeToConnectedLocalPriorityMultiplier;
        alertLevel += (int)sign * t.changeToAlertLevel;
        reproductionVisual += sign * t.changeToReproductionVisual;
        mortalityVisual += sign * t.changeToMortalityVisual;
        unrestVisual += sign * t.changeToUnrestVisual;
        landTravelRestriction += sign * t.changeToLandTravelRestriction;
        airTravelRestriction += sign * t.changeToAirTravelRestriction;
        oceanTravelRestriction += sign * t.changeToOceanTravelRestriction;
        developmentSpeed += sign * t.changeToDevelopmentSpeed;
        understandingSpeed += sign * t.changeToUnderstandingSpeed;
        manufactureSpeed += sign * t.changeToManufactureSpeed;
        diseaseDNAComplexity += sign * t.changeToDnaComplexity;
        authorityMod += sign * t.changeToAuthorityMod;
        authLossInfMulti += sign * t.changeToAuthorityInfMulti;
        authLossDeadMulti += sign * t.changeToAuthorityDeadMulti;
        groundInfection += sign * t.changeToGroundInfection;
        // The censorship timer is only set on evolve, truncated to int, and a removal does not
        // reset it.
        if (sign > 0f && t.setAuthCensorshipTimer != 0f)
        {
            authCensorshipTimer = (int)t.setAuthCensorshipTimer;
        }
    }

    // ------------------------------------------------------------------ random evolution

    /// <summary>
    /// Mutates one random tech, free, from the given ids; with none given, from any symptom (and
    /// transmissions or abilities when those random mutations are on). Returns it, or null.
    /// </summary>
    public Technology EvolveRandomTech(string[] randomTech)
    {
        List<Technology> candidates;
        // Ids are looked up one by one; unknown ids, repeats and techs that CanMutateInto rejects
        // are dropped.
        if (randomTech != null && randomTech.Length > 0)
        {
            candidates = new List<Technology>();
            foreach (string id in randomTech)
            {
                Technology t = GetTechnology(id);
                if (t != null && !candidates.Contains(t) && CanMutateInto(t))
                {
                    candidates.Add(t);
                }
            }
        }
        else
        {
            // With no ids given, symptoms are always eligible, while transmissions and abilities
            // need their random-mutation switch on.
            candidates = technologies.FindAll(t => CanMutateInto(t)
                && (t.gridType == Technology.ETechType.symptom
                    || (t.gridType == Technology.ETechType.transmission && transmissionRandomMutations)
                    || (t.gridType == Technology.ETechType.ability && abilityRandomMutations)));
        }
        return MutateOneOf(candidates);
    }

    /// <summary>Mutates one random tech of a tab (or of any tab for all), free. Returns it, or null.</summary>
    public Technology EvolveRandomTech(Technology.ETechType type)
    {
        // The type all makes every tab eligible.
        return MutateOneOf(technologies.FindAll(t => CanMutateInto(t) && (type == Technology.ETechType.all || t.gridType == type)));
    }

    /// <summary>Removes one random evolved tech that may be removed, free. Returns it, or null.</summary>
    public Technology DeEvolveRandomTech()
    {
        // Pre-evolved techs, techs that may not be de-evolved and techs that CanMutate rejects are
        // never removed at random.
        List<Technology> candidates = technologies.FindAll(t => CanDeEvolve(t) && !t.isPreEvolved && CanMutate(t.id));
        if (candidates.Count == 0)
        {
            return null;
        }
        // The bounds 0 and Count - 1 span the valid indexes of the list.
        Technology tech = candidates[ModelUtils.IntRand(0, candidates.Count - 1)];
        DeEvolveTech(tech, true);
        return tech;
    }

    private bool CanMutateInto(Technology t)
    {
        // These are the same checks a paid evolution makes, minus the cost and plus CanMutate.
        return !IsTechEvolved(t) && !t.padlocked && !t.eventLocked && IsTechAvailable(t) && CanMutate(t.id);
    }

    private Technology MutateOneOf(List<Technology> candidates)
    {
        if (candidates.Count == 0)
        {
            return null;
        }
        Technology tech = candidates[ModelUtils.IntRand(0, candidates.Count - 1)];
        // The evolution is free, so no DNA is charged and the surcharge does not rise. The check
        // after it returns null if the tech did not end up evolved.
        EvolveTech(tech, true);
        return IsTechEvolved(tech) ? tech : null;
    }

    // ------------------------------------------------------------------ genes

    /// <summary>
    /// Applies a chosen gene. A gene whose id names a generic disease flag (directly, or as
    /// "Gene" plus the id without underscores) sets that flag.
    /// </summary>
    public virtual void ApplyGene(Gene gene)
    {
        if (gene == null || string.IsNullOrEmpty(gene.id))
        {
            return;
        }
        EGenericDiseaseFlag flag;
        // The id is parsed as given first, then as "Gene" plus the id with underscores dropped,
        // both ignoring case. An id matching neither does nothing.
        if (Enum.TryParse(gene.id, true, out flag) || Enum.TryParse("Gene" + gene.id.Replace("_", ""), true, out flag))
        {
            AddFlag(flag);
        }
    }

    // ------------------------------------------------------------------ cheats and flags

    public static int GetCheatFlag(ECheatType type)
    {
        // NONE gives 0, so it sets no bit.
        return type == ECheatType.NONE ? 0 : 1 << (int)type;
    }

    public bool HasCheat(ECheatType type)
    {
        int flag = GetCheatFlag(type);
        // The flag check makes HasCheat(NONE) always false.
        return flag != 0 && (cheatFlags & flag) != 0;
    }

    /// <summary>
    /// This property is virtual, so HasFlag and AddFlag read and write whatever storage an override
    /// uses.
    /// </summary>
    public virtual EGenericDiseaseFlag genericFlags { get; set; }

    public bool HasFlag(EGenericDiseaseFlag flag)
    {
        // With a combined flag this is true when any one of its bits is set, not all of them;
        // HasFlag(None) is always false.
        return (genericFlags & flag) != 0;
    }

    public void AddFlag(EGenericDiseaseFlag flag)
    {
        // Setting a flag again has no effect, and nothing in this class clears flags.
        genericFlags |= flag;
    }

    // ------------------------------------------------------------------ countries

    /// <summary>
    /// This disease's state in a country, created on first use; with create false a missing one
    /// gives null.
    /// </summary>
    public LocalDisease GetLocalDisease(Country c, bool create = true)
    {
        if (c == null)
        {
            return null;
        }
        LocalDisease ld;
        // With create false, a missing record leaves ld at null, which is returned.
        if (!countryData.TryGetValue(c, out ld) && create)
        {
            ld = CreateLocalDisease(c);
        }
        return ld;
    }

    /// <summary>
    /// Starts the disease in a country: every country gets its local disease, the country becomes
    /// the nexus and its starting DNA bonus is paid.
    /// </summary>
    public virtual void SetNexus(Country c)
    {
        if (World.instance != null)
        {
            foreach (Country country in World.instance.countries)
            {
                // Every country's record is created before the nexus is set.
                GetLocalDisease(country);
            }
        }
        nexus = c;
        c.diseaseNexus = this;
        // The country's start bonus is added to the pool, not assigned to it.
        evoPoints += c.startCountryEvoBonus;
    }

    /// <summary>A random infected country other than c; null when there is none.</summary>
    public Country GetRandomInfectedCountry(Country c)
    {
        // Passing null for c excludes nothing, so any infected country can be chosen.
        List<Country> candidates = infectedCountries.FindAll(x => x != c);
        return candidates.Count == 0 ? null : candidates[ModelUtils.IntRand(0, candidates.Count - 1)];
    }

    /// <summary>The country event texts talk about: the most infected country, else the nexus, else the first country.</summary>
    public Country GetGuaranteedEventCountry()
    {
        Country best = null;
        long bestInfected = 0;
        foreach (Country c in infectedCountries)
        {
            LocalDisease ld = GetLocalDisease(c, false);
            // Strictly greater than 0, so a country with no infected is never picked. On a tie the
            // earlier country in the list is kept.
            if (ld != null && ld.allInfected > bestInfected)
            {
                best = c;
                bestInfected = ld.allInfected;
            }
        }
        if (best == null)
        {
            best = nexus;
        }
        // The last fallback is the first country. With no world or no countries, the result is
        // null.
        if (best == null && World.instance != null && World.instance.countries.Count > 0)
        {
            best = World.instance.countries[0];
        }
        return best;
    }

    /// <summary>Picks the country that develops the super cure: a random wealthy country other than the nexus.</summary>
    public void FindSuperCureCountry()
    {
        List<Country> countries = World.instance.countries;
        // Wealthy countries other than the nexus come first, then any country other than the
        // nexus.
        List<Country> candidates = countries.FindAll(c => c != nexus && c.wealthy);
        if (candidates.Count == 0)
        {
            candidates = countries.FindAll(c => c != nexus);
        }
        if (candidates.Count == 0)
        {
            // With no candidates, superCureCountry keeps its earlier value.
            return;
        }
        superCureCountry = candidates[ModelUtils.IntRand(0, candidates.Count - 1)];
        // The chosen country's record is created if needed and marked.
        GetLocalDisease(superCureCountry).isSuperCureCountry = true;
    }

    /// <summary>A random country that could host a new ape lab (wealthy first), or null.</summary>
    public Country GetSuitableApeLabCountry()
    {
        List<Country> countries = World.instance.countries;
        // Candidates need no lab and healthy people. The wealthy filter is dropped only when no
        // wealthy country qualifies.
        List<Country> candidates = countries.FindAll(c => !c.hasApeLab && c.wealthy && c.totalHealthy > 0);
        if (candidates.Count == 0)
        {
            candidates = countries.FindAll(c => !c.hasApeLab && c.totalHealthy > 0);
        }
        return candidates.Count == 0 ? null : candidates[ModelUtils.IntRand(0, candidates.Count - 1)];
    }

    /// <summary>
    /// A random country for a vampire research lab: no lab yet, people alive, no castle and no
    /// vampire there, wealthy first; null when none fits.
    /// </summary>
    public Country GetSuitableVampireResearchLabCountry()
    {
        List<Country> countries = World.instance.countries;
        // Evaluating fits calls GetLocalDisease(c), which creates a record for each country it
        // checks.
        Predicate<Country> fits = c => !c.hasApeLab && c.totalHealthy > 0 && GetVampires(c).Count == 0
            && GetLocalDisease(c).castleState != ECastleState.CASTLE_ALIVE;
        List<Country> candidates = countries.FindAll(c => fits(c) && c.wealthy);
        if (candidates.Count == 0)
        {
            candidates = countries.FindAll(fits);
        }
        return candidates.Count == 0 ? null : candidates[ModelUtils.IntRand(0, candidates.Count - 1)];
    }

    /// <summary>Bumps the path version, so every local disease rebuilds its migration paths.</summary>
    public void RecalculatePaths()
    {
        pathFinderStatus++;
    }

    /// <summary>
    /// The setter is private; only RecalculatePaths changes this value, always by adding 1.
    /// </summary>
    public int pathFinderStatus { get; private set; }

    // ------------------------------------------------------------------ totals read live from the countries

    public long GetCurrentTotalInfected()
    {
        return SumLocal(ld => ld.allInfected);
    }

    public long GetCurrentTotalControlledInfected()
    {
        return SumLocal(ld => ld.controlledInfected);
    }

    public long GetCurrentTotalUncontrolledInfected()
    {
        return SumLocal(ld => ld.uncontrolledInfected);
    }

    public long GetCurrentTotalKilled()
    {
        return SumLocal(ld => ld.killedPopulation);
    }

    public long GetCurrentTotalZombie()
    {
        return SumLocal(ld => ld.zombie);
    }

    public long GetCurrentTotalInfectedApes()
    {
        return SumLocal(ld => ld.apeInfectedPopulation);
    }

    public long GetCurrentTotalDeadApes()
    {
        return SumLocal(ld => ld.apeDeadPopulation);
    }

    long SumLocal(System.Func<LocalDisease, long> value)
    {
        // The totals are summed in long over localDiseases, so a country without a record adds 0.
        long total = 0;
        foreach (LocalDisease ld in localDiseases)
        {
            total += value(ld);
        }
        return total;
    }

    /// <summary>Countries where this disease's team has gathered intelligence.</summary>
    public int numCountriesIntel
    {
        // This counts this disease's records with intel, not the countries in the world.
        get { return localDiseases.FindAll(ld => ld.hasIntel).Count; }
    }

    /// <summary>Infected countries among those with intelligence.</summary>
    public float infectedCountriesIntel
    {
        get { return localDiseases.FindAll(ld => ld.hasIntel && ld.allInfected > 0).Count; }
    }

    /// <summary>Dead people in the countries with intelligence.</summary>
    public float totalDeadIntel
    {
        get
        {
            float total = 0f;
            foreach (LocalDisease ld in localDiseases)
            {
                if (ld.hasIntel)
                {
                    // Deaths and recoveries here are country-wide numbers, not this disease's own.
                    total += ld.country.deadPopulation;
                }
            }
            return total;
        }
    }

    /// <summary>Recovered people in the countries with intelligence, the ones the death-rate estimate can see.</summary>
    public float totalHealthyRecovered
    {
        get
        {
            float total = 0f;
            foreach (LocalDisease ld in localDiseases)
            {
                if (ld.hasIntel)
                {
                    total += ld.country.healthyRecoveredPopulation;
                }
            }
            return total;
        }
    }

    public float globalDeadPerc
    {
        // These aliases read the virtual percent properties, so an override's storage is what they
        // show.
        get { return globalDeadPercent; }
    }

    public float globalZombiePerc
    {
        get { return globalZombiePercent; }
    }

    public float apeTotalInfectedPerc
    {
        get { return apeTotalInfectedPercent; }
    }

    public float apeTotalHealthyPerc
    {
        get { return apeTotalHealthyPercent; }
    }

    /// <summary>Days until the cure is complete at today's research rate; 0 when done or when research has not started.</summary>
    public int CureDaysRemaining
    {
        get
        {
            // For example, requirements 1000 with research 400 at 50 per turn gives 600 / 50 = 12
            // days. A remainder of 601 gives 12.02, which is rounded up to 13.
            float remaining = cureRequirements - globalCureResearch;
            if (remaining <= 0f || globalCureResearchThisTurn <= 0f)
            {
                return 0;
            }
            // The cap of 36500 keeps a tiny daily rate from giving a huge or overflowing day
            // count.
            return Mathf.Min(36500, Mathf.CeilToInt(remaining / globalCureResearchThisTurn));
        }
    }

    /// <summary>
    /// Research needed for a vaccine stage lasting the given months: the share of a year of the
    /// base cure requirement, scaled by the disease's DNA complexity.
    /// </summary>
    public float ConvertMonthsToResearchRequirement(float months)
    {
        // For example, base 1200, complexity 1 and 3 months give 300. A negative complexity counts
        // as 0, and the result is never below 1.
        return Mathf.Max(1f, cureRequirementBase * Mathf.Max(0f, diseaseDNAComplexity) * months / 12f);
    }

    // ------------------------------------------------------------------ weekly changes and authority

    /// <summary>Percentage change of the infected share against a week ago.</summary>
    public float infectedWeekly
    {
        get { return WeeklyPercent(infectedPercWeeklyChange, globalInfectedPercent); }
    }

    /// <summary>Percentage change of the dead share against a week ago.</summary>
    public float deadWeekly
    {
        get { return WeeklyPercent(deadPercWeeklyChange, globalDeadPercent); }
    }

    /// <summary>Authority now minus authority a week ago: negative means falling.</summary>
    public float authorityWeekly
    {
        // For example, authority 40 now against an oldest value of 50 gives -10. With no history
        // the answer is 0.
        get { return authorityWeeklyChange.Count() == 0 ? 0f : authority - authorityWeeklyChange.Oldest(); }
    }

    private static float WeeklyPercent(MovingAverage week, float now)
    {
        float oldest = week.Oldest();
        // For example, oldest 2 and now 3 give +50. An oldest value of 0 gives 0 instead of
        // dividing by zero.
        return oldest != 0f ? (now - oldest) / oldest * 100f : 0f;
    }

    /// <summary>
    /// The four causes of lost authority, largest first: the latest day's losses for days 1, the
    /// whole tracked week otherwise. Always four entries.
    /// </summary>
    public List<AuthorityLoss> GetAuthorityLossReasons(int days)
    {
        List<AuthorityLoss> reasons = new List<AuthorityLoss>
        {
            new AuthorityLoss(EAuthLoss.AUTH_LOSS_PANIC, LossOver(authLossInfectedList, days)),
            new AuthorityLoss(EAuthLoss.AUTH_LOSS_DEATHS, LossOver(authLossDeadList, days)),
            new AuthorityLoss(EAuthLoss.AUTH_LOSS_SPREAD, LossOver(authLossOtherList, days)),
            new AuthorityLoss(EAuthLoss.AUTH_LOSS_COMPLIANCE, LossOver(authLossComplianceList, days))
        };
        // Insertion sort keeps the listed order for equal amounts.
        for (int i = 1; i < reasons.Count; i++)
        {
            AuthorityLoss r = reasons[i];
            int j = i - 1;
            // For example, amounts panic 1, deaths 3, spread 3 and compliance 0 sort to deaths,
            // spread, panic, compliance.
            while (j >= 0 && reasons[j].amount < r.amount)
            {
                reasons[j + 1] = reasons[j];
                j--;
            }
            reasons[j + 1] = r;
        }
        return reasons;
    }

    private static float LossOver(MovingAverage list, int days)
    {
        if (list.Count() == 0)
        {
            return 0f;
        }
        // Days 1 gives the newest day; any other value, 3 included, gives the sum of everything
        // tracked. An empty list gives 0.
        return days == 1 ? list.Newest() : list.Sum();
    }

    /// <summary>Localised lines for the causes that cost authority this week, largest first, at most count.</summary>
    public List<string> GetTopAuthorityLossReasons(int count)
    {
        List<string> lines = new List<string>();
        foreach (AuthorityLoss loss in GetAuthorityLossReasons(7))
        {
            // The reasons are sorted largest first, so once an amount is 0 or less, every later
            // one is too.
            if (lines.Count >= count || loss.amount <= 0f)
            {
                break;
            }
            // The title text itself is the localisation key, and %s is replaced after the lookup.
            lines.Add(CLocalisationManager.GetText(AuthorityLossTitle(loss.type)).Replace("%s", name));
        }
        return lines;
    }

    /// <summary>Advice against this week's largest cause of lost authority; empty when authority is not falling.</summary>
    public string GetAuthorityLossTip()
    {
        AuthorityLoss top = GetAuthorityLossReasons(7)[0];
        // The tip is empty when the largest cause is 0 or when authority is not falling. With no
        // history authorityWeekly is 0, which also counts as not falling.
        if (top.amount <= 0f || authorityWeekly >= 0f)
        {
            return string.Empty;
        }
        return CLocalisationManager.GetText(AuthorityLossAdvice(top.type));
    }

    private static string AuthorityLossTitle(EAuthLoss type)
    {
        // The default case covers compliance and any other value.
        switch (type)
        {
            case EAuthLoss.AUTH_LOSS_PANIC: return "%s Panic hurts Authority";
            case EAuthLoss.AUTH_LOSS_DEATHS: return "%s Fatality rate hurts Authority";
            case EAuthLoss.AUTH_LOSS_SPREAD: return "%s spread hurts Authority";
            default: return "Non-Compliance damaging Authority";
        }
    }

    private static string AuthorityLossAdvice(EAuthLoss type)
    {
        switch (type)
        {
            case EAuthLoss.AUTH_LOSS_PANIC: return "Infected people are panicking about dying. Fund Response initiatives and lockdowns to reduce Infection";
            case EAuthLoss.AUTH_LOSS_DEATHS: return "Too many dead people. Fund Response initiatives and lockdowns to reduce the Fatality rate";
            case EAuthLoss.AUTH_LOSS_SPREAD: return "Too many countries infected. Use Quarantine measures to slow the spread";
            default: return "Too much Non-Compliance. Fund economic easing initiatives or disable Quarantine measures";
        }
    }

    // ------------------------------------------------------------------ active abilities

    public bool IsAbilityActive(string ability)
    {
        // The set uses the default string comparer, so unlike tech ids, ability names are
        // case-sensitive.
        return !string.IsNullOrEmpty(ability) && activeAbilities.Contains(ability);
    }

    /// <summary>Makes an ability (named as its EAbilityType member) available to the player.</summary>
    public void SetAbilityActive(string ability)
    {
        if (!string.IsNullOrEmpty(ability))
        {
            activeAbilities.Add(ability);
        }
    }

    /// <summary>
    /// DNA an ability costs now: its base cost plus the global modifier and the ability's extra
    /// cost, never below 0. Free abilities, and vampire flight or blood rage once a tech made them
    /// free, cost nothing.
    /// </summary>
    public virtual float GetActiveAbilityCost(ActiveAbility ability, EAbilityType abilityType)
    {
        // A null ability, or one marked free, costs nothing.
        if (ability == null || ability.aaIsFree != 0)
        {
            return 0f;
        }
        // Any value above 0 in these two stats makes the ability free.
        if ((abilityType == EAbilityType.vampiretravel && vampFlightCostsZero > 0f)
            || (abilityType == EAbilityType.bloodrage && vampRageCostZero > 0f))
        {
            return 0f;
        }
        int extra;
        aaCostAdditional.TryGetValue(abilityType, out extra);
        // For example, base 5, modifier -2 and extra 1 give 4. A modifier of -10 would give -4,
        // which Max raises to 0.
        return Mathf.Max(0, ability.aaCost + aaCostModifier + extra);
    }

    /// <summary>Sets an ability's extra cost on top of its base cost.</summary>
    public void SetAACostAdditional(EAbilityType abilityType, int extra)
    {
        // This replaces the extra cost, while AdjustAACost adds to it.
        aaCostAdditional[abilityType] = extra;
    }

    /// <summary>Adds to an ability's extra cost.</summary>
    public void AdjustAACost(EAbilityType abilityType, int change)
    {
        int extra;
        aaCostAdditional.TryGetValue(abilityType, out extra);
        // A missing entry starts at 0, so adjusting by +2 and then +1 leaves 3.
        aaCostAdditional[abilityType] = extra + change;
    }

    /// <summary>Counts a use of an ability.</summary>
    public virtual void RecordActiveAbilityUse(EAbilityType type)
    {
        int uses;
        aaUseCount.TryGetValue(type, out uses);
        aaUseCount[type] = uses + 1;
    }

    // ------------------------------------------------------------------ bonus icons

    /// <summary>A bubble faded without being clicked: frees its slot and counts it as missed.</summary>
    public virtual void OnBonusIconHidden(BonusIcon b)
    {
        // Icon types not listed are ignored.
        switch (b.type)
        {
            case BonusIcon.EBonusIconType.DNA:
                dnaBubbleShowing = false;
                numDNABubblesWithoutTouch++;
                break;
            case BonusIcon.EBonusIconType.CURE:
                numCureBubblesWithoutTouch++;
                // A cure bubble also hides the lab bubble flag on its country's existing record;
                // no record is created for this.
                if (b.country != null)
                {
                    LocalDisease ld = GetLocalDisease(b.country, false);
                    if (ld != null)
                    {
                        ld.labCureBubbleVisible = false;
                    }
                }
                break;
            case BonusIcon.EBonusIconType.INFECT:
                numInfectBubblesWithoutTouch++;
                break;
            case BonusIcon.EBonusIconType.CASTLE:
                numCastleBubblesWithoutTouch++;
                break;
        }
    }

    /// <summary>Another disease's DNA, infection and nexus bubbles can be taken by clicking them first.</summary>
    public bool CanSteal(BonusIcon b)
    {
        // A disease can never steal its own bubbles or a null icon.
        if (b == null || b.disease == this)
        {
            return false;
        }
        switch (b.type)
        {
            case BonusIcon.EBonusIconType.DNA:
            case BonusIcon.EBonusIconType.INFECT:
            case BonusIcon.EBonusIconType.NEXUS_DNA:
            case BonusIcon.EBonusIconType.NEXUS_FOUND:
                return true;
        }
        return false;
    }

    /// <summary>Takes another disease's bubble: the owner loses it and this disease gets its reward.</summary>
    public void StealBonusIcon(BonusIcon b)
    {
        // Only a DNA bubble clears its owner's showing flag. The reward comes from this disease's
        // OnBonusIconClicked.
        if (b.disease != null && b.type == BonusIcon.EBonusIconType.DNA)
        {
            b.disease.dnaBubbleShowing = false;
        }
        OnBonusIconClicked(b);
    }

    // ------------------------------------------------------------------ outbreak missions and continents

    /// <summary>
    /// In an outbreak mission, the fraction of a gene bonus becomes a seeded chance of one extra
    /// point (0.3 gives 1 three times in ten); whole points are counted by the callers. Outside
    /// missions it is 0.
    /// </summary>
    public int GetOutbreakGeneBonusValue(float val, int seed)
    {
        if (Mission == null)
        {
            return 0;
        }
        // For example, val 2.3 leaves a fraction of 0.3; the whole 2 is not counted here.
        float fraction = val - Mathf.Floor(val);
        if (fraction <= 0f)
        {
            return 0;
        }
        // The seed adds the mission seed, the caller's seed and the turn, so the same inputs on
        // the same turn always give the same roll.
        FixedSeedRand rand = new FixedSeedRand(Mission.seed + seed + turnNumber);
        return rand.RandomFloat() < fraction ? 1 : 0;
    }

    private static string ContinentKey(Country.EContinentType continent)
    {
        // The continent member's name is lower-cased and appended to the tech id prefixes below.
        return continent.ToString().ToLowerInvariant();
    }

    /// <summary>Id of the tech that defends a continent against meteors.</summary>
    public string GetContinentMeteorDefenseTech(Country.EContinentType continent)
    {
        return "meteor_defense_" + ContinentKey(continent);
    }

    /// <summary>Id of the tech that strengthens response teams on a continent.</summary>
    public string GetContinentTeamModTech(Country.EContinentType continent)
    {
        return "team_mod_" + ContinentKey(continent);
    }

    /// <summary>Id of the tech that changes the disease's stats on a continent.</summary>
    public string GetContinentStatModTech(Country.EContinentType continent)
    {
        return "stat_mod_" + ContinentKey(continent);
    }

    public bool IsContinentXenolithTeamMod(Country.EContinentType continent)
    {
        // The id goes through IsTechEvolved, which ignores case.
        return IsTechEvolved(GetContinentTeamModTech(continent));
    }

    public bool IsContinentXenolithStatMod(Country.EContinentType continent)
    {
        return IsTechEvolved(GetContinentStatModTech(continent));
    }

    /// <summary>A continent put on alert by its alert tech.</summary>
    public bool IsContinentAlert(Country.EContinentType continent)
    {
        return IsTechEvolved("alert_" + ContinentKey(continent));
    }

    /// <summary>Petri dish picture (1 to 5) as the crystal spreads over the land.</summary>
    public int GetPetridishTier()
    {
        // For example, an average of 0 gives tier 1, 0.45 gives 1 + floor(2.25) = 3, and 1.0 gives
        // 6, which is clamped to 5.
        return Mathf.Clamp(1 + Mathf.FloorToInt(crystalTerrainWeightedAvg * 5f), 1, 5);
    }

    public string GetCrystalTerrainWeightedAvgString()
    {
        // For example, 0.456 is shown as "46%".
        return Mathf.RoundToInt(crystalTerrainWeightedAvg * 100f) + "%";
    }

    /// <summary>Whether the scenario adds its own population group to the HUD.</summary>
    public bool HasScenExtraPop()
    {
        // A scenario that leaves the name null or empty shows no extra group.
        return !string.IsNullOrEmpty(scenExtraPopName);
    }

    // ------------------------------------------------------------------ vampires

    public List<Vampire> GetVampires(Country c)
    {
        // A new list is built on every call.
        return vampires.FindAll(v => v.currentCountry == c);
    }

    public Vampire GetVampire(int vampireID)
    {
        // The first vampire with the id is returned, or null if none has it.
        return vampires.Find(v => v.id == vampireID);
    }

    /// <summary>The vampire in a country closest to a point; one without a position counts as farthest. Null if none.</summary>
    public Vampire GetClosestVampire(Country c, Vector3 position)
    {
        Vampire closest = null;
        float best = float.MaxValue;
        foreach (Vampire v in GetVampires(c))
        {
            float d = v.currentPosition.HasValue ? (v.currentPosition.Value - position).sqrMagnitude : float.MaxValue;
            // The null check takes the first vampire even at the maximum distance. Later ones must
            // be strictly closer, so on a tie the earlier one is kept.
            if (closest == null || d < best)
            {
                closest = v;
                best = d;
            }
        }
        return closest;
    }

    // ------------------------------------------------------------------ names used by scenario files and map modifiers

    public int evo_points
    {
        // These snake-case names pass through to the virtual properties, so an override also
        // receives writes made under these names.
        get { return evoPoints; }
        set { evoPoints = value; }
    }

    public float global_infectiousness_max
    {
        get { return globalInfectiousnessMax; }
        set { globalInfectiousnessMax = value; }
    }

    public float global_lethality_max
    {
        get { return globalLethalityMax; }
        set { globalLethalityMax = value; }
    }

    public float global_severity_max
    {
        get { return globalSeverityMax; }
        set { globalSeverityMax = value; }
    }

    public float land_transmission
    {
        get { return landTransmission; }
        set { landTransmission = value; }
    }

    public float sea_transmission
    {
        get { return seaTransmission; }
        set { seaTransmission = value; }
    }

    public float air_transmission
    {
        get { return airTransmission; }
        set { airTransmission = value; }
    }

    public float corpse_transmission
    {
        get { return corpseTransmission; }
        set { corpseTransmission = value; }
    }

    public float nexus_min_infect
    {
        get { return nexusMinInfect; }
        set { nexusMinInfect = value; }
    }

    public float global_infectiousness_top_multipler
    {
        get { return globalInfectiousnessTopMultipler; }
        set { globalInfectiousnessTopMultipler = value; }
    }

    public float global_infectiousness_bottom_value
    {
        get { return globalInfectiousnessBottomValue; }
        set { globalInfectiousnessBottomValue = value; }
    }

    public float global_severity_top_multipler
    {
        get { return globalSeverityTopMultipler; }
        set { globalSeverityTopMultipler = value; }
    }

    public float global_severity_bottom_value
    {
        get { return globalSeverityBottomValue; }
        set { globalSeverityBottomValue = value; }
    }

    public float global_lethality_top_multipler
    {
        get { return globalLethalityTopMultipler; }
        set { globalLethalityTopMultipler = value; }
    }

    public float global_lethality_bottom_value
    {
        get { return globalLethalityBottomValue; }
        set { globalLethalityBottomValue = value; }
    }

    public float cure_requirement_base_multipler
    {
        get { return cureRequirementBaseMultipler; }
        set { cureRequirementBaseMultipler = value; }
    }

    // ------------------------------------------------------------------ stats the game modes keep in their own records

    public virtual float hiZombifiedPopulation { get; set; }
    public virtual float fortDifficultyModifier { get; set; }
    public virtual float globalDecayChance { get; set; }
    public virtual float globalBattleVictoryCount { get; set; }
    public virtual int hotDecayFlag { get; set; }
    public virtual int _ep2 { get; set; }
    public virtual float hordeSpeed { get; set; }
    public virtual float hordeSize { get; set; }
    public virtual float reanimateSize { get; set; }
    public virtual float hordeWaterSpeed { get; set; }
    public virtual float reanimateZombieCombatStrengthMod { get; set; }
    public virtual float wimpFlag { get; set; }
    /// <summary>
    /// Added to every ability's cost in GetActiveAbilityCost.
    /// </summary>
    public virtual int aaCostModifier { get; set; }
    public virtual bool zombieWin { get; set; }
    public virtual bool zombieLoss { get; set; }
    public virtual bool isSpeedRun { get; set; }
    public virtual bool showExtraPopups { get; set; }
    public virtual float wormPlaneChance { get; set; }
    public virtual int wormBubbleLastDay { get; set; }
    public virtual int numWormBubblesWithoutTouch { get; set; }
    public virtual int daysToGameWin { get; set; }
    public virtual int wormBubbleHiddenStatus { get; set; }
    public virtual long totalInfected { get; set; }
    public virtual long totalControlledInfected { get; set; }
    public virtual long totalDead { get; set; }
    public virtual long totalKilled { get; set; }
    public virtual long totalZombie { get; set; }
    public virtual long totalHealthy { get; set; }
    public virtual long totalUninfected { get; set; }
    public virtual long infectedThisTurn { get; set; }
    public virtual long deadThisTurn { get; set; }
    public virtual long zombiesThisTurn { get; set; }
    public virtual long infectedApesThisTurn { get; set; }
    public virtual double averageInfected { get; set; }
    public virtual double averageDead { get; set; }
    public virtual float globalPriority { get; set; }
    public virtual float globalAwareness { get; set; }
    public virtual float cureResearchAllocationAverage { get; set; }
    public virtual float publicOrderAverage { get; set; }
    public virtual float bonusPriority { get; set; }
    public virtual int priorityCounter { get; set; }
    public virtual int recentEventCounter { get; set; }
    public virtual float globalDeadPercent { get; set; }
    public virtual float globalHealthyPercent { get; set; }
    public virtual float globalUninfectedPercent { get; set; }
    public virtual float globalKilledPercent { get; set; }
    public virtual float globalDeadPriority { get; set; }
    public virtual float researchFocusPriority { get; set; }
    public virtual float researchFocusMod { get; set; }
    public virtual int infectedCountryCount { get; set; }
    public virtual int uninfectedCountryCount { get; set; }
    public virtual int lethalityDelayTurns { get; set; }
    public virtual int turnsUntilGameEnd { get; set; }
    public virtual int totalFlaskBroken { get; set; }
    public virtual int totalFlaskResearched { get; set; }
    public virtual int totalFlaskEmpty { get; set; }
    /// <summary>
    /// isXenolithType compares against this value, and Steam stat names use the same enum's member
    /// names.
    /// </summary>
    public virtual EDiseaseType diseaseType { get; set; }
    public virtual float zombieTechMummy { get; set; }
    public virtual int _t2 { get; set; }
    public virtual bool isScenario { get; set; }
    public virtual int numCheats { get; set; }
    /// <summary>
    /// Holds one bit per cheat, placed by GetCheatFlag; HasCheat reads it.
    /// </summary>
    public virtual int cheatFlags { get; set; }
    public virtual int countryOrigin { get; set; }
    public virtual float populationImmunity { get; set; }
    public virtual float apeTotalHealthy { get; set; }
    public virtual float apeTotalInfected { get; set; }
    public virtual float apeTotalDead { get; set; }
    public virtual float apeTotalAliveGlobal { get; set; }
    public virtual float apeTotalHealthyPercent { get; set; }
    public virtual float apeTotalInfectedPercent { get; set; }
    public virtual float apeTotalDeadPercent { get; set; }
    public virtual float apeXSpeciesInfectiousness { get; set; }
    public virtual float apeInfectiousness { get; set; }
    public virtual float apeRescueAbility { get; set; }
    public virtual float apeStrength { get; set; }
    public virtual float apeLethality { get; set; }
    public virtual float apeIntelligence { get; set; }
    public virtual float apeSurvival { get; set; }
    public virtual float apeSpeed { get; set; }
    public virtual float changeToHumanImmunity { get; set; }
    public virtual long apeHordeStash { get; set; }
    public virtual float apeHordeSpeed { get; set; }
    public virtual int daysSinceGlobalDrone { get; set; }
    public virtual float apePriorityLevelGlobal { get; set; }
    public virtual float migrationCountryDistanceMax { get; set; }
    public virtual float migrationDistanceWaterMod { get; set; }
    public virtual float migrationDistanceLandMod { get; set; }
    public virtual int apeNoticed { get; set; }
    public virtual int intelligentApeNoticed { get; set; }
    public virtual int apeTotalLabs { get; set; }
    public virtual int apeMaxLabs { get; set; }
    public virtual int apeTotalColonies { get; set; }
    public virtual int apeMaxColonies { get; set; }
    public virtual int apeDaysSinceLastColonyBubble { get; set; }
    public virtual int apeColonyChance { get; set; }
    public virtual int apeNumCreateColonyAAUsed { get; set; }
    public virtual float labBaseResearch { get; set; }
    public virtual int labCounter { get; set; }
    public virtual int labSpawnThreshold { get; set; }
    public virtual float apeBonusPriorityGlobal { get; set; }
    public virtual int labDayCounter { get; set; }
    public virtual int apeTotalDestroyedLabs { get; set; }
    public virtual int apeEscapeFlag { get; set; }
    public virtual int genSysWorking { get; set; }
    public virtual int simianNarrativePath { get; set; }
    public virtual float colonyDNABoost { get; set; }
    public virtual float colonyInfectionBoost { get; set; }
    public virtual int droneAttackFlag { get; set; }
    public virtual int apeHumanResponse { get; set; }
    public virtual float apeColonyBonusPoints { get; set; }
    public virtual float apeSlowDeathFlag { get; set; }
    public virtual float apeInfectiousnessBonusFlag { get; set; }
    public virtual float labDestroyDnaFlag { get; set; }
    public virtual float reducedLabResearchFlag { get; set; }
    public virtual int droneThreshold { get; set; }
    public virtual long apeTotalPopulation { get; set; }
    public virtual int noIdeaFlag { get; set; }
    public virtual float sporeCounter { get; set; }
    public virtual float decayPercentReduction { get; set; }
    public virtual float geneCompressionCounter { get; set; }
    public virtual float nucleicAcidFlag { get; set; }
    public virtual float replicationOverloadFlag { get; set; }
    public virtual float interceptorOverloadFlag { get; set; }
    public virtual float apeIntelligenceFlag { get; set; }
    /// <summary>
    /// ApplyTechChanges keeps this total. RecalculatePaths is triggered by each tech's own change
    /// value, not by this total.
    /// </summary>
    public virtual float recomputePathsFlag { get; set; }
    public virtual int transcendenceFlag { get; set; }
    public virtual int trojanInfectiousness { get; set; }
    public virtual int trojanLethality { get; set; }
    public virtual float trojanPublicOrder { get; set; }
    public virtual int trojanDna { get; set; }
    public virtual int trojanInfected { get; set; }
    public virtual int migrationCounter { get; set; }
    public virtual bool isVampire { get; set; }
    public virtual bool vday { get; set; }
    public virtual bool vdayDone { get; set; }
    public virtual bool shadowDay { get; set; }
    public virtual int vampireBonus { get; set; }
    public virtual bool shadowDayDone { get; set; }
    public virtual int shadowDayCounter { get; set; }
    public virtual int vdayCounter { get; set; }
    public virtual int shadowDayLength { get; set; }
    public virtual int vdayLength { get; set; }
    public virtual int vampireInfectionBoost { get; set; }
    public virtual float castleHealingMod { get; set; }
    public virtual float castleColdClimateResearchMod { get; set; }
    public virtual int vampireStealthMod { get; set; }
    public virtual float vampireConversionMod { get; set; }
    public virtual bool shadowPlagueActive { get; set; }
    public virtual float castleWealthyResearchMod { get; set; }
    public virtual float massHypnosisCost { get; set; }
    public virtual float vampireHypnosisImpact { get; set; }
    public virtual int numCastleBubblesWithoutTouch { get; set; }
    public virtual int castleDnaCounter { get; set; }
    public virtual float castleReturnSpeed { get; set; }
    public virtual float castleColdResearch { get; set; }
    public virtual float castleHotResearch { get; set; }
    public virtual float castleWealthyResearch { get; set; }
    public virtual float castleHeatClimateResearchMod { get; set; }
    public virtual float vcomAlert { get; set; }
    public virtual int pulseCastles { get; set; }
    public virtual float vampireActivity { get; set; }
    public virtual int vampireLabLastspawn { get; set; }
    public virtual long vampireConversionPot { get; set; }
    public virtual long vampireConversionPotTrigger { get; set; }
    public virtual int purityEnabledFlag { get; set; }
    public virtual int vampLabWorking { get; set; }
    public virtual int vampLabsDestroyed { get; set; }
    public virtual int vampLabsCurrent { get; set; }
    public virtual float globalVampireActivityBonus { get; set; }
    public virtual int vampireNarrativeStory { get; set; }
    public virtual float vampHealthIncrease { get; set; }
    public virtual float vampLabFortDnaBonus { get; set; }
    /// <summary>
    /// Any value above 0 makes blood rage free in GetActiveAbilityCost.
    /// </summary>
    public virtual float vampRageCostZero { get; set; }
    public virtual float vampBloodRageCasulatiesIncreased { get; set; }
    public virtual float vampBloodRageBonusDna { get; set; }
    public virtual float vampBatRangeBonus { get; set; }
    /// <summary>
    /// Any value above 0 makes vampire travel free.
    /// </summary>
    public virtual float vampFlightCostsZero { get; set; }
    public virtual float vampMoreHealthFasterFlight { get; set; }
    public virtual float vampFlyFasterLoseHealth { get; set; }
    public virtual float vampAutomaticBloodRage { get; set; }
    public virtual float vampHealingBonus { get; set; }
    public virtual float vampLairDefenseBonus { get; set; }
    public virtual float vampActivityLairCountryBonus { get; set; }
    public virtual float vampLairDnaQuicker { get; set; }
    public virtual int castleNumber { get; set; }
    public virtual int fortDestroyedNumber { get; set; }
    public virtual int numberOfFortsCreated { get; set; }
    public virtual float fortDamageBonus { get; set; }
    public virtual float fortCureBonus { get; set; }
    public virtual float numberOfFortsToSpawn { get; set; }
    public virtual float geneticDriftMulti { get; set; }
    public virtual float outbreakLocalPriorityMultiplier { get; set; }
    public virtual float globalResearchAgiMod { get; set; }
    public virtual float globalPublicOrderShield { get; set; }
    public virtual float globalResearchAiAssistMod { get; set; }
    public virtual float minResearchAllocation { get; set; }
    public virtual float outbreakGlobalPriorityMultiplier { get; set; }
    public virtual bool isMiniNecroa { get; set; }
    public virtual string scenario { get; set; }
    /// <summary>
    /// Set by SetNexus. It is skipped by the super-cure choice and is the fallback event country.
    /// </summary>
    public virtual Country nexus { get; set; }
    public virtual Country superCureCountry { get; set; }
    public virtual Country hqCountry { get; set; }
    public virtual Country teamTravelTarget { get; set; }
    public virtual Country drillZeroCountry { get; set; }
    public virtual bool isCure { get; set; }
    public virtual EVaccineProgressStage vaccineStage { get; set; }
    public virtual float vaccineKnowledge { get; set; }
    public virtual float understandingSpeed { get; set; }
    public virtual float globalBaseInfluence { get; set; }
    public virtual int numTotalDeadBubblesDNA { get; set; }
    public virtual float authority { get; set; }
    public virtual int id { get; set; }
    /// <summary>
    /// The DNA pool. SpendEvoPoints subtracts from it, SetNexus adds the start bonus, and paid
    /// evolutions compare their price with it.
    /// </summary>
    public virtual int evoPoints { get; set; }
    public virtual float closedBordersSpreadEnhance { get; set; }
    public virtual float nexusBonus { get; set; }
    public virtual float globalInfectiousness { get; set; }
    public virtual float globalInfectiousnessMax { get; set; }
    public virtual float globalSeverity { get; set; }
    public virtual float globalSeverityMax { get; set; }
    public virtual float globalLethality { get; set; }
    public virtual float globalLethalityMax { get; set; }
    /// <summary>
    /// Cure days remaining are counted from this target minus globalCureResearch.
    /// </summary>
    public virtual float cureRequirements { get; set; }
    public virtual float cureRequirementBase { get; set; }
    public virtual float cureBaseMultiplier { get; set; }
    public virtual float researchInefficiencyMultiplier { get; set; }
    public virtual float researchInefficiency { get; set; }
    public virtual float globalCureResearch { get; set; }
    public virtual float globalCureResearchThisTurn { get; set; }
    public virtual float cureCompletePercent { get; set; }
    public virtual float globalAirRate { get; set; }
    public virtual float globalSeaRate { get; set; }
    public virtual float globalLandRate { get; set; }
    public virtual float globalInfectedPercent { get; set; }
    public virtual float globalZombiePercent { get; set; }
    public virtual float infectedPointsPotAll { get; set; }
    public virtual float infectedPointsPot { get; set; }
    public virtual int dnaPointsGained { get; set; }
    public virtual float globalSeverityPlusLethality { get; set; }
    public virtual int natCatCounter { get; set; }
    /// <summary>
    /// Stamped on each history record and added into the outbreak gene-bonus seed.
    /// </summary>
    public virtual int turnNumber { get; set; }
    public virtual float uncontrolledAttackBias { get; set; }
    /// <summary>
    /// Only SpendEvoPoints raises this, and only for positive costs.
    /// </summary>
    public virtual int evoPointsSpent { get; set; }
    public virtual int evoPointsPrevTurn { get; set; }
    public virtual int numTurnsWithoutEvoChange { get; set; }
    public virtual int evoBoost { get; set; }
    /// <summary>
    /// These per-tab surcharges are added to every evolve price and rise by 1 per paid evolution
    /// when that tab's CostIncrease switch below is on.
    /// </summary>
    public virtual int symptomExtraCost { get; set; }
    public virtual int abilityExtraCost { get; set; }
    public virtual int transmissionExtraCost { get; set; }
    public virtual bool symptomCostIncrease { get; set; }
    public virtual bool abilityCostIncrease { get; set; }
    public virtual bool transmissionCostIncrease { get; set; }
    public virtual float geneticDrift { get; set; }
    public virtual float geneticDriftMax { get; set; }
    public virtual int numDNABubbles { get; set; }
    public virtual int numDNABubblesWithoutTouch { get; set; }
    public virtual int numCureBubblesWithoutTouch { get; set; }
    public virtual int numInfectBubblesWithoutTouch { get; set; }
    public virtual float orangeBubbleMult { get; set; }
    public virtual float redBubbleMult { get; set; }
    public virtual bool blueBubbleBonusDNA { get; set; }
    public virtual bool bubbleAutopress { get; set; }
    public virtual bool dnaBubbleShowing { get; set; }
    /// <summary>
    /// These per-tab devolve costs rise by their Increase value after each paid removal.
    /// </summary>
    public virtual int symptomDevolveCost { get; set; }
    public virtual int symptomDevolveCostIncrease { get; set; }
    public virtual int transmissionDevolveCost { get; set; }
    public virtual int transmissionDevolveCostIncrease { get; set; }
    public virtual int abilityDevolveCost { get; set; }
    public virtual int abilityDevolveCostIncrease { get; set; }
    public virtual bool cureFlag { get; set; }
    public virtual bool cureFlagOverride { get; set; }
    public virtual bool diseaseNoticed { get; set; }
    public virtual float wealthy { get; set; }
    public virtual float poverty { get; set; }
    public virtual float urban { get; set; }
    public virtual float rural { get; set; }
    public virtual float hot { get; set; }
    public virtual float cold { get; set; }
    public virtual float humid { get; set; }
    public virtual float arid { get; set; }
    public virtual float landTransmission { get; set; }
    public virtual float seaTransmission { get; set; }
    public virtual float airTransmission { get; set; }
    public virtual float corpseTransmission { get; set; }
    public virtual float mutation { get; set; }
    public virtual float mutationCounter { get; set; }
    public virtual float mutationTrigger { get; set; }
    /// <summary>
    /// These switches let random mutation pick transmissions and abilities; symptoms are always
    /// eligible.
    /// </summary>
    public virtual bool transmissionRandomMutations { get; set; }
    public virtual bool abilityRandomMutations { get; set; }
    public virtual bool mutatedThisTurn { get; set; }
    public virtual float nexusMinInfect { get; set; }
    public virtual float nexusBonusGene { get; set; }
    public virtual float globalInfectiousnessTopMultipler { get; set; }
    public virtual float globalInfectiousnessBottomValue { get; set; }
    public virtual float globalSeverityTopMultipler { get; set; }
    public virtual float globalSeverityBottomValue { get; set; }
    public virtual float globalLethalityTopMultipler { get; set; }
    public virtual float globalLethalityBottomValue { get; set; }
    public virtual float cureRequirementBaseMultipler { get; set; }
    public virtual float infectedPointsPotChange { get; set; }
    public virtual int difficulty { get; set; }
    public virtual float difficultyVariable { get; set; }
    public virtual bool zday { get; set; }
    public virtual bool zdayDone { get; set; }
    public virtual bool firstFortSelected { get; set; }
    public virtual int zdayCounter { get; set; }
    public virtual int zombieDecreaseTurnCount { get; set; }
    public virtual int zdayLength { get; set; }
    public virtual int daysUntilMinifortPlaneSpawn { get; set; }
    public virtual int fortSelectionDay { get; set; }
    public virtual int numAliveForts { get; set; }
    public virtual float zdayDead { get; set; }
    public virtual float zdayInfected { get; set; }
    public virtual float zombieConversionMod { get; set; }
    public virtual float zombieCombatStrength { get; set; }
    public virtual float humanCombatStrength { get; set; }
    public virtual float zombieDecay { get; set; }
    public virtual float zombieInfect { get; set; }
    public virtual float zombieDecayTechMultiplier { get; set; }
    public virtual float globalZombieDecayMultiplier { get; set; }

    // ------------------------------------------------------------------ further state

    public float[] curveInfect { get; set; }
    public float[] curveHeal { get; set; }
    public float[] curveDie { get; set; }

    public float accumulatedCures { get; set; }
    public float accumulatedInfections { get; set; }
    public float accumulatedIntelligentApes { get; set; }
    public float accumulatedZombies { get; set; }
    public float airTravelRestriction { get; set; }
    public int alertLevel { get; set; }
    public int ambition { get; set; }
    public float authCensorship { get; set; }
    /// <summary>
    /// Set from a tech's setAuthCensorshipTimer on evolve and left as it is on removal.
    /// </summary>
    public int authCensorshipTimer { get; set; }
    public int authFreezeCount { get; set; }
    public float authLossCompliance { get; set; }
    public float authLossComplianceMulti { get; set; }
    public int authLossDaysToTrack { get; set; }
    public float authLossDead { get; set; }
    public float authLossDeadActual { get; set; }
    public float authLossDeadDelay { get; set; }
    public float authLossDeadHighest { get; set; }
    public float authLossDeadMulti { get; set; }
    public float authLossDeadPermanencePerc { get; set; }
    public float authLossDeadYesterday { get; set; }
    public float authLossInfected { get; set; }
    public float authLossInfectedActual { get; set; }
    public float authLossInfectedDelay { get; set; }
    public float authLossInfectedHighest { get; set; }
    public float authLossInfectedPermanencePerc { get; set; }
    public float authLossInfectedYesterday { get; set; }
    public float authLossInfMulti { get; set; }
    public float authLossSpread { get; set; }
    public float authLossSpreadYesterday { get; set; }
    public float authorityDeduction { get; set; }
    public bool authorityFailFlag { get; set; }
    public float authorityMod { get; set; }
    public float authorityModHighest { get; set; }
    public float authSpreadMod { get; set; }
    public float authWinMin { get; set; }
    public float averageCountryDeadPerc { get; set; }
    public float averageCountryInfectedPerc { get; set; }
    public int barPulseCounter { get; set; }
    public float baseInfectivity { get; set; }
    public float baseLethality { get; set; }
    public int bonusIconDnaGain { get; set; }
    public float bonusIconDnaMulti { get; set; }
    public float bonusLethality { get; set; }
    public float bubbleShowTimeMulti { get; set; }
    public float bubblesPopped { get; set; }
    public float complianceReturnPerc { get; set; }
    /// <summary>
    /// These quantities change by exact whole steps when techs are evolved or removed.
    /// </summary>
    public int componentQty { get; set; }
    public float connectedLocalPriorityMultiplier { get; set; }
    public float contactTracingEffectiveness { get; set; }
    public float contactTracingEffectivenessMod { get; set; }
    public float contactTracingEffectivenessMult { get; set; }
    public int crystalCountries { get; set; }
    /// <summary>
    /// Treated as a fraction: 0.45 shows as 45% and gives petri dish tier 3.
    /// </summary>
    public float crystalTerrainWeightedAvg { get; set; }
    public float cureCompletePerc { get; set; }
    public bool cureCompletePercOn10 { get; set; }
    public bool cureCompletePercOn40 { get; set; }
    public bool cureCompletePercOn70 { get; set; }
    public float cureRequirementReduction { get; set; }
    public float cureRequirementReductionMulti { get; set; }
    public ECureScenario cureScenario { get; set; }
    public float deadBodyTransmission { get; set; }
    public float deadBubbleChance { get; set; }
    public float developmentSpeed { get; set; }
    /// <summary>
    /// ConvertMonthsToResearchRequirement treats a negative value as 0.
    /// </summary>
    public float diseaseDNAComplexity { get; set; }
    public int diseaseLengthMulti { get; set; }
    public bool easyIntel { get; set; }
    public float economyDefenseEffectivenessMulti { get; set; }
    public float economyTimeMulti { get; set; }
    public string endMessageImage { get; set; }
    public ParameterisedString endMessageText { get; set; }
    public ParameterisedString endMessageTitle { get; set; }
    public float estimatedDeathRate { get; set; }
    public float evolveCostMultiplier { get; set; }
    public float fakeNewsInformDropPercent { get; set; }
    public bool fakeNewsStarted { get; set; }
    public int fortSelectedCount { get; set; }
    public int fullyCrystalCountries { get; set; }
    public float fungusBloom { get; set; }
    public float fungusSporeMulti { get; set; }
    public int fungusSporesReleased { get; set; }
    public int fungusSporeTick { get; set; }
    public float gcomTeamArmour { get; set; }
    public int globalAirportClosedNum { get; set; }
    public float globalAirportClosedPerc { get; set; }
    public float globalAvgCompliance { get; set; }
    public int globalBorderClosedNum { get; set; }
    public float globalBorderClosedPerc { get; set; }
    public float globalHealthyPerc { get; set; }
    public float globalInfectedPerc { get; set; }
    public float globalInfectedPercMAX { get; set; }
    public float globalInfectMod { get; set; }
    public float globalInfectModMAX { get; set; }
    public float globalLethalityMod { get; set; }
    public float globalLocalPriorityMultiplier { get; set; }
    public float globalMedicalCapacityMultiplier { get; set; }
    public int globalPortClosedNum { get; set; }
    public float globalPortClosedPerc { get; set; }
    public float globalPriorityAlertModifier { get; set; }
    public float globalUnrestCount { get; set; }
    public float globalUnrestMod { get; set; }
    public float globalVaccineSpeed { get; set; }
    public float groundInfection { get; set; }
    public bool hasInitialMeteoriteLaunched { get; set; }
    public float highestLocalPriority { get; set; }
    public int infectedCountriesMAX { get; set; }
    public float influencePoints { get; set; }
    public bool intelInfectedFound { get; set; }
    public int intelTimeReduction { get; set; }
    public float investigatorsDuration { get; set; }
    public bool isFakeNews { get; set; }
    public bool isFrozenVirus { get; set; }
    public bool isFungus { get; set; }
    public bool isNanovirus { get; set; }
    public bool isNexusContinentBorder { get; set; }
    public bool isPrion { get; set; }
    public float lairDroneAttackDuration { get; set; }
    public int lairDroneAttackTimer { get; set; }
    public float landTravelRestriction { get; set; }
    public long lastTotalDeadIntelGUI { get; set; }
    public long lastTotalInfectedIntelGUI { get; set; }
    public float localPopLower { get; set; }
    public float localPopThreshold { get; set; }
    public float localPopUpper { get; set; }
    public float lockdownEffectiveness { get; set; }
    public float lockdownEffectivenessMod { get; set; }
    public float lockdownEffectivenessMult { get; set; }
    public int lockdownTimerMAX { get; set; }
    public float manufactureProgress { get; set; }
    public bool manufactureSet { get; set; }
    public float manufactureSpeed { get; set; }
    public int manufactureSpeedAuthBonus { get; set; }
    public int maxVampLabs { get; set; }
    public int mechanicsQty { get; set; }
    public float medicalAidDuration { get; set; }
    public float medicalCapacityEffectivenessMulti { get; set; }
    public float mortalityBarScale { get; set; }
    public float mortalityVisual { get; set; }
    public bool nanovirusColdWeak { get; set; }
    public int nanovirusEndTimer { get; set; }
    public bool nanovirusHeatWeak { get; set; }
    public int nanovirusPauseTimer { get; set; }
    public float narrativeEventCounter { get; set; }
    public float narrativeEventGap { get; set; }
    public float nationalPopLower { get; set; }
    public float nationalPopThreshold { get; set; }
    public float nationalPopUpper { get; set; }
    public int nextIntelSpread { get; set; }
    public bool nexusVisibility { get; set; }
    public Country nuclearCountry { get; set; }
    public bool nuclearCountryChosen { get; set; }
    public bool nukeArmed { get; set; }
    public bool nukeChina { get; set; }
    public bool nukeRussia { get; set; }
    public int nukeTimer { get; set; }
    public int numAlignedCountries { get; set; }
    public int numInertCountries { get; set; }
    public int numToMakeInert { get; set; }
    public int numTotalDeadBubbles { get; set; }
    public float oceanTravelRestriction { get; set; }
    public string outbreakForceNexus { get; set; }
    public string outbreakPopup1Text { get; set; }
    public string outbreakPopup1Title { get; set; }
    public string outbreakPopup2Text { get; set; }
    public string outbreakPopup2Title { get; set; }
    public string outbreakScenarioIcon { get; set; }
    public float parasiteCorpseIncomeTurnDNA { get; set; }
    public int parasiteSeverityIncBuffer { get; set; }
    public int parasiteTotalSeverityFromOther { get; set; }
    public float percRecentPeopleShattered { get; set; }
    public int playerQty { get; set; }
    public string preemptiveName { get; set; }
    public int preSimMAX { get; set; }
    public int preSimulate { get; set; }
    public int prionIncubationMonths { get; set; }
    public float prionInfectedThresholdMulti { get; set; }
    public float prionVaccineSpeedMulti { get; set; }
    public float quarantineInfluence { get; set; }
    public int quarantinesActiveCount { get; set; }
    public float reproductionBarScale { get; set; }
    public float reproductionVisual { get; set; }
    public string scenExtraPopColor { get; set; }
    public string scenExtraPopConsoleIcon { get; set; }
    /// <summary>
    /// HasScenExtraPop tests only this name.
    /// </summary>
    public string scenExtraPopName { get; set; }
    public string scenInitPopup1Image { get; set; }
    public string scenInitPopup1Text { get; set; }
    public string scenInitPopup1Title { get; set; }
    public string scenInitPopup2Image { get; set; }
    public string scenInitPopup2Text { get; set; }
    public string scenInitPopup2Title { get; set; }
    public float scoreDeadImpactMulti { get; set; }
    public Country secondNexus { get; set; }
    public bool skipDevFired { get; set; }
    public bool skipDevSuccess { get; set; }
    public int spreadCountries { get; set; }
    public float startingAuthority { get; set; }
    public int supportsActiveCount { get; set; }
    public int supportTimerMAX { get; set; }
    public bool tARandomMutations { get; set; }
    public float teamHighestInfectedPerc { get; set; }
    public int templarDestroyed { get; set; }
    public float tempLockdownDuration { get; set; }
    public int themeQty { get; set; }
    public int totalAsteroidKill { get; set; }
    public long totalDeadIntelGUI { get; set; }
    public long totalHealthyIntel { get; set; }
    public long totalHealthyRecoveredGUI { get; set; }
    public long totalHealthyRecoveredIntelGUI { get; set; }
    public long totalInfectedIntelGUI { get; set; }
    public int totalMeteor { get; set; }
    public int totalVaccineDuration { get; set; }
    public int turnsSinceDeadBubble { get; set; }
    public int turnsSinceFungusSporeReleased { get; set; }
    public int turnsSinceKnowledge { get; set; }
    public float unrestVisual { get; set; }
    public float vaccineDevMonths { get; set; }
    public int vaccineFailCount { get; set; }
    public float vaccineKnowledgeMonths { get; set; }
    public float vaccineKnowledgeMonthsStart { get; set; }
    public float vaccineManMonths { get; set; }
    public float vaccineReleaseMonths { get; set; }
    public float vampHealSacrificeMod { get; set; }
    public int vampireHordeStash { get; set; }
    public bool vampireLoss { get; set; }
    public bool vampireWin { get; set; }
    public string victoryTechId { get; set; }
    public float weakestGlobalVampireHealth { get; set; }
    public bool winInfectWorld { get; set; }
    public string winLossScreenText { get; set; }
    public float xenolithDeployment { get; set; }
    public float xenolithInvestigating { get; set; }
    /// <summary>
    /// Stages are compared by their order in EResearchStage.
    /// </summary>
    public EResearchStage xenolithResearchStage { get; set; }
}
