/*
 * Turns player clicks on map bonus icons into evolution points, vaccine progress and bubble-state
 * resets. It also creates per-country local disease records, computes the end-of-game score,
 * prices evolving and de-evolving technologies, and drives board-game and fort events. Most
 * property overrides forward to diseaseData, so the values the click handlers change live in that
 * object, which SPDiseaseExternal also reads. Random rewards are rolled only when no replay is
 * active, and each rolled amount is logged through ReplayData.AddEvent with the current disease
 * and event turn. The methods marked as game event functions build popups or news items from the
 * evolved technologies whose theme, mechanics or component quantity changes are positive.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using BravoVel;
using BravoVel.Tutorial;

public partial class SPDisease : Disease, ITutorial
{
	/// <summary>
	/// These overrides hold no state of their own: each get and set reads or writes the matching
	/// diseaseData field. Changes made by the click handlers below therefore land in that shared
	/// data object.
	/// </summary>
	public override bool isCure { get { return diseaseData.isCure; } set { diseaseData.isCure = value; } }
	public override Disease.EVaccineProgressStage vaccineStage { get { return diseaseData.vaccineStage; } set { diseaseData.vaccineStage = value; } }
	public override float vaccineKnowledge { get { return diseaseData.vaccineKnowledge; } set { diseaseData.vaccineKnowledge = value; } }
	public override float understandingSpeed { get { return diseaseData.understandingSpeed; } set { diseaseData.understandingSpeed = value; } }
	public override float globalBaseInfluence { get { return diseaseData.globalBaseInfluence; } set { diseaseData.globalBaseInfluence = value; } }
	public override int numTotalDeadBubblesDNA { get { return diseaseData.numTotalDeadBubblesDNA; } set { diseaseData.numTotalDeadBubblesDNA = value; } }
    public override float authority { get { return diseaseData.authority; } set { diseaseData.authority = value; } }
    /// <summary>
    /// Branches first on isCure because both modes handle CURE, DEATH and INFECT icons but reward
    /// them differently. Inside each mode a switch on bonusIcon.type applies the reward.
    /// </summary>
    public override void OnBonusIconClicked(BonusIcon bonusIcon)
	{
		// before world turn begins!
		if (isCure)
		{
			Country country = bonusIcon.country;
			
			// The local disease for the icon's country is used by CURE and INFECT and by the
			// coloured-bubble reset after the switch.
			LocalDisease localDisease = country.GetLocalDisease(this);
			switch(bonusIcon.type)
			{
			case BonusIcon.EBonusIconType.CURE:
				{
					// The lab bubble is hidden even during a replay, because this line sits
					// outside the replay check.
					localDisease.labCureBubbleVisible = false;

					// The boost is skipped once vaccineStage has reached VACCINE_READY or any
					// later stage in the enum's order.
					if (!CGameManager.game.IsReplayActive && vaccineStage < Disease.EVaccineProgressStage.VACCINE_READY)
					{
						// Adds 3% plus FloatRand(0, 0.02) of cureRequirements. For example,
						// cureRequirements 1000 and a roll of 0.01 add 40 to globalCureResearch.
						float globalCureResearchBoost = cureRequirements * (0.03f + ModelUtils.FloatRand(0f, 0.02f));
						globalCureResearch += globalCureResearchBoost;
                        CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.VACCINE_RESEARCH, World.instance.DiseaseTurn, World.instance.eventTurn, this, globalCureResearchBoost.ToString());
					}
					
					break;
				}

			case BonusIcon.EBonusIconType.DEADBUBBLE_FOR_CURE:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						// IntRand(3, 4) plus one extra point when a 0–1 roll falls below
						// authority, so a higher authority makes the extra point more likely.
						int newEvoPoints = ModelUtils.IntRand(3, 4) + (ModelUtils.FloatRand(0,1f) < authority ? 1 : 0);
						// numTotalDeadBubblesDNA keeps a running total of points from this icon
						// type, separate from evoPoints.
						numTotalDeadBubblesDNA += newEvoPoints;
						evoPoints += newEvoPoints;
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, newEvoPoints);
					}
					
					break;
				}
					
			case BonusIcon.EBonusIconType.DISEASE_ORIGIN_COUNTRY:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						int newEvoPoints = ModelUtils.IntRand(4, 8);
						evoPoints += newEvoPoints;
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, newEvoPoints);
					}
					// This knowledge and speed boost sits outside the replay check, so it is also
					// applied while a replay is active.
					if(vaccineStage == Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE)
					{
						vaccineKnowledge+=0.15f;
						understandingSpeed+=0.3f;
					}
					
					break;
				}

			case BonusIcon.EBonusIconType.DEATH:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						// The upper bound scales with the country's publicOrder. For example,
						// publicOrder 0.8 gives RoundToInt(2.4) = 2, so the roll is IntRand(1, 2).
						// Mathf.Max keeps the award at least 1 when a low publicOrder rounds the
						// bound down to 0.
						int newEvoPoints = Mathf.Max(1, ModelUtils.IntRand(1, Mathf.RoundToInt(3f * country.publicOrder)));
						evoPoints += newEvoPoints;
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, newEvoPoints);
					}
					
					break;
				}

			case BonusIcon.EBonusIconType.MEDICAL_SYSTEMS_OVERWHELMED:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						// Same scheme as the DEATH icon, but with a factor of 2 on publicOrder, so
						// the bound is lower for the same country.
						int newEvoPoints = Mathf.Max(1, ModelUtils.IntRand(1, Mathf.RoundToInt(2f * country.publicOrder)));
						evoPoints += newEvoPoints;
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, newEvoPoints);
					}
					
					break;
				}				
				
			case BonusIcon.EBonusIconType.INFECT:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						if(vaccineStage == Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE)
						{
							float vaccineKnowledgeBoost = ModelUtils.FloatRand(0.02f, 0.04f);
							vaccineKnowledge += vaccineKnowledgeBoost;
							CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.VACCINE_KNOWLEDGE, World.instance.DiseaseTurn, World.instance.eventTurn, this, vaccineKnowledgeBoost.ToString());
						}
					}
					
					// Example: globalBaseInfluence 0.1 and actualBaseInfluence 0.2 give 1 + 58 ×
					// 0.02 = 2.16.
					float newEvoPointsFloat = 1f + 58f*globalBaseInfluence*localDisease.actualBaseInfluence;
					// Below 2 the value is rounded up: 1.3 rounds to 1, which is less than 1.3, so
					// it becomes 2. At 2 or above it is rounded down: 2.7 rounds to 3, which is
					// greater, so it becomes 2. A .5 value is handled by Mathf.Round's
					// round-to-even rule, and the adjustment still yields ceiling or floor.
					if (newEvoPointsFloat < 2f)
					{
						float floorValue = Mathf.Round(newEvoPointsFloat);
						if (newEvoPointsFloat > floorValue)
						{
							newEvoPointsFloat = floorValue + 1;
						}
						else
						{
							newEvoPointsFloat = floorValue;
						}
					}
					else
					{
						float startFloorValue = Mathf.Round(newEvoPointsFloat);
						if (startFloorValue > newEvoPointsFloat)
						{
							newEvoPointsFloat = startFloorValue - 1;
						}
						else
						{
							newEvoPointsFloat = startFloorValue;
						}
					}
					// This award is outside the replay check and is not recorded with AddEvent.
					evoPoints += (int)newEvoPointsFloat;
					
					break;
				}

			default:
				{
					// An unknown type is only logged; execution still reaches the coloured-bubble
					// reset below.
					Debug.LogError("Not sure what to do with bonus icon of type " + bonusIcon.type + " in CURE mode, in country: " + country);
					break;
				}
			}	
			
			// Every popped icon except CURE clears the country's coloured-bubble flag, including
			// types that hit the default branch.
			if (bonusIcon.type != BonusIcon.EBonusIconType.CURE)
			{
				localDisease.mColoredBubble = Country.EGenericCountryFlag.None;			
			}
		}
		else
		{
			switch(bonusIcon.type)
			{
			case BonusIcon.EBonusIconType.CURE:
				{
					// Popping resets the count of CURE bubbles left untouched.
					numCureBubblesWithoutTouch = 0;

                    // The map-mod notification runs before the replay check, so it also fires
                    // during replays.
                    MapModsCommon.OnCureFlaskBubblePopped(this, bonusIcon.country);

                    if (!CGameManager.game.IsReplayActive)
					{
						// Bonus DNA is only granted when blueBubbleBonusDNA is set. The fast_cure
						// scenario rolls a smaller range than all other scenarios.
						if (blueBubbleBonusDNA)
						{
                            int newEvoPoints;
                            if(scenario == "fast_cure")
                            {
                                newEvoPoints = ModelUtils.IntRand(1, 2);
                            }
                            else
                            {
                                newEvoPoints = ModelUtils.IntRand(2, 5);
                            }

							evoPoints += newEvoPoints;
							CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, newEvoPoints);
						}
					// The achievement is awarded only outside replays, whether or not bonus DNA
					// was granted.
					World.instance.AddAchievement(EAchievement.A_BottleSmasher);
						
					}
					
					break;
				}

			case BonusIcon.EBonusIconType.INFECT:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						// Both power and gainLogDivisor are 1, so they act as a base of one point
						// and an unscaled log term.
						float power = 1;
						float gainLogDivisor = 1f;
						
						// Example: globalSeverity 20 has ln ≈ 3.0. A roll of 0.7 gives Round(2.1 +
						// 1) = 3. A severity of 0 or below skips the log, leaving Round(1) = 1.
						float newEvoPointsFloat = Mathf.Round(ModelUtils.FloatRand(0.4f, 1f) * ((globalSeverity > 0 ? Mathf.Log(globalSeverity) : 0f) * gainLogDivisor) + power);
						// Keeps the result at least power; this matters when a severity between 0
						// and 1 makes the log term negative.
						float max = Mathf.Max(power, newEvoPointsFloat);
						
						// GetOutbreakGeneBonusValue receives redBubbleMult and a fixed constant,
						// and its result is added to the floored multiplier in the chance tests
						// below.
						int outbreakGeneBonusValue = GetOutbreakGeneBonusValue(redBubbleMult, 42673);
						//We need to insert an exception for Outbreak if he's not  along for the ride
						if(redBubbleMult > 0 && ModelUtils.IntRand(0, 12) < Mathf.Floor(redBubbleMult) + outbreakGeneBonusValue)
						{
							// Positive multiplier: one extra point when IntRand(0, 12) is below
							// floor(redBubbleMult) plus the bonus. For example, a multiplier of
							// 2.6 with no bonus needs a roll of 0 or 1.
							max+=1;
						}
						else if(redBubbleMult < 0 && ModelUtils.IntRand(0, 11) < (-1f) * (Mathf.Floor(redBubbleMult) + outbreakGeneBonusValue))
						{
							// Negative multiplier: one point fewer with the chance mirrored. For
							// example, -1.2 floors to -2, so a roll below 2 removes a point.
							max-=1;
						}
						
						// The truncated award is never below 1 point.
						int maybePoints = (int)Mathf.Max(max, 1);
						evoPoints += maybePoints;
                        CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, maybePoints);
					}
					// The untouched-bubble counter is reset even during a replay.
					numInfectBubblesWithoutTouch = 0;
					
					break;
				}

			case BonusIcon.EBonusIconType.DNA:
				{
					dnaBubbleShowing = false;

                    MapModsCommon.OnDnaBubblePopped(this, bonusIcon.country);

                    if (!CGameManager.game.IsReplayActive)
					{
						// The base roll is stored as a float so the later multiplier can scale it.
						// PARASITE doubles it; otherwise a xenolith type adds one.
						float newEvoPointsFloat = ModelUtils.IntRand(1, 3);
						if(diseaseType == EDiseaseType.PARASITE)
						{
							newEvoPointsFloat*=2;
						}
						else if(isXenolithType)
						{
							newEvoPointsFloat++;
						}
						
						// Uses the same extra/fewer-point chance as the INFECT icon, driven by
						// orangeBubbleMult with IntRand(0, 7) in both directions.
						int outbreakGeneBonusValue = GetOutbreakGeneBonusValue(orangeBubbleMult, 42673);
						//We need to insert an exception for Outbreak if he's not  along for the ride
						if(orangeBubbleMult > 0 && ModelUtils.IntRand(0, 7) < Mathf.Floor(orangeBubbleMult) + outbreakGeneBonusValue)
						{
							newEvoPointsFloat+=1;
						}
						else if(orangeBubbleMult < 0 && ModelUtils.IntRand(0, 7) < (Mathf.Floor(orangeBubbleMult) + outbreakGeneBonusValue) * -1)
						{
							newEvoPointsFloat-=1;
						}
						
						// The flat gain is applied before the multiplier. For example, a base of 3
						// plus a gain of 1 gives 4, and a multiplier of 1.5 turns that into 6.
						newEvoPointsFloat += bonusIconDnaGain;
						newEvoPointsFloat *= bonusIconDnaMulti;						
						
						// Clamped to at least 1 before truncation. For example, 2.9 is awarded as
						// 2.
						newEvoPointsFloat = Mathf.Max(newEvoPointsFloat, 1);

						evoPoints += (int)newEvoPointsFloat;
						// dnaPointsGained receives the same truncated amount as evoPoints, and
						// both are recorded as separate replay events.
						dnaPointsGained += (int)newEvoPointsFloat;

                        CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, (int)newEvoPointsFloat);
                        CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.DNA_POINTS_GAINED, World.instance.DiseaseTurn, World.instance.eventTurn, this, (int)newEvoPointsFloat);
					}
					// evoBoost and the untouched counter are reset outside the replay check.
					evoBoost = 0;
					
					numDNABubblesWithoutTouch = 0;
					
					
					LocalDisease localDisease = GetLocalDisease(bonusIcon.country);
					localDisease.mColoredBubble = Country.EGenericCountryFlag.None;
					
					break;
				}

			case BonusIcon.EBonusIconType.NEURAX:
				{
					// A NEURAX pop grants no points; it only raises wormBubbleHiddenStatus by 2
					// and resets the untouched counter.
					wormBubbleHiddenStatus = wormBubbleHiddenStatus + 2;
					
					numWormBubblesWithoutTouch = 0;
					
					break;
				}

			case BonusIcon.EBonusIconType.CASTLE:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						// The castle click logic runs only outside replays. The counter below is
						// decremented rather than reset to zero.
						GetLocalDisease(bonusIcon.country).ClickCastleBubble(bonusIcon);
					}
					numCastleBubblesWithoutTouch = numCastleBubblesWithoutTouch - 1;
					
					break;
				}

			case BonusIcon.EBonusIconType.DEATH:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						int newEvoPoints = ModelUtils.IntRand(1, 3);

						// In the mini_necroa scenario, the 1–3 roll is replaced by a value
						// computed from globalZombiePercent and clamped to no less than 0.
						if(scenario == "mini_necroa")
						{
							newEvoPoints = Mathf.Max(0,3 - Mathf.Min(0, Mathf.FloorToInt(globalZombiePercent/0.4f)));
						}
						
						evoPoints += newEvoPoints;
						dnaPointsGained += newEvoPoints;
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, newEvoPoints);
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.DNA_POINTS_GAINED, World.instance.DiseaseTurn, World.instance.eventTurn, this, newEvoPoints);
					}
					
					// Like the DNA icon, DEATH clears the country's coloured-bubble flag even
					// during replays.
					LocalDisease localDisease = GetLocalDisease(bonusIcon.country);
					localDisease.mColoredBubble=Country.EGenericCountryFlag.None;
					
					break;
				}

			case BonusIcon.EBonusIconType.CRYSTAL:
				{
					if (!CGameManager.game.IsReplayActive)
					{
						// One point is always given. A second point is possible only if the
						// country's asteroidKillCount is below 1 and a 0–1 roll falls under
						// crystalTerrainWeightedAvg. At difficulty 2 or lower that bonus is
						// certain; above 2 it is IntRand(0, 1).
						int points = 1;
						if(bonusIcon.country.asteroidKillCount < 1 && ModelUtils.FloatRand(0, 1) < crystalTerrainWeightedAvg)
						{
							if (difficulty <= 2)
							{
								points++;
							}
							else
							{					
								points += ModelUtils.IntRand(0, 1);
							}
						}
						evoPoints += points;
						dnaPointsGained += points;
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.EVO_POINTS, World.instance.DiseaseTurn, World.instance.eventTurn, this, points);
						CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.DNA_POINTS_GAINED, World.instance.DiseaseTurn, World.instance.eventTurn, this, points);
					}
					
					break;
				}

			case BonusIcon.EBonusIconType.APE_COLONY:
				{
					// Handled entirely by the local disease, and called without a replay check.
					GetLocalDisease(bonusIcon.country).ClickApeColonyBubble(bonusIcon);
					break;
				}
				
			default:
				{
					// An unknown type here is logged with Debug.Log, not as an error, and changes
					// nothing.
					Debug.Log("BONUS ICON CLICKED BUT NO IDEA WHAT TO DO: " + bonusIcon.type);
					
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Creates an SPLocalDisease and links it both ways with this disease and the country. It then
	/// registers it with the country, appends it to localDiseases and stores it under the country
	/// in countryData, so later GetLocalDisease lookups can find it.
	/// </summary>
	public override LocalDisease CreateLocalDisease(Country country)
	{
		LocalDisease localDisease = new SPLocalDisease();
		localDisease.disease = this;
		localDisease.country = country;
		localDisease.diseaseID = id;
		localDisease.countryNumber = country.countryNumber;
					
		country.AddLocalDisease(localDisease);

		localDiseases.Add(localDisease);
		countryData[country] = localDisease;
		
		if(diseaseType == EDiseaseType.SIMIAN_FLU)
		{
			// For SIMIAN_FLU, original population is split into immune and susceptible. For
			// example, 1,000,000 × populationImmunity 0.2 × a roll of 1.1 gives 220,000 immune
			// (truncated to long) and 780,000 susceptible. Apes start fully healthy.
			country.healthyPopulationImmune = (long)(country.originalPopulation*diseaseData.populationImmunity * ModelUtils.FloatRand(0.75f, 1.25f));
			country.healthyPopulationSusceptible = country.originalPopulation - country.healthyPopulationImmune;
			localDisease.apeHealthyPopulation = country.apeOriginalPopulation;
		}
		
		return localDisease;
	}

    public override long GetScore(bool won, bool scenario)
    {
        // The score is severity times weighted evo points, scaled by difficulty and disease type,
        // divided by cure progress and a log of the turn count, plus dead percent. Xenolith,
        // win/loss and scenario rules then adjust or replace it.
        long result = 0;

        //skip evo points bonus, because they're virtually meaningless by the time you're done the game. Log or anything else doesn't seem to work right either.
        //This seems to work better than other attempts
        float numerator = diseaseData.globalSeverity * (evoPoints * 2f + diseaseData.evoPointsSpent);
        // Difficulty 1, 2 and 3 map to 4, 8 and 12. Any other difficulty keeps 1.
        float diffMult = 1f;
        if (diseaseData.difficulty == 2)
        {
            diffMult = 8f;
        }
        else if (diseaseData.difficulty == 1)
        {
            diffMult = 4f;
        }
        else if (diseaseData.difficulty == 3)
        {
            diffMult = 12f;
        }
        float cureDone = 0f;
        // With cureRequirements of 0 or below, cureDone stays 0, so no division by zero happens
        // here.
        if (diseaseData.cureRequirements > 0f)
        {
            cureDone = diseaseData.globalCureResearch / (diseaseData.cureRequirements);
        }
        //Caving in here and making this a % again because of vanity and over/underestimating difficulty.
        float dividend = Mathf.Clamp((cureDone) * 100, 0, 100);
        float diseaseTypeMult = 1f;
        switch (diseaseType)
        {
            case Disease.EDiseaseType.SIMIAN_FLU:
            case Disease.EDiseaseType.VAMPIRE:
            case Disease.EDiseaseType.INSECT_HIVE:
            case Disease.EDiseaseType.TROLL:
            case Disease.EDiseaseType.GENIE:
            case Disease.EDiseaseType.GEM_GRUBS:
            case Disease.EDiseaseType.RAVING_BEAST:
            case Disease.EDiseaseType.TEST:
            {
                break;
            }
            case Disease.EDiseaseType.NECROA:
            {
                // NECROA divides the cure percentage by 5, so cure progress lowers the score less.
                // At difficulty 2 or above, diffMult becomes 10, replacing 8 or 12.
                dividend /= 5f;
                diseaseTypeMult = 1.4f;
                if (diseaseData.difficulty >= 2)
                {
                    diffMult = 10;
                }
                break;
            }
            case Disease.EDiseaseType.VIRUS:
            case Disease.EDiseaseType.FUNGUS:
            case Disease.EDiseaseType.PARASITE:
            case Disease.EDiseaseType.PRION:
            case Disease.EDiseaseType.NANO_VIRUS:
            case Disease.EDiseaseType.BIO_WEAPON:
            {
                diseaseTypeMult = 0.9f;
                break;
            }
            case Disease.EDiseaseType.NEURAX:
            {
                diseaseTypeMult = 1.1f;
                break;
            }
            case Disease.EDiseaseType.XENOLITH_TYPE:
            {
                diseaseTypeMult = 1f;
                break;
            }
            default:
            {
                break;
            }
        }
        // Example: turn 100 gives ln ≈ 4.6, so the divisor is 4; turn 20 gives 2.
        int turnDivisor = Mathf.FloorToInt(Mathf.Log((float) (diseaseData.turnNumber)));

        // Example: severity 50 with 10 unspent and 90 spent points gives a numerator of 5500. Then
        // 5500 × 8 × 0.9 = 39600. A 30% cure gives 15 × 4 = 60, so the ratio is 660; 50% dead adds
        // 50, for 710. Max(dividend, 1) keeps zero cure progress from dividing by zero.
        double finalScore = Mathf.Max(0, (numerator * diffMult * diseaseTypeMult) / ((Mathf.Max(dividend, 1f) / 2f) * turnDivisor)) + diseaseData.globalDeadPercent * 100;
        if (diseaseType == EDiseaseType.SIMIAN_FLU)
        {
            // Multiplier of 1.1 plus infected share minus half the dead share. For example, 60%
            // infected and 20% dead gives 1.6.
            finalScore *= (1.1f + (1f * diseaseData.apeTotalInfected / diseaseData.apeTotalPopulation) - ((1f * diseaseData.apeTotalDead) / (diseaseData.apeTotalPopulation) / 2 ));
        }

        if (diseaseType == EDiseaseType.XENOLITH_TYPE)
        {
            // Xenolith recomputes the score from scratch. Deployment percent, floored at 50, takes
            // the place of cure progress, and lethality × 100 replaces dead percent.
            float xDeploy = Mathf.Clamp((xenolithDeployment) * 100, 0, 100);
            xDeploy = Mathf.Max(50, xDeploy);
            finalScore = Mathf.Max(0, (numerator * diffMult * diseaseTypeMult) / ((xDeploy / 2f) * turnDivisor)) + Mathf.Max(0f, globalLethality*100f);

            //reduce the final score based on a multiplier of globallethality + infectiousness + the meteor count total
            int meteorCount = totalMeteor;
            float asteroidKillRatio = (float)totalAsteroidKill / (float) World.instance.countries.Count;
            // The meteor total is divided by 100 plus lethality and infectiousness, then
            // truncated. For example, 450 meteors with 50 and 50 give 2, which halves the score;
            // values of 1 or less leave it unchanged.
            meteorCount = (int)(meteorCount / (100f+globalLethality+globalInfectiousness));
            if (meteorCount > 1)
            {
                finalScore /= (meteorCount);
            }
            // Asteroid kills above 0.9 per country halve the score.
            if (asteroidKillRatio > 0.9f)
            {
                finalScore *= 0.5f;
            }
        }

        if (!won)
        {
            // A loss compresses the score to 10 × ln of its truncated value; for example, 710
            // becomes about 65. Max keeps scores below 1 at 0, since their log is negative or
            // negative infinity. A win multiplies by 10 instead.
            finalScore = Mathf.Max(0, Mathf.Log((float)(long)finalScore) * 10);
        }
        else
        {
            finalScore *= 10;
        }
        if (scenario)
        {
            // A scenario win discards everything above. The score becomes 1e7 divided by half the
            // turns, scaled by 1 + (1 − cureDone)/3 and scenarioScoreMultiplier. For example, turn
            // 200 and cureDone 0.4 give 100000 × 1.2 = 120000. A scenario loss scores 0.
            if (won)
            {
                //easier way to reward completions
                finalScore = (Mathf.Max(0f, (((1E7f) / (diseaseData.turnNumber / 2f)) * (((1.0f - cureDone) / 3f) + 1f)) * World.instance.scenarioScoreMultiplier));
                
                if(this.scenario == "recovery")
                {
                    // recovery scales by 0.2 plus globalDeadPerc, clamped to 0–1, so 30% dead
                    // keeps half the score.
                    finalScore *= Mathf.Clamp(0.2f + globalDeadPerc, 0, 1);

                    //No win if the world is zombie free, score 0
                    if(totalDead <= 0)
                    {
                        finalScore = 0;
                    }
                }

                if(this.scenario == "mini_necroa")
                {
                    // Example: turn 130 and 50% zombies give 1e7 / 50 × (1.3 + 0.9) = 440000
                    // before the scenario multiplier.
                    finalScore = (Mathf.Max(0f, (((1E7f) / (turnNumber/2.6f))*(1.3f+(globalZombiePerc*1.8f)))*World.instance.scenarioScoreMultiplier));
                }

                //board game mode is scored on the total dead count
                if (this.scenario == "board_game")
                {
                    Debug.Log("BOARD GAME SCORE: " + totalDead);
                    // board_game replaces the score with totalDead, ignoring turns and
                    // scenarioScoreMultiplier.
                    finalScore = totalDead;
                }
            }
            else
            {
                finalScore = 0;
            }
        }


        // The cast to long truncates any fractional part.
        result = (long)finalScore;
        return result;
    }

    /// <summary>
    /// Picks the grid type's extra cost; any other grid type adds 0, as does skipIncreaseTypeCost.
    /// The raw value is the negated base cost plus that extra, minus GetTechCostMod. For example,
    /// cost 10, extra 2 and mod 3 give -11, which SPDiseaseExternal then adjusts using diseaseData.
    /// </summary>
    public override int GetEvolveCost(Technology technology)
	{
		int typeAddedCost = 0;
		if (technology.gridType == Technology.ETechType.transmission)
		{
			typeAddedCost = transmissionExtraCost;
		}
		else
        if (technology.gridType == Technology.ETechType.symptom)
		{
			typeAddedCost = symptomExtraCost;
		}
		else
        if (technology.gridType == Technology.ETechType.ability)
		{
			typeAddedCost = abilityExtraCost;
		}
		if (technology.skipIncreaseTypeCost)
		{
			typeAddedCost = 0;
		}
		int rawCost = -technology.cost + typeAddedCost - GetTechCostMod(technology);

        return SPDiseaseExternal.GetGeneticDriftCost(diseaseData, rawCost);
    }
	
	public override int GetDeEvolveCost(Technology technology)
	{
		// A nonzero refundPerc short-circuits everything else. For example, 20 paid at 0.5 returns
		// -10, truncated toward zero.
		if (technology.refundPerc != 0f)
		{
			return (int)(-GetTechCostPaid(technology) * technology.refundPerc);
		}
		int typeAddedCost = 0;
		if (technology.gridType == Technology.ETechType.transmission)
		{
			typeAddedCost = transmissionDevolveCost;
		}
		else
        if (technology.gridType == Technology.ETechType.symptom)
		{
			typeAddedCost = symptomDevolveCost;
		}
		else
        if (technology.gridType == Technology.ETechType.ability)
		{
			typeAddedCost = abilityDevolveCost;
		}
		
		// A positive multiplier first makes the devolve cost non-negative, then scales and floors
		// it. For example, -5 at 1.5 becomes 7.
		if (technology.devolveCostMultipler > 0f)
		{	
			if (typeAddedCost < 0)
			{
				typeAddedCost = -typeAddedCost;
			}			
			
			typeAddedCost = Mathf.FloorToInt(typeAddedCost * technology.devolveCostMultipler);			
		}

		int evoCost = GetEvolveCost(technology);
		
		// The result is never below the negated evolve cost. If GetEvolveCost returns -11, any
		// value under 11 is raised to 11.
		if (typeAddedCost < -evoCost)
		{
			typeAddedCost = -evoCost;
		}
		
		return typeAddedCost;
	}
	
	public override bool CheckEvo()
	{
		// Both checks delegate to SPDiseaseExternal on diseaseData and log the result before
		// returning it.
		bool ret = SPDiseaseExternal.CheckEvo(diseaseData);

        Debug.Log("INFO: Check Evo: " + ret);
        return ret;
    }
	
	public override bool CheckTurn()
	{
		bool ret = SPDiseaseExternal.CheckTurn(diseaseData);

        Debug.Log("INFO: Check Turn: " + ret);
        return ret;
    }	
	
	/// <summary>
	/// The ITutorial callbacks are implemented with empty bodies, so tutorial events cause no
	/// change to this disease.
	/// </summary>
	public void OnTutorialBegin(BravoVel.Tutorial.Module withModule)
	{
	}
	
	public void OnTutorialComplete(BravoVel.Tutorial.Module completedModule)
	{		
	}
	
	public void OnTutorialSkip(BravoVel.Tutorial.Module skippedModule)
	{		
	}

	public void OnTutorialModeExit(BravoVel.Tutorial.Module currentModule)
	{
	}

	public void OnTutorialSuspend(BravoVel.Tutorial.Module currentModule)
	{
	}

	public void OnTutorialResume(BravoVel.Tutorial.Module currentModule)
	{
	}

	/// <summary>
	/// Collects evolved technologies with positive theme, mechanics or component changes. The name
	/// builder below is shared in shape with the other board-game events.
	/// </summary>
	[GameEventFunction]
	public override void BoardGameEndMessage()
    {
		List<Technology> techListTheme = technologies.FindAll(a => IsTechEvolved(a.id) && a.themeQtyChange > 0);
        List<Technology> techListMechanics = technologies.FindAll(a => IsTechEvolved(a.id) && a.mechanicsQtyChange > 0);
        List<Technology> techListComponent = technologies.FindAll(a => IsTechEvolved(a.id) && a.componentQtyChange > 0);

        int totalNameCount = 0;
        StringBuilder techNames = new StringBuilder();
        // Up to three theme names are drawn at random without repeats, then mechanics until four
        // names total. One theme leaves room for three mechanics; three themes leave room for one.
        // Names are localised and joined with "/".
        while(totalNameCount < 3 && techListTheme.Count > 0)
        {
            int indexName = ModelUtils.IntRand(0, techListTheme.Count - 1);
            Technology tech = techListTheme[indexName];
            techListTheme.RemoveAt(indexName);
            if (totalNameCount != 0) { techNames.Append("/"); }
            techNames.Append(CLocalisationManager.GetText(tech.name));
            totalNameCount++;
        }
        while (totalNameCount < 4 && techListMechanics.Count > 0)
        {
            int indexName = ModelUtils.IntRand(0, techListMechanics.Count - 1);
            Technology tech = techListMechanics[indexName];
            techListMechanics.RemoveAt(indexName);
            if (totalNameCount != 0) { techNames.Append("/"); }
            techNames.Append(CLocalisationManager.GetText(tech.name));
            totalNameCount++;
        }

        //Let the player know what their game is made up of
        if (techListComponent.Count > 0)
        {
            //Display localized popup
            Technology componentTech = techListComponent[ModelUtils.IntRand(0, techListComponent.Count-1)];
            string headline = "%s sales disappoint";
            string messageBody = "Oh dear.  Your investors consider your %s game with %s to be a failure and refuse to back future projects.";

            // The thresholds are checked in order, so above 50000 dead the last headline and body
            // overwrite the 5000 ones.
            if (totalDead > 5000)
            {
                headline = "%s a hit!";
                messageBody = "Congratulations! %s sold well - players liked your %s game with %s! There's still room for improvement though.";
            }
            if (totalDead > 50000)
            {
                headline = "%s smashes sales records";
                messageBody = "Congratulations! Your game sold amazingly well and is a global success story! Now everyone is trying to make %s games with %s!";
            }
            
            ParameterisedString messageStr = new ParameterisedString(headline, "disease.name");
            // The body template is localised here before the names and component are filled in,
            // and useLocalisation is then turned off on it.
            ParameterisedString messageBodyStr = new ParameterisedString(CLocalisationManager.GetText(messageBody), new StringParameter(null, techNames.ToString()), new StringParameter(null, CLocalisationManager.GetText(componentTech.name)));
            messageBodyStr.useLocalisation = false;
			World.instance.popupMessages.Add(new PopupMessage("event_boardgame", messageStr, CGameManager.GetDisplayDate(), messageBodyStr, this, null, PopupMessage.PopupType.Default));
       
        }
       
    }

    [GameEventFunction]
    public override void BoardGameLockDesign()
    {
        float newInfectMax = 0f;
        // Theme and mechanics counts are normalised against 15 and 12, then squared. For example,
        // 9 themes give 0.36.
        float normalizedTheme = themeQty / 15f;
        normalizedTheme = normalizedTheme * normalizedTheme;
        float normalizedMech = mechanicsQty / 12f;
        normalizedMech = normalizedMech * normalizedMech; 
        newInfectMax = globalInfectiousnessMax;
        //If you have too much of any of these, your design falls apart
        if (themeQty < 1 || mechanicsQty < 1 || componentQty < 1 || playerQty < 1)
        {
            newInfectMax *= 0.01f;
        }

        // With more than four themes, the squared ratio is the chance of halving. For example, 9
        // themes halve the maximum on about 36% of rolls and show a popup.
        if(normalizedTheme > ModelUtils.FloatRand(0f,1f) && themeQty > 4)
        {
            newInfectMax *= 0.5f;
            ParameterisedString messageStr = new ParameterisedString("Theme overload!");
            ParameterisedString messageBodyStr = new ParameterisedString("You've designed a board game with far too many themes - it's confusing players and turning them off your game.");
            World.instance.popupMessages.Add(new PopupMessage("nuclear_explosion", messageStr, CGameManager.GetDisplayDate(), messageBodyStr, this, null, PopupMessage.PopupType.Default));
        }

        if (normalizedMech > ModelUtils.FloatRand(0f, 1f) && mechanicsQty > 4)
        {
            newInfectMax *= 0.5f;
            ParameterisedString messageStr = new ParameterisedString("Mechanics overload!");
            ParameterisedString messageBodyStr = new ParameterisedString("You've designed a board game with far too many mechanics - it's confusing players and turning them off your game.");
            World.instance.popupMessages.Add(new PopupMessage("nuclear_explosion", messageStr, CGameManager.GetDisplayDate(), messageBodyStr, this, null, PopupMessage.PopupType.Default));
        }

        //Complexity doesn't help - it lowers your infectiousness
        if (globalSeverityMax > ModelUtils.IntRand(0, 100))
        {
            newInfectMax *= (1.0f - (globalSeverityMax * 0.005f));
        }

        // A final random boost of 1 to 1.4. Example: base 100, a theme overload to 50 and severity
        // 40 to 40, then a roll of 1.2 gives 48.
        globalInfectiousnessMax = newInfectMax * ModelUtils.FloatRand(1f, 1.4f);
    }

    [GameEventFunction]
    public override void BoardGameLockSymptoms()
    {
		// Uses the same name building as BoardGameEndMessage, but always posts a popup. The names
		// appear only when a component technology exists; otherwise the body is the plain title
		// text.
		List<Technology> techListTheme = technologies.FindAll(a => IsTechEvolved(a.id) && a.themeQtyChange > 0);
		List<Technology> techListMechanics = technologies.FindAll(a => IsTechEvolved(a.id) && a.mechanicsQtyChange > 0);
		List<Technology> techListComponent = technologies.FindAll(a => IsTechEvolved(a.id) && a.componentQtyChange > 0);

        //Inform the player that lock symptoms are finished
        string messageTitle = "Distribution phase begins";
        string messageBody = "Distribution phase begins";
        string messageIcon = "event_boardgame";

        int totalNameCount = 0;
        StringBuilder techNames = new StringBuilder();
        while (totalNameCount < 3 && techListTheme.Count > 0)
        {
            int indexName = ModelUtils.IntRand(0, techListTheme.Count-1);
            Technology tech = techListTheme[indexName];
            techListTheme.RemoveAt(indexName);
            if (totalNameCount != 0) { techNames.Append("/");  }
            techNames.Append(CLocalisationManager.GetText(tech.name));
            totalNameCount++;
        }
        while (totalNameCount < 4 && techListMechanics.Count > 0)
        {
            int indexName = ModelUtils.IntRand(0, techListMechanics.Count-1);
            Technology tech = techListMechanics[indexName];
            techListMechanics.RemoveAt(indexName);
            if (totalNameCount != 0) { techNames.Append("/"); }
            techNames.Append(CLocalisationManager.GetText(tech.name));
            totalNameCount++;
        }

		ParameterisedString messageBodyStr = null;
        //Let the player know what their game is made up of
        if (techListComponent.Count > 0)
        {
            //Display localized popup            
            int indexName = ModelUtils.IntRand(0, techListComponent.Count-1);
            Technology tech = techListComponent[indexName];
 
            messageBody = "Everyone is certain that a %s game with %s is going to be mega popular...";
            messageBodyStr = new ParameterisedString(CLocalisationManager.GetText(messageBody), new StringParameter(null, techNames.ToString()), new StringParameter(null, CLocalisationManager.GetText(tech.name)));
            messageBodyStr.useLocalisation = false;
        }
		else
		{
			messageBodyStr = new ParameterisedString(messageBody);
		}

        ParameterisedString messageStr = new ParameterisedString(messageTitle, "disease.name");
		World.instance.popupMessages.Add(new PopupMessage(messageIcon, messageStr, CGameManager.GetDisplayDate(), messageBodyStr, this, null, PopupMessage.PopupType.Default));       
    }

    [GameEventFunction]
    public override void BoardGameRepeatingHeadline()
    {
        // Picks one of the ten headline templates and one evolved technology with any positive
        // quantity change. The first parameter is the tech name and the second is bound to
        // "disease.name". Nothing is posted if no such technology exists.
        List<string> headlines = new List<string>();
        headlines.Add("YouTuber sings song about %s element in %s");
        headlines.Add("Blogger raves about %s element in %s");
        headlines.Add("Player rants about %s element in %s");
        headlines.Add("Player loves %s element in %s");
        headlines.Add("Player ambivalent about %s element in %s");
        headlines.Add("Preview positive about %s element in %s");
        headlines.Add("Forum backlash against %s element in %s");
        headlines.Add("Reviewer loves %s element in %s");
        headlines.Add("Concern over %s element in %s");
        headlines.Add("Confusion over %s element in %s");

        List<Technology> allTech = technologies.FindAll(a => IsTechEvolved(a.id) && (a.themeQtyChange > 0 || a.mechanicsQtyChange > 0 || a.componentQtyChange > 0));
        if(allTech.Count > 0)
        {
            string headline = headlines[ModelUtils.IntRand(0, headlines.Count - 1)];
            Technology tech = allTech[ModelUtils.IntRand(0, allTech.Count - 1)];

            ParameterisedString newsText = new ParameterisedString(headline, new StringParameter(null, tech.name), new StringParameter("disease.name", null));
            World.instance.AddNewsItem(new IGame.NewsItem(newsText, this, null, IGame.NewsItem.NewsType.Event_Game_WellKnown));
		}
    }

	[GameEventFunction]	
	public override void BoardGameDesignEnforce()
    {
        // Same name building again. The design popup is posted only when a component technology
        // exists, so without one this event shows nothing.
        List<Technology> techListTheme = technologies.FindAll(a => IsTechEvolved(a.id) && a.themeQtyChange > 0);
        List<Technology> techListMechanics = technologies.FindAll(a => IsTechEvolved(a.id) && a.mechanicsQtyChange > 0);
        List<Technology> techListComponent = technologies.FindAll(a => IsTechEvolved(a.id) && a.componentQtyChange > 0);

        int totalNameCount = 0;
        StringBuilder techNames = new StringBuilder();
        while (totalNameCount < 3 && techListTheme.Count > 0)
        {
            int indexName = ModelUtils.IntRand(0, techListTheme.Count - 1);
            Technology tech = techListTheme[indexName];
            techListTheme.RemoveAt(indexName);
            if (totalNameCount != 0) { techNames.Append("/"); }
            techNames.Append(CLocalisationManager.GetText(tech.name));
            totalNameCount++;
        }
        while (totalNameCount < 4 && techListMechanics.Count > 0)
        {
            int indexName = ModelUtils.IntRand(0, techListMechanics.Count - 1);
            Technology tech = techListMechanics[indexName];
            techListMechanics.RemoveAt(indexName);
            if (totalNameCount != 0) { techNames.Append("/"); }
            techNames.Append(CLocalisationManager.GetText(tech.name));
            totalNameCount++;
        }

        string messageTitle = "%s has been designed";
        string messageIcon = "popup_generic_world_icon";

        //Let the player know what their game is made up of
        if (techListComponent.Count > 0)
        {
            //Display localized popup            
            int indexName = ModelUtils.IntRand(0, techListComponent.Count - 1);
            Technology tech = techListComponent[indexName];

            string messageBody = "Everyone is certain that a %s game with %s is going to be mega popular...";
            ParameterisedString messageBodyStr = new ParameterisedString(CLocalisationManager.GetText(messageBody), new StringParameter(null, techNames.ToString()), new StringParameter(null, CLocalisationManager.GetText(tech.name)));
            messageBodyStr.useLocalisation = false;
            ParameterisedString messageStr = new ParameterisedString(messageTitle, "disease.name");
            World.instance.popupMessages.Add(new PopupMessage(messageIcon, messageStr, CGameManager.GetDisplayDate(), messageBodyStr, this, null, PopupMessage.PopupType.Default));
        }

    }

    [GameEventFunction]
    public override void CustomForceZComSpawn(Country fortCountry)
    {
        // Only VAMPIRE and NECROA spawn forts; other types return without changes.
        if (diseaseType != EDiseaseType.VAMPIRE && diseaseType != EDiseaseType.NECROA)
        {
            return;
        }
        // fortSelectionDay is taken from zdayCounter only on the first fort, because
        // firstFortSelected stays true afterwards.
        if (diseaseData.firstFortSelected == false)
        {
            diseaseData.firstFortSelected = true;
            diseaseData.fortSelectionDay = diseaseData.zdayCounter;
        }

        fortCountry.fortState = EFortState.FORT_ALIVE;

        if (diseaseType == EDiseaseType.VAMPIRE)
        {
            LocalDisease enemyDisease = GetLocalDisease(fortCountry);
            // Vampire forts start at full health of 100. Difficulty below 1 scales this by 0.75,
            // and difficulty below 2 by 0.9.
            enemyDisease.fortHealthMax = 100f;
            if (difficulty < 1)
            {
                enemyDisease.fortHealthMax *= 0.75f;
            }
            else if (difficulty < 2)
            {
                enemyDisease.fortHealthMax *= 0.9f;
            }
            enemyDisease.fortHealth = enemyDisease.fortHealthMax;
            // An active or inactive ape lab in the fort country is set to none.
            if (fortCountry.apeLabStatus == EApeLabState.APE_LAB_ACTIVE || fortCountry.apeLabStatus == EApeLabState.APE_LAB_INACTIVE)
            {
                fortCountry.ChangeApeLabState = EApeLabState.APE_LAB_NONE;
            }
        }

        // Every new fort re-rolls the days until the next minifort plane spawn, from 12 to 30.
        diseaseData.daysUntilMinifortPlaneSpawn = ModelUtils.IntRand(12, 30);

        //total number of forts created by this disease
        numberOfFortsCreated++;

        World.instance.AddFort(fortCountry);
    }

    /// <summary>
    /// Cure initialisation has an empty override, so it does nothing for this disease.
    /// </summary>
    public override void OnInitCure()
    {
    }
}
