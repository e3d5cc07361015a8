/*
 * A Mission is one seeded outbreak. Its seed fixes its ambition, its three generated loadout
 * options and the keys under which its stats live in MissionController's OutbreakSettings. Display
 * code asks whether it is a preview, bonus or standard mission, and builds table rows, percentile
 * text and popups from the cached score. GenerateLoadouts must run before a loadout is chosen.
 * SetChosenLoadout then picks one, and ApplyEarly and ApplyLate push the mission, its map mods and
 * the loadout bonuses onto a Disease; ApplyEarly also counts the start and saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;

public class Mission
{
	/// <summary>
	/// Prefixes for per-mission settings keys; MakeKey appends the seed, so seed 42 keeps its score
	/// under "score42".
	/// </summary>
	public const string KeyNumWins = "num_wins";
	public const string KeyNumLoss = "num_loss";
	public const string KeyScore = "score";
	public const string KeyDifficulty = "difficulty";
	public const string KeyStarts = "starts";
	public const string KeyPosition = "po";

	public List< List<Gene> > genes;

	public string name;
	public bool hasGeneratedLoadouts;
	public string scenario;
	public string icon = "scenario_volcanic_ash";
	public MapMod disease;
	public List<MapMod> mapmods = new List<MapMod>();
	public int seed;
	public Vector2 position;
	public int ambition;
	public int chosenLoadoutIndex;

	/// <summary>
	/// Both arrays hold three entries. The loadout entries stay null until GenerateLoadouts fills
	/// them.
	/// </summary>
	public int[] xp = new int[3];
	public LoadoutOption[] loadoutOptions = new LoadoutOption[3];
	/// <summary>
	/// Ambition is derived from the seed alone, so the same seed always gets the same ambition.
	/// </summary>
	public Mission( int seed )
	{
		this.seed = seed;
		this.ambition = Mission.CalculateAmbition( seed );
	}

	/// <summary>
	/// A mission is a preview while the controller reports more than 2 of time remaining for its
	/// seed; previews cannot be played.
	/// </summary>
	public bool IsPreview()
	{
		return MissionController.Instance.TimeRemainingGreaterThan( seed, 2 );
	}

	public bool IsPlayed()
	{
		return this.GetCachedStarts() > 0;
	}

	public bool ShouldMissionShow()
	{
		// Bonus and preview missions appear only once every standard mission is completed.
		return IsStandard() || MissionController.Instance.CompletedAllStandardMissions();
	}

	public bool IsBonus()
	{
		return seed == MissionController.Instance.GetBonusSeed();
	}

	public bool IsStandard()
	{
		return !IsBonus() && !IsPreview();
	}

	public string GetBonusTitleText()
	{
		if (IsBonus())
			return CLocalisationManager.GetText( " (Bonus gift)", CLocalisationManager.ETextType.EAllText );
		else
			return "";
	}

	/// <summary>
	/// TimeSpan.Days truncates, so 23 hours remaining already counts as the last day.
	/// </summary>
	public bool IsLastDay()
	{
		return MissionController.Instance.GetTimeRemainingForSeedAsSpan( seed ).Days < 1;
	}

	public bool IsPlayable()
	{
		if ( IsPreview() )
			return false;

		return true;
	}

	public void ApplyEarly( Disease disease )
	{
		// Bumps both this seed's start count and a global "starts" counter; IsPlayed reads the
		// per-seed one.
		MissionController.Instance.OutbreakSettings.SetInt( MakeKey( KeyStarts ), GetCachedStarts() + 1 );
		MissionController.Instance.OutbreakSettings.SetInt( KeyStarts, MissionController.Instance.OutbreakSettings.GetInt( KeyStarts, 0 ) + 1 );
		World.instance.missionGenerationSeed = seed;
		// Needs GenerateLoadouts to have run and a valid chosenLoadoutIndex; otherwise reading the
		// loadout's country fails with an exception.
		World.instance.chosenLoadout = chosenLoadoutIndex;
		World.instance.Mission = this;
		disease.Mission = this;
		Debug.Log( string.Format( "setting disease {0} to seed {1}", disease.diseaseType, seed ) );

		disease.ambition = this.ambition;
		disease.outbreakForceNexus = loadoutOptions[chosenLoadoutIndex].country.id;
		disease.outbreakScenarioIcon = icon;

		// Overwrites the type printed in the log above. GetDiseaseType reads the mission's own
		// disease field, not this parameter of the same name.
		disease.diseaseType = GetDiseaseType();

		MapModsCommon.OnTechsLoaded( disease, disease.technologies, false );

		ScenarioInformation tooltips = new ScenarioInformation();

		// Map mods go on after the techs are loaded, and the loadout's early bonuses go on after
		// the map mods.
		foreach ( MapMod mapmod in mapmods )
		{
			mapmod.Apply( disease );
		}

		foreach ( LoadoutType bonus in this.GetChosenLoadout().loadoutTypes )
		{
			if ( bonus.ApplyBonusInGameEarly != null )
			{
				bonus.ApplyBonusInGameEarly( disease, bonus.val, bonus.valArray, true );
			}
		}

		{
			string[] result = GetFirstInGamePopop( disease );

			// Each popup helper returns a title and a text; the disease fields are set only when
			// both are present.
			if ( result.Length >= 2 )
			{
				disease.outbreakPopup1Title = result[0];
				disease.outbreakPopup1Text = result[1];
			}
		}
		{
			string[] result = GetSecondInGamePopop( disease );

			if ( result.Length >= 2 )
			{
				disease.outbreakPopup2Title = result[0];
				disease.outbreakPopup2Text = result[1];
			}
		}

		// Persists the two start counters written at the top of this method.
		MissionController.Instance.OutbreakSettings.Save();
	}

	public void ApplyLate( Disease disease )
	{
		// Runs only the late bonus callbacks, so it is meant to follow ApplyEarly on the same
		// disease.
		foreach ( LoadoutType bonus in this.GetChosenLoadout().loadoutTypes )
		{
			if ( bonus.ApplyBonusInGameLate != null )
			{
				bonus.ApplyBonusInGameLate( disease, bonus.val, bonus.valArray, true );
			}
		}
	}

	public bool HasMapModifier( string ident )
	{
		return mapmods.Exists( a => a.ident == ident );
	}

	public bool GetMapModifier( string ident, out MapMod mapMod )
	{
		// Takes the first map mod with a matching ident, and sets mapMod to null when there is
		// none.
		mapMod = mapmods.Find( a => a.ident == ident );
		return mapMod != null;
	}

	public int GetXpForBar( int bar )
	{
		if ( bar < 0 || bar >= xp.Length )
			return 0;

		return xp[ bar ];
	}

	public string GenerateDescription()
	{
		return disease.GetDescription();
	}

	/// <summary>
	/// Returns a flat list of triples (icon name, label, value): two triples for a non-preview
	/// mission and one triple for a preview. A score of 0 counts as unplayed and shows "-".
	/// </summary>
	public List< string > GetTable()
	{
		List< string > ret = new List<string>();

		if ( !IsPreview() )
		{
			bool playedMission = this.GetCachedScore() > 0;

			string score = "-";
			string percentile = "-";

			if ( playedMission )
			{
				int difficulty = GetCachedDifficulty();
				score = GetCachedScore() + " (" + CGameManager.GetDifficultyLocalisedString( difficulty, true ) + ")";
				percentile = GetFormattedPercentile();
			}

			ret.Add( "experiment_x_infected" );
			ret.Add( CLocalisationManager.GetText( "Score:", CLocalisationManager.ETextType.EAllText ) );
			ret.Add( score );
			ret.Add( "experiment_x_trophy_icon_white@3x" );
			ret.Add( CLocalisationManager.GetText( "Global Rank:", CLocalisationManager.ETextType.EAllText ) );
			ret.Add( percentile );
		}
		else
		{
			MissionController mc = MissionController.Instance;

			string day = mc.GetTimeRemainingForSeedAsText( mc.GetDaysSinceEpoch(), false );

			ret.Add( "shorten_incubation_0" );
			ret.Add( CLocalisationManager.GetText( "Outbreak Begins In:", CLocalisationManager.ETextType.EAllText ) );
			ret.Add( day );
		}

		return ret;
	}

	/// <summary>
	/// Sum of one option's bonus values that share a bulletname, used only to name loadouts.
	/// </summary>
	class LoadoutTypeEntry
	{
		public string name;
		public float value;
		public bool isPercentage;
	}

	/// <summary>
	/// Deterministic for a seed. For example, seed 10 gives (10 + 17) * 3 = 81, and option i is
	/// generated from 81 + i. The country picker never offers index 0 of BasicCountries.
	/// </summary>
	public void GenerateLoadouts()
	{
		hasGeneratedLoadouts = true;

		List< BasicCountry > countries = MissionController.Instance.BasicCountries;

		int seed = (this.seed + 17) * 3;

		IRand rand = new FixedSeedRand( seed );
		RandomPicker countryPicker = new RandomPicker( rand );
		for (int i = 0; i < countries.Count; i++)
		{
			if ( i == 0 )
				continue;
			countryPicker.AddPossibility( i, 1f );
		}

        rand = new FixedSeedRand( (uint)(seed) );

		// Power points start at 2..6 and get two rolls of -1..1, for a range of 0..8. They lose 1
		// when ambition is below 5, are capped at ambition + 2 and are floored at 1. Example:
		// ambition 3 with rolls 6, 1, 1 gives 8, then 7, then min(5, 7) = 5.
		int powerPoints = rand.RandomIntInclusive( 2, 6 );
		powerPoints += rand.RandomIntInclusive( -1, 1 );
		powerPoints += rand.RandomIntInclusive( -1, 1 );
		if ( ambition < 5 )
			powerPoints -= 1;

		powerPoints = Mathf.Min( this.ambition + 2, powerPoints );
		powerPoints = Math.Max( 1, powerPoints ); // make sure that there's at least one point here so the app doesn't crash

		for ( int i = 0; i < loadoutOptions.Length; ++i )
		{
			loadoutOptions[ i ] = new LoadoutOption();
			loadoutOptions[ i ].GenerateLoadoutOption( seed + i, powerPoints );
			loadoutOptions[ i ].country = countries[countryPicker.Pop()];
		}

		// Naming compares options with each other, so it runs only after all three are generated.
		AssignDynamicLoadoutNames();
	}

    private void AssignDynamicLoadoutNames()
    {
        // Track loadout types and their values for each loadout option
        Dictionary<LoadoutOption, List<LoadoutTypeEntry>> loadoutTypeValues =
            new Dictionary<LoadoutOption, List<LoadoutTypeEntry>>();

        // Step 1: Calculate total points for each loadout type, consolidating negatives/positives
        foreach (var option in loadoutOptions)
        {
            // Merges bonuses that share a bulletname. isPercentage comes from the first bonus with
            // that name.
            var typeMap = new Dictionary<string, LoadoutTypeEntry>();

            foreach (var bonus in option.loadoutTypes)
            {
                string typeName = bonus.bulletname;

                if (typeMap.TryGetValue(typeName, out var entry))
                {
                    entry.value += bonus.val;
                }
                else
                {
                    entry = new LoadoutTypeEntry
                    {
                        name = typeName,
                        value = bonus.val,
                        isPercentage = bonus.format == "%p"
                    };
                    typeMap[typeName] = entry;
                }
            }

            // Scale percentage types to be comparable
            foreach (var entry in typeMap)
            {
                if (entry.Value.isPercentage)
                {
                    // Puts "%p" values on the same scale as plain ones, so 0.2 becomes 20.
                    entry.Value.value *= 100;
                }
            }

            List<LoadoutTypeEntry> sortedList = new List<LoadoutTypeEntry>(typeMap.Values);
            // Descending order, so each option tries its strongest type as a name first.
            sortedList.Sort((a, b) => b.value.CompareTo(a.value));
            loadoutTypeValues[option] = sortedList;
        }

        // Step 2: Name each loadout based on strongest archetype not dominated by another loadout
        List<string> assignedNames = new List<string>();
        foreach (var optionEntry in loadoutTypeValues)
        {
            string dynamicName = "Generalists";

            // A candidate is dominated only when another option has the same type with a strictly
            // higher value. On a tie, whichever option comes first takes the name, and the other
            // skips it because it is already assigned.
            foreach (var entry in optionEntry.Value)
            {
                string candidate = entry.name;
                float value = entry.value;

                // Skip if another loadout already took this name
                if (assignedNames.Contains(candidate))
                    continue;

                // Check if this value can be beaten by another loadout
                bool isDominated = false;
                foreach (var otherEntry in loadoutTypeValues)
                {
                    if (otherEntry.Key == optionEntry.Key)
                        continue;

                    foreach (var otherBonus in otherEntry.Value)
                    {
                        if (otherBonus.name == candidate && otherBonus.value > value)
                        {
                            isDominated = true;
                            break;
                        }
                    }

                    if (isDominated) break;
                }

                if (!isDominated)
                {
                    dynamicName = candidate;
                    break;
                }
            }

            // Options that find no free, undominated type keep "Generalists".
            assignedNames.Add(dynamicName);
            optionEntry.Key.name = dynamicName;
        }

        // Step 3: Fallback — if any name is still "Generalists", try to resolve with fallback logic
        List<string> namesUsed = new List<string>();
        foreach (var entry in loadoutTypeValues)
        {
            namesUsed.Add(entry.Key.name);
        }

        foreach (var option in loadoutOptions)
        {
            if (option.name != "Generalists")
                continue;

            // Take the first stat that hasn't yet been used...
            foreach (var bonus in option.loadoutTypes)
            {
                string candidate = bonus.bulletname;
                if (!namesUsed.Contains(candidate))
                {
                    option.name = candidate;
                    break;
                }
            }
        }
    }

	public void SetChosenLoadout( int index, bool isLoading = false )
	{
		chosenLoadoutIndex = index;
		// When restoring a saved choice, only the index is set, so ApplyBonus callbacks do not run
		// a second time.
		if ( !isLoading )
		{
			foreach ( LoadoutType type in loadoutOptions[ chosenLoadoutIndex ].loadoutTypes )
			{
				if ( type.ApplyBonus != null )
				{
					type.ApplyBonus();
				}
			}
		}
	}

	public LoadoutOption GetChosenLoadout()
	{
		return loadoutOptions[ chosenLoadoutIndex ];
	}

	public int GetCachedWins()
	{
		return MissionController.Instance.OutbreakSettings.GetInt( MakeKey( KeyNumWins ), 0 );
	}

	public int GetCachedScore()
	{
		return MissionController.Instance.OutbreakSettings.GetInt( MakeKey( KeyScore ), 0 );
	}

	public int GetCachedDifficulty()
	{
		// Defaults to -1 rather than 0 when no difficulty has been stored.
		return MissionController.Instance.OutbreakSettings.GetInt( MakeKey( KeyDifficulty ), -1 );
	}

	public int CalculateRelativePowerLevel()
	{
		// The reward power level is floored at 1. Example: at level 4, ambition 6 or more gives 3,
		// ambition 2 or less gives 1, and anything else gives 2.
		float relativeLevel = Mathf.Max( 1, MissionController.Instance.rewards.CalculatePowerLevel() );

		if ( ambition >= 1.5f * relativeLevel )
			return 3;
		if ( ambition <= 0.5f * relativeLevel )
			return 1;
		return 2;
	}

	public int CalculatePercentile()
	{
		return CalculatePercentile( GetCachedScore() );
	}

	public int CalculatePercentile( int score )
	{
		List< int > percentiles = MissionController.Instance.GetPercentiles( seed );
		// Query the score breakpoints to determine the percentile
		if ( percentiles.Count > 0 )
		{
			// Percentiles is read as pairs (percent, breakpoint score), and the first breakpoint
			// the score reaches wins. Example: [10, 5000, 50, 2000] with score 3000 misses 5000,
			// meets 2000 and returns 100 - 50 = 50.
			for ( int i = 0; i < percentiles.Count; i += 2 )
			{
				int breakpointScore = percentiles[ i + 1 ];
				if ( score >= breakpointScore )
				{
					int percentile = 100 - percentiles[ i ];
					return percentile;
				}
			}
			return 100; // worst performance
		}
		return -1; // no scores registered, InsufficientScoresForRanking.
	}

	public string GetFormattedPercentile()
	{
		return GetFormattedPercentile( GetCachedScore() );
	}

	public string GetFormattedPercentile( int score )
	{
		// Without percentile data for this seed, the text is "Offline" instead of a rank.
		if ( MissionController.Instance.HasPercentiles( seed ) )
		{
			return MissionController.GetFormattedPercentile( CalculatePercentile( score ), true );
		}
		return CLocalisationManager.GetText( "Offline", CLocalisationManager.ETextType.EAllText );
	}

	public Disease.EDiseaseType GetDiseaseType()
	{
		// Removes every "disease_" in the ident before resolving the type name.
		return CGameManager.GetDiseaseType( disease.ident.Replace( "disease_", "" ) );
	}

	/// <summary>
	/// Clears all six per-seed keys; the global starts counter is left as it is.
	/// </summary>
	public void FactoryResetOfSorts()
	{
		MissionController.Instance.OutbreakSettings.DeleteKey( MakeKey( KeyNumWins ) );
		MissionController.Instance.OutbreakSettings.DeleteKey( MakeKey( KeyNumLoss ) );
		MissionController.Instance.OutbreakSettings.DeleteKey( MakeKey( KeyScore ) );
		MissionController.Instance.OutbreakSettings.DeleteKey( MakeKey( KeyDifficulty ) );
		MissionController.Instance.OutbreakSettings.DeleteKey( MakeKey( KeyStarts ) );
		MissionController.Instance.OutbreakSettings.DeleteKey( MakeKey( KeyPosition ) );
	}

	public string[] GetFirstInGamePopop( Disease d )
	{
		// The title takes the mission name, and the text takes the title of the mission's disease
		// field.
		return new string[] { CLocalisationManager.GetText( "Classification: %s", CLocalisationManager.ETextType.EAllText ).Replace( "%s", name ), CLocalisationManager.GetText( "A novel %s outbreak has emerged. Infect, evolve and kill to become the ultimate plague!", CLocalisationManager.ETextType.EAllText ).Replace( "%s", disease.GetTitle() ) };
	}

	public string[] GetSecondInGamePopop( Disease d )
	{
		// Needs a chosen loadout with a country, since the title names the start country.
		return new string[] { CLocalisationManager.GetLocalisedText( "%s begins in %s", new string[] { d.name, GetChosenLoadout().country.name } ), CLocalisationManager.GetText( "It has begun! In Outbreak, Mutators can radically change how your plague acts or how the world responds. View them in the Outbreak screen.", CLocalisationManager.ETextType.EAllText ) };
	}

	public string[] GetDiseaseOverviewText()
	{
		// Body layout: title—description, a blank line, "Start Location", the country, then a
		// blank line; it is returned as [name, body].
		StringBuilder sb = new StringBuilder();
		sb.Append( this.disease.GetTitle() );
		sb.Append( "—" );
		sb.Append( this.disease.GetDescription() );
		sb.AppendLine().AppendLine();
		sb.Append( CLocalisationManager.GetText( "Start Location", CLocalisationManager.ETextType.EAllText ) );
		sb.AppendLine();
		sb.Append( this.GetChosenLoadout().country.name );
		sb.AppendLine().AppendLine();

		return new string[] { this.name, sb.ToString() };
	}

	// Generates an integer between 1 and 10. Agnostic to mission level and scenario and state of the game. Consistent within a given piece of content.
	public static int CalculateAmbition( int seed )
	{
		// The random stream is seeded differently from GenerateLoadouts', so ambition does not
		// repeat loadout rolls.
		IRand rand = new FixedSeedRand( (uint)( ( seed + 7 ) * 13 ) );

		int magicNumber = 5;
		int maginotLine = 2;
		int ambitionValue = 0;

		// seed % 3 selects the range: 0 gives 1..5, 1 gives 3..7, 2 gives 5..10. A negative seed
		// gives a negative remainder, matches no branch and yields 0.
		int topic = seed % 3;
		if ( topic == 0 )
		{
			ambitionValue = rand.RandomIntInclusive( 1, magicNumber );
		}
		else if ( topic == 1 )
		{
			ambitionValue = rand.RandomIntInclusive( magicNumber - maginotLine, magicNumber + maginotLine );
		}
		else if ( topic == 2 )
		{
			ambitionValue = rand.RandomIntInclusive( magicNumber, magicNumber * 2 );
		}

		return ambitionValue;
	}

	public static string MakeKey( string prefix, int seed )
	{
		// No separator is added, so "po" with seed 1 becomes "po1".
		return prefix + seed.ToString();
	}

	public string MakeKey( string prefix )
	{
		return MakeKey( prefix, seed );
	}

	public int GetCachedStarts()
	{
		return GetCachedStarts( seed );
	}

	public static int GetCachedStarts( int seed )
	{
		return MissionController.Instance.OutbreakSettings.GetInt( MakeKey( KeyStarts, seed ), 0 );
	}

	public static string[] GetBonusLevelClaimPopupParams()
	{
		// Four entries: icon name, title, body and button label.
		return new string[]
		{
			"experiment_x_present",
			CLocalisationManager.GetText( "'Thank You' gift available", CLocalisationManager.ETextType.EAllText ),
			CLocalisationManager.GetText( "You have our other games installed so enjoy an extra Outbreak every day to say thank you!", CLocalisationManager.ETextType.EAllText ),
			CLocalisationManager.GetText( "Continue", CLocalisationManager.ETextType.EAllText )
		};
	}

	public static string[] GetTrialLevelClaimPopupParams()
	{
		return null;
	}

	public string[] GetPlaguePinLabel()
	{
		string label;
		string icon = "main_bar_infected";
		int score = GetCachedScore();
		int percentile = CalculatePercentile( score );
		// Lower percentiles are better. A rank within the top 25 is shown as text with no icon,
		// and -1 (no data) is excluded. Otherwise a positive score is shown with the infected
		// icon, and failing that "no score".
		if ( percentile <= 25 && percentile != -1 )
		{
			label = MissionController.GetFormattedPercentile( percentile, false );
			icon = "";
		}
		else if ( score > 0 )
		{
			label = score.ToString();
		}
		else
		{
			label = CLocalisationManager.GetText( "no score", CLocalisationManager.ETextType.EAllText );
		}

		return new string[] { icon, label };
	}
}
