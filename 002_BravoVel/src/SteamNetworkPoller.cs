/*
 * Each frame, polls the Steam network's Game channel through the manager's network, which OnEnable
 * casts to CNetworkSteam.
 */
using UnityEngine;
using BravoVel;

public class SteamNetworkPoller : MonoBehaviour {
    private CNetworkSteam network;
	
	void OnEnable()
	{
		network = CNetworkManager.network as CNetworkSteam;
		if(!network)
		{
			Debug.LogError("Unable to initialize SteamNetworkPoller");
		}
	}
	
	void Update()
	{
		network.PollSteamNetwork(NetworkChannel.Game);
	}
}
