/// <summary>
/// Message channels of the network session; the value is the channel number packets travel on.
/// </summary>
public enum NetworkChannel
{
    Game = 0
}
