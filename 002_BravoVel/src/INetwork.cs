/*
 * Abstract base for the game's network layer. It tracks the local player, the connected players
 * and the opponent, keeps a cache of network views by byte ID, and funnels RPC calls into SendRPC,
 * which is virtual and empty here. Initialize must run before the view and player lookups, since
 * it creates the list and cache they use. Terminate clears that state, and
 * TerminateAndReinitialise runs the two in that order. Subclasses hook in through OnInitialize,
 * OnTerminate and the other virtual members.
 */
using UnityEngine;
using BravoVel;

using System.Collections.Generic;
using System.Threading;
using System.Net.NetworkInformation;

public abstract class INetwork : MonoBehaviour
{
	public delegate void ChatMessageReceived(string message, IPlayerInfo sender);
	
	public enum FriendMode
	{
		Private,
		Friends,
		Public,
		Invalid
	}
	
    protected IPlayerInfo localPlayerInfo;
    private IPlayerInfo opponentPlayerInfo;
    protected List<IPlayerInfo> connectedPlayerInfos;
	protected INetworkView networkView;
    protected bool initialised;
    
	private Thread reachabilityThread;
	/// <summary>
	/// Highest view ID seen so far; each new view gets the next number. Terminate does not reset
	/// it, so IDs keep rising across reinitialisation.
	/// </summary>
	private byte maxNetworkViewID;
	private IDictionary<int,INetworkView> viewCache;
	
	public event ChatMessageReceived chatMessageReceived;
	
	public virtual bool IsInternetAvailable
	{
		get
		{
			// The base class reports no connectivity unless a subclass overrides this.
			return false;
		}
	}
	
    public virtual bool IsServer { get; set; }
    public virtual bool IsOfflineGame { get; set; }
    public virtual CNetworkManager.ENetworkState NetworkState { get; set; }
    public bool Initialized
    {
        get { return initialised; }
        set { initialised = value; }
    }

    public List<IPlayerInfo> PlayerInfos
    {
        get { return connectedPlayerInfos; }
    }

    public int NumberOfConnectedPlayers
    {
        get
        {
            // Before Initialize the list is null, so this reports 0 instead of throwing.
            if(connectedPlayerInfos != null)
                return connectedPlayerInfos.Count;
            return 0;
        }
    }

    public virtual IPlayerInfo LocalPlayerInfo
    {
        get { return localPlayerInfo; }
        set { localPlayerInfo = value; }
    }
    
    public virtual IPlayerInfo OpponentPlayerInfo
    {
        get
        {
            // Returns the assigned opponent, else the first player whose ID differs from the local one,
            // or null when alone; throws if called before Initialize or with no local player set.
            if(opponentPlayerInfo != null)
                return opponentPlayerInfo;
            List<IPlayerInfo> opponents = connectedPlayerInfos.FindAll((IPlayerInfo playerInfo) =>
                                                                       {
                return (playerInfo.PlayerID != localPlayerInfo.PlayerID);
            });
            if(opponents.Count > 0)
                return opponents[0];
            return null;
        }
        // The setter records the opponent explicitly.
        set { opponentPlayerInfo = value; }
    }
	
    public void Initialize()
    {
        if (Initialized)
        {
            Debug.LogWarning("Trying to initialize " + GetType().Name + " when already initialized");
            return;
        }

        Initialized = true;
        connectedPlayerInfos = new List<IPlayerInfo>();
		// The cache must exist before the loop below, because RegisterNetworkView writes into it.
		// OnInitialize runs last, so subclasses see every scene view already registered.
		viewCache = new Dictionary<int,INetworkView>();
        networkView = GetComponent<INetworkView>();

        foreach (INetworkView view in FindObjectsOfType(typeof(INetworkView)) as INetworkView[])
		{
            Debug.Log("Registering network view:" + view);
            RegisterNetworkView(view);
		}

        OnInitialize();
    }

    public virtual void OnInitialize(){}

    public void Terminate()
    {
        // OnTerminate runs first, while the player list and view cache are still intact.
        OnTerminate();

		if(connectedPlayerInfos != null)
			connectedPlayerInfos.Clear();
		if(viewCache != null)
			viewCache.Clear();
		networkView = null;
		opponentPlayerInfo = null;
        initialised = false;
    }

    public void TerminateAndReinitialise()
    {
        Terminate();
        Initialize();
    }

    public virtual void SetIsOfflineGame(bool offline)
    {
        
    }
	
	public virtual void OnTerminate(){}
	
    public virtual void SaveLocalPlayerData() {}

    public virtual void SendRPC(RPCData rpcData, IPlayerInfo targetPlayerInfo = null, bool flush = false) {}
    public virtual IPlayerInfo GetPlayerInfo(string playerID) { return null; }

    protected virtual void Update() { }
	
	public virtual void ConnectGameSession()
	{
		
	}
	
    public void RPC(NetworkChannel channel, INetworkView view, string method, object[] parameters, RPCTarget target, IPlayerInfo targetPlayer = null, bool flush = false)
    {
		RPCData rpcData = RPCData.Create();
        rpcData.viewID = view.viewID;
        rpcData.method = method;
        rpcData.target = target;
        rpcData.parameters = parameters;
        rpcData.channel = channel;
        SendRPC(rpcData, targetPlayer, flush);
    }
	
	public void RegisterNetworkView(INetworkView view)
	{   
		// An ID of 0 marks an unassigned view. Example: with maxNetworkViewID at 3, a new view
		// gets 4. A view arriving with ID 7 keeps it and raises the maximum to 7, so the next new
		// view gets 8.
		if(view.viewID == 0)
		{
			view.viewID = (byte)(maxNetworkViewID + 1);
			Debug.Log("Registering new network view: " + view.viewID);
		}
		
		if(view.viewID > maxNetworkViewID)
		{
			maxNetworkViewID = view.viewID;
		}
			
		// A duplicate ID is only logged; the assignment below still replaces the cached view.
		if(FindNetworkView(view.viewID))
		{
			Debug.LogError("View ID already present : " + view.viewID);
		}
		
		viewCache[view.viewID] = view;
	}
	
	public void UnregisterNetworkView(INetworkView view)
	{
		// Views with ID 0 are never cached, so there is nothing to remove.
		if(view.viewID != 0)
			viewCache.Remove(view.viewID);
	}
	
	public INetworkView FindNetworkView(int viewID)
	{
		if(viewCache.ContainsKey(viewID))
			return viewCache[viewID];
				
		return null;
	}
}
