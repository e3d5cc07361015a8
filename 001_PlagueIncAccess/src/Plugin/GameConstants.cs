namespace PlagueIncAccess.Plugin
{
    using System;

    /// <summary>
    /// Static data about Plague Inc. for things that aren't reachable
    /// through the engine (menu items like Disease Types, Difficulty, etc.).
    /// </summary>
    public static class GameConstants
    {
        /// <summary>
        /// The 13 disease types a player can choose in the Disease Type menu.
        /// These are real menu options that the engine doesn't expose as
        /// content, so we hardcode them.
        /// </summary>
        public static readonly string[] DiseaseTypes = new[]
        {
            "Bacteria",
            "Virus",
            "Fungus",
            "Parasite",
            "Prion",
            "Nano-Virus",
            "Bio-Weapon",
            "Neurax Worm",
            "Necroa Virus",
            "Simian Flu",
            "Shadow Plague",
            "Frozen Virus",
            "Xenolith",
        };

        /// <summary>
        /// The 4 difficulty levels.
        /// </summary>
        public static readonly string[] DifficultyLevels = new[]
        {
            "Casual",
            "Normal",
            "Brutal",
            "Mega Brutal",
        };

        /// <summary>
        /// The sub-tabs of the Evolution menu (Classic mode).
        /// </summary>
        public static readonly string[] EvolutionTabs = new[]
        {
            "Transmissions",
            "Symptoms",
            "Abilities",
        };

        /// <summary>
        /// The sub-tabs of the World menu (Classic mode).
        /// </summary>
        public static readonly string[] WorldMenuTabs = new[]
        {
            "World",
            "Cure",
            "Data",
        };
    }
}
