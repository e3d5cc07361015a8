/*
 * Runs the turn logic for a world that plays one disease, the first entry of diseases. Each
 * DoGameUpdate does three things in order. It drives the scripted tutorial. After turn 10 it
 * applies the end-of-game rules by disease type, scenario and options, and returns early once a
 * result is reached. Otherwise it advances the disease simulation. Tutorial steps are kept as turn
 * numbers in the turnsToTrigger fields: OnTutorialComplete sets them relative to DiseaseTurn,
 * DoGameUpdate consumes them and resets each to -1, and StartSimulation and OnTutorialModeExit
 * clear them all. UseActiveAbility turns player abilities into vehicles, colonies and castles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BravoVel;
using BravoVel.Tutorial;


public class SPWorld : World, ITutorial
{
	/// <summary>
	/// Each field holds the turn on which DoGameUpdate raises that tutorial module, or -1 when
	/// nothing is scheduled; turns are matched by equality, so a step fires only on the exact turn.
	/// </summary>
	int turnsToTrigger3B;
	int turnsToTrigger5A;
	int turnsToTrigger7A;
	int turnsToTrigger8A;
	int turnsToTrigger9A;
	int turnsToTrigger10A;
	int turnsToTrigger11A;
	int turnsToTrigger19A;
	int turnsToTrigger22A;
	int turnsToTrigger25A;
	int turnsToTrigger27A;

    // Listens to the tutorial from the start: "Patient zero" (2A), whose close starts 3A, can be closed on the country screen before StartSimulation.
    public SPWorld() { TutorialSystem.RegisterInterface(this); }

    public override Disease CreateDisease() { return new SPDisease(); }

    public override Country CreateCountry() { return new SPCountry(); }

	/// <summary>
	/// In a tutorial game, icons are dropped while fewer than 2 people are infected; the 3B step
	/// adds its infect icon only after that threshold is met, so that icon is kept.
	/// </summary>
	public override void AddBonusIcon(BonusIcon bonusIcon)
	{
		if(CGameManager.IsTutorialGame && GetTotalInfected() < 2)
		{
			return;
		}
		base.AddBonusIcon(bonusIcon);
    }
    

    public override void DoGameUpdate(int turn)
	{
		// DiseaseTurn is set first because every tutorial trigger below compares against it.
		DiseaseTurn = turn;

		Disease _base = diseases[0];
		if(CGameManager.IsTutorialGame && TutorialSystem.Instance.TutorialState == 1)
		{
			// 3B is not driven by its turn field but by the infected count and module state. It
			// spawns one infect bubble on the first country that has infections, then pauses the
			// game before showing the step.
			if(GetTotalInfected() >= 2 && !TutorialSystem.IsModuleActive("3B") && !TutorialSystem.IsModuleComplete("3B"))
			{
				SPDisease _sp = GetDisease(0) as SPDisease;
				_sp.numInfectBubblesWithoutTouch += 1;
				Country _target = countries.Find(c => _sp.GetLocalDisease(c).allInfected > 0);

				BonusIcon _b = new BonusIcon(_sp, _target, BonusIcon.EBonusIconType.INFECT);
				_b.delay = 0;
				AddBonusIcon(_b);

				CGameManager.SetPaused(true, true);

				TutorialSystem.CheckModule(() => true, "3B", false);
			}
			// The 3B and 5A blocks are separate ifs, so they can fire on the same turn as one
			// branch of the chain that follows.
			if(turnsToTrigger5A != -1 && turnsToTrigger5A == DiseaseTurn)
			{
				SPDisease _spData = GetDisease(0) as SPDisease;
				_spData.numDNABubbles += 1;
				_spData.numDNABubblesWithoutTouch += 1;
				_spData.dnaBubbleShowing = true;
				Country _target = countries.Find(c => _spData.GetLocalDisease(c).allInfected > 0);
				AddBonusIcon(new BonusIcon(_spData, _target, BonusIcon.EBonusIconType.DNA));
				TutorialSystem.CheckModule(() => true, "5A", false);
				turnsToTrigger5A = -1;
			}
			// From 7A on, only the first matching branch runs per turn; a step whose turn collides
			// with an earlier branch misses its equality check unless OnTutorialComplete
			// reschedules it.
			if(turnsToTrigger7A != -1 && turnsToTrigger7A == DiseaseTurn)
			{
				TutorialSystem.CheckModule(() => true, "7A", true);
				turnsToTrigger7A = -1;
			}
			else if(turnsToTrigger8A != -1 && turnsToTrigger8A == DiseaseTurn)
			{
				CGameManager.SetPaused(true, true);
				TutorialSystem.CheckModule(() => true, "8A", false);
				turnsToTrigger8A = -1;
			}
			else if(turnsToTrigger9A != -1 && turnsToTrigger9A == DiseaseTurn)
			{
				CGameManager.SetPaused(true, true);
				TutorialSystem.CheckModule(() => true, "9A", false);
				turnsToTrigger9A = -1;
			}
			else if(turnsToTrigger11A != -1 && turnsToTrigger11A == DiseaseTurn
			&& !TutorialSystem.IsModuleActive("") && TutorialSystem.IsModuleSectionComplete("Controlling Time/Pausing")
			&& !TutorialSystem.IsModuleSectionComplete("Evolving a Tech"))
			{
				TutorialSystem.CheckModule(() => true, "11A", true);
				turnsToTrigger11A = -1;
			}
			else if(turnsToTrigger19A != -1 && turnsToTrigger19A == DiseaseTurn && !TutorialSystem.IsModuleActive(""))
			{
				// 19A needs 500000 infected, otherwise it is retried 10 turns later, e.g. turn 30
				// with 200000 infected moves it to turn 40. Outside the Tutorial game type the
				// field keeps its value and is not matched again.
				if(GetTotalInfected() >= 500000)
				{
					if(CGameManager.gameType == IGame.GameType.Tutorial)
					{
						TutorialSystem.CheckModule(() => true, "19A", true);
						turnsToTrigger19A = -1;
					}
				}
				else
				{
					turnsToTrigger19A = DiseaseTurn + 10;
				}
			}
			else if(turnsToTrigger22A != -1 && turnsToTrigger22A == DiseaseTurn 
			&& !TutorialSystem.IsModuleActive("") && !TutorialSystem.IsModuleSectionComplete("ZoomIn/Out"))
			{
				// A zoom factor of 0.5 or less counts as 22A already done, so 23A is shown
				// instead; with no camera instance, neither step shows but the trigger is still
				// cleared.
				if(Camera_Zoom.instance != null && Camera_Zoom.instance.ZoomFactor <= 0.5f)
				{
					TutorialSystem.MarkModuleComplete("22A");
					TutorialSystem.CheckModule(() => true, "23A", true);
				}
				else if(Camera_Zoom.instance != null && Camera_Zoom.instance.ZoomFactor > 0.5f)
				{
					TutorialSystem.CheckModule(() => true, "22A", true);
				}
				turnsToTrigger22A = -1;
			}
			else if(turnsToTrigger25A != -1 && turnsToTrigger25A == DiseaseTurn
			&& !TutorialSystem.IsModuleActive("") && !TutorialSystem.IsModuleSectionComplete("News Screen"))
			{
				CGameManager.SetPaused(true, true);
				TutorialSystem.CheckModule(() => true, "25A", true);
				turnsToTrigger25A = -1;
			}
            else if (turnsToTrigger27A != -1 && turnsToTrigger27A == DiseaseTurn && !TutorialSystem.IsModuleComplete("27A"))
            {
                // The disease name is registered for module 29A before 27A is shown.
                Dictionary<string, string> _args = new Dictionary<string, string>();
                _args.Add("disease", diseases[0].name);
                TutorialSystem.SetLocalisedDictionary("29A", _args);

                CGameManager.SetPaused(true, true);

                TutorialSystem.CheckModule(() => true, "27A", true);
                turnsToTrigger27A = -1;
            }
        }

		// End-of-game rules are skipped for the first 10 turns.
		if(DiseaseTurn > 10)
		{
			bool _shouldEnd = false;
			bool _winner = true;
			bool _zombieWin = false;
			bool _zombieLoss = false;
			bool _super = false;
			bool _vampireWin = false;
			bool _vampireLoss = false;
			bool _fakeNewsWin = false;
			bool _cureWin = false;

			/*------------------------------------
				Finale tech takeover
			  ------------------------------------*/
			if(!string.IsNullOrEmpty(_base.victoryTechId) && _base.IsTechEvolved(_base.victoryTechId)
			&& _base.daysToGameWin > 10
			&& _base.totalInfected >= 1 && _base.totalHealthy < 1
			&& !_base.cureFlag
			&& _base.recentEventCounter > 5)
			{
				// With the victory tech evolved, nobody healthy, no cure and no recent events, the
				// countdown drops to 3, then to 2 by the decrement below in this same update.
				_super = true;
				_base.daysToGameWin = 3; // game over will current for 3 days after all humans are dead
				
				ShowGameEndMessage(_base);
			}
			// if we have recently done something, prevent the end of the game from triggering
			if(_base.daysToGameWin < 10)
				_base.recentEventCounter = 0;

			// This runs once per update after turn 10, so a value of 0 or less means the countdown
			// is over in the checks below.
			_base.daysToGameWin--;

			/*------------------------------------
				Special specific victory conditions
			 -------------------------------------*/
			
			// Necroa
			if(_base.diseaseType == Disease.EDiseaseType.NECROA)
			{
				// When there are no infected and no zombies, zombieLoss is set and _winner stays
				// true while _shouldEnd stays false. The game is then marked ended but not won.
				if(_base.totalInfected == 0 && _base.totalHealthy == 0)
				{
					// zombies win
					_shouldEnd = true;
					_zombieWin = true;
				}
				else if(_base.totalInfected == 0 && _base.totalZombie == 0)
				{
					// humanity wins
					_zombieLoss = true;
				}
				else
				{
					_winner = false;
				}
			}
			// Vampiris
			else if(_base.diseaseType == Disease.EDiseaseType.VAMPIRE)
			{
				// Loss also requires vampireHordeStash to be 0, so a vampire that vampiretravel
				// has put in flight keeps the game going.
				_vampireWin = _base.totalHealthy < 1 && (_base.totalInfected < 1 || _base.shadowDayDone);
				_vampireLoss = _base.totalInfected == 0 && _base.totalZombie == 0 && _base.vampireHordeStash == 0;

				// An expired countdown ends the game whatever the win and loss flags say.
				if(_base.daysToGameWin <= 0)
				{
					_shouldEnd = true;
					_winner = true;
				}
				else
				{
					_winner = _vampireWin || _vampireLoss;
					_shouldEnd = _vampireWin;
				}
			}
			// Fake News
			else if(_base.diseaseType == Disease.EDiseaseType.FAKE_NEWS)
			{
				// Fake News wins with no healthy and no dead; running out of infected makes
				// _winner true without ending.
				_fakeNewsWin = _base.totalHealthy == 0 && _base.totalDead == 0;
				bool _zombieLossLocal = _base.totalInfected == 0;
		
				_winner = _fakeNewsWin || _zombieLossLocal;
				_shouldEnd = _fakeNewsWin;
			}
			//Final Solution
			else if(_base.diseaseType == Disease.EDiseaseType.CURE)
			{
				// The authority check rounds to whole percent, e.g. 0.004 gives round(0.4)=0 and
				// counts as a win, while 0.006 gives 1 and does not; only no infected or an
				// expired countdown ends the game.
				bool _cureWinLocal = _base.totalInfected == 0 || !(_base.daysToGameWin > 0);
				_cureWin = Mathf.Round(_base.authority * 100) <= 0;
				_winner = _cureWinLocal || _cureWin;
				_shouldEnd = _cureWinLocal;
			}
			// Common victory condition
			else if(_base.totalInfected < 3 && _base.totalHealthy < 3)
			{
					_shouldEnd = true;
			}
			// Common victory condition
			else if(_base.daysToGameWin <= 0)
			{
				_shouldEnd = true;
			}
			// Common victory condition
			else if(_base.totalInfected > 0)
			{
				// something still infected, game shouldn't end
				_winner = false;
			}

			/*------------------------------------
				Scenario specific victory conditions
			 -------------------------------------*/
			if(_winner)
			{
				// These scenarios replace _shouldEnd outright, possibly back to false. Since &&
				// binds tighter than ||, an expired countdown alone is enough to end.
				if(_base.scenario == "antivax" || _base.scenario == "measles" || _base.scenario == "recovery")
                {
                    if (_base.scenario == "antivax" || _base.scenario == "measles")
                    {
                        _shouldEnd =  _base.totalInfected < 3 && _base.totalHealthy+_base.totalZombie < 3 || !(_base.daysToGameWin > 0);
                    }
					if(_base.scenario == "recovery")
					{
						_shouldEnd = _base.totalInfected < 3 && _base.totalHealthy < 3 && _base.totalDead > 0 || !(_base.daysToGameWin > 0);
					}
					if(_shouldEnd)
					{
						_base.daysToGameWin = 0;
					}
				}
			}

            /*------------------------------------
				Infect Entire World Victory Condition
			 -------------------------------------*/
            if (_base.winInfectWorld)
            {
                // This option also replaces _shouldEnd: the game ends only when no healthy remain,
                // even if an earlier rule asked to end.
                _shouldEnd = _base.totalHealthy <= 0;
                if (_shouldEnd)
                    _winner = _shouldEnd;
            }

            /*------------------------------------
				Dual Final Solution Victory Condition
			 -------------------------------------*/
            bool _ignoreCureFailSC = false;
            // The first time a cure game is a winner without ending, the flag is set and the
            // result block is skipped for this update; later updates go through.
            if (_base.diseaseType == Disease.EDiseaseType.CURE && _winner && !_shouldEnd && !_base.authorityFailFlag)
            {
                _base.authorityFailFlag = true;
                _ignoreCureFailSC = true;
            }

            /*------------------------------------
				End Game Turn
			 -------------------------------------*/
            if (!_shouldEnd && trackedHordes.Count > 0)
            {
                // Horde vehicles still tracked postpone a result that would not end the game.
                _ignoreCureFailSC = true;
            }

			// Xenolith
			if(_base.isXenolithType)
			{
				/* 
				 * special win condition
				 * 1) see if all regions are inert
				 * 2) see if total time has run out
				 */
                _ignoreCureFailSC = false;

                // All countries inert gives a winner without ending; an expired countdown ends
                // with a win.
                if (_base.numInertCountries == World.instance.countries.Count)
				{
					_base.winLossScreenText = "%s rendered fully inert.";
					_winner = true;
					_shouldEnd = false;
				}
				else if (_base.daysToGameWin <= 0)
				{
					_shouldEnd = true;
					_winner = true;
				}
				else
				{
					_winner = false;
				}
			}


            if (_winner && !_ignoreCureFailSC)
			{
				long _totalDeath = -1;
				/*------------------------------------
					Pick a Winner
				 -------------------------------------*/
				if(_base.zdayOrDone)
				{
					_base.zombieWin = _zombieWin;
					_base.zombieLoss = _zombieLoss;
				}
				if(_base.diseaseType == Disease.EDiseaseType.VAMPIRE)
				{
					_base.vampireWin = _vampireWin;
					_base.vampireLoss = _vampireLoss;
				}
				/*------------------------------------
					Pick Winner based on infected
				 -------------------------------------*/
				long _killedValue = 0;
					
				if(_super)
				{
					if(_base.IsTechEvolved(_base.victoryTechId))
					{
						// You get credit for all controlled infected plus the dead on winning
						_killedValue = _base.totalControlledInfected + _base.totalKilled;
					}
					else
					{
						// No ownership, you get credit for humans they kill
						_killedValue = _base.totalKilled;
					}
						
				}
				else if(_base.diseaseType == Disease.EDiseaseType.NEURAX)
				{
					// Neurax gets credit for infecting them
					_killedValue = _base.totalControlledInfected + _base.totalKilled;
				}
				else
				{
					// Necroa credit for killing them, _base also applies to Vampires and Fake News.
					_killedValue = _base.totalKilled + _base.totalZombie;
				}
				
				// _totalDeath starts at -1, so _base becomes winner whenever its killed value is 0
				// or more.
				if(_killedValue > _totalDeath)
				{
					_totalDeath = _killedValue;

					winner = _base;
				}
					
				// _base is temp, loser correction logic will happen outside of _base loop
				if(!_shouldEnd)
				{
					// Without an ending, winner is cleared and gameWon is false.
					winner = null;
				}
				gameWon = _shouldEnd;

				// On the first pass a grace of 5 turns is set for zday, vampire and fake-news
				// games, otherwise 0; later passes count it down. The return below skips the
				// simulation on every update that reaches this block.
				if(!gameEnded)
				{
				    if(_base.zdayOrDone)
				    {
				        turnsUntilGameEnd = 5;
				    }
					else if(_base.isVampire || _base.isFakeNews)
					{
						turnsUntilGameEnd = 5;
					}
				    else
				    {
				        turnsUntilGameEnd = 0;
				    }
				}
				else if(turnsUntilGameEnd > 0)
				{
					turnsUntilGameEnd--;
				}
				
				gameEnded = true;

				// end
				return;
			}
		}

		_base.turnNumber = DiseaseTurn;
		_base.recentEventCounter++;
		_base.narrativeEventCounter++;

		// The loop runs preSimulate+1 passes, all fixed at entry, e.g. preSimulate 3 gives four
		// GameUpdate passes and leaves preSimulate at 0.
		for(int _time = _base.preSimulate + 1; _time > 0; _time--)
		{
			if(_base.preSimulate > 0)
				_base.preSimulate--;
			
			_base.GameUpdate();
			// Any pass that mutated evolves one random tech before the next pass.
			if(_base.mutatedThisTurn)
				EvolveRandomTech(_base, null, null);

			if(_base.Mission != null)
				MapModsCommon.OnDiseaseSimulate(_base);
		}
	}

    /// <summary>
    /// targetCountries[0] and positions[0] are the origin, and index 1 is the destination, for the
    /// abilities that move something.
    /// </summary>
    public override void UseActiveAbility(EAbilityType abilityType, Disease disease, IList<Vector3> positions, IList<Country> targetCountries, long presetInt = -1)
    {
        switch (abilityType)
        {
            case EAbilityType.zombie_horde:
                // The cost is spent before the horde launches.
                int _zombieAbilityCost = CGameManager.GetActiveAbilityCost(abilityType, disease);
                disease.SpendEvoPoints(_zombieAbilityCost);

                LaunchZombieHorde(disease, positions, targetCountries, presetInt);
                break;
            case EAbilityType.neurax:
                Vehicle _planeV = Vehicle.Create();
                _planeV.type = Vehicle.EVehicleType.Airplane;
                _planeV.subType = Vehicle.EVehicleSubType.Neurax;

                _planeV.SetRoute(targetCountries[0], targetCountries[1], positions[0], positions[1]);

                LocalDisease _planeLD = targetCountries[0].GetLocalDisease(disease);

                int _newInfectedVal = 0;
                if (presetInt >= 0)
                {
                    // A preset count, as supplied from replay data, is clamped into int range.
                    _newInfectedVal = presetInt > int.MaxValue ? int.MaxValue : (int)presetInt;
                }
                else
                {
                    // For example, infectedPercent 0.5 with a roll of 100 gives 54; with 100
                    // infected the quarter cap of 25 wins.
                    _newInfectedVal = Mathf.FloorToInt(Mathf.Min((_planeLD.infectedPercent * ModelUtils.IntRand(5, 1000) + 4), (_planeLD.infectedPopulation / 4)));
                }
                _planeV.AddInfected(disease, _newInfectedVal);

                // The event is recorded only while no replay is active, so playing a replay adds
                // no events of its own.
                if(!CGameManager.game.IsReplayActive)
                {
                    CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.NEURAX_PLANE, World.instance.DiseaseTurn, World.instance.eventTurn, disease, targetCountries[0].id + ":" + targetCountries[1].id + ":" + _newInfectedVal);
                }

                AddVehicle(_planeV);
                break;
            case EAbilityType.move://moving ape horde to new country
                Vehicle _apeHordeV = Vehicle.Create();
                _apeHordeV.type = Vehicle.EVehicleType.ZombieHorde;

                Country countryA = targetCountries[0];
                Country countryB = targetCountries[1];

                //achievement
                AddAchievement(EAchievement.A_thetraveller);

                // Leaving with a colony removes that colony; the subtype records whether one
                // existed.
                if (countryA.hasApeColony)
                {
                    countryA.ChangeApeColonyStateF(EApeColonyState.APE_COLONY_NONE);

                    _apeHordeV.subType = Vehicle.EVehicleSubType.ApeHorde;
                }
                else
                {
                    _apeHordeV.subType = Vehicle.EVehicleSubType.ApeHordeNoColony;
                }
                _apeHordeV.SetRoute(countryA, countryB, positions[0], positions[1]);

                countryA.apeHordeMoving = true;
                
                LocalDisease _apeHordeLD = countryA.GetLocalDisease(disease);
                _apeHordeLD.apeStatusRampage = (int)EApeColonyState.APE_COLONY_NONE;
                _apeHordeLD.apeRampageCounter = 0;

                long _apeHordeInfectedPop = _apeHordeLD.apeInfectedPopulation;
                long _apeTotalPop = _apeHordeInfectedPop + _apeHordeLD.apeHealthyPopulation + _apeHordeLD.apeDeadPopulation;
                // The total is clamped to at least 1 so the division is defined. The division is
                // on longs, e.g. 30 infected of 40 gives 0 and 40 of 40 gives 1.
                if (_apeTotalPop < 1) _apeTotalPop = 1;
                long _apeHordeInfectedPerc = _apeHordeInfectedPop / _apeTotalPop;
                long _apeHordeDeadPop = _apeHordeLD.apeDeadPopulation;

                _apeHordeV.AddApes(disease, _apeHordeInfectedPop, _apeHordeDeadPop, _apeHordeInfectedPerc);

                AddVehicle(_apeHordeV);
                TrackHorde(_apeHordeV);
                break;
            case EAbilityType.create_colony:
                targetCountries[0].GetLocalDisease(disease).CreateApeColony(positions[0]);
                break;
            case EAbilityType.rampage:
                targetCountries[0].GetLocalDisease(disease).UseApeRampage();
                break;
            case EAbilityType.bloodrage://make all ape colonies rampage
                //achievement
                AddAchievement(EAchievement.A_heartofdarkness);

                targetCountries[0].GetLocalDisease(disease).UseBloodRage();
                break;
            case EAbilityType.vampiretravel:
                // Get the country and generate a new vampire horde
                Country countryA_vampire = targetCountries[0];
                Country targetCountry_vampire = targetCountries[1];
                Vampire _chooseVampire = disease.GetClosestVampire(countryA_vampire, positions[0]);

                // With no vampire found, nothing happens and no achievement is granted.
                if (_chooseVampire != null)
                {
                    Vehicle _travelV = Vehicle.Create();
                    _travelV.type = Vehicle.EVehicleType.ZombieHorde;
                    //achievement
                    AddAchievement(EAchievement.A_batmobile);

                    LocalDisease _localDisease_target = targetCountry_vampire.GetLocalDisease(disease);

                    // The trip becomes a return when castles can be returned to and the target has
                    // a living castle.
                    bool _castleAliveForTravel = disease.castleReturnSpeed > 0 && _localDisease_target.castleState == ECastleState.CASTLE_ALIVE;

                    _travelV.SetRoute(countryA_vampire, targetCountry_vampire, positions[0], positions[1]);

                    LocalDisease _localDisease = countryA_vampire.GetLocalDisease(disease);
                    _travelV.subType = _castleAliveForTravel ? Vehicle.EVehicleSubType.VampireReturn : Vehicle.EVehicleSubType.VampireTravel;

                    _travelV.actingDisease = disease;
                    // Faster flight costs 5 health with a floor of 5, e.g. 8 drops to 3 and is
                    // raised to 5, while 20 becomes 15.
                    if (disease.vampFlyFasterLoseHealth > 0f)
                    {
                        _chooseVampire.vampireHealth -= 5.0f;
                        if (_chooseVampire.vampireHealth < 5.0f)
                            _chooseVampire.vampireHealth = 5.0f;
                    }
                    _travelV.AddVampire(_chooseVampire);
                    _chooseVampire.RemoveFromCountry();

                    // One zombie-type person leaves the origin and the stash counts the vampire in
                    // flight, which blocks the vampire loss check in DoGameUpdate.
                    countryA_vampire.TransferPopulation(1, Country.EPopulationType.ZOMBIE, disease, Country.EPopulationType.NONE, 0);
                    disease.vampireHordeStash++;
                    _localDisease.localVampireActivity += 0.1f;
					
                    AddVehicle(_travelV);
                    TrackHorde(_travelV);//track and add to hemisphere
                }
                break;
            case EAbilityType.castle:
                // Create a homebase
                targetCountries[0].GetLocalDisease(disease).CreateCastle(positions[0]);
                break;
            case EAbilityType.help:
            case EAbilityType.bubble:
            default:
                break;
        }
    }


    /// <summary>
    /// Sets per-type starting values on the first disease before the first turn.
    /// </summary>
    public override void StartSimulation()
    {
        Disease disease = diseases[0];

        //Ape start
        if (disease.diseaseType == Disease.EDiseaseType.SIMIAN_FLU)
        {
            Country ccCountry = disease.nexus;
            disease.GetLocalDisease(ccCountry).apeHealthyPopulation = ccCountry.apeOriginalPopulation;

            // Starting modifiers depend on difficulty: a poor nexus costs 0.1 wealth above
            // difficulty 0; the USA adds 0.15 below 2 and 0.05 from 2 up to below 3.
            if (ccCountry.poverty && disease.difficulty > 0)
                disease.wealthy -= 0.1f;
            if (ccCountry.id == "usa")
            {
                if (disease.difficulty < 2)
                    disease.wealthy += 0.15f;
                else if (disease.difficulty < 3)
                    disease.wealthy += 0.05f;
            }

            if (ccCountry.id == "central_africa" && disease.difficulty > 1)
                disease.cold -= 0.1f;

            for (int i = 0; i < countries.Count; ++i)
            {
                countries[i].InitialiseSimian(disease);
            }
        }
        else if (disease.diseaseType != Disease.EDiseaseType.VAMPIRE && disease.diseaseType != Disease.EDiseaseType.XENOLITH_TYPE)
        {
            disease.FindSuperCureCountry();
        }


        //vampire start
        disease.isVampire = (disease.diseaseType == Disease.EDiseaseType.VAMPIRE);
        // These vampire values are set for every disease type, not just vampires; fortDamageBonus
        // is -4 at difficulty 2, for example.
        disease.shadowDayLength = 5 + ModelUtils.IntRand(1, 10);
        disease.vdayLength = 15 + ModelUtils.IntRand(1, 10);
        disease.fortDamageBonus = -5f + disease.difficulty * 0.5f;
        disease.maxVampLabs = 10 + disease.difficulty + ModelUtils.IntRand(0, 2);
        disease.unrestVisual = 18 + ModelUtils.IntRand(0, 12);

        // All tutorial triggers start unscheduled.
        turnsToTrigger3B = -1;
        turnsToTrigger5A = -1;
        turnsToTrigger7A = -1;
        turnsToTrigger8A = -1;
        turnsToTrigger9A = -1;
        turnsToTrigger10A = -1;
        turnsToTrigger11A = -1;
        turnsToTrigger19A = -1;
        turnsToTrigger22A = -1;
        turnsToTrigger25A = -1;
        turnsToTrigger27A = -1;
    }

    #region ITutorial
    public void OnTutorialBegin(Module withModule)
    {
        //nothing needed
		string _current = withModule.Name;
    }

    /// <summary>
    /// Each completed module schedules the next step relative to the current turn, except 2A, which
    /// pauses and shows 3A at once.
    /// </summary>
    public void OnTutorialComplete(Module completedModule)
    {
        switch (completedModule.Name)
        {
			case "2A":
                CGameManager.SetPaused(true, true);

				TutorialSystem.CheckModule(() => true, "3A", false);
				break;
			case "3A":
				turnsToTrigger3B = DiseaseTurn + 4;
                break;
			case "4B":
                turnsToTrigger5A = DiseaseTurn + 7;
				break;
			case "6A":
				turnsToTrigger7A = DiseaseTurn + 10;
			   break;
			case "7B":
				turnsToTrigger8A = DiseaseTurn + 2;
			break;
			case "8A":
				turnsToTrigger9A = DiseaseTurn + 2;
			break;
			case "9A":
				turnsToTrigger10A = DiseaseTurn + 3;
			break;
        }
		// Once both sections are done, every later completion pushes 11A, 19A, 22A and 25A forward
		// to fresh offsets from the current turn.
		if(TutorialSystem.IsModuleSectionComplete("Introduction") && TutorialSystem.IsModuleSectionComplete("Getting DNA"))
		{
			turnsToTrigger11A = DiseaseTurn + 9;
			turnsToTrigger19A = DiseaseTurn + 10;
			turnsToTrigger22A = DiseaseTurn + 15;
			turnsToTrigger25A = DiseaseTurn + 15;
		}
        // 27A is scheduled 3 turns out once every listed section is done and Free Play is not.
        if(TutorialSystem.IsModuleSectionComplete("Introduction") && TutorialSystem.IsModuleSectionComplete("Getting DNA") 
        && TutorialSystem.IsModuleSectionComplete("Evolving a Tech") && TutorialSystem.IsModuleSectionComplete("Controlling Time/Pausing")
        && TutorialSystem.IsModuleSectionComplete("Infecting New Country") && TutorialSystem.IsModuleSectionComplete("Country Info")
        && TutorialSystem.IsModuleSectionComplete("ZoomIn/Out") && TutorialSystem.IsModuleSectionComplete("News Screen")
        && TutorialSystem.IsModuleSectionComplete("World/Cure") && !TutorialSystem.IsModuleSectionComplete("Free Play"))
        {
			turnsToTrigger27A = DiseaseTurn + 3;
		}
    }

    public void OnTutorialSkip(Module skippedModule)
    {
        
    }

    public void OnTutorialModeExit(Module currentModule)
    {
        // Clearing every trigger stops DoGameUpdate from raising further steps after tutorial mode
        // ends.
        turnsToTrigger3B = -1;
        turnsToTrigger5A = -1;
        turnsToTrigger7A = -1;
        turnsToTrigger8A = -1;
        turnsToTrigger9A = -1;
        turnsToTrigger10A = -1;
        turnsToTrigger11A = -1;
        turnsToTrigger19A = -1;
        turnsToTrigger22A = -1;
        turnsToTrigger25A = -1;
        turnsToTrigger27A = -1;
    }

    public void OnTutorialSuspend(Module currentModule)
    {
        //nothing needed
    }

    public void OnTutorialResume(Module currentModule)
    {
        //nothing needed
    }
    #endregion
}
