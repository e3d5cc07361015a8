/*
 * Records what a game needs for a replay: the start parameters of each disease, the random seed of
 * every game turn and event turn, and a list of turn-stamped events. Recording depends on hasData,
 * so seeds and events are kept only after AddDisease has been called. Seeds are read back by
 * 1-based turn number, and turnOrder keeps the interleaving of the two kinds of turn. During
 * playback, GetEvents returns the events for a given pair of turns using a cursor that only moves
 * forward. Rewind resets that cursor before seeking back.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayData
{
    /// <summary>
    /// Kind of a recorded event. ReplayEvent stores it with either an int id or a string param,
    /// depending on which constructor is used.
    /// </summary>
    public enum ReplayEventType
    {
        BONUS_ICON_PRESSED,
        BONUS_ICON_FADED,
        VEHICLE_ARRIVED,
        TECH_EVOLVED,
        TECH_DEEVOLVED,
        REANIMATE,
        ZOMBIE_HORDE,
        NEURAX_PLANE,
        EXTRA_POPUPS_ENABLED,
        EXTRA_POPUPS_DISABLED,
        APE_HORDE_CREATED,
        APE_HORDE_CHANGE_COUNTRY,
        VEHICLE_DISAPPEAR,
        DRONE_ATTACK,
        VEHICLE_SOURCE_POSITION,
        APE_RAMPAGE,
        APE_STEALTH,
        APE_CREATE_COLONY,
        LOG_MESSAGE,
        MP_PART_ENDED,
        UNSCHEDULED_FLIGHT,
        IMMUNE_SHOCK,
        BENIGN_MIMIC,
        EVO_POINTS,
        DNA_POINTS_GAINED,
        POST_TURN_LOG,
        NEURAX_PLANE_LANDED,
        VEHICLE_PLANE_MINIFORT_ARRIVED,
        INFECT_BOOST,
        LETHAL_BOOST,
        NUKE_LAUNCH,
        NUKE_STRIKE,
        BLOOD_RAGE,
        VAMPIRE_VEHICLE_CREATED,
        CREATE_CASTLE,
        VEHICLE_PLANE_FORTESCAPEES_ARRIVED,
        DRONE_CIRCLE,
        DRONE_DESTROYED,
        INVESTIGATION_TEAM,
        RAISE_PRIORITY,
        ECONOMIC_SUPPORT,
        VACCINE_KNOWLEDGE,
        VACCINE_RESEARCH,
        METEOR,
        SHATTER,
        ALIGNMENT,
        ZOMBIE_SUMMON,
        ANTIVAX_AGENDA,
        ANTIVAX_CONVENTION,
        ANTIVAX_CAPITAL,
        METEOR_IMPACT
    };

    /// <summary>
    /// Start setup of one disease, captured by AddDisease. The second nexus fields are filled only
    /// when the disease has a second nexus.
    /// </summary>
    public class DiseaseParameters
    {
        public string name = null;
        public string techWinTitle = null;
        public string techWinText = null;
        public string techWinIcon = null;
        public Disease.EDiseaseType type;
        public int difficulty;
        public string nexus = null;
        public string superCure = null;
        public int playerID = 0;
        public string[] genes = new string[0];
        public IDictionary<string, int> shuffleMap = null;
        public IDictionary<string, int> shuffleStartMap = null;
        public Vector3 initialSpawnPosition = new Vector3();

        // multiplayer
        public string secondNexus = null;
        public Vector3 initialSecondSpawnPosition = new Vector3();

        public string hqCountry = null;
    }

    public class ReplayEvent
    {
        public ReplayEventType type;
        public int turn;
        /// <summary>
        /// Together with turn, this is the key that GetEvents matches on.
        /// </summary>
        public int eventTurn;
        public int id;
        /// <summary>
        /// Stays 0 when no disease is passed to a constructor.
        /// </summary>
        public int diseaseID;
        public string param = "";

        /// <summary>
        /// This constructor sets id and leaves param as "". The string overload below sets param
        /// and leaves id at 0.
        /// </summary>
        public ReplayEvent(ReplayEventType type, int turn, int eventTurn, Disease d, int id)
        {
            this.type = type;
            this.turn = turn;
            this.eventTurn = eventTurn;
            this.id = id;
            if (d != null)
                this.diseaseID = d.id;
        }

        public ReplayEvent(ReplayEventType type, int turn, int eventTurn, Disease d, string param)
        {
            this.type = type;
            this.turn = turn;
            this.eventTurn = eventTurn;
            this.param = param;
            if (d != null) this.diseaseID = d.id;
        }

        public ReplayEvent() { }
    };

    public List<DiseaseParameters> diseases = new List<DiseaseParameters>();
    public string[] genes = new string[0];
    public List<ReplayEvent> replayEvents = new List<ReplayEvent>();
    public int initialSeed, initialBonusIcon;
    public long startDate;
    public bool showExtraPopups;
    /// <summary>
    /// Keyed by disease id and filled by SetGeneStore.
    /// </summary>
    public IDictionary<int, string[]> geneStore;
    public int cheatFlags;

    private int lastEvent; // Used to find events faster when seeking
 
    /// <summary>
    /// True once at least one disease has been added. Seed and event recording calls do nothing
    /// before that.
    /// </summary>
    public bool hasData { get { return diseases.Count > 0; } }

    public List<int> gameSeeds = new List<int>();    
    public List<int> eventSeeds = new List<int>();
    public List<int> turnOrder = new List<int>(); // -1 for event turn, 1 for game turn

    public void EventTurn(int seed)
    {
        if (hasData)
        {
            eventSeeds.Add(seed);
            // Each event turn also appends -1 to turnOrder, so turnOrder shows the order in which
            // event turns and game turns happened.
            if (turnOrder != null) turnOrder.Add(-1);
        }
    }

    public void GameTurn(int seed)
    {
        if (hasData){
            gameSeeds.Add(seed);
            if (turnOrder != null) turnOrder.Add(1);
        }        
    }

    /// <summary>
    /// One less than the number of recorded event seeds.
    /// </summary>
    public int maxEventTurn { get { return eventSeeds.Count - 1; } }
    public int maxGameTurn { get { return gameSeeds.Count - 1; } }
    public int GetEventSeed(int turn)
    {
        // Turns are 1-based here: turn 1 reads index 0. Turn 0, or a turn above the seed count,
        // throws.
        return eventSeeds[turn - 1];
    }

    public int GetGameSeed(int turn)
    {
        return gameSeeds[turn - 1];
    }

    public void SetGenes(Gene[] genes)
    {
        string[] newGenes = new string[genes.Length];
        for (int i = 0; i < genes.Length; i++)
        {
            newGenes[i] = genes[i].id;
        }
        this.genes = newGenes;
    }

    /// <summary>
    /// Re-keys the store by each player's disease id. Two players with the same disease id make Add
    /// throw.
    /// </summary>
    public void SetGeneStore(IDictionary<IPlayerInfo, string[]> geneStore)
    {
        Dictionary<int, string[]> newGeneStore = new Dictionary<int, string[]>();
       
        foreach (KeyValuePair<IPlayerInfo, string[]> item in geneStore)
        {
            Debug.Log("FOR " + item.Key.name + " - STORING GENE:"+ item.Value);
            newGeneStore.Add(item.Key.disease.id, item.Value);
        }
        this.geneStore = newGeneStore;
    }

    public void SetCheatFlags(int flags)
    {
        this.cheatFlags = flags;
    }

    /// <summary>
    /// Stores ids instead of object references. d.nexus must not be null because its id is always
    /// read.
    /// </summary>
    public void AddDisease(Disease d)
    {
        DiseaseParameters param = new DiseaseParameters();
        param.name = d.name;
        param.type = d.diseaseType;
        param.difficulty = d.difficulty;
        param.nexus = d.nexus.id;
        // A missing HQ country is stored as "", while a missing super-cure country leaves
        // superCure null.
        param.hqCountry = d.hqCountry != null ? d.hqCountry.id : "";
        // A null spawn position is stored as Vector3.zero.
        param.initialSpawnPosition = d.nexus.initialSpawnPosition == null ? Vector3.zero : (Vector3)d.nexus.initialSpawnPosition;
        
        if (d.superCureCountry != null)
            param.superCure = d.superCureCountry.id;
        // The shuffle maps are stored by reference, so later changes to the disease's maps show
        // here.
        param.shuffleMap = d.shuffleMap;
        param.shuffleStartMap = d.shuffleStartMap;

        // multiplayer
        if (d.secondNexus != null)
        {
            param.secondNexus = d.secondNexus.id;
            param.initialSecondSpawnPosition = d.secondNexus.initialSpawnPosition == null ? Vector3.zero : (Vector3)d.secondNexus.initialSpawnPosition;
        }
        else
        {
            param.secondNexus = null;
        }
        diseases.Add(param);
    }

    public void AddEvent(ReplayData.ReplayEventType type, int turn, int eventTurn, Disease d, int id)
    {
        // Events are dropped until a disease exists.
        if (hasData) replayEvents.Add(new ReplayData.ReplayEvent(type, turn, eventTurn, d, id));
    }

    public void AddEvent(ReplayData.ReplayEventType type, int turn, int eventTurn, Disease d, string param)
    {
        if (hasData) replayEvents.Add(new ReplayData.ReplayEvent(type, turn, eventTurn, d, param));
    }

    public void Rewind()
    {
        // Needed before seeking backward, because GetEvents never scans entries before the cursor.
        lastEvent = 0;
    }

    /// <summary>
    /// Returns null, not an empty list, when no event matches. It scans from the cursor and stops
    /// at the first event with a later game turn or a later event turn. Events must therefore be
    /// stored in order of both.
    /// </summary>
    public List<ReplayEvent> GetEvents(int gameTurn, int eventTurn) {
        List<ReplayEvent> events = null;

        for (int i = lastEvent; i < replayEvents.Count; i++)
        {            
            if (replayEvents[i].turn > gameTurn || replayEvents[i].eventTurn > eventTurn)
            {
                break;
            }
            // The cursor stays on the last event examined, not past it. Example with events (1,1),
            // (1,2), (2,2): GetEvents(1,2) from cursor 0 skips (1,1), returns (1,2), stops at
            // (2,2) and leaves the cursor at 1.
            lastEvent = i;
            if (replayEvents[i].turn == gameTurn && replayEvents[i].eventTurn == eventTurn)
            {
                if (events == null) events = new List<ReplayEvent>();
                events.Add(replayEvents[i]);
            }
        }

        return events;
    }
}
