/*
 * Extends the world screen for two-player games with per-player infected and dead labels and a
 * country-list view that can be switched. stateToggleState selects the view: 1 is the local
 * player's disease, 2 the other disease, and 3 both combined. Co-op games cycle through 1 to 3,
 * and versus games only through 1 and 2. Buttons, the minimap hotkey and tab-left and tab-right
 * inputs step the state, and each step calls SetCountryList, which updates the indicator objects
 * and minimap and then sorts countries into three lists. SetChart builds a six-slice chart from
 * the local disease and the first other disease in the world.
 */
using System.Collections.Generic;
using UnityEngine;

public class CWorldScreenMP : CWorldScreen
{

  [Header("MP Stats")]
  public UILabel statsInfectedValueP1;
  public UILabel statsDeadValueP1;
  public UILabel statsInfectedValueP2;
  public UILabel statsDeadValueP2;

  /// <summary>
  /// Static handle set in Awake, so it points to the instance that woke most recently.
  /// </summary>
  public static CWorldScreenMP InstanceMP;

  [Header("Other")]
  public UIButton minimapStateToggle;
  public UIButton stateToggle;
  public UnityEngine.GameObject stateToggleP1;
  public UnityEngine.GameObject stateToggleP2;
  public UnityEngine.GameObject stateToggleBoth;
  public UnityEngine.GameObject minimapStateToggleP1;
  public UnityEngine.GameObject minimapStateToggleP2;
  public UnityEngine.GameObject minimapStateToggleBoth;

  /// <summary>
  /// -1 means no view chosen yet. SetCountryList replaces any value outside 1..3 with the default
  /// for the game mode.
  /// </summary>
  private int stateToggleState = -1;
  bool isIgnoreToggling;

  [Header("Testing")]
  public bool testMode;
  public float debugHealthy;
  public float debugUnknown;
  public float debugD1Infected;
  public float debugD2Infected;
  public float debugSharedInfected;
  public float debugDead;

  protected override void Awake() 
  {
    InstanceMP = this;
  }

  public override void Initialise()
  {
    base.Initialise();
    // The minimap hotkey and tab right step the view forward and tab left steps it back. Only the
    // PRESSED action type counts.
    CActionManager.instance.AddListener("INPUT_MINIMAP_SWITCH", new System.Action<CActionManager.ActionType>(HotkeyToggleEnemy), gameObject, 0);
    CActionManager.instance.AddListener("SC_INPUT_TAB_LEFT", new System.Action<CActionManager.ActionType>(ToggleCountryListLeftAction), gameObject, 0);
    CActionManager.instance.AddListener("SC_INPUT_TAB_RIGHT", new System.Action<CActionManager.ActionType>(ToggleCountryListRightAction), gameObject, 0);
    // Clicking either button also steps the view forward.
    EventDelegate.Add(stateToggle.onClick, new EventDelegate.Callback(ToggleCountryListRight));
    EventDelegate.Add(minimapStateToggle.onClick, new EventDelegate.Callback(ToggleCountryListRight));
    stateToggle.gameObject.SetActive(true);
    minimapStateToggle.gameObject.SetActive(true);
  }

  private void HotkeyToggleEnemy(CActionManager.ActionType type)
  {
    if(type == CActionManager.ActionType.PRESSED)
      ToggleCountryListRight();
  }

  private void ToggleCountryListRightAction(CActionManager.ActionType type) {
    if(type == CActionManager.ActionType.PRESSED)
      ToggleCountryListRight();
  }

  private void ToggleCountryListLeftAction(CActionManager.ActionType type) {
    if(type == CActionManager.ActionType.PRESSED)
      ToggleCountryListLeft();
  }

  private void ToggleCountryListRight() {
    stateToggleState++;
    // The view wraps to 1 after the highest state. In versus the sequence is 1, 2, 1, and in co-op
    // 3 goes to 1. Stepping from the initial -1 gives 0, which SetCountryList then resets.
    if(stateToggleState > (CGameManager.IsCoopMPGame ? 3 : 2))
      stateToggleState = 1;
    SetCountryList();
  }

  private void ToggleCountryListLeft() {
    stateToggleState--;
    // Stepping back from 1 wraps to 3 in co-op or to 2 in versus.
    if(stateToggleState < 1)
      stateToggleState = CGameManager.IsCoopMPGame ? 3 : 2;
    SetCountryList();
  }

  public override void OnGameStarted()
  {
    UnityEngine.Debug.Log("CWorldScreenMP_____________________________________  OnGameStarted:");
    base.OnGameStarted();
    stateToggle.gameObject.SetActive(true);
    minimapStateToggle.gameObject.SetActive(true);
    // A new game starts on the combined view in co-op and on the local player's view otherwise.
    if(CGameManager.IsCoopMPGame)
      stateToggleState = 3;
    else
      stateToggleState = 1;
    SetCountryList();
  }

