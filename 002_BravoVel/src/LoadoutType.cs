/*
 * Defines the catalogue of randomised run modifiers and the logic that draws, rolls and displays
 * them. GetBehemoth builds a fresh list of entries, and each entry pairs a value range and a cost
 * with a roll delegate and a delegate that adds the rolled value to a Disease field.
 * GetLoadoutTypes spends an integer budget by drawing entries from a RandomPicker. In that draw,
 * negative-cost entries enlarge the budget, a taken entry's inverse is removed, and the weights
 * are reshaped as picks accumulate. Each accepted pick calls UpdateValue, which rolls val at the
 * entry's level read from MissionController.Instance.rewards.meta, so one rng must be threaded
 * through in a fixed order for repeatable results. VisuallyStack then merges the picks into
 * display lines, each with an emphasis marker and a negative flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One selectable modifier: static settings filled by the constructor, plus val and valArray, which
/// hold the most recent roll and are overwritten by every UpdateValue call on the same instance.
/// </summary>
public class LoadoutType
{
    /// <summary>
    /// Signature of the bonus delegates: the target Disease, the rolled val, the valArray from the
    /// same roll and a loading flag. Every delegate in GetBehemoth changes the Disease only when
    /// isLoading is true.
    /// </summary>
    public delegate void ApplyBonusDelegate( Disease worldDisease, float value, float[] valArray, bool isLoading );
    /// <summary>
    /// Signature of the roll delegate. UpdateValue passes minVal, maxVal and the reward level as
    /// f1, f2 and f3, then stores the returned pair into val and valArray.
    /// </summary>
    public delegate (float, float[]) GetRandomDelegate( IRand rng, float f1, float f2, float f3 );

    /// <summary>
    /// Stable key for the entry. GetLoadoutTypeIndex searches by it, inverse refers to it, the tag
    /// boost groups selected picks by it, and GetRewardLevel passes it to the meta store to read
    /// the entry's level.
    /// </summary>
    public string ident;
    /// <summary>
    /// Localised display name. VisuallyStack groups on this rather than on ident, so an entry and
    /// its _minus partner, which share a name in GetBehemoth, collapse into one line.
    /// </summary>
    public string bulletname;
    /// <summary>
    /// Display markers read by VisuallyStack: containing %p selects percentage text, %d10 selects
    /// tenths, and anything else prints a rounded integer. VisuallyStack appends L or LL to its own
    /// copy of the string to request emphasis.
    /// </summary>
    public string format = "%d";

    /// <summary>
    /// Bounds handed to GetRandom. In GetBehemoth maxVal is often below minVal for entries with
    /// negative values, and the roll delegates scale maxVal by level, so val can land beyond
    /// maxVal. The tag boost and VisuallyStack both measure rolls against these bounds.
    /// </summary>
    public float minVal;
    public float maxVal = 1.0f;

    /// <summary>
    /// Budget price, read through GetCost. A positive cost is paid from the budget and zero is
    /// free. A negative cost is scaled by level and adds to both budgets in GetLoadoutTypes.
    /// </summary>
    public float cost = 1;
    /// <summary>
    /// Base selection weight for the picker; the coolness-group damping in GetLoadoutTypes
    /// multiplies this value.
    /// </summary>
    public float odds = 1;

    public System.Action ApplyBonus;

    /// <summary>
    /// Bonus hooks. In GetBehemoth patient_zero is the only entry with a late delegate; every other
    /// entry sets the early one and passes null for the late one.
    /// </summary>
    public ApplyBonusDelegate ApplyBonusInGameEarly;
    public ApplyBonusDelegate ApplyBonusInGameLate;

    /// <summary>
    /// Roll delegate, invoked only through UpdateValue. Every one in GetBehemoth returns an empty
    /// valArray.
    /// </summary>
    public GetRandomDelegate GetRandom;

    /// <summary>
    /// Level offset added to the stored level in GetRewardLevel. The sum decides whether an entry
    /// can be drawn, and it scales the entry's roll range and, for negative costs, its price.
    /// </summary>
    public float initialLevel;
    
    public bool shouldRandomise = true;

    /// <summary>
    /// Ident of the opposing entry. It is removed from the picker once this one is picked, so both
    /// directions of a stat cannot be drawn together. Null or empty means no partner.
    /// </summary>
    public string inverse = "";

    /// <summary>
    /// Independent of the sign of cost. isNegative excludes the entry from the tag boost and makes
    /// VisuallyStack emit flag 1. The negative-pick cap and negativeIndices go by cost &lt; 0
    /// instead, so lethality, whose options set cost -1 but not isNegative, still counts as a
    /// negative-cost pick.
    /// </summary>
    public bool isNegative; // Marks negative (debuff) loadouts

    /// <summary>
    /// Result of the last UpdateValue call. Until UpdateValue runs, val stays 0 and valArray stays
    /// null.
    /// </summary>
    public float[] valArray;
    public float val;

    public int currentMaxLevel;
    /// <summary>
    /// Grouping and ordering key. GetLoadoutTypes damps the weights of unlocked entries that share
    /// a coolness value, and VisuallyStack sorts by it. In GetBehemoth a _minus entry usually sits
    /// 100 above its positive partner.
    /// </summary>
    public int coolness;


    /// <summary>
    /// Leaves every field at its initialiser: format %d, maxVal 1, cost 1, odds 1, no delegates and
    /// no ident.
    /// </summary>
    public LoadoutType()
    {
    }

    /// <summary>
    /// Copies the core settings, then the level, cost, odds, inverse and negative flag from
    /// options. val is not rolled here, so UpdateValue must run before val is read.
    /// </summary>
    public LoadoutType( string ident, string bulletname, string format, float minVal, float maxVal, GetRandomDelegate randomDelegate, ApplyBonusDelegate earlyBonusDelegate, ApplyBonusDelegate lateBonusDelegate, int coolness, LoadoutTypeOptions options )
    {
        this.ident = ident;
        this.bulletname = bulletname;
        this.format = format;
        this.minVal = minVal;
        this.maxVal = maxVal;
        this.GetRandom = randomDelegate;
        this.ApplyBonusInGameEarly = earlyBonusDelegate;
        this.ApplyBonusInGameLate = lateBonusDelegate;
        this.coolness = coolness;

        this.initialLevel = options.initialLevel;
        this.cost = options.cost; // works for positive or negative
        this.odds = options.odds;
        this.inverse = options.inverse;

        // Store the negative flag
        this.isNegative = options.isNegative;
    }

    /// <summary>
    /// Rolls a new val and valArray at the entry's current reward level, overwriting the previous
    /// roll. GetLoadoutTypes calls it on every accepted pick, so a repeat pick of one instance
    /// re-rolls that instance.
    /// </summary>
    public void UpdateValue( IRand random, int maxLevel = 999 )
    {
        // level = initialLevel + upgrades
        float rewardLevel = GetRewardLevel();

        // Invoking GetRandom throws if it is null, as it is after the parameterless constructor;
        // every GetBehemoth entry sets one. Example: heat at reward level 2 is called with (rng,
        // 0, 0.02, 2).
        var result = GetRandom(random, minVal, maxVal, rewardLevel);

        val = result.Item1;
        valArray = result.Item2;
    }

    /// <summary>
    /// Probabilistically rounds a fractional value to an integer.
    /// For example, 3.7 has a 70% chance of becoming 4, and a 30% chance of becoming 3.
    /// Uses the rng's random state to ensure deterministic results for the same seed.
    /// </summary>
    private static int ProbabilisticRound(IRand rng, float value)
    {
        // Works for negative input too. -1.3 floors to -2 with fractional 0.7, so it becomes -1
        // seven times in ten and -2 otherwise.
        int floor = Mathf.FloorToInt(value);
        float fractional = value - floor;
        
        // Use the RNG to decide whether to round up based on the fractional part
        float random = rng.RandomFloat(0f, 1f);
        // Consumes one draw from rng on every call, which shifts every later draw taken from the
        // same rng.
        return floor + (random < fractional ? 1 : 0);
    }

    /// <summary>
    /// Draws a budgeted set of entries. Weights start from odds, damped by coolness group. Each
    /// draw is skipped if unaffordable, and negative-cost draws add budget up to a cap. A pick
    /// removes its inverse. From the third iteration on, the weights are either narrowed to the
    /// picks already made or boosted. Fractional leftovers give one last chance pick. The returned
    /// list can hold the same instance more than once.
    /// </summary>
    public static List<LoadoutType> GetLoadoutTypes(IRand rng, int budget)
    {
        // A fresh table per call, so rolls stored on these instances do not carry into later
        // calls. Positions in this list serve as picker keys for the whole method.
        List<LoadoutType> baseTypes = GetBehemoth();
        
        // Use RandomPicker for weighted selection
        RandomPicker type_picker = new RandomPicker(rng);
        
        // Initialize all types
        for (int i = 0; i < baseTypes.Count; i++)
        {
            // Initialize weight based on odds, but 0 if locked (reward level below 1)
            float initialWeight = baseTypes[i].GetRewardLevel() < 1f ? 0f : baseTypes[i].odds;
            // An entry whose reward level is below 1 is entered with weight 0, which is how locked
            // entries are kept out of the draw.
            type_picker.AddPossibility(i, initialWeight);
        }
        
        // Calculate weight modifiers: coolness is like a tag system
        var coolness_counts = new Dictionary<int, int>();
        // Counts unlocked entries per coolness value. Locked ones are left out so they do not
        // dilute the groups.
        for (int i = 0; i < baseTypes.Count; i++)
        {
            // Skip counting locked types
            if (baseTypes[i].GetRewardLevel() < 1f) continue;
            
            if (!coolness_counts.ContainsKey(baseTypes[i].coolness))
                coolness_counts[baseTypes[i].coolness] = 0;
            coolness_counts[baseTypes[i].coolness]++;
        }
        
        // Apply diminishing returns: more types in a coolness group reduces individual weight
        for (int i = 0; i < baseTypes.Count; i++)
        {
            // Skip types that haven't been unlocked yet
            if (baseTypes[i].GetRewardLevel() < 1f) continue;

            int coolness = baseTypes[i].coolness;
            int count = coolness_counts[coolness];
            // Calculate modifier: 1.0 for first, then decreases
            // Formula: 1.0 + (1/count - 1) * 0.5, giving more weight to less popular tags
            float modifier = 1.0f + ((1.0f / count - 1.0f) * 0.5f);
            // Example: when all eight environmental entries at coolness 70 are unlocked, the
            // modifier is 1 + (1/8 - 1) × 0.5 = 0.5625, so heat's weight becomes its odds ×
            // 0.5625. A group of two gives 0.75 and a lone entry keeps 1.0. The modifier stays
            // above 0.5 for any count.
            float newWeight = baseTypes[i].odds * modifier;
            type_picker.UpdatePossibility(i, newWeight);
        }
        
        // Track if we've switched to picking only from already selected types
        bool evenOnlyMode = false;
        
        // Spendable budget, held as a float so scaled negative-cost gains can accumulate; it can
        // grow past the starting budget.
        float costBudget = (float)budget;
        
        // Extra budget earned from negative-cost picks. Only positive-cost entries can spend it.
        float negativeBudget = 0f;
        int initialBudget = budget;
        // Cap on negative-cost picks per phase: a budget of 4 allows 1, and a budget of 5 or more
        // allows 2.
        int maxNegativePicks = initialBudget < 5 ? 1 : 2; // Scaling limit for negative loadouts
        int negativePicks = 0;
        HashSet<int> negativeIndices = new HashSet<int>();
        // Collects indices whose raw cost is below zero, so all of them can be stripped from the
        // picker once the cap is hit. This goes by cost, not by isNegative.
        for (int i = 0; i < baseTypes.Count; i++)
        {
            if (baseTypes[i].cost < 0)
            {
                negativeIndices.Add(i);
            }
        }
        
        // Accepted picks in draw order. The same instance is appended again if it is drawn again.
        List<LoadoutType> selected = new List<LoadoutType>();
        
        // Keep selecting until we can't afford anything
        // Allow multiple iterations to ensure budget is fully utilized
        for (int iteration = 0; iteration < budget * 3 && (costBudget >= 1f || negativeBudget >= 1f); iteration++)
        {
            // Select a random type using RandomPicker
            int selectedIndex = type_picker.Pick();

            // Weight read before any change, so a negative-cost pick can halve it.
            float weight = type_picker.GetWeight(selectedIndex);
            
            LoadoutType selectedType = baseTypes[selectedIndex];
            
            // Decrement by cost
            float cost = selectedType.GetCost();
            
            // Check if we can afford this type
            bool canAfford = cost <= costBudget;
            // Positive-cost entries may also be paid from negativeBudget. Cost 0 passes canAfford
            // whenever costBudget is not negative, and then spends nothing.
            bool canAffordNegative = cost > 0 && cost <= negativeBudget;
            
            // A negative cost is skipped only when costBudget is below it, which cannot happen
            // while costBudget stays at or above 0. Skipped draws still use up one of the budget ×
            // 3 iterations, so with a budget of 4 at most 12 draws are attempted, accepted or not.
            if (cost < 0) 
            {
                // Negative types are ONLY allowed if they can pay for themselves
                if (!canAfford) continue;
            } 
            else 
            {
                // Positive types must fit in budget or paid by negative budget
                if (!canAfford && !canAffordNegative) continue;
            }

            // The cap check comes after affordability, so an unaffordable draw does not trigger
            // it. On the first draw at the cap, every negative-cost index is removed from the
            // picker and that draw is discarded.
            if (cost < 0 && negativePicks >= maxNegativePicks)
            {
                // Remove all negative possibilities
                foreach (int idx in negativeIndices)
                {
                    type_picker.RemovePossibility(idx);
                }
                continue;
            }
            
            // Example at reward level 1 with cost -1: costBudget goes from 2 to 3 and
            // negativeBudget from 0 to 1, so the pick makes room for two more unit-cost picks.
            if (cost < 0)
            {
                float buff = -cost;
                // Subtracting a negative cost raises costBudget by its magnitude.
                costBudget -= cost;
                negativeBudget += buff;
                // Counts this pick toward the per-phase cap checked above.
                negativePicks += 1;
                // Decrease odds after pick
                type_picker.UpdatePossibility(selectedIndex, weight * 0.5f);
            }
            else if (canAfford)
            {
                // Paid from the main budget whenever it fits there, before negativeBudget is
                // touched.
                costBudget -= cost;
            }
            else
            {
                // Reached only for a positive cost that exceeds costBudget but fits within
                // negativeBudget.
                negativeBudget -= cost;
            }
            
            // Select this type
            // Be sure to not pick it again in the future, via its inverse
            if (!string.IsNullOrEmpty(selectedType.inverse)) {
                // Looks the partner up by ident in baseTypes. The pick itself stays in the picker
                // and can be drawn again.
                int inverseIndex = GetLoadoutTypeIndex(baseTypes, selectedType.inverse);
                if (inverseIndex != -1) {
                    type_picker.RemovePossibility(inverseIndex);
                }
            }
            
            // Rolled at pick time. A later repeat pick of the same instance overwrites this value
            // for every occurrence of it in selected.
            selectedType.UpdateValue(rng, 999);
            selected.Add(selectedType);

            // After 2+ iterations, check if we're running out of options
            if (iteration >= 2)
            {
                // Filter unique types by ident before counting
                List<LoadoutType> uniqueSelected = new List<LoadoutType>();
                // Keeps the first entry per ident to count distinct picks, so duplicates from
                // repeat draws do not count toward the five.
                Dictionary<string, LoadoutType> uniqueMap = new Dictionary<string, LoadoutType>();
                foreach (var type in selected)
                {
                    string key = type.ident;
                    if (!uniqueMap.ContainsKey(key))
                    {
                        uniqueMap[key] = type;
                    }
                }
                
                foreach (var kvp in uniqueMap)
                {
                    uniqueSelected.Add(kvp.Value);
                }

                // If ≥5 unique types were selected and we haven't switched yet, restrict to the already selected types
                if (uniqueSelected.Count >= 5 && !evenOnlyMode)
                {
                    // Clear all weights, keep only the already selected types
                    type_picker.RemoveAllPossibilities();
                    
                    // Switches phase: after the clear, every ident picked so far is restored at
                    // the same weight 1.0, whatever its odds, damping or earlier boosts. This also
                    // restores negative-cost picks the cap had removed.
                    foreach (var pickedType in selected)
                    {
                        int index = GetLoadoutTypeIndex(baseTypes, pickedType.ident);
                        if (index != -1)
                        {
                            type_picker.AddOrUpdatePossibility(index, 1.0f);
                        }
                    }
                    
                    // Set once. Later iterations fall through to the boost branch, which then acts
                    // on the restricted set.
                    evenOnlyMode = true;
                    // Reset negative pick counter for the second phase (the "bonus" phase)
                    negativePicks = 0;
                    // Recomputes the same cap as at the start, so the restored set may take that
                    // many more negative-cost picks.
                    maxNegativePicks = initialBudget < 5 ? 1 : 2;
                }
                else
                {
                    // Apply tag boost: scale the weights of the remaining positive types
                    // First iteration (iteration == 2) uses 1.1, later iterations use 1.3
                    float tagBoost = iteration == 2 ? 1.1f : 1.3f;
                    
                    // Find the highest normalized value for each selected positive tag
                    Dictionary<string, float> minValuePerTag = new Dictionary<string, float>();
                    // For each ident picked without isNegative, records the best roll relative to
                    // its bounds. Despite the dictionary name, the larger value wins.
                    foreach (var t in selected)
                    {
                        // Flagged entries add nothing to the map, so they fall back to the 0.5
                        // default below.
                        if (t.isNegative) continue;
                        // Calculate normalized value: 0.5 if range is 0 (stable), otherwise (val - min) / range
                        float range = t.maxVal - t.minVal;
                        // An entry whose maxVal is not above minVal keeps 0.5; this covers
                        // severity (0 to -0.5) and constants such as starting_dna. Example: heat
                        // with val 0.015 gives (0.015 - 0) / 0.02 = 0.75. Rolls at higher levels
                        // can exceed 1.
                        float normalizedValue = 0.5f;
                        if (range > 0f)
                        {
                            normalizedValue = (t.val - t.minVal) / range;
                        }
                        
                        if (!minValuePerTag.ContainsKey(t.ident) || normalizedValue > minValuePerTag[t.ident])
                        {
                            minValuePerTag[t.ident] = normalizedValue;
                        }
                    }

                    // Loop through count() instead of baseTypes.Count
                    for (int i = 0; i < type_picker.Count(); i++)
                    {
                        // i serves both as a picker key and as a baseTypes index. Zero or negative
                        // weights mark removed or locked entries, and those stay untouched.
                        float currentWeight = type_picker.GetWeight(i);
                        
                        // Skip types that have been zeroed out (no odds left)
                        if (currentWeight <= 0f) continue;

                        // Skip applying tag boost to negative types (they never get boosted)
                        LoadoutType type = baseTypes[i];
                        // Entries flagged isNegative keep their weight, so the negative share
                        // shrinks as the positive weights grow.
                        if (type.isNegative) continue;

                        // Entries not yet picked default to 0.5, which gives valueFactor 1 and a
                        // plain multiplication by tagBoost.
                        float normalizedValue = 0.5f; // Default if not found
                        if (minValuePerTag.ContainsKey(type.ident))
                        {
                            normalizedValue = minValuePerTag[type.ident];
                        }
                        
                        // Scale boost based on value:
                        // Normalized 0.5 -> 1.0x, Normalized 1.0 -> 4.0x
                        float valueFactor = 4.0f * normalizedValue * normalizedValue;
                        // Examples with tagBoost 1.3: normalised 0.5 gives 1.3, and 1.0 gives 5.2.
                        // Normalised 0.2 gives 0.208, which the floor raises to 0.26. At iteration
                        // 2 the base is 1.1 instead. Boosts compound across iterations because
                        // each one multiplies the current weight.
                        float effectiveBoost = tagBoost * valueFactor;
                        
                        // Ensure the boost doesn't go below 20% of the tag boost
                        effectiveBoost = Mathf.Max(effectiveBoost, tagBoost * 0.2f);

                        // Calculate new weight with boost
                        float newWeight = currentWeight * effectiveBoost;

                        // Update the weight in the picker
                        type_picker.UpdatePossibility(i, newWeight);
                    }

                }
            }
        }
        
        // Warn if we couldn't return as many as requested
        if (selected.Count < budget)
        {
            // Only logs; the shorter list is returned as is. The count includes repeat entries.
            Debug.Log($"Unable to return {budget} loadout types, returning {selected.Count} instead");
        }

        // Pick some more types (chance equal to the fractional remaining budget) for both positive and negative remainders
        if (type_picker.Count() > 0)
        {
            // 1. Positive budget remainder logic
            if (costBudget > 0 && costBudget < 1) {
                 // Example: 0.4 left over gives a 40% chance of one extra draw. The chance roll
                 // consumes an rng draw whether or not a pick follows.
                 float chance = costBudget;
                 if (rng.RandomFloat(0f, 1f) < chance) {
                     // The extra pick follows the main loop's affordability rule. It does not
                     // check the negative cap, remove an inverse or deduct any budget.
                     int extraIndex = type_picker.Pick();
                     if (extraIndex < baseTypes.Count) {
                         LoadoutType extraType = baseTypes[extraIndex];
                         float cost = extraType.GetCost();
                         if (cost <= costBudget || (cost > 0 && cost <= negativeBudget)) {
                             extraType.UpdateValue(rng, 999);
                             selected.Add(extraType);
                         }
                     }
                 }
            }
            
            // 2. Negative budget remainder logic (negativeBudget is already in the 'buff space')
            if (negativeBudget > 0 && negativeBudget < 1) {
                 // The same gamble on the fractional negativeBudget. Here only a positive cost no
                 // larger than that remainder qualifies.
                 float chance = negativeBudget;
                 if (rng.RandomFloat(0f, 1f) < chance) {
                     int extraIndex = type_picker.Pick();
                     if (extraIndex < baseTypes.Count) {
                         LoadoutType extraType = baseTypes[extraIndex];
                         float cost = extraType.GetCost();
                         // Positive buffs can only use negativeBudget
                         if (cost > 0 && cost <= negativeBudget) {
                             extraType.UpdateValue(rng, 999);
                             selected.Add(extraType);
                         }
                     }
                 }
            }
        }
        
        // May be empty if nothing was unlocked or affordable. Repeated instances share one val.
        return selected;
    }
    
    // Helper method to get the index of a LoadoutType by comparing idents
    private static int GetLoadoutTypeIndex(List<LoadoutType> types, string ident)
    {
        // Returns the first index with a matching ident, or -1 when none matches.
        return types.FindIndex(x => x.ident == ident);
    }
    
    // Helper method to format percentage values for display
    private static string FormatPercentage(float value, int decimals = 2)
    {
        // Convert decimal to percentage
        float percentage = value * 100f;
        
        // Round to 1 decimal place first to catch cases like 0.9999999999999999 -> 1.0
        float roundedPercent = Mathf.Round(percentage * 10f) / 10f;
        
        // Check if it's an integer (difference is less than 0.001)
        int flooredPercent = Mathf.RoundToInt(roundedPercent);
        // Examples: 0.0123 gives 1.23, rounded to 1.2, not whole and under 10, so 1.2%. 0.1234
        // gives 12.34, rounded to 12.3, not whole but above 10, so 12%. 0.0999999 rounds to 10.0,
        // so 10%. flooredPercent holds a rounded value, not a floored one.
        if (Mathf.Abs(roundedPercent - flooredPercent) < 0.001f)
        {
            return string.Format("{0}%", flooredPercent);
        }
        
        // Check if value is over 10 - force integer display (rounded)
        if (percentage > 10f)
        {
            // Values above 10 percent print as that rounded whole number, dropping the tenths.
            return string.Format("{0}%", flooredPercent);
        }
        
        // Default to 1 decimal place (using our rounded value for cleanliness)
        return roundedPercent.ToString("F1") + "%";
    }

    /// <summary>
    /// Takes a bunch of Loadout types and visually stacks them up so that longer lists of the same loadout type aren't obtuse
    /// eg:
    /// infectiousness  +100%
    /// severity        -100%
    /// infectiousness  -100%
    /// infectiousness  +10%
    /// 
    /// would be: 
    /// Infectiousness  +10%
    /// Severity        -100%
    /// 
    /// Each stacked stat yields two entries: the text line (with "!" or "!!" appended for strong values)
    /// followed by "1" if the stat is negative, otherwise "0".
    /// </summary>
    public static List<string> VisuallyStack( List<LoadoutType> types )
    {
        List<string> visual = new List<string>();

        if (types.Count == 0)
        {
            // An empty input yields a single localised message with no flag entry, unlike the
            // text/flag pairs produced below.
            visual.Add(CLocalisationManager.GetText("No loadout types", CLocalisationManager.ETextType.EAllText));
            return visual;
        }

        // Sort by coolness from highest to lowest
        types.Sort(delegate(LoadoutType a, LoadoutType b) { return b.coolness.CompareTo(a.coolness); } );

        // Keyed by bulletname. The first entry seen for a name fixes the item's format, bounds,
        // coolness and negative flag, and after the descending sort that is the highest-coolness
        // member, usually the _minus variant. The sort above also reorders the caller's list.
        Dictionary<string, StackedItem> totals = new Dictionary<string, StackedItem>();

        foreach(LoadoutType type in types)
        {
            // add to the total
            StackedItem item;
            if (totals.ContainsKey(type.bulletname))
            {
                item = totals[type.bulletname];
            }
            else
            {
                item = new StackedItem();
                item.format = type.format;
                item.coolness = type.coolness;
                item.maxVal = type.maxVal;
                item.minVal = type.minVal;
                item.isNegative = type.isNegative;
                totals[type.bulletname] = item;
            }

            // Track sum and count
            item.total += type.val;
            // pickCount includes repeat instances, and total adds each entry's val, so an instance
            // listed twice contributes its latest roll twice.
            item.pickCount++;
        }
        
        // Analyze loadouts for extremes and adjust formatting
        foreach (var kvp in totals)
        {
            StackedItem item = kvp.Value;
            
            // The bounds come from the item's first member, so a merged line is judged against
            // that member's range.
            float range = item.maxVal - item.minVal;
            
            // Constant stats always get single L (no point in LL or multiple picks)
            if (range == 0f)
            {
                // A constant stat gets light emphasis only when it makes up over 35% of all
                // entries: 2 of 5 is 0.4 and qualifies, while 1 of 5 does not.
                if ((float)item.pickCount / types.Count > 0.35f)
                {
                    item.format += "L";
                }
                continue;
            }
            
            // Variable stats: calculate what "very good" means and check for 2L upgrade
            float spread = (float)item.pickCount / types.Count;
            // Example with 10 entries: a stat picked 3 times has spread 0.3 and spreadFactor (0.3
            // - 0.1) × 0.5 = 0.1, which lowers the thresholds to 0.6 and 0.8. A single pick keeps
            // 0.7 and 0.9.
            float spreadFactor = item.pickCount > 1 ? (spread - 1f / types.Count) * 0.5f : 0f;
            float boldCutOff = 0.7f - spreadFactor;
            float pretortyCutOff = 0.9f - spreadFactor;
            float avg = item.total / item.pickCount;
            // Divides by maxVal, not by the range, so a negative average over a negative maxVal
            // still gives a positive ratio. Example: heat with an average of 0.016 and max 0.02
            // gives 0.8, which reaches LL under the 3-of-10 thresholds above.
            float normalized = (avg) / item.maxVal; // 1 = max value
            if (normalized >= pretortyCutOff)
            {
                item.format += "LL";
            }
            else if (normalized >= boldCutOff)
            {
                item.format += "L";
            }
        }

        // Order by coolness from lowest to highest
        List<KeyValuePair<string, StackedItem>> sortedTotals = new List<KeyValuePair<string, StackedItem>>(totals);
        // Lines come out in ascending coolness of each item's first member, the reverse of the
        // input sort.
        sortedTotals.Sort(delegate(KeyValuePair<string, StackedItem> a, KeyValuePair<string, StackedItem> b) { return a.Value.coolness.CompareTo(b.Value.coolness); } );
        
        // Format output with text and negative flag
        foreach (KeyValuePair<string, StackedItem> kvp in sortedTotals)
        {
            string str = kvp.Key;
            StackedItem item = kvp.Value;
            
            // Two spaces separate name and number. A total of exactly 0 gets no sign.
            str += "  ";
            
            if (item.total > 0)
                str += "+";
            else if (item.total < 0)
                str += "-";
            
            // Check if this stat should be displayed as a percentage
            bool hasBoldEmphasis = item.format.Contains("LL");
            // LL also contains L, so light emphasis applies only when bold is absent.
            bool hasLightEmphasis = !hasBoldEmphasis && item.format.Contains("L");
            bool isPercentage = item.format.Contains("%p");
            // Markers are matched with Contains, so an appended L or LL does not hide them.
            bool isTenth = item.format.Contains("%d10");
            // The sign is already written, so only the magnitude is formatted.
            float value = Mathf.Abs(item.total);
            
            string formattedNum;
            // Percentage wins over tenths if both markers appear. Anything else prints the rounded
            // magnitude; for example, a land transmission total of 1.6 prints 2.
            if (isPercentage)
            {
                formattedNum = FormatPercentage(value);
            }
            else if (isTenth)
            {
                // Tenths example: 0.37 becomes 4. 0.04 rounds to 0 and shows as " <1" because the
                // true value is not zero, while an exact 0 shows 0.
                int tenthPercent = Mathf.RoundToInt(value * 10f);
                if (tenthPercent == 0 && value != 0)
                    formattedNum = " <1";
                else
                    formattedNum = tenthPercent.ToString();
            }
            else
                formattedNum = Mathf.RoundToInt(value).ToString();
            
            if (hasBoldEmphasis)
            {
                formattedNum += "  !!";
            }
            else if (hasLightEmphasis)
            {
                formattedNum += "  !";
            }
            
            str += formattedNum;

            visual.Add( str );
            // A flag entry follows every text line, so callers read the list in pairs. The flag is
            // 1 when the item's first member has isNegative set.
            visual.Add( (item.isNegative ? 1 : 0).ToString() );
        }
        
        return visual;
    }

    /// <summary>
    /// Reward level: initialLevel plus the level stored for ident in the meta rewards. Every
    /// GetBehemoth entry has initialLevel 1, so a stored level of 0 gives 1, which counts as
    /// unlocked and uses unscaled ranges and costs.
    /// </summary>
    private float GetRewardLevel()
    {
        return initialLevel + MissionController.Instance.rewards.meta.GetLoadoutLevel( ident );
    }
    
    // Get number of times this loadout has been chosen (starts at 0)
    private float GetNumberOfRewardsChosen()
    {
        // Only the stored meta level, without initialLevel added.
        return MissionController.Instance.rewards.meta.GetLoadoutLevel( ident );
    }
    
    /// <summary>
    /// Price actually charged by GetLoadoutTypes. Positive and zero costs are returned as they are.
    /// </summary>
    private float GetCost()
    {
        // If cost is negative, apply progression scaling
        if (cost < 0)
        {
            // Multiplier grows by 40% per reward level above 1
            float baseMultiplier = 0.4f;
            // Example: cost -1 at reward level 3 gives a multiplier of 1 + 0.4 × 2 = 1.8 and a
            // price of -1.8, so a negative-cost pick adds more budget as the level rises. Level 1
            // keeps the raw cost.
            float rolls = GetRewardLevel() - 1f;
            baseMultiplier *= rolls;
            baseMultiplier += 1f;
            return cost * baseMultiplier;
        }
        
        return cost;
    }

    /// <summary>
    /// Builds every entry from scratch on each call and localises display names at that time.
    /// GetLoadoutTypes uses positions in this list as picker keys for a single call.
    /// </summary>
    private static List<LoadoutType> GetBehemoth()
    {
        List<LoadoutType> types = new List<LoadoutType>();
        // The environmental entries, heat through urban, share coolness 70. Each names its _minus
        // partner as inverse, so picking one removes the other from the draw.
        types.Add(
            new LoadoutType(
                ident: "heat",
                bulletname: CLocalisationManager.GetText("Heat", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.02f,
                randomDelegate: (rng, min, max, level) => {
                    // Level scaling shared by most entries: the upper bound is maxVal × (1 + 0.4 ×
                    // (level - 1)). Example at level 3: 1.8 × 0.02 = 0.036, so heat rolls between
                    // 0 and 0.036. Level 1 uses the table range unchanged.
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        // Adds the roll to the matching Disease field only while loading.
                        world.hot += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "heat_minus"
                }
            )
        );
        // Same shape as heat, applied to the cold field.
        types.Add(
            new LoadoutType(
                ident: "cold",
                bulletname: CLocalisationManager.GetText("Cold", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.02f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.cold += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "cold_minus"
                }
            )
        );
        // Narrower range than heat: up to 0.015 at level 1.
        types.Add(
            new LoadoutType(
                ident: "wealthy",
                bulletname: CLocalisationManager.GetText("Wealthy", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.015f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                       world.wealthy += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "wealthy_minus"
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "poor",
                bulletname: CLocalisationManager.GetText("Poor", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.015f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        // Adds to poverty rather than to a field named after the ident.
                        world.poverty += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "poor_minus"
                }
            )
        );
        // Humid through urban allow up to 0.1 at level 1, five times the heat range.
        types.Add(
            new LoadoutType(
                ident: "humid",
                bulletname: CLocalisationManager.GetText("Humid", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.1f,
                randomDelegate: (rng, min, max, level) => {
                float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.humid += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "humid_minus"
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "arid",
                bulletname: CLocalisationManager.GetText("Arid", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.arid += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "arid_minus"
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "rural",
                bulletname: CLocalisationManager.GetText("Rural", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.rural += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "rural_minus"
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "urban",
                bulletname: CLocalisationManager.GetText("Urban", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.urban += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 70,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "urban_minus"
                }
            )
        );
        // Add negative versions of heat, cold, wealthy, poor, humid, arid, rural, urban
        types.Add(
            new LoadoutType(
                ident: "heat_minus",
                bulletname: CLocalisationManager.GetText("Heat", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.01f,
                maxVal: -0.02f,
                randomDelegate: (rng, min, max, level) => {
                    // For negative ranges the level factor scales the far bound: at level 2,
                    // maxVal -0.02 becomes -0.028 while minVal stays -0.01.
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        // val is negative here, so adding it lowers hot.
                        world.hot += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "heat",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Each environmental _minus entry costs -1, weighs 0.5, is flagged isNegative and sits in
        // the coolness-170 group of eight. A lone one therefore starts at 0.5 × 0.5625 ≈ 0.28
        // before boosts.
        types.Add(
            new LoadoutType(
                ident: "cold_minus",
                bulletname: CLocalisationManager.GetText("Cold", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.01f,
                maxVal: -0.02f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.cold += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "cold",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Add negative versions of wealthy and poor
        types.Add(
            new LoadoutType(
                ident: "wealthy_minus",
                bulletname: CLocalisationManager.GetText("Wealthy", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.0075f,
                maxVal: -0.015f,
                randomDelegate: (rng, min, max, level) => {
                    // Rolls between -0.0075 and -0.015 at level 1, the mirror of the upper half of
                    // the positive range.
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.wealthy += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "wealthy",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "poor_minus",
                bulletname: CLocalisationManager.GetText("Poor", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.0075f,
                maxVal: -0.015f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        // Also targets poverty, matching the poor entry.
                        world.poverty += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "poor",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Add negative versions of humid, arid, rural, urban
        types.Add(
            new LoadoutType(
                ident: "humid_minus",
                bulletname: CLocalisationManager.GetText("Humid", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.05f,
                maxVal: -0.1f,
                randomDelegate: (rng, min, max, level) => {
                    // Humid through urban _minus entries roll between -0.05 and -0.1 at level 1.
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.humid += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "humid",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "arid_minus",
                bulletname: CLocalisationManager.GetText("Arid", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.05f,
                maxVal: -0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.arid += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "arid",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "rural_minus",
                bulletname: CLocalisationManager.GetText("Rural", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.05f,
                maxVal: -0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.rural += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "rural",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        types.Add(
            new LoadoutType(
                ident: "urban_minus",
                bulletname: CLocalisationManager.GetText("Urban", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.05f,
                maxVal: -0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.urban += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 170,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "urban",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Coolness 50 is shared only with mutation_chance_minus, so both take the 0.75 damping
        // when unlocked.
        types.Add(
            new LoadoutType(
                ident: "mutation_chance",
                bulletname: CLocalisationManager.GetText("Mutation chance", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.mutation += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 50,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "mutation_chance_minus"
                }
            )
        );
        // Costs 0 and is not flagged isNegative. It can be picked whenever costBudget is
        // non-negative, spends nothing, is not among the negativeIndices and can receive the tag
        // boost. Its range runs from 0 down to -0.1.
        types.Add(
            new LoadoutType(
                ident: "mutation_chance_minus",
                bulletname: CLocalisationManager.GetText("Mutation chance", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: -0.1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.mutation += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 50,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = 0f,
                    inverse = "mutation_chance",
                }
            )
        );
        // The %d10 format makes VisuallyStack show ten times the total; for example, 0.37 prints
        // as 4.
        types.Add(
            new LoadoutType(
                ident: "infectiousness",
                bulletname: CLocalisationManager.GetText("Infectivity", CLocalisationManager.ETextType.EAllText),
                format: "%d10",
                minVal: 0f,
                maxVal: 0.5f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_infectiousness_max += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 41,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "infectiousness_minus"
                }
            )
        );
        // Coolness 141 is unique, so there is no damping. With odds 0.5 it starts at weight 0.5.
        types.Add(
            new LoadoutType(
                ident: "infectiousness_minus",
                bulletname: CLocalisationManager.GetText("Infectivity", CLocalisationManager.ETextType.EAllText),
                format: "%d10",
                minVal: -0.25f,
                maxVal: -0.5f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_infectiousness_max += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 141,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "infectiousness",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Bounds run from 0 to -0.5, so val is zero or negative. Because maxVal is below minVal,
        // the tag boost treats it as 0.5.
        types.Add(
            new LoadoutType(
                ident: "severity",
                bulletname: CLocalisationManager.GetText("Severity", CLocalisationManager.ETextType.EAllText),
                format: "%d10",
                minVal: 0f,
                maxVal: -0.5f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        // Subtracting a non-positive roll raises the maximum: a roll of -0.3 adds
                        // 0.3 to global_severity_max.
                        world.global_severity_max -= val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 42,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    odds = 0.4f,
                    inverse = "severity_minus"
                }
            )
        );
        // Positive rolls of 0.25 to 0.5 are subtracted from global_severity_max, lowering it. It
        // costs -0.5 but does not set isNegative, so it counts toward the negative-pick cap yet
        // can receive the tag boost.
        types.Add(
            new LoadoutType(
                ident: "severity_minus",
                bulletname: CLocalisationManager.GetText("Severity", CLocalisationManager.ETextType.EAllText),
                format: "%d10",
                minVal: 0.25f,
                maxVal: 0.5f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_severity_max -= val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 142,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -0.5f,
                    inverse = "severity",
                    odds = 0.4f
                }
            )
        );
        // Raises global_lethality_max but carries cost -1. GetLoadoutTypes therefore treats it as
        // a negative-cost pick that funds budget and counts toward the cap, while its options
        // leave isNegative unset.
        types.Add(
            new LoadoutType(
                ident: "lethality",
                bulletname: CLocalisationManager.GetText("Lethality", CLocalisationManager.ETextType.EAllText),
                format: "%d10",
                minVal: 0f,
                maxVal: 0.5f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_lethality_max += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 43,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    odds = 0.3f,
                    inverse = "lethality_minus"
                }
            )
        );
        // Shares coolness 43 with lethality, so when both are unlocked each weighs 0.3 × 0.75 =
        // 0.225. Cost -0.2 at level 1 yields only a 0.2 budget gain.
        types.Add(
            new LoadoutType(
                ident: "lethality_minus",
                bulletname: CLocalisationManager.GetText("Lethality", CLocalisationManager.ETextType.EAllText),
                format: "%d10",
                minVal: 0f,
                maxVal: -1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_lethality_max += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 43,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -0.2f,
                    inverse = "lethality",
                    odds = 0.3f
                }
            )
        );
        // Growth entries use the steeper 0.5 level step: at level 3 the factor is 2, so the upper
        // bound doubles from 0.15 to 0.3.
        types.Add(
            new LoadoutType(
                ident: "infectiousness_responsiveness",
                bulletname: CLocalisationManager.GetText("Infectivity growth", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.15f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.5f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_infectiousness_top_multipler *= 1 + val;
                        // The bottom value's factor is floored at 0.1, so one application never
                        // cuts it below a tenth.
                        world.global_infectiousness_bottom_value *= Mathf.Max(0.1f, 1 + val);
                    }
                },
                lateBonusDelegate: null,
                coolness: 91,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "infectiousness_responsiveness_minus"
                }
            )
        );
        // Rolls 0 to -0.15, so 1 + val is at most 1 and both severity growth values shrink. Both
        // factors here are applied as 1 + val directly.
        types.Add(
            new LoadoutType(
                ident: "severity_responsiveness",
                bulletname: CLocalisationManager.GetText("Severity growth", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0,
                maxVal: -0.15f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.5f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_severity_top_multipler *= 1 + val;
                        world.global_severity_bottom_value *= 1 + val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 92,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = 1f,
                    odds = 0.4f,
                    inverse = "severity_responsiveness_minus"
                }
            )
        );
        // Mirrors infectivity growth for lethality, including the 0.1 floor on the bottom value.
        types.Add(
            new LoadoutType(
                ident: "lethality_responsiveness",
                bulletname: CLocalisationManager.GetText("Lethality growth", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.15f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.5f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_lethality_top_multipler *= 1 + val;
                        world.global_lethality_bottom_value *= Mathf.Max(0.1f, 1 + val);
                    }
                },
                lateBonusDelegate: null,
                coolness: 93,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "lethality_responsiveness_minus"
                }
            )
        );
        // Negative rolls down to -0.2 at level 1 shrink infectivity growth. Coolness values 191 to
        // 193 are each unique, so these growth _minus entries are undamped.
        types.Add(
            new LoadoutType(
                ident: "infectiousness_responsiveness_minus",
                bulletname: CLocalisationManager.GetText("Infectivity growth", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.1f,
                maxVal: -0.2f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.5f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_infectiousness_top_multipler *= 1 + val;
                        world.global_infectiousness_bottom_value *= Mathf.Max(0.1f, 1 + val);
                    }
                },
                lateBonusDelegate: null,
                coolness: 191,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "infectiousness_responsiveness",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Positive rolls of 0.1 to 0.2 raise both severity growth values. It is flagged isNegative
        // with cost -0.5 and odds 0.4.
        types.Add(
            new LoadoutType(
                ident: "severity_responsiveness_minus",
                bulletname: CLocalisationManager.GetText("Severity growth", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0.1f,
                maxVal: 0.2f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.5f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_severity_top_multipler *= 1 + val;
                        world.global_severity_bottom_value *= Mathf.Max(0.1f, 1 + val);
                    }
                },
                lateBonusDelegate: null,
                coolness: 192,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -0.5f,
                    inverse = "severity_responsiveness",
                    isNegative = true,
                    odds = 0.4f
                }
            )
        );
        // Shrinks lethality growth, with the same 0.1 floor on the bottom value.
        types.Add(
            new LoadoutType(
                ident: "lethality_responsiveness_minus",
                bulletname: CLocalisationManager.GetText("Lethality growth", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.1f,
                maxVal: -0.2f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.5f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.global_lethality_top_multipler *= 1 + val;
                        world.global_lethality_bottom_value *= Mathf.Max(0.1f, 1 + val);
                    }
                },
                lateBonusDelegate: null,
                coolness: 193,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "lethality_responsiveness",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Rolls 1 to 2 at level 1 and prints as a rounded integer. Land, sea and air share
        // coolness 80, so each is damped by 1 + (1/3 - 1) × 0.5 ≈ 0.667.
        types.Add(
            new LoadoutType(
                ident: "land_transmission",
                bulletname: CLocalisationManager.GetText("Land Transmission", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: 1f,
                maxVal: 2f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.land_transmission += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 80,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "land_transmission_minus"
                }
            )
        );
        // Rolls from -0.5 to -1 at level 1. The three transport _minus entries share coolness 180
        // and the same damping.
        types.Add(
            new LoadoutType(
                ident: "land_transmission_minus",
                bulletname: CLocalisationManager.GetText("Land Transmission", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: -0.5f,
                maxVal: -1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.land_transmission += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 180,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "land_transmission",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Same range and scaling as land transmission, applied to sea_transmission.
        types.Add(
            new LoadoutType(
                ident: "sea_transmission",
                bulletname: CLocalisationManager.GetText("Ship transmission", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: 1f,
                maxVal: 2f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.sea_transmission += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 80,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "sea_transmission_minus"
                }
            )
        );
        // Mirror of ship transmission, paired through inverse.
        types.Add(
            new LoadoutType(
                ident: "sea_transmission_minus",
                bulletname: CLocalisationManager.GetText("Ship transmission", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: -0.5f,
                maxVal: -1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.sea_transmission += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 180,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "sea_transmission",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Same range and scaling as land transmission, applied to air_transmission.
        types.Add(
            new LoadoutType(
                ident: "air_transmission",
                bulletname: CLocalisationManager.GetText("Plane transmission", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: 1f,
                maxVal: 2f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.air_transmission += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 80,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "air_transmission_minus"
                }
            )
        );
        // Mirror of plane transmission, paired through inverse.
        types.Add(
            new LoadoutType(
                ident: "air_transmission_minus",
                bulletname: CLocalisationManager.GetText("Plane transmission", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: -0.5f,
                maxVal: -1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.air_transmission += val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 180,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "air_transmission",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Both bounds are 1, so only the level factor widens the roll. At level 2 it spans 1 to
        // 1.4, and a roll of 1.25 becomes 2 one time in four and otherwise 1.
        types.Add(
            new LoadoutType(
                ident: "starting_dna",
                bulletname: CLocalisationManager.GetText("DNA", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: 1f,
                maxVal: 1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    float rand = rng.RandomFloat(min, max * totalLevel);
                    // Use probabilistic rounding to avoid bias from integer casting:
                    // the fractional part determines the probability of rounding up
                    int rounded = ProbabilisticRound(rng, rand);
                    return ((float)rounded, new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        // The cast is exact because val was already rounded to a whole number.
                        world.evo_points += (int)val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 30,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "starting_dna_minus"
                }
            )
        );
        // At level 2 the roll spans -1 to -1.4; -1.3 becomes -1 seven times in ten and -2
        // otherwise. Both DNA entries have zero-width bounds, so VisuallyStack treats the merged
        // DNA line as constant.
        types.Add(
            new LoadoutType(
                ident: "starting_dna_minus",
                bulletname: CLocalisationManager.GetText("DNA", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: -1f,
                maxVal: -1f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    float rand = rng.RandomFloat(min, max * totalLevel);
                    // Use probabilistic rounding to avoid bias from integer casting
                    int rounded = ProbabilisticRound(rng, rand);
                    return ((float)rounded, new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.evo_points += (int)val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 130,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "starting_dna",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );
        // Rolled to a whole count between 10 and 100 at level 1 and applied through the late
        // delegate. It has no inverse partner and shares coolness 60 with cure_complexity.
        types.Add(
            new LoadoutType(
                ident: "patient_zero",
                bulletname: CLocalisationManager.GetText("Patient Zero", CLocalisationManager.ETextType.EAllText),
                format: "%d",
                minVal: 10f,
                maxVal: 100f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    float rand = rng.RandomFloat(min, max * totalLevel);
                    // Use probabilistic rounding to avoid bias from integer casting
                    int rounded = ProbabilisticRound(rng, rand);
                    return ((float)rounded, new float[0] );
                },
                earlyBonusDelegate: null,
                lateBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        // Example: val 40 raises nexus_min_infect by 2 and moves 40 people from
                        // healthy to infected in the nexus, plus 40 more in secondNexus when one
                        // exists.
                        world.nexus_min_infect += val * 0.05f;
                        world.nexus.TransferPopulation(val, Country.EPopulationType.HEALTHY, world, Country.EPopulationType.INFECTED, 0d);
                        if (world.secondNexus != null) {
                            world.secondNexus.TransferPopulation(val, Country.EPopulationType.HEALTHY, world, Country.EPopulationType.INFECTED, 0d);
                        }
                    }
                },
                coolness: 60,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f
                }
            )
        );
        // Multiplies cure_requirement_base_multipler by 1 + val; for example, a roll of 0.02 gives
        // × 1.02.
        types.Add(
            new LoadoutType(
                ident: "cure_complexity",
                bulletname: CLocalisationManager.GetText("Cure Complexity", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: 0f,
                maxVal: 0.02f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.cure_requirement_base_multipler *= 1 + val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 60,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    inverse = "cure_complexity_minus"
                }
            )
        );
        // Multiplies by a factor just under 1; for example, -0.015 gives × 0.985. Coolness 160 is
        // unique, so there is no group damping.
        types.Add(
            new LoadoutType(
                ident: "cure_complexity_minus",
                bulletname: CLocalisationManager.GetText("Cure Complexity", CLocalisationManager.ETextType.EAllText),
                format: "%p",
                minVal: -0.01f,
                maxVal: -0.02f,
                randomDelegate: (rng, min, max, level) => {
                    float totalLevel = 0.4f;
                    totalLevel *= level - 1;
                    totalLevel += 1;
                    return (rng.RandomFloat(min, max * totalLevel), new float[0] );
                },
                earlyBonusDelegate: (world, val, valArr, isLoading) => {
                    if (isLoading)
                    {
                        world.cure_requirement_base_multipler *= 1 + val;
                    }
                },
                lateBonusDelegate: null,
                coolness: 160,
                options: new LoadoutTypeOptions
                {
                    initialLevel = 1f,
                    cost = -1f,
                    inverse = "cure_complexity",
                    isNegative = true,
                    odds = 0.5f
                }
            )
        );

        // List order sets the picker keys that GetLoadoutTypes uses for this call.
        return types;
    }
}
