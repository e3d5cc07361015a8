/*
 * Network-aware component identified by a byte viewID. Its RPC overloads forward to the network
 * captured from CNetworkManager when the component is enabled, addressed either to an RPCTarget
 * group or to one player.
 */
using UnityEngine;
using BravoVel;

public class INetworkView : MonoBehaviour {
	public byte viewID;
	
	INetwork network;
	
	void OnEnable()
	{
		network = CNetworkManager.network;
	}
	
	public void RPC(NetworkChannel channel, string method, RPCTarget target, params object[] parameters)
	{
		network.RPC(channel, this, method, parameters, target, null);
	}

    /// <summary>
    /// A leading bool argument resolves to this overload and is taken as flush, not as an RPC
    /// parameter.
    /// </summary>
    public void RPC(NetworkChannel channel, string method, RPCTarget target, bool flush, params object[] parameters)
	{
		network.RPC(channel, this, method, parameters, target, null, flush);
	}

    public void RPC(NetworkChannel channel, string method, IPlayerInfo player, params object[] parameters)
    {
        network.RPC(channel, this, method, parameters, RPCTarget.Player, player);
    }

    public void RPC(NetworkChannel channel, string method, IPlayerInfo player, bool flush, params object[] parameters)
	{
        network.RPC(channel, this, method, parameters, RPCTarget.Player, player, flush);
	}
}