  public override void SetCountryList()
  {
    UnityEngine.Debug.Log("CWorldScreenMP_____________________________________  SetCountryList: - stateToggleState:" + stateToggleState);

    // The pattern match also returns early when there is no local player info.
    if (!(CNetworkManager.network.LocalPlayerInfo is IPlayerInfo localPlayerInfo))
      return;

    Disease onFilter = null;
    if(stateToggleState <= 0 || stateToggleState > 3) 
      {
        stateToggleState = CGameManager.IsCoopMPGame ? 3 : 1;
      }
    
    if(stateToggleState == 1) {
      onFilter = localPlayerInfo.disease;
      StatusInfectedSprite.spriteName = "Hex_Infected"; 
    } else if(stateToggleState == 2) {
      // The other disease is whichever of the first two world diseases is not the local one.
      onFilter = localPlayerInfo.disease == World.instance.diseases[0] 
        ? World.instance.diseases[1] 
        : World.instance.diseases[0];
      StatusInfectedSprite.spriteName = "Hex_Infected_Yellow"; 
    } else if(stateToggleState == 3) {
      // The combined view leaves onFilter null, so countries are then bucketed by their overall
      // totals instead of one disease.
      StatusInfectedSprite.spriteName = "Hex_Infected_Both"; 
    }

    stateToggleP1.SetActive(stateToggleState == 1);
    stateToggleP2.SetActive(stateToggleState == 2);
    stateToggleBoth.SetActive(stateToggleState == 3);
    minimapStateToggleP1.SetActive(stateToggleState == 1);
    minimapStateToggleP2.SetActive(stateToggleState == 2);
    minimapStateToggleBoth.SetActive(stateToggleState == 3);

    // The minimap receives the same state number, so map and list show the same view.
    MiniMapController.instance.SetViewState(stateToggleState);
    
    List<Country> noInfectionList = new List<Country>();
    List<Country> firstList = new List<Country>();
    List<Country> secondList = new List<Country>();
    
    for (int index = 0; index < World.instance.countries.Count; ++index)
    {
      var country = World.instance.countries[index];

      if(onFilter != null) {
        var otherDisease = country.GetLocalDisease(onFilter);
        if(otherDisease != null) {

          // In versus, while viewing the opponent, a country where only the opponent has
          // infections and the local player cannot see dots is listed as uninfected, so the list
          // doesn't show what the map hides.
          bool otherIntelOnly = CGameManager.IsVersusMPGame && onFilter != localPlayerInfo.disease &&
            otherDisease.infectedPopulation > 0 &&
            country.GetLocalDisease(localPlayerInfo.disease).infectedPopulation <= 0 &&
            !CGameManager.game.CanSeeDots(country);

          // Populated countries with no infection, or with hidden infection, go to the first list,
          // infected ones to the second, and countries with neither infected nor uninfected people
          // to the third. In views 1 and 2, a country with no local entry for the filtered disease
          // is left out entirely.
          if((otherDisease.infectedPopulation <= 0 && otherDisease.uninfectedPopulation > 0) || otherIntelOnly) 
            noInfectionList.Add(country);  
          else if (otherDisease.infectedPopulation > 0) 
            firstList.Add(country);
          else if (otherDisease.infectedPopulation <= 0 && otherDisease.uninfectedPopulation <= 0)
            secondList.Add(country);
        }
        
      } else {
        if (country.totalInfected <= 0 && country.totalHealthy > 0) 
          noInfectionList.Add(country);
        else if (country.totalInfected > 0) 
          firstList.Add(country);
        else if (country.totalInfected <= 0 && country.totalHealthy <= 0)
          secondList.Add(country);
      }
    }    
    
    if(stateToggleState == 1) {
      // Comparing c2 to c1 sorts in descending order, so infected countries with the highest
      // uninfected percentage for the current view come first.
      firstList.Sort((Country c1, Country c2) => c2.myUninfectedPercentage.CompareTo(c1.myUninfectedPercentage));
    } else if (stateToggleState == 2) {
      firstList.Sort((Country c1, Country c2) => c2.theirUninfectedPercentage.CompareTo(c1.theirUninfectedPercentage));
    } else if (stateToggleState == 3) {
      firstList.Sort((Country c1, Country c2) => c2.healthyPercent.CompareTo(c1.healthyPercent));
    }     

    SetWorldStatus(noInfectionList, firstList, secondList, stateToggleState);   
  }

  public override void SetChart(Disease disease)
  {
    // remote becomes the first world disease that isn't the local one.
    Disease local = CGameManager.localPlayerInfo.disease;

    Disease remote = null;
    foreach(Disease d in World.instance.diseases) {
      if(local != d) {
        remote = d;
        break;
      }
    }

    // The slices are healthy, a zero slot, remote controlled infections minus local uncontrolled
    // ones, uncontrolled infections of both, local controlled infections minus remote uncontrolled
    // ones, and the combined dead. For example, 500 remote controlled and 100 local uncontrolled
    // give 400 for the third slice.
    var data =  new float[] {
      World.instance.GetTotalHealthy (), 
      0,
      remote.GetCurrentTotalControlledInfected () - local.GetCurrentTotalUncontrolledInfected (),
      local.GetCurrentTotalUncontrolledInfected () + remote.GetCurrentTotalUncontrolledInfected (),
      local.GetCurrentTotalControlledInfected () - remote.GetCurrentTotalUncontrolledInfected (),
      local.GetCurrentTotalKilled () + remote.GetCurrentTotalKilled ()
    };

    // TESTING
    if(testMode) {
      data = new float[] {
        debugHealthy, debugUnknown, debugD1Infected, debugSharedInfected, debugD2Infected, debugDead
      };
    }

   
    // A PieChartMP also receives each player's kill total separately.
    if(Chart is PieChartMP) {
      ((PieChartMP)Chart).p1Killed = local.GetCurrentTotalKilled ();
      ((PieChartMP)Chart).p2Killed =  remote.GetCurrentTotalKilled ();
    }

    Chart.SetFactors (data);
    ChartTotal.text = World.instance.totalPopulation.ToString ();

    // The per-player labels use each disease's own totals, formatted by the inherited
    // FormatPopulation.
    statsInfectedValueP1.text = FormatPopulation(local.GetCurrentTotalInfected ());
    statsDeadValueP1.text =  FormatPopulation(local.GetCurrentTotalKilled ());
    statsInfectedValueP2.text = FormatPopulation(remote.GetCurrentTotalInfected ());
    statsDeadValueP2.text =  FormatPopulation(remote.GetCurrentTotalKilled ());
  }
}
