using UnityEngine;

/// <summary>
/// Holds the game's one network backend: CNetworkManager.network, the Steam backend, created once
/// at start-up by CreateNetwork and kept for the whole run. Its local player is the player whose
/// progress single player reads too.
/// </summary>
public abstract class CNetworkManager : INetwork
{
    public enum ENetworkState
    {
        Idle,
        SearchingLobbies,
        InLobby,
        InGame,
        WaitingForReconnect
    }

    public static CNetworkManager network;

    /// <summary>
    /// Creates the backend object (with its network view and poller) and initialises it; later
    /// calls return the same object.
    /// </summary>
    public static CNetworkManager CreateNetwork()
    {
        if (network != null)
        {
            return network;
        }
        GameObject go = new GameObject("Network");
        DontDestroyOnLoad(go);
        CNetworkManager manager = go.AddComponent<CNetworkSteam>();
        network = manager;
        // The view and the poller pick the network up when they are enabled, so they come after it.
        go.AddComponent<INetworkView>();
        manager.Initialize();
        go.AddComponent<SteamNetworkPoller>();
        return manager;
    }

    protected virtual void Awake()
    {
        if (network == null)
        {
            network = this;
        }
    }

    protected virtual void OnDestroy()
    {
        if (network == this)
        {
            network = null;
        }
    }
}
