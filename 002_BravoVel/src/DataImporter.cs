using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Reads the game's indented "key:value" text data, the inverse of the exporters
/// (CountryExporter, RouteExporter, GovActionsExporter, DiseaseExporter, ScenarioDataExporter,
/// DataExporter). A line whose next line is indented deeper is a header (a section or an entry
/// id); the others are values. A key names a member of the object being filled, in snake_case
/// or as written, e.g. original_population fills originalPopulation.
/// </summary>
public static class DataImporter
{
    /// <summary>
    /// One line of a data file and the lines indented under it. Value is null when the line has no
    /// colon (a GovActionsExporter entry header).
    /// </summary>
    public class Node
    {
        public string key;
        public string value;
        public int indent;
        public List<Node> children = new List<Node>();
    }

    /// <summary>Root element of an events file: &lt;Events&gt;&lt;Event&gt;…&lt;/Event&gt;&lt;/Events&gt;.</summary>
    [XmlRoot("Events")]
    public class EventList
    {
        [XmlElement("Event")]
        public List<GameEvent> events = new List<GameEvent>();
    }

    private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> memberCache = new Dictionary<Type, Dictionary<string, MemberInfo>>();

    #region Parsing

    /// <summary>
    /// Builds the indentation tree. Blank lines and lines starting with # are skipped; a value is
    /// everything after the first colon, trimmed.
    /// </summary>
    public static List<Node> Parse(string text)
    {
        List<Node> roots = new List<Node>();
        if (string.IsNullOrEmpty(text))
        {
            return roots;
        }

        Stack<Node> open = new Stack<Node>();
        foreach (string rawLine in text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n'))
        {
            string trimmed = rawLine.Trim();
            if (trimmed.Length == 0 || trimmed[0] == '#')
            {
                continue;
            }

            Node node = new Node();
            node.indent = rawLine.Length - rawLine.TrimStart().Length;
            int colon = trimmed.IndexOf(':');
            node.key = (colon < 0 ? trimmed : trimmed.Substring(0, colon)).Trim();
            node.value = colon < 0 ? null : trimmed.Substring(colon + 1).Trim();

            while (open.Count > 0 && open.Peek().indent >= node.indent)
            {
                open.Pop();
            }
            if (open.Count > 0)
            {
                open.Peek().children.Add(node);
            }
            else
            {
                roots.Add(node);
            }
            open.Push(node);
        }
        return roots;
    }

    /// <summary>
    /// The entries of a file: the children of the named section, or the top-level lines when no
    /// section is named (or the file has no such section).
    /// </summary>
    private static List<Node> GetEntries(string text, string sectionName = null)
    {
        List<Node> roots = Parse(text);
        if (sectionName != null)
        {
            Node section = roots.Find(n => string.Equals(n.key, sectionName, StringComparison.OrdinalIgnoreCase));
            if (section != null)
            {
                return section.children;
            }
        }
        return roots;
    }

    /// <summary>Every key:value under the node, nested ones included, in file order.</summary>
    private static IEnumerable<Node> Values(Node entry)
    {
        foreach (Node child in entry.children)
        {
            if (child.value != null)
            {
                yield return child;
            }
            foreach (Node nested in Values(child))
            {
                yield return nested;
            }
        }
    }

    /// <summary>
    /// Splits a list value such as "a, b;c" into its trimmed, non-empty items.
    /// </summary>
    public static List<string> SplitList(string value)
    {
        List<string> items = new List<string>();
        if (string.IsNullOrEmpty(value))
        {
            return items;
        }
        foreach (string item in value.Split(',', ';', '|'))
        {
            string trimmed = item.Trim();
            if (trimmed.Length > 0)
            {
                items.Add(trimmed);
            }
        }
        return items;
    }

    #endregion

    #region Members

    /// <summary>
    /// Sets the field or writable property the key names. Keys match member names with
    /// underscores dropped and case ignored. Unknown keys, and values that do not convert, are
    /// left alone and give false.
    /// </summary>
    public static bool SetMember(object target, string key, string value)
    {
        MemberInfo member = FindMember(target.GetType(), key);
        if (member == null)
        {
            return false;
        }

        FieldInfo field = member as FieldInfo;
        PropertyInfo property = member as PropertyInfo;
        Type type = field != null ? field.FieldType : property.PropertyType;

        object converted;
        if (!TryConvert(value, type, out converted))
        {
            return false;
        }

        try
        {
            if (field != null)
            {
                field.SetValue(target, converted);
            }
            else
            {
                property.SetValue(target, converted, null);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not set " + key + " on " + target.GetType().Name + ": " + (e.InnerException ?? e).Message);
            return false;
        }

        // A string list value also fills its parsed list, when the class keeps one named after it
        // with "Vec" added (tech_ident fills techIdentVec).
        if (type == typeof(string))
        {
            MemberInfo vec = FindMember(target.GetType(), key + "vec");
            FieldInfo vecField = vec as FieldInfo;
            if (vecField != null && vecField.GetValue(target) is IList list && vecField.FieldType.IsGenericType)
            {
                Type itemType = vecField.FieldType.GetGenericArguments()[0];
                list.Clear();
                foreach (string item in SplitList(value))
                {
                    object convertedItem;
                    if (TryConvert(item, itemType, out convertedItem))
                    {
                        list.Add(convertedItem);
                    }
                }
            }
        }
        return true;
    }

    private static string Normalise(string name)
    {
        return name.Replace("_", "").ToLowerInvariant();
    }

    private static MemberInfo FindMember(Type type, string key)
    {
        Dictionary<string, MemberInfo> members;
        if (!memberCache.TryGetValue(type, out members))
        {
            members = new Dictionary<string, MemberInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Most derived first, fields before properties; the first member with a name wins.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.Name.Contains("<"))
                    {
                        continue;
                    }
                    string name = Normalise(f.Name);
                    if (!members.ContainsKey(name))
                    {
                        members[name] = f;
                    }
                }
                foreach (PropertyInfo p in t.GetProperties(flags | BindingFlags.DeclaredOnly))
                {
                    string name = Normalise(p.Name);
                    if (p.CanWrite && p.GetIndexParameters().Length == 0 && !members.ContainsKey(name))
                    {
                        members[name] = p;
                    }
                }
            }
            memberCache[type] = members;
        }

