/*
 * Serialization surrogate for CSteamID: writing stores its m_SteamID as a single ulong entry of
 * that name, and reading casts obj, sets that field from the entry and returns the result.
 */
using System.Runtime.Serialization;
using Steamworks;

public sealed class CSteamIDSerializationSurrogate : ISerializationSurrogate
{
	public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
	{
		CSteamID cSteamID = (CSteamID)obj;
		info.AddValue("m_SteamID", cSteamID.m_SteamID);
	}

	public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
	{
		CSteamID cSteamID = (CSteamID)obj;
		cSteamID.m_SteamID = (ulong)info.GetValue("m_SteamID", cSteamID.m_SteamID.GetType());
		return cSteamID;
	}
}
