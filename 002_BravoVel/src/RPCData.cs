/// <summary>
/// One remote call: the network view it is addressed to, the method to run there and its
/// arguments, plus how it travels. Built by INetwork.RPC and packed by the network backend.
/// </summary>
public class RPCData
{
    public byte viewID;
    public string method;
    public object[] parameters;
    public RPCTarget target;
    public NetworkChannel channel;

    public static RPCData Create()
    {
        return new RPCData();
    }
}