        MemberInfo member;
        members.TryGetValue(Normalise(key), out member);
        return member;
    }

    /// <summary>
    /// Converts text the exporters wrote ({0} formatting) back to a value: numbers (invariant,
    /// then current culture), bools as 1/0 or true/false, enums by name or number, vectors as
    /// "(x, y, z)", and lists or arrays of those as comma separated items.
    /// </summary>
    public static bool TryConvert(string text, Type type, out object result)
    {
        result = null;
        Type underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            type = underlying;
        }

        if (type == typeof(string))
        {
            result = text;
            return true;
        }
        if (text == null)
        {
            return false;
        }
        text = text.Trim();

        if (type == typeof(bool))
        {
            double number;
            bool flag;
            if (bool.TryParse(text, out flag))
            {
                result = flag;
                return true;
            }
            if (TryParseDouble(text, out number))
            {
                result = number != 0;
                return true;
            }
            return false;
        }
        if (type.IsEnum)
        {
            try
            {
                result = Enum.Parse(type, text, true);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
        if (type.IsPrimitive || type == typeof(decimal))
        {
            double number;
            if (!TryParseDouble(text, out number))
            {
                return false;
            }
            try
            {
                // Whole-number types round, so "12.0" still reads as 12.
                bool whole = type != typeof(float) && type != typeof(double) && type != typeof(decimal);
                result = Convert.ChangeType(whole ? Math.Round(number) : number, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
        if (type == typeof(Vector3) || type == typeof(Vector2))
        {
            string[] parts = text.Trim('(', ')', ' ').Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float[] axes = new float[3];
            for (int i = 0; i < parts.Length && i < 3; i++)
            {
                double number;
                if (!TryParseDouble(parts[i], out number))
                {
                    return false;
                }
                axes[i] = (float)number;
            }
            result = type == typeof(Vector3) ? (object)new Vector3(axes[0], axes[1], axes[2]) : new Vector2(axes[0], axes[1]);
            return true;
        }

        Type itemType = type.IsArray ? type.GetElementType()
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        if (itemType != null)
        {
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (string item in SplitList(text))
            {
                object converted;
                if (!TryConvert(item, itemType, out converted))
                {
                    return false;
                }
                list.Add(converted);
            }
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(itemType, list.Count);
                list.CopyTo(array, 0);
                result = array;
            }
            else
            {
                result = list;
            }
            return true;
        }
        return false;
    }

    private static bool TryParseDouble(string text, out double number)
    {
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
            || double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number);
    }

    /// <summary>
    /// Makes one object per entry with the given factory, sets its id from the entry header and its
    /// members from the entry's values.
    /// </summary>
    private static List<T> ImportEntries<T>(string text, string sectionName, Func<string, T> create)
    {
        List<T> result = new List<T>();
        foreach (Node entry in GetEntries(text, sectionName))
        {
            if (entry.children.Count == 0)
            {
                continue;
            }
            T item = create(entry.key);
            foreach (Node value in Values(entry))
            {
                SetMember(item, value.key, value.value);
            }
            result.Add(item);
        }
        return result;
    }

    #endregion

    /// <summary>
    /// Inverse of DataExporter.SerializeData: fills obj's fields from the "sectionName:" block of
    /// data. With logUnknownKeys, keys that match no field are reported.
    /// </summary>
    public static void UnserializeData<T>(T obj, string data, string sectionName, bool logUnknownKeys) where T : class
    {
        foreach (Node value in GetEntries(data, sectionName))
        {
            if (value.value != null && !SetMember(obj, value.key, value.value) && logUnknownKeys)
            {
                Debug.LogWarning("Unknown or bad " + sectionName + " setting: " + value.key + ":" + value.value);
            }
        }
    }

    #region World

    /// <summary>
    /// Fills the world's countries from country data (CountryExporter's entries, plus continent_type,
    /// land_area, neighbours and the like) and routes (RouteExporter's air_routes and ocean_routes;
    /// land_routes too). countryOrderText lists country ids, one per line or comma separated, in
    /// the order they are numbered; countries it leaves out follow in file order. Each route
    /// belongs to its source country and runs both ways.
    /// </summary>
    public static void ImportWorld(World world, string countryText, string routeText, string countryOrderText)
    {
        world.countries.Clear();

        List<Node> entries = GetEntries(countryText).FindAll(e => e.children.Count > 0);
        List<string> order = new List<string>();
        foreach (Node line in Parse(countryOrderText))
        {
            order.AddRange(SplitList(line.value == null || line.value.Length == 0 ? line.key : line.value));
        }
        if (order.Count > 0)
        {
            entries = entries.OrderBy(e => order.IndexOf(e.key) < 0 ? order.Count : order.IndexOf(e.key)).ToList();
        }

        foreach (Node entry in entries)
        {
            Country country = world.CreateCountry();
            SetMember(country, "id", entry.key);
            foreach (Node value in Values(entry))
            {
                SetMember(country, value.key, value.value);
            }
            // Numbered here and initialised by World.Initialise once the routes are in.
            country.countryNumber = world.countries.Count;
            world.countries.Add(country);
        }

        foreach (Node entry in entries)
        {
            foreach (Node value in Values(entry))
            {
                string key = Normalise(value.key);
                if (key == "neighbours" || key == "neighbors")
                {
                    foreach (string id in SplitList(value.value))
                    {
                        AddNeighbours(world.GetCountry(entry.key), world.GetCountry(id));
                    }
                }
            }
        }

        foreach (Node section in Parse(routeText))
        {
            string name = Normalise(section.key);
            ERouteType type = name.StartsWith("air") ? ERouteType.Air : name.StartsWith("land") ? ERouteType.Land : ERouteType.Sea;
            foreach (Node route in section.children)
            {
                string[] ends = route.key.Split(',');
                Country source = ends.Length == 2 ? world.GetCountry(ends[0].Trim()) : null;
                Country destination = ends.Length == 2 ? world.GetCountry(ends[1].Trim()) : null;
                object frequency;
                if (source == null || destination == null || !TryConvert(route.value, typeof(float), out frequency))
                {
                    Debug.LogWarning("Skipping route '" + route.key + ":" + route.value + "'");
                    continue;
                }

                if (type == ERouteType.Land)
                {
                    AddNeighbours(source, destination);
                    continue;
                }
                TravelRoute travelRoute = new TravelRoute((float)frequency);
                travelRoute.source = source;
                travelRoute.destination = destination;
                travelRoute.routeType = type;
                if (type == ERouteType.Air)
                {
                    source.airRoutes.Add(travelRoute);
                }
                else
                {
                    source.seaRoutes.Add(travelRoute);
                }
            }
        }
    }

    /// <summary>
    /// Borders go both ways: each country lists the other as a neighbour and gets a land route to
    /// it.
    /// </summary>
    private static void AddNeighbours(Country a, Country b)
    {
        if (a == null || b == null || a == b)
        {
            return;
        }
        foreach (Country[] pair in new[] { new[] { a, b }, new[] { b, a } })
        {
            if (pair[0].neighbours.Contains(pair[1]))
            {
                continue;
            }
            pair[0].neighbours.Add(pair[1]);
            TravelRoute land = new TravelRoute(1f);
            land.source = pair[0];
            land.destination = pair[1];
            land.routeType = ERouteType.Land;
            pair[0].landRoutes.Add(land);
        }
    }

    /// <summary>Map data of the countries file: id, name, country_center, disabled.</summary>
    public static List<BasicCountry> ImportBasicCountries(string countryText)
    {
        return ImportEntries(countryText, null, id => new BasicCountry(id));
    }

    /// <summary>
    /// Petri dish symptoms, one entry per symptom. The list is the same for every scenario.
    /// </summary>
    public static List<PetriDishSymptom> ImportPetriDishSymptoms(string symptomText, Scenario scenario)
    {
        return ImportEntries(symptomText, null, id =>
        {
            PetriDishSymptom symptom = new PetriDishSymptom();
            SetMember(symptom, "id", id);
            return symptom;
        });
    }

    public static List<DynamicNewsItem> ImportDynamicNews(string newsData)
    {
        return ImportEntries(newsData, null, id => new DynamicNewsItem { id = id });
    }

    public static List<MapMod> ImportMapMods(string mapModText)
    {
        return ImportEntries(mapModText, null, id => new MapMod(id));
    }

    /// <summary>Outbreak rewards; the entry header is the numeric reward id.</summary>
    public static List<Reward> ImportRewards(string rewardText)
    {
        return ImportEntries(rewardText, null, id =>
        {
            Reward reward = new Reward();
            SetMember(reward, "id", id);
            return reward;
        });
    }

    /// <summary>
    /// Inverse of GovActionsExporter: the entries under "government_actions:", each header being
    /// the action's id.
    /// </summary>
    public static List<GovernmentAction> ImportGovernmentActions(string actionText)
    {
        return ImportEntries(actionText, "government_actions", id =>
        {
            GovernmentAction action = new GovernmentAction();
            SetMember(action, "id", id);
            SetMember(action, "action_name", id);
            return action;
        });
    }

    /// <summary>
    /// Events are XML, an &lt;Events&gt; root holding one &lt;Event&gt; per event. Bad XML is
    /// reported and gives no events.
    /// </summary>
    public static List<GameEvent> ImportEvents(string eventText)
    {
        if (string.IsNullOrEmpty(eventText))
        {
            return new List<GameEvent>();
        }
        try
        {
            EventList list = XMLManager.LoadXMLData<EventList>(eventText);
            return list != null && list.events != null ? list.events : new List<GameEvent>();
        }
        catch (InvalidOperationException e)
        {
            Debug.LogError("Could not read events: " + (e.InnerException ?? e).Message);
            return new List<GameEvent>();
        }
    }

    /// <summary>
    /// Active abilities, one entry per ability, headed by its EAbilityType name; entries naming no
    /// ability type are skipped.
    /// </summary>
    public static Dictionary<EAbilityType, ActiveAbility> ImportActiveAbilities(string abilityText)
    {
        Dictionary<EAbilityType, ActiveAbility> abilities = new Dictionary<EAbilityType, ActiveAbility>();
        foreach (Node entry in GetEntries(abilityText))
        {
            object type;
            if (!TryConvert(entry.key, typeof(EAbilityType), out type))
            {
                Debug.LogWarning("Unknown ability type: " + entry.key);
                continue;
            }
            ActiveAbility ability = new ActiveAbility();
            foreach (Node value in Values(entry))
            {
                SetMember(ability, value.key, value.value);
            }
            abilities[(EAbilityType)type] = ability;
        }
        return abilities;
    }

    /// <summary>Genes, one entry per gene id, as the genes file lists them.</summary>
    public static List<Gene> ImportGenes(string geneText)
    {
        return ImportEntries(geneText, null, id =>
        {
            Gene gene = new Gene();
            SetMember(gene, "id", id);
            return gene;
        });
    }

    #endregion

    #region Disease

    /// <summary>
    /// Inverse of DiseaseExporter: the "global:" values set the disease's own members and each
    /// "disease_tech:" entry becomes one of its technologies (replacing any it had).
    /// </summary>
    public static void ImportDisease(Disease disease, string diseaseText)
    {
        List<Node> roots = Parse(diseaseText);
        Node globals = roots.Find(n => n.key == "global");
        if (globals != null)
        {
            foreach (Node value in Values(globals))
            {
                SetMember(disease, value.key, value.value);
            }
        }
        if (roots.Exists(n => n.key == "disease_tech"))
        {
            disease.technologies.Clear();
            disease.technologies.AddRange(ImportTechnologies(diseaseText));
        }
    }

    /// <summary>
    /// The "disease_tech:" entries. The requirement strings are also split into the id lists the
    /// tree is checked with.
    /// </summary>
    public static List<Technology> ImportTechnologies(string diseaseText)
    {
        List<Technology> techs = ImportEntries(diseaseText, "disease_tech", id => new Technology { id = id });
        foreach (Technology tech in techs)
        {
            if (tech.original_cost == 0)
            {
                tech.original_cost = tech.cost;
            }
            tech.requiredTechOR = SplitList(tech.techRequirementOr);
            tech.baseRequiredTechOR = new List<string>(tech.requiredTechOR);
            tech.requiredTechAND = SplitList(tech.techRequirementAnd);
            tech.notTechOR = SplitList(tech.notRequirementOr);
            tech.notTechAND = SplitList(tech.notRequirementAnd);
        }
        return techs;
    }

    /// <summary>
    /// Cheat: each tech tree keeps its shape but its techs swap places. A tech moved to a slot
    /// takes that slot's start point and requirements, so the tree stays connected. The result is
    /// kept in the disease's shuffleMap (tech id to grid position) and shuffleStartMap (tech id to
    /// start point); a disease that already has a map (a replay) gets the same layout again.
    /// </summary>
    public static void ShuffleTech(Disease disease)
    {
        bool replay = disease.shuffleMap.Count > 0;
        foreach (Technology.ETechType treeType in new[] { Technology.ETechType.transmission, Technology.ETechType.symptom, Technology.ETechType.ability })
        {
            // Slot 99 holds techs that are not drawn in the tree, so they stay put, as does any
            // tech sharing its slot with an earlier one.
            List<Technology> tree = disease.technologies.FindAll(t => t.gridType == treeType && t.gridPosition > 0 && t.gridPosition != 99)
                .GroupBy(t => t.gridPosition).Select(g => g.First()).ToList();
            if (tree.Count < 2)
            {
                continue;
            }

            Dictionary<string, int> slotOf = tree.ToDictionary(t => t.id, t => t.gridPosition);
            Dictionary<int, Technology> original = tree.ToDictionary(t => t.gridPosition, t => t);
            Dictionary<int, int> startOfSlot = tree.ToDictionary(t => t.gridPosition, t => t.startPoint);
            Dictionary<int, List<string>[]> requirementsOfSlot = tree.ToDictionary(t => t.gridPosition, t => new[]
            {
                ToSlots(t.requiredTechOR, slotOf), ToSlots(t.requiredTechAND, slotOf), ToSlots(t.notTechOR, slotOf), ToSlots(t.notTechAND, slotOf)
            });

            List<int> slots = tree.Select(t => t.gridPosition).ToList();
            if (!replay)
            {
                for (int i = slots.Count - 1; i > 0; i--)
                {
                    int j = UnityEngine.Random.Range(0, i + 1);
                    int swap = slots[i];
                    slots[i] = slots[j];
                    slots[j] = swap;
                }
            }

            Dictionary<int, Technology> placed = new Dictionary<int, Technology>();
            for (int i = 0; i < tree.Count; i++)
            {
                Technology tech = tree[i];
                // Unshuffled in a replay, so slots[i] is still the tech's own slot.
                int slot = slots[i];
                int recorded;
                if (replay && disease.shuffleMap.TryGetValue(tech.id, out recorded) && original.ContainsKey(recorded))
                {
                    slot = recorded;
                }
                placed[slot] = tech;
            }

            foreach (KeyValuePair<int, Technology> item in placed)
            {
                Technology tech = item.Value;
                List<string>[] requirements = requirementsOfSlot[item.Key];
                tech.gridPosition = item.Key;
                tech.startPoint = startOfSlot[item.Key];
                tech.requiredTechOR = ToIds(requirements[0], placed);
                tech.baseRequiredTechOR = new List<string>(tech.requiredTechOR);
                tech.requiredTechAND = ToIds(requirements[1], placed);
                tech.notTechOR = ToIds(requirements[2], placed);
                tech.notTechAND = ToIds(requirements[3], placed);
                tech.techRequirementOr = string.Join(",", tech.requiredTechOR.ToArray());
                tech.techRequirementAnd = string.Join(",", tech.requiredTechAND.ToArray());
                tech.notRequirementOr = string.Join(",", tech.notTechOR.ToArray());
                tech.notRequirementAnd = string.Join(",", tech.notTechAND.ToArray());
                disease.shuffleMap[tech.id] = tech.gridPosition;
                disease.shuffleStartMap[tech.id] = tech.startPoint;
            }
        }
    }

    /// <summary>Requirement ids with those of this tree replaced by their slot, e.g. "#12".</summary>
    private static List<string> ToSlots(List<string> ids, Dictionary<string, int> slotOf)
    {
        List<string> slots = new List<string>();
        foreach (string id in ids ?? new List<string>())
        {
            int slot;
            slots.Add(slotOf.TryGetValue(id, out slot) ? "#" + slot : id);
        }
        return slots;
    }

    /// <summary>Slot markers back to the ids of the techs now in those slots.</summary>
    private static List<string> ToIds(List<string> slots, Dictionary<int, Technology> placed)
    {
        List<string> ids = new List<string>();
        foreach (string slot in slots)
        {
            Technology tech;
            ids.Add(slot.StartsWith("#") && placed.TryGetValue(int.Parse(slot.Substring(1)), out tech) ? tech.id : slot);
        }
        return ids;
    }

    /// <summary>
    /// Cheat: the disease starts with one random tech of each tree already evolved, free.
    /// </summary>
    public static void ApplyLuckyDip(Disease disease)
    {
        disease.EvolveRandomTech(Technology.ETechType.transmission);
        disease.EvolveRandomTech(Technology.ETechType.symptom);
        disease.EvolveRandomTech(Technology.ETechType.ability);
    }

    #endregion

    #region Scenarios

    /// <summary>
    /// Inverse of ScenarioDataExporter: every key under "Scenario Information:" (the nexus
    /// population lines included) fills the matching scen* member, and "*ret*" turns back into a
    /// line break. Null text gives an empty description.
    /// </summary>
    public static ScenarioInformation ImportScenarioInformation(string scenarioText)
    {
        ScenarioInformation information = new ScenarioInformation();
        foreach (Node section in Parse(scenarioText))
        {
            if (section.value != null && section.value.Length > 0)
            {
                SetMember(information, section.key, section.value.Replace("*ret*", "\n"));
            }
            foreach (Node value in Values(section))
            {
                SetMember(information, value.key, value.value.Replace("*ret*", "\n"));
            }
        }
        return information;
    }

    #endregion
}
