/*
 * Maps country names to continent groups and gives each group a sort position, so that a list of
 * countries can be grouped and ordered by continent. A caller first passes a country name to
 * ContinentOf, which looks it up in the private dictionary and falls back to "Other". It can then
 * pass that continent string to ContinentRank, which finds its index in ContinentOrder. The two
 * methods share only the static read-only array and dictionary. Every continent value stored in
 * the dictionary appears in ContinentOrder, so any result of ContinentOf ranks between 0 and 12.
 */
namespace PlagueIncAccess.Plugin
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Static mapping from country name to continent for grouping in the
    /// Spread country picker. Those country lists are Classic-mode-only
    /// and the engine doesn't expose them, so we hardcode the ~140 standard
    /// Plague Inc country names.
    /// </summary>
    public static class CountryContinentMap
    {
        /// <summary>
        /// Canonical continent order shown in the picker. "Other" is the
        /// fallback for unrecognized countries.
        /// </summary>
        public static readonly string[] ContinentOrder = new[]
        {
            "North America",
            "Caribbean",
            "South America",
            "Europe",
            "Africa",
            "Middle East",
            "Central Asia",
            "South Asia",
            "East Asia",
            "Southeast Asia",
            "Oceania",
            "Polar",
            "Other",
        };

        /// <summary>
        /// Keys use OrdinalIgnoreCase, so "usa" and "USA" find the same entry. Several spellings of
        /// one place are listed as separate keys, such as "UK", "United Kingdom" and "Great
        /// Britain". Values must match a ContinentOrder entry exactly, including case, because
        /// ContinentRank compares ordinally; a value spelled differently would rank 13. The
        /// initializer calls Add for each entry, so a repeated key throws during static
        /// initialization, and that includes keys that differ only by case.
        /// </summary>
        private static readonly Dictionary<string, string> _map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // North America
            { "USA", "North America" },
            { "United States of America", "North America" },
            { "Canada", "North America" },
            { "Mexico", "North America" },
            { "Greenland", "North America" },
            { "Central America", "North America" },

            // Caribbean
            { "Caribbean", "Caribbean" },
            { "Cuba", "Caribbean" },

            // South America
            { "Brazil", "South America" },
            { "Argentina", "South America" },
            { "Colombia", "South America" },
            { "Peru", "South America" },
            { "Bolivia", "South America" },
            { "Venezuela", "South America" },
            { "Paraguay", "South America" },
            { "Chile", "South America" },
            { "Ecuador", "South America" },
            { "Guyana", "South America" },

            // Europe
            { "United Kingdom", "Europe" },
            { "UK", "Europe" },
            { "Great Britain", "Europe" },
            { "Ireland", "Europe" },
            { "France", "Europe" },
            { "Spain", "Europe" },
            { "Portugal", "Europe" },
            { "Germany", "Europe" },
            { "Italy", "Europe" },
            { "Norway", "Europe" },
            { "Sweden", "Europe" },
            { "Finland", "Europe" },
            { "Iceland", "Europe" },
            { "Poland", "Europe" },
            { "Russia", "Europe" },
            { "Belarus", "Europe" },
            { "Ukraine", "Europe" },
            { "Czech Republic", "Europe" },
            { "Czechia", "Europe" },
            { "Slovakia", "Europe" },
            { "Hungary", "Europe" },
            { "Romania", "Europe" },
            { "Bulgaria", "Europe" },
            { "Greece", "Europe" },
            { "Albania", "Europe" },
            { "Serbia", "Europe" },
            { "Bosnia", "Europe" },
            { "Croatia", "Europe" },
            { "Slovenia", "Europe" },
            { "Montenegro", "Europe" },
            { "North Macedonia", "Europe" },
            { "Macedonia", "Europe" },
            { "Belgium", "Europe" },
            { "Netherlands", "Europe" },
            { "Luxembourg", "Europe" },
            { "Switzerland", "Europe" },
            { "Austria", "Europe" },
            { "Denmark", "Europe" },
            { "Eastern Europe", "Europe" },
            { "Western Europe", "Europe" },
            { "Southern Europe", "Europe" },
            { "Baltic States", "Europe" },

            // Africa
            { "Egypt", "Africa" },
            { "Libya", "Africa" },
            { "Morocco", "Africa" },
            { "Algeria", "Africa" },
            { "Tunisia", "Africa" },
            { "Sudan", "Africa" },
            { "South Sudan", "Africa" },
            { "Ethiopia", "Africa" },
            { "Somalia", "Africa" },
            { "Kenya", "Africa" },
            { "Uganda", "Africa" },
            { "Tanzania", "Africa" },
            { "Rwanda", "Africa" },
            { "Burundi", "Africa" },
            { "South Africa", "Africa" },
            { "Madagascar", "Africa" },
            { "Nigeria", "Africa" },
            { "Niger", "Africa" },
            { "Mali", "Africa" },
            { "Mauritania", "Africa" },
            { "Chad", "Africa" },
            { "DR Congo", "Africa" },
            { "Congo", "Africa" },
            { "Democratic Republic of the Congo", "Africa" },
            { "Angola", "Africa" },
            { "Mozambique", "Africa" },
            { "Zimbabwe", "Africa" },
            { "Zambia", "Africa" },
            { "Botswana", "Africa" },
            { "Namibia", "Africa" },
            { "Cameroon", "Africa" },
            { "Senegal", "Africa" },
            { "Ghana", "Africa" },
            { "Ivory Coast", "Africa" },
            { "West Africa", "Africa" },
            { "Central Africa", "Africa" },
            { "East Africa", "Africa" },
            { "Southern Africa", "Africa" },
            { "Northern Africa", "Africa" },

            // Middle East
            { "Saudi Arabia", "Middle East" },
            { "Iran", "Middle East" },
            { "Iraq", "Middle East" },
            { "Yemen", "Middle East" },
            { "Turkey", "Middle East" },
            { "Israel", "Middle East" },
            { "Syria", "Middle East" },
            { "Jordan", "Middle East" },
            { "United Arab Emirates", "Middle East" },
            { "UAE", "Middle East" },
            { "Oman", "Middle East" },
            { "Lebanon", "Middle East" },
            { "Kuwait", "Middle East" },
            { "Qatar", "Middle East" },

            // Central Asia
            { "Kazakhstan", "Central Asia" },
            { "Uzbekistan", "Central Asia" },
            { "Turkmenistan", "Central Asia" },
            { "Tajikistan", "Central Asia" },
            { "Kyrgyzstan", "Central Asia" },
            { "Mongolia", "Central Asia" },
            { "Afghanistan", "Central Asia" },

            // South Asia
            { "India", "South Asia" },
            { "Pakistan", "South Asia" },
            { "Bangladesh", "South Asia" },
            { "Sri Lanka", "South Asia" },
            { "Nepal", "South Asia" },
            { "Bhutan", "South Asia" },
            { "Maldives", "South Asia" },

            // East Asia
            { "China", "East Asia" },
            { "Japan", "East Asia" },
            { "South Korea", "East Asia" },
            { "North Korea", "East Asia" },
            { "Taiwan", "East Asia" },

            // Southeast Asia
            { "Vietnam", "Southeast Asia" },
            { "Thailand", "Southeast Asia" },
            { "Myanmar", "Southeast Asia" },
            { "Burma", "Southeast Asia" },
            { "Laos", "Southeast Asia" },
            { "Cambodia", "Southeast Asia" },
            { "Philippines", "Southeast Asia" },
            { "Indonesia", "Southeast Asia" },
            { "Malaysia", "Southeast Asia" },
            { "Brunei", "Southeast Asia" },
            { "Singapore", "Southeast Asia" },
            { "Timor-Leste", "Southeast Asia" },

            // Oceania
            { "Australia", "Oceania" },
            { "New Zealand", "Oceania" },
            { "Papua New Guinea", "Oceania" },
            { "Pacific Islands", "Oceania" },
            { "Fiji", "Oceania" },

            // Polar
            { "Antarctica", "Polar" },
            { "Arctic", "Polar" },
        };

        /// <summary>
        /// Returns the continent for a country name, or "Other" if unrecognized.
        /// </summary>
        /// <param name="countryName">The country name as displayed in-game.</param>
        /// <returns>The continent name.</returns>
        public static string ContinentOf(string countryName)
        {
            // Null and empty input are caught here, before Trim is called, because calling Trim on
            // null would throw.
            if (string.IsNullOrEmpty(countryName))
            {
                // This returns the same fallback as an unknown name, so the caller cannot tell a
                // missing name from an unrecognized one.
                return "Other";
            }

            // Surrounding whitespace is removed before the lookup, so " brazil " trims to "brazil"
            // and matches "Brazil" case-insensitively, giving "South America". A whitespace-only
            // name trims to "", which has no key, so it yields "Other".
            return _map.TryGetValue(countryName.Trim(), out var continent)
                ? continent
                : "Other";
        }

        /// <summary>
        /// Returns the sort rank of a continent in ContinentOrder (0-based),
        /// or ContinentOrder.Length if unrecognized.
        /// </summary>
        /// <param name="continent">The continent name.</param>
        /// <returns>The sort rank.</returns>
        public static int ContinentRank(string continent)
        {
            // This is a linear scan over the 13 entries, and the index of the match is the rank,
            // so reordering ContinentOrder changes the order of the groups.
            for (int i = 0; i < ContinentOrder.Length; i++)
            {
                // The comparison is ordinal and case-sensitive, unlike the dictionary lookup:
                // "europe" does not match "Europe" and falls through to 13. A null continent never
                // equals an entry, so it also ranks 13.
                if (string.Equals(ContinentOrder[i], continent, StringComparison.Ordinal))
                {
                    // For example, "Europe" returns 3 and "Other" returns 12.
                    return i;
                }
            }

            // This returns 13, one past the last index, so unrecognized continents sort after
            // "Other" rather than colliding with any listed rank.
            return ContinentOrder.Length;
        }
    }
}
