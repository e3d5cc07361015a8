namespace BravoVel.Tutorial
{
    /// <summary>
    /// A module's place in a linked chain: First is started by game code, Following by the link
    /// of the module before it. A chain left part way is rewound to its First module.
    /// </summary>
    public enum ModuleOrder
    {
        First,
        Following
    }
}
