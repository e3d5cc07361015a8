/*
 * Serializable holder that carries only a player's ID.
 */
using UnityEngine;
using BravoVel;

[System.Serializable]
public class RPCPlayerInfoStub
{
    public string playerID;
}
