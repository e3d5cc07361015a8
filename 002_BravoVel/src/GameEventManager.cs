/*
 * Loads scripted events from XML into an ordered list and, each time Evaluate runs, tests them
 * against a world and a disease, applying the chosen outcomes to the disease, a country or its
 * local disease. Every read and write goes through a Context carrying the world, disease, chosen
 * country, its local disease and an optional tech, and field names from the data are resolved by
 * reflection on those objects. Values travel as doubles: fields are read as numbers, folded by the
 * condition operators and converted back to the field's type when written. Firings are recorded in
 * the world as soon as an event applies, so later events in the same pass already see them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Runs the scripted events. Evaluate is called on each event turn for each disease: every event
/// whose conditions hold fires, applying its outcomes, and is recorded in World.firedEvents
/// (event name, then disease id, to the turn it last fired).
///
/// Conditions are ParameterCondition trees. A node's operands are its Field on its Target, its
/// arguments (literal, field, random, event and tech values) and its child conditions, in that
/// order; CombineOp folds them (AND/OR/NOT give 1 or 0, PLUS..POW compute, the comparison ops
/// compare the first two) and Comp then compares the result with Val. Anything above 0 is true.
/// With MapOp on a country or local target, the field is folded over every country.
/// </summary>
public class GameEventManager
{
	/// <summary>What a condition or effect can read and write.</summary>
	private class Context
	{
		public World world;
		public Disease disease;
		public Country country;
		public LocalDisease localDisease;
		/// <summary>
		/// Set only while a tech's conditions are tested; a DISEASE-target field is then looked up
		/// on the tech before the disease.
		/// </summary>
		public Technology tech;
		/// <summary>
		/// Roll results keyed by roll id. Contexts derived for countries and techs hold this same
		/// dictionary, not a copy, so one event evaluation draws each shared id once.
		/// </summary>
		public Dictionary<int, float> rolls = new Dictionary<int, float>();
	}

	/// <summary>
	/// Evaluated in list order. A replacement by name keeps the old event's position.
	/// </summary>
	public List<GameEvent> events = new List<GameEvent>();

	/// <summary>
	/// Names from event data match members regardless of case, and private members are found too.
	/// </summary>
	private const BindingFlags MEMBER_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;

	#region Loading
	/// <summary>
	/// Adds the events of an events XML; an event with the name of one already loaded replaces it.
	/// categories, comma separated, keeps only events of those categories (null keeps all).
	/// </summary>
	public void LoadEvents(string eventData, GameEvent.EEventDiseaseType eventType, bool allowAchievements, string categories)
	{
		// With no category wanted the list is empty and the filter below is skipped.
		List<string> wanted = DataImporter.SplitList(categories);
		foreach (GameEvent gameEvent in DataImporter.ImportEvents(eventData))
		{
			// Categories match without regard to case.
			if (wanted.Count > 0 && !wanted.Exists(c => string.Equals(c, gameEvent.category, StringComparison.OrdinalIgnoreCase)))
			{
				continue;
			}
			// Every event of this load takes the caller's disease type and achievement setting.
			gameEvent.eventType = eventType;
			gameEvent.allowAchievements = allowAchievements;
			// Unnamed events are never replaced, so each one is appended. A named event replaces
			// the first loaded event of that name in place, keeping its evaluation order.
			int index = string.IsNullOrEmpty(gameEvent.name) ? -1 : events.FindIndex(e => e.name == gameEvent.name);
			if (index >= 0)
			{
				events[index] = gameEvent;
			}
			else
			{
				events.Add(gameEvent);
			}
		}
	}

	/// <summary>Events stored as bytes: UTF-8 XML, or XML packed with CUtils.Zip.</summary>
	public void LoadEvents(byte[] eventData, GameEvent.EEventDiseaseType eventType, bool allowAchievements, string categories)
	{
		if (eventData == null || eventData.Length == 0)
		{
			return;
		}
		// A byte order mark and leading whitespace are dropped so plain XML is recognised by its
		// first '<'. Anything else is treated as packed data.
		string text = System.Text.Encoding.UTF8.GetString(eventData).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
		if (!text.StartsWith("<"))
		{
			try
			{
				text = CUtils.Unzip(eventData);
			}
			catch (Exception e)
			{
				// An unpackable buffer is logged and the whole load skipped.
				Debug.LogError("Could not unpack event data: " + e.Message);
				return;
			}
		}
		LoadEvents(text, eventType, allowAchievements, categories);
	}
	#endregion

	#region Firing
	/// <summary>
	/// Each event gets a fresh Context, so shared rolls last for one event only. An event fires
	/// only when ApplyOutcomes reports success.
	/// </summary>
	public void Evaluate(World world, Disease disease)
	{
		if (world == null || disease == null)
		{
			return;
		}
		for (int i = 0; i < events.Count; i++)
		{
			GameEvent gameEvent = events[i];
			// Disease type and cooldown are checked before any condition is evaluated.
			if (!gameEvent.IsForDiseaseType(disease.diseaseType) || !CanFireAgain(world, gameEvent, disease))
			{
				continue;
			}
			Context context = new Context { world = world, disease = disease };
			if (gameEvent.enableCondition != null && !AllTrue(gameEvent.enableCondition.parameterConditions, context))
			{
				continue;
			}
			if (!DiseaseConditionMet(gameEvent.diseaseCondition, context))
			{
				continue;
			}
			// A country event picks at random among all countries passing its country and local
			// conditions. Any other event runs against the disease's guaranteed event country.
			if (gameEvent.IsCountryEvent)
			{
				List<Country> candidates = world.countries.FindAll(c => CountryMeets(gameEvent.countryCondition, gameEvent.localCondition, c, context));
				if (candidates.Count == 0)
				{
					continue;
				}
				SetCountry(context, candidates[ModelUtils.IntRand(0, candidates.Count - 1)]);
			}
			else
			{
				SetCountry(context, disease.GetGuaranteedEventCountry());
			}
			// When outcomes exist but none applied, nothing is recorded, so the event can be tried
			// again on the next call.
			if (ApplyOutcomes(gameEvent, context))
			{
				RecordFired(world, gameEvent, disease);
			}
		}
	}

	/// <summary>
	/// Value of the conditions for a tech (a TechSelect): fields are looked up on the tech first.
	/// 1 when every condition holds, else 0.
	/// </summary>
	public double EvaluateParameters(ParameterCondition[] conditions, Technology tech)
	{
		// Uses the global world, so it can be called outside Evaluate.
		World world = World.instance;
		Context context = new Context { world = world, tech = tech };
		if (world != null)
		{
			// The disease owning the tech supplies disease fields. Failing that, the first disease
			// does, so reads still resolve.
			context.disease = world.diseases.Find(d => d.technologies.Contains(tech));
			if (context.disease == null && world.diseases.Count > 0)
			{
				context.disease = world.diseases[0];
			}
			if (context.disease != null)
			{
				SetCountry(context, context.disease.GetGuaranteedEventCountry());
			}
		}
		// A null condition array gives 1.
		return AllTrue(conditions, context) ? 1.0 : 0.0;
	}

	/// <summary>
	/// Unnamed events and events never fired for this disease may always fire. Otherwise only
	/// repeatable ones may fire again, once max(1, cooldown) disease turns have passed. For
	/// example, an event last fired on turn 10 is next possible on turn 11 with cooldown 0, or on
	/// turn 13 with cooldown 3.
	/// </summary>
	private bool CanFireAgain(World world, GameEvent gameEvent, Disease disease)
	{
		IDictionary<int, int> fired;
		int lastTurn;
		if (gameEvent.name == null || !world.firedEvents.TryGetValue(gameEvent.name, out fired) || !fired.TryGetValue(disease.id, out lastTurn))
		{
			return true;
		}
		return gameEvent.repeatable && world.DiseaseTurn - lastTurn >= Mathf.Max(1, gameEvent.cooldown);
	}

	private static void RecordFired(World world, GameEvent gameEvent, Disease disease)
	{
		// Reset even for unnamed events, which are not recorded.
		disease.recentEventCounter = 0;
		if (gameEvent.name == null)
		{
			return;
		}
		IDictionary<int, int> fired;
		if (!world.firedEvents.TryGetValue(gameEvent.name, out fired))
		{
			fired = new Dictionary<int, int>();
			world.firedEvents[gameEvent.name] = fired;
		}
		// Only the latest turn is kept per disease, which is what CanFireAgain measures from.
		fired[disease.id] = world.DiseaseTurn;
	}

	/// <summary>
	/// With no disease in the context, a firing for any disease counts.
	/// </summary>
	private static bool HasFired(Context context, string eventName)
	{
		IDictionary<int, int> fired;
		return context.world != null && eventName != null && context.world.firedEvents.TryGetValue(eventName, out fired)
			&& (context.disease == null || fired.ContainsKey(context.disease.id));
	}

	/// <summary>
	/// Keeps country and local disease in step. TargetObject reuses localDisease whenever the same
	/// country is referenced.
	/// </summary>
	private static void SetCountry(Context context, Country country)
	{
		context.country = country;
		context.localDisease = country != null && context.disease != null ? country.GetLocalDisease(context.disease) : null;
	}
	#endregion

	#region Conditions
	private bool DiseaseConditionMet(DiseaseCondition condition, Context context)
	{
		if (condition == null)
		{
			// A missing disease condition never blocks.
			return true;
		}
		Disease disease = context.disease;
		// The chance is rolled before the parameter conditions, so a shared roll id is drawn even
		// when those conditions fail.
		if (!RandomPasses(condition.randomChance, condition.randomRoll, context) || !AllTrue(condition.parameterConditions, context))
		{
			return false;
		}
		// One flag, anyTechResearched, governs both tech lists, and anyEventFired governs both
		// event lists. For example, with any set, techNotResearched {a, b} passes when either a or
		// b is still unevolved.
		if (!ListHolds(condition.techResearched, condition.anyTechResearched, id => disease.IsTechEvolved(id))
			|| !ListHolds(condition.techNotResearched, condition.anyTechResearched, id => !disease.IsTechEvolved(id))
			|| !ListHolds(condition.eventsFired, condition.anyEventFired, id => HasFired(context, id))
			|| !ListHolds(condition.eventsNotFired, condition.anyEventFired, id => !HasFired(context, id)))
		{
			return false;
		}
		if (condition.hasTech != null)
		{
			// Each TechSelect must find a matching tech, and each notHasTech select must find
			// none.
			foreach (TechSelect select in condition.hasTech)
			{
				if (FindTech(select, context) == null)
				{
					return false;
				}
			}
		}
		if (condition.notHasTech != null)
		{
			foreach (TechSelect select in condition.notHasTech)
			{
				if (FindTech(select, context) != null)
				{
					return false;
				}
			}
		}
		if (condition.hasFlags != null)
		{
			// Every listed flag is required.
			foreach (Disease.EGenericDiseaseFlag flag in condition.hasFlags)
			{
				if (!disease.HasFlag(flag))
				{
					return false;
				}
			}
		}
		return true;
	}

	private bool CountryMeets(CountryCondition countryCondition, LocalCondition localCondition, Country country, Context eventContext)
	{
		// A fresh context per country shares the event's rolls dictionary, so a shared roll id
		// gives one draw across every country tested.
		Context context = new Context { world = eventContext.world, disease = eventContext.disease, rolls = eventContext.rolls };
		SetCountry(context, country);
		if (countryCondition != null && !AllTrue(countryCondition.parameterConditions, context))
		{
			return false;
		}
		if (localCondition != null)
		{
			// Countries where the disease has no local disease fail any local condition.
			if (context.localDisease == null || !AllTrue(localCondition.parameterConditions, context))
			{
				return false;
			}
			// A shared roll is the same for every country, a fresh one is drawn per country.
			if (!RandomPasses(localCondition.randomChance, localCondition.randomRoll, context))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>Any item (any) or every item must pass; a missing list passes.</summary>
	private static bool ListHolds(string[] items, bool any, Predicate<string> test)
	{
		// An empty list passes whether any is set or not.
		if (items == null || items.Length == 0)
		{
			return true;
		}
		foreach (string item in items)
		{
			bool passes = test(item);
			if (any && passes)
			{
				return true;
			}
			if (!any && !passes)
			{
				return false;
			}
		}
		// Reached with any set when nothing passed, giving false, or with any clear when every
		// item passed, giving true. For example, any set and tests {false, true} returns true at
		// the second item.
		return !any;
	}

	/// <summary>Percent chance; conditions giving the same roll id share one roll per evaluation.</summary>
	private static bool RandomPasses(int chance, int rollId, Context context)
	{
		// A chance of 0 or below passes without rolling.
		if (chance <= 0)
		{
			return true;
		}
		float roll;
		// Roll id 0 means a fresh draw that is never stored.
		if (rollId == 0 || !context.rolls.TryGetValue(rollId, out roll))
		{
			roll = ModelUtils.FloatRand(0f, 100f);
			if (rollId != 0)
			{
				context.rolls[rollId] = roll;
			}
		}
		// The roll comes from FloatRand(0, 100); chance 30 passes for rolls below 30.
		return roll < chance;
	}

	/// <summary>A tech of the disease in the selected researched state whose conditions hold; a random one of them when asked.</summary>
	private Technology FindTech(TechSelect select, Context context)
	{
		List<Technology> matches = new List<Technology>();
		// Without random, the first match in the disease's technology order is returned at once.
		// With random, all matches are collected first.
		foreach (Technology tech in context.disease.technologies)
		{
			if (context.disease.IsTechEvolved(tech) != select.researched)
			{
				continue;
			}
			// The tech context keeps the caller's country, local disease and rolls, and adds the
			// tech so DISEASE-target fields are read from it first.
			Context techContext = new Context { world = context.world, disease = context.disease, country = context.country, localDisease = context.localDisease, tech = tech, rolls = context.rolls };
			if (AllTrue(select.conditions, techContext))
			{
				if (!select.random)
				{
					return tech;
				}
				matches.Add(tech);
			}
		}
		return matches.Count == 0 ? null : matches[ModelUtils.IntRand(0, matches.Count - 1)];
	}

	/// <summary>
	/// Stops at the first condition valued 0 or below. Null arrays and null entries pass.
	/// </summary>
	private bool AllTrue(ParameterCondition[] conditions, Context context)
	{
		if (conditions == null)
		{
			return true;
		}
		foreach (ParameterCondition condition in conditions)
		{
			if (condition != null && EvaluateCondition(condition, context) <= 0.0)
			{
				return false;
			}
		}
		return true;
	}

	private double EvaluateCondition(ParameterCondition condition, Context context)
	{
		// An eventFired test replaces the whole node; its field, arguments and children are
		// ignored.
		if (!string.IsNullOrEmpty(condition.eventFired))
		{
			return HasFired(context, condition.eventFired) ? 1.0 : 0.0;
		}

		List<double> operands = new List<double>();
		object raw = null;
		// The raw field value is kept for the text comparison below, which uses it rather than the
		// combined value.
		if (!string.IsNullOrEmpty(condition.fieldName))
		{
			raw = ReadTargetField(condition.target, condition.fieldName, condition.mapOperation, condition.mapReference, context);
			operands.Add(ToNumber(raw));
		}
		if (condition.arguments != null)
		{
			foreach (BaseArgument argument in condition.arguments)
			{
				operands.Add(EvaluateArgument(argument, context));
			}
		}
		if (condition.parameterConditions != null)
		{
			foreach (ParameterCondition child in condition.parameterConditions)
			{
				operands.Add(EvaluateCondition(child, context));
			}
		}

		// Val serves twice: as Combine's second operand when only one operand exists, and as
		// Comp's target. For example, a field reading 40 with CombineOp LESS_THAN, Val "50" and no
		// Comp gives 1. The same field with no CombineOp, Comp GREATER_THAN and Val "50" gives 0.
		double value = Combine(condition.combinationOperation, operands, condition.val);
		if (condition.comparison == ParameterCondition.EComparison.NONE)
		{
			return value;
		}
		double target;
		// A non-numeric Val compares the raw field's text. Only EQUALS and NOT_EQUAL can hold;
		// every other comparison gives 0.
		if (!TryNumber(condition.val, out target))
		{
			// Text and enum fields are compared by name.
			string text = raw != null ? raw.ToString() : string.Empty;
			bool equal = string.Equals(text, condition.val ?? string.Empty, StringComparison.OrdinalIgnoreCase);
			if (condition.comparison == ParameterCondition.EComparison.EQUALS)
			{
				return equal ? 1.0 : 0.0;
			}
			if (condition.comparison == ParameterCondition.EComparison.NOT_EQUAL)
			{
				return equal ? 0.0 : 1.0;
			}
			return 0.0;
		}
		return Compare(condition.comparison, value, target) ? 1.0 : 0.0;
	}

	private double EvaluateArgument(BaseArgument argument, Context context)
	{
		// Argument kinds are tried in turn; an argument of any other kind counts as 0.
		LiteralVal literal = argument as LiteralVal;
		if (literal != null)
		{
			return ParseLiteral(literal.val);
		}
		RandomVal random = argument as RandomVal;
		if (random != null)
		{
			return Roll(random);
		}
		EventVal eventVal = argument as EventVal;
		if (eventVal != null)
		{
			// Gives 1 when the fired state matches triggered, so triggered false tests that the
			// event has not fired.
			return HasFired(context, eventVal.eventID) == eventVal.triggered ? 1.0 : 0.0;
		}
		TechVal techVal = argument as TechVal;
		if (techVal != null)
		{
			// Without a disease this is always 0.
			return context.disease != null && context.disease.IsTechEvolved(techVal.techID) == techVal.triggered ? 1.0 : 0.0;
		}
		FieldVal field = argument as FieldVal;
		if (field != null)
		{
			return EvaluateFieldVal(field, context);
		}
		return 0.0;
	}

	/// <summary>The field's value combined by its operator with Val, its randoms and its nested fields, in that order.</summary>
	private double EvaluateFieldVal(FieldVal field, Context context)
	{
		// The read never folds over countries; reference may name one. A field that is missing or
		// unnamed starts at 0.
		double value = string.IsNullOrEmpty(field.fieldName) ? 0.0 : ToNumber(ReadTargetField(field.target, field.fieldName, EMapOp.NONE, field.reference, context));
		double operand;
		// A non-numeric or empty Val is skipped rather than counted as 0.
		if (TryNumber(field.val, out operand))
		{
			// With SET, the default for unlisted operators, each step replaces the value, so the
			// last operand wins. For example, 10 with TIMES, Val "2" and a random rolling 3 gives
			// 10*2=20, then 60.
			value = Operate(field.op, value, operand);
		}
		if (field.randoms != null)
		{
			foreach (RandomVal random in field.randoms)
			{
				value = Operate(field.op, value, Roll(random));
			}
		}
		if (field.fields != null)
		{
			foreach (FieldVal nested in field.fields)
			{
				value = Operate(field.op, value, EvaluateFieldVal(nested, context));
			}
		}
		return value;
	}

	private static double Combine(ParameterCondition.ECombinationOp op, List<double> operands, string val)
	{
		if (operands.Count == 0)
		{
			// With no operands, NONE and AND give 1; every other operator gives 0.
			return op == ParameterCondition.ECombinationOp.NONE || op == ParameterCondition.ECombinationOp.AND ? 1.0 : 0.0;
		}
		double first = operands[0];
		// With a single operand, the second comes from Val, so a comparison node can test one
		// field against a literal.
		double second = operands.Count > 1 ? operands[1] : ParseLiteral(val);
		switch (op)
		{
			case ParameterCondition.ECombinationOp.AND:
				// AND and OR use every operand and give 1 or 0.
				return operands.TrueForAll(v => v > 0.0) ? 1.0 : 0.0;
			case ParameterCondition.ECombinationOp.OR:
				return operands.Exists(v => v > 0.0) ? 1.0 : 0.0;
			case ParameterCondition.ECombinationOp.NOT:
				// NOT looks only at the first operand.
				return first > 0.0 ? 0.0 : 1.0;
			case ParameterCondition.ECombinationOp.PLUS:
				return Fold(operands, (a, b) => a + b);
			case ParameterCondition.ECombinationOp.MINUS:
				return Fold(operands, (a, b) => a - b);
			case ParameterCondition.ECombinationOp.MULTIPLY:
				return Fold(operands, (a, b) => a * b);
			case ParameterCondition.ECombinationOp.DIVIDE:
				// Any step dividing by zero yields 0 and the fold continues from there.
				return Fold(operands, (a, b) => b == 0.0 ? 0.0 : a / b);
			case ParameterCondition.ECombinationOp.MIN:
				return Fold(operands, Math.Min);
			case ParameterCondition.ECombinationOp.MAX:
				return Fold(operands, Math.Max);
			case ParameterCondition.ECombinationOp.POW:
				// POW uses only the first two operands.
				return Math.Pow(first, second);
			case ParameterCondition.ECombinationOp.LESS_THAN:
				return first < second ? 1.0 : 0.0;
			case ParameterCondition.ECombinationOp.GREATER_THAN:
				return first > second ? 1.0 : 0.0;
			case ParameterCondition.ECombinationOp.LESS_THAN_OR_EQUAL:
				return first <= second ? 1.0 : 0.0;
			case ParameterCondition.ECombinationOp.GREATER_THAN_OR_EQUAL:
				return first >= second ? 1.0 : 0.0;
			case ParameterCondition.ECombinationOp.EQUALS:
				// Equality allows a tolerance of 1e-6 to absorb floating-point error.
				return Math.Abs(first - second) < 1e-6 ? 1.0 : 0.0;
			case ParameterCondition.ECombinationOp.NOT_EQUAL:
				return Math.Abs(first - second) < 1e-6 ? 0.0 : 1.0;
			default:
				// NONE lands here and yields the first operand, ignoring the rest.
				return first;
		}
	}

	/// <summary>
	/// A left fold that needs at least one operand; callers check for an empty list first. MINUS
	/// over [10, 3, 2] gives 5.
	/// </summary>
	private static double Fold(List<double> operands, Func<double, double, double> op)
	{
		double value = operands[0];
		for (int i = 1; i < operands.Count; i++)
		{
			value = op(value, operands[i]);
		}
		return value;
	}

	private static bool Compare(ParameterCondition.EComparison comparison, double value, double target)
	{
		switch (comparison)
		{
			case ParameterCondition.EComparison.EQUALS:
				return Math.Abs(value - target) < 1e-6;
			case ParameterCondition.EComparison.NOT_EQUAL:
				return Math.Abs(value - target) >= 1e-6;
			case ParameterCondition.EComparison.LESS_THAN:
				return value < target;
			case ParameterCondition.EComparison.GREATER_THAN:
				return value > target;
			case ParameterCondition.EComparison.LESS_THAN_OR_EQUAL:
				return value <= target;
			case ParameterCondition.EComparison.GREATER_THAN_OR_EQUAL:
				return value >= target;
			default:
				// Any other comparison value just tests the value for truth.
				return value > 0.0;
		}
	}

	private static double Roll(RandomVal random)
	{
		if (random.isFloat)
		{
			return ModelUtils.FloatRand(random.min, random.max);
		}
		// Integer rolls round their bounds first, so min 1.6 becomes 2.
		return ModelUtils.IntRand(Mathf.RoundToInt(random.min), Mathf.RoundToInt(random.max));
	}
	#endregion

	#region Outcomes
	/// <summary>Applies the outcomes that are chosen; false when none applied.</summary>
	private bool ApplyOutcomes(GameEvent gameEvent, Context context)
	{
		// No outcomes counts as applied, so such an event is still recorded as fired.
		if (gameEvent.outcomes == null || gameEvent.outcomes.Count == 0)
		{
			return true;
		}
		bool applied = false;
		bool chainTaken = false;
		List<EventOutcome> pool = new List<EventOutcome>();
		foreach (EventOutcome outcome in gameEvent.outcomes)
		{
			// ALWAYS outcomes apply whenever their conditions hold. IF, ELSEIF and ELSE form a
			// chain in which only the first passing entry applies. Any other kind joins a weighted
			// pool from which one outcome is drawn.
			switch (outcome.logicalOp)
			{
				case EventOutcome.ELogicalOp.ALWAYS:
					if (OutcomeConditionsMet(outcome, context))
					{
						ApplyOutcome(gameEvent, outcome, context);
						applied = true;
					}
					break;
				case EventOutcome.ELogicalOp.IF:
					// IF starts a new chain. Chain state carries across interleaved ALWAYS and
					// pooled outcomes, so a later ELSEIF continues the last IF.
					chainTaken = false;
					goto case EventOutcome.ELogicalOp.ELSEIF;
				case EventOutcome.ELogicalOp.ELSEIF:
				case EventOutcome.ELogicalOp.ELSE:
					// ELSE also has its conditions checked before it applies.
					if (!chainTaken && OutcomeConditionsMet(outcome, context))
					{
						ApplyOutcome(gameEvent, outcome, context);
						applied = true;
						chainTaken = true;
					}
					break;
				default:
					if (OutcomeConditionsMet(outcome, context))
					{
						pool.Add(outcome);
					}
					break;
			}
		}
		// One of the plain outcomes is picked, weighted by its chance.
		if (pool.Count > 0)
		{
			RandomPicker picker = new RandomPicker();
			for (int i = 0; i < pool.Count; i++)
			{
				// Negative chances weigh as 0. Pool positions are used as the keys so the pick
				// maps back to an outcome.
				picker.AddPossibility(i, Mathf.Max(0, pool[i].chance));
			}
			// Exactly one pooled outcome is applied, however many qualified.
			ApplyOutcome(gameEvent, pool[picker.Pick()], context);
			applied = true;
		}
		return applied;
	}

	private bool OutcomeConditionsMet(EventOutcome outcome, Context context)
	{
		if (!DiseaseConditionMet(outcome.diseaseCondition, context))
		{
			return false;
		}
		// An outcome without country or local conditions does not need a country.
		if (outcome.countryCondition == null && outcome.localCondition == null)
		{
			return true;
		}
		// Such conditions are tested against the country the event already chose, sharing its
		// rolls, and fail when there is none.
		return context.country != null && CountryMeets(outcome.countryCondition, outcome.localCondition, context.country, context);
	}

	private void ApplyOutcome(GameEvent gameEvent, EventOutcome outcome, Context context)
	{
		World world = context.world;
		Disease disease = context.disease;
		Country country = context.country;

		// Disease effects run first, then country effects, then local effects, and only after that
		// the messages and end screen are produced.
		if (outcome.diseaseEffect != null)
		{
			ApplyDiseaseEffect(outcome.diseaseEffect, context);
		}
		// Country effects need a chosen country, and local effects need its local disease; without
		// them those effects are skipped.
		if (outcome.countryEffect != null && country != null)
		{
			ApplyEffects(outcome.countryEffect.parameterEffects, EReflectionTarget.COUNTRY, context);
			if (outcome.countryEffect.apeLabStatus.HasValue)
			{
				country.ChangeApeLabStateF(outcome.countryEffect.apeLabStatus.Value, false);
			}
			if (!string.IsNullOrEmpty(outcome.countryEffect.fakeGovAction))
			{
				country.AddFakeGovAction(outcome.countryEffect.fakeGovAction, world.DiseaseTurn);
			}
		}
		if (outcome.localEffect != null && context.localDisease != null)
		{
			ApplyEffects(outcome.localEffect.parameterEffects, EReflectionTarget.LOCAL_DISEASE, context);
			if (!string.IsNullOrEmpty(outcome.localEffect.function))
			{
				CallFunction(outcome.localEffect.function, context, true);
			}
		}

		// In single player every outcome is shown. In multiplayer it is shown only when the local
		// player's disease is the one the event is running for.
		bool shown = !CGameManager.IsMultiplayerGame || (CGameManager.localPlayerInfo != null && CGameManager.localPlayerInfo.disease == disease);
		if (shown && (outcome.popupTitle != null || outcome.popupMessage != null))
		{
			world.popupMessages.Add(new PopupMessage(outcome.popupIcon, outcome.popupTitle, CGameManager.GetDisplayDate(), outcome.popupMessage, disease, country, outcome.popupType ?? PopupMessage.PopupType.Default));
		}
		// Hidden outcomes still produce news unless their visibility is Private.
		if (outcome.newsMessages != null && (shown || outcome.visibility != EventOutcome.EEventNewsVisibility.Private))
		{
			for (int i = 0; i < outcome.newsMessages.Count; i++)
			{
				// Priorities pair with messages by index; a missing priority is 0.
				int priority = outcome.newsPriorities != null && i < outcome.newsPriorities.Count ? outcome.newsPriorities[i] : 0;
				if (outcome.dynamicNewsItem)
				{
					AddDynamicNews(outcome.newsMessages[i], disease, country, world);
				}
				else if (outcome.visibility != EventOutcome.EEventNewsVisibility.Other)
				{
					world.AddNewsItem(new IGame.NewsItem(outcome.newsMessages[i], disease, country, priority));
				}
			}
		}
		// Achievements are granted only for events whose load allowed them.
		if (outcome.achievement.HasValue && gameEvent.allowAchievements)
		{
			world.AddAchievement(outcome.achievement.Value);
		}
		if (outcome.gameEndMessage != null)
		{
			disease.endMessageImage = outcome.gameEndMessage.icon;
			disease.endMessageTitle = outcome.gameEndMessage.title;
			disease.endMessageText = outcome.gameEndMessage.text;
			// The win/loss text is copied only when asked, and only from a present end message
			// text.
			if (outcome.gameEndMessage.SetWinLoss && outcome.gameEndMessage.text != null)
			{
				disease.winLossScreenText = outcome.gameEndMessage.text.text;
			}
		}
		if (!string.IsNullOrEmpty(outcome.debugMessage))
		{
			Debug.Log("Event " + gameEvent.name + ": " + outcome.debugMessage);
		}
	}

	/// <summary>The message's text names a dynamic news item, which is shown the first time only.</summary>
	private static void AddDynamicNews(ParameterisedString message, Disease disease, Country country, World world)
	{
		// The message text is used as the dynamic item's id.
		string id = message != null ? message.text : null;
		DynamicNewsItem item = id == null ? null : world.dynamicNews.Find(n => n.id == id);
		// An unknown id, or an item already seen in this world, adds nothing, so each item appears
		// once.
		if (item == null || world.dynamicNewsSeen.Contains(item.id))
		{
			return;
		}
		world.dynamicNewsSeen.Add(item.id);
		world.AddNewsItem(new IGame.NewsItem(new ParameterisedString(item.title), disease, country, item.priority));
		if (item.popup)
		{
			world.popupMessages.Add(new PopupMessage(item.icon, new ParameterisedString(item.title), CGameManager.GetDisplayDate(), new ParameterisedString(item.content), disease, country));
		}
	}

	private void ApplyDiseaseEffect(DiseaseEffect effect, Context context)
	{
		Disease disease = context.disease;
		// Parameter effects default to the disease, though each effect may name another target.
		ApplyEffects(effect.parameterEffects, EReflectionTarget.DISEASE, context);
		if (effect.evolveRandomTech)
		{
			context.world.EvolveRandomTech(disease, effect.randomTech, context.country);
		}
		if (!string.IsNullOrEmpty(effect.evolveTech))
		{
			disease.EvolveTech(disease.GetTechnology(effect.evolveTech), true);
		}
		EvolveXenolithResponseParams response = effect.evolveXenolithResponse;
		// The response tech evolves only when its require id, if given, is evolved and its exclude
		// id, if given, is not.
		if (response != null && !string.IsNullOrEmpty(response.tech)
			&& (string.IsNullOrEmpty(response.requireId) || disease.IsTechEvolved(response.requireId))
			&& (string.IsNullOrEmpty(response.excludeId) || !disease.IsTechEvolved(response.excludeId)))
		{
			disease.EvolveTech(disease.GetTechnology(response.tech), true);
		}
		if (effect.deEvolveRandomTech)
		{
			context.world.DeEvolveRandomTech(disease);
		}
		if (effect.function != null)
		{
			foreach (string function in effect.function)
			{
				CallFunction(function, context, false);
			}
		}
		if (effect.setFlag != Disease.EGenericDiseaseFlag.None)
		{
			disease.AddFlag(effect.setFlag);
		}
		// Event locks are applied before padlocks.
		LockTechs(effect.eventLockTech, context, false);
		LockTechs(effect.padlockTech, context, true);
		if (!string.IsNullOrEmpty(effect.aaMakeAvailable))
		{
			disease.SetAbilityActive(effect.aaMakeAvailable);
		}
	}

	/// <summary>An entry names a tech by id, or locks every tech of a type (and level, when not -1).</summary>
	private static void LockTechs(EventLockTech[] locks, Context context, bool padlock)
	{
		if (locks == null)
		{
			return;
		}
		foreach (EventLockTech entry in locks)
		{
			List<string> ids = new List<string>();
			if (!string.IsNullOrEmpty(entry.id))
			{
				ids.Add(entry.id);
			}
			else
			{
				foreach (Technology tech in context.disease.technologies)
				{
					// Type all matches every tech type, and a level below 0 matches every level;
					// for example, type all with level 2 selects every level 2 tech.
					if ((entry.techType == Technology.ETechType.all || tech.gridType == entry.techType) && (entry.level < 0 || tech.level == entry.level))
					{
						ids.Add(tech.id);
					}
				}
			}
			foreach (string id in ids)
			{
				if (padlock)
				{
					// entry.locked is passed through, so the same entry can lock or unlock.
					context.disease.PadlockTech(id, entry.locked);
				}
				else
				{
					context.disease.EventLockTech(id, entry.locked);
				}
			}
		}
	}

	/// <summary>
	/// Calls a function an event names: "Name" or "Name(value)". A local function is first looked
	/// for among the local disease's public methods without parameters; otherwise the disease's
	/// [GameEventFunction] methods are searched, given the event country and value as they take them.
	/// </summary>
	private static void CallFunction(string call, Context context, bool local)
	{
		// "Boost(2.5)" is split into name "Boost" and value 2.5. A call without parentheses keeps
		// value 0.
		string name = call.Trim();
		float value = 0f;
		int open = name.IndexOf('(');
		// The '(' must follow at least one character. A value that cannot be parsed leaves value
		// at 0.
		if (open > 0 && name.EndsWith(")"))
		{
			TryFloat(name.Substring(open + 1, name.Length - open - 2), out value);
			name = name.Substring(0, open).Trim();
		}

		if (local && context.localDisease != null)
		{
			// The local lookup accepts only public methods without parameters, so any value in the
			// call is ignored there.
			MethodInfo localMethod = context.localDisease.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
			if (localMethod != null)
			{
				localMethod.Invoke(context.localDisease, null);
				return;
			}
		}

		// Methods need the GameEventFunction attribute. Overloads are tried in reflection order
		// until one is usable.
		foreach (MethodInfo method in context.disease.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
		{
			if (method.Name != name || !Attribute.IsDefined(method, typeof(GameEventFunction), true))
			{
				continue;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = new object[parameters.Length];
			bool usable = true;
			for (int i = 0; i < parameters.Length; i++)
			{
				Type type = parameters[i].ParameterType;
				if (type == typeof(Country))
				{
					args[i] = context.country;
				}
				else if (type == typeof(float))
				{
					args[i] = value;
				}
				else if (type == typeof(int))
				{
					// Int parameters receive the value rounded to the nearest integer.
					args[i] = Mathf.RoundToInt(value);
				}
				else
				{
					usable = false;
				}
			}
			// An overload taking a Country is unusable while the event has no country, and the
			// search moves on to the next one.
			if (usable && (Array.IndexOf(args, null) < 0))
			{
				method.Invoke(context.disease, args);
				return;
			}
		}
		// Reached when no method matched or none was usable.
		Debug.LogWarning("Event function not found: " + call);
	}
	#endregion

	#region Effects
	private void ApplyEffects(ParameterEffect[] effects, EReflectionTarget defaultTarget, Context context)
	{
		if (effects == null)
		{
			return;
		}
		foreach (ParameterEffect effect in effects)
		{
			// Null entries are skipped.
			if (effect != null)
			{
				ApplyEffect(effect, defaultTarget, context);
			}
		}
	}

	/// <summary>
	/// Sets a field by its operator, or moves people between the population pools when
	/// PopulationFrom/PopulationTo are given (the value is the number moved), then runs the nested
	/// effects.
	/// </summary>
	private void ApplyEffect(ParameterEffect effect, EReflectionTarget defaultTarget, Context context)
	{
		// An effect left at DISEASE inherits the default target, so nested effects under a country
		// effect write to the country unless they name another target.
		EReflectionTarget target = effect.target == EReflectionTarget.DISEASE ? defaultTarget : effect.target;
		double number;
		// The value is computed once, so a random roll gives every country the same number when
		// mapped.
		bool hasNumber = EffectValue(effect, context, out number);

		// A population move takes precedence over any field name. Nothing moves without a number
		// or a country.
		if (effect.popFrom.HasValue || effect.popTo.HasValue)
		{
			Country country = ReferencedCountry(effect.mapReference, context);
			if (country != null && hasNumber)
			{
				// A missing side is passed as NONE.
				country.TransferPopulation(number, effect.popFrom ?? Country.EPopulationType.NONE, context.disease, effect.popTo ?? Country.EPopulationType.NONE);
			}
		}
		else if (!string.IsNullOrEmpty(effect.fieldName))
		{
			// The map operation only selects writing to every country; it does not fold anything
			// here.
			if (effect.mapOperation != EMapOp.NONE && (target == EReflectionTarget.COUNTRY || target == EReflectionTarget.LOCAL_DISEASE))
			{
				// With a MapOp the change is made in every country.
				foreach (Country country in context.world.countries)
				{
					// A country without a local disease gives null, which WriteField skips.
					object each = target == EReflectionTarget.COUNTRY ? (object)country : country.GetLocalDisease(context.disease);
					WriteField(each, effect.fieldName, effect.op, effect.val, hasNumber, number);
				}
			}
			else
			{
				WriteField(TargetObject(target, effect.mapReference, context), effect.fieldName, effect.op, effect.val, hasNumber, number);
			}
		}
		// Nested effects run after this one, with this effect's resolved target as their default.
		ApplyEffects(effect.effects, target, context);
	}

	/// <summary>The effect's number: its field value, its random roll, its parameters' value or its Val.</summary>
	private bool EffectValue(ParameterEffect effect, Context context, out double number)
	{
		// The sources are tried in priority order: field, random, the first parameter condition
		// (the rest are ignored), then Val. Only an unparsable Val gives no number.
		if (effect.field != null)
		{
			number = EvaluateFieldVal(effect.field, context);
			return true;
		}
		if (effect.random != null)
		{
			number = Roll(effect.random);
			return true;
		}
		if (effect.parameters != null && effect.parameters.Length > 0)
		{
			number = EvaluateCondition(effect.parameters[0], context);
			return true;
		}
		return TryNumber(effect.val, out number);
	}
	#endregion

	#region Reflection
	private static object TargetObject(EReflectionTarget target, string reference, Context context)
	{
		switch (target)
		{
			case EReflectionTarget.WORLD:
				return context.world;
			case EReflectionTarget.COUNTRY:
				return ReferencedCountry(reference, context);
			case EReflectionTarget.LOCAL_DISEASE:
				Country country = ReferencedCountry(reference, context);
				// The context's local disease is reused for the event's own country, and looked up
				// for any other.
				return country == context.country ? context.localDisease : (country != null ? country.GetLocalDisease(context.disease) : null);
			// DISEASE and any other target resolve to the disease.
			default:
				return context.disease;
		}
	}

	/// <summary>A reference names a country by id; without one it is the event's country.</summary>
	private static Country ReferencedCountry(string reference, Context context)
	{
		// An unknown id falls back to the event's country rather than to nothing.
		if (!string.IsNullOrEmpty(reference) && context.world != null)
		{
			Country named = context.world.GetCountry(reference);
			if (named != null)
			{
				return named;
			}
		}
		return context.country;
	}

	private static object ReadTargetField(EReflectionTarget target, string fieldName, EMapOp mapOp, string reference, Context context)
	{
		// When the tech lacks the field, the read falls through to the disease.
		if (context.tech != null && target == EReflectionTarget.DISEASE)
		{
			object techValue;
			if (TryRead(context.tech, fieldName, out techValue))
			{
				return techValue;
			}
		}
		// Countries whose object lacks the field, including those with no local disease, are left
		// out of the fold rather than counted as 0.
		if (mapOp != EMapOp.NONE && (target == EReflectionTarget.COUNTRY || target == EReflectionTarget.LOCAL_DISEASE) && context.world != null)
		{
			List<double> values = new List<double>();
			foreach (Country country in context.world.countries)
			{
				object each = target == EReflectionTarget.COUNTRY ? (object)country : country.GetLocalDisease(context.disease);
				object value;
				if (TryRead(each, fieldName, out value))
				{
					values.Add(ToNumber(value));
				}
			}
			return MapValues(mapOp, values);
		}
		object result;
		// A missing field or target leaves null, which ToNumber turns into 0.
		TryRead(TargetObject(target, reference, context), fieldName, out result);
		return result;
	}

	private static double MapValues(EMapOp mapOp, List<double> values)
	{
		// With no values read, every map operation gives 0.
		if (values.Count == 0)
		{
			return 0.0;
		}
		switch (mapOp)
		{
			case EMapOp.PRODUCT:
				return Fold(values, (a, b) => a * b);
			case EMapOp.MIN:
				return Fold(values, Math.Min);
			case EMapOp.MAX:
				return Fold(values, Math.Max);
			case EMapOp.AVERAGE:
				// The average is taken over the values actually read, so [2, 4, 9] gives 5.
				return Fold(values, (a, b) => a + b) / values.Count;
			default:
				// SUM and any unlisted operation add the values.
				return Fold(values, (a, b) => a + b);
		}
	}

	private static bool TryRead(object target, string name, out object value)
	{
		value = null;
		if (target == null || string.IsNullOrEmpty(name))
		{
			return false;
		}
		Type type = target.GetType();
		// A property takes precedence over a field of the same name. Indexed properties are
		// ignored.
		PropertyInfo property = type.GetProperty(name, MEMBER_FLAGS);
		if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
		{
			value = property.GetValue(target, null);
			return true;
		}
		FieldInfo field = type.GetField(name, MEMBER_FLAGS);
		if (field != null)
		{
			value = field.GetValue(target);
			return true;
		}
		return false;
	}

	private static void WriteField(object target, string name, ParameterEffect.EOperator op, string text, bool hasNumber, double number)
	{
		if (target == null)
		{
			return;
		}
		Type ownerType = target.GetType();
		PropertyInfo property = ownerType.GetProperty(name, MEMBER_FLAGS);
		// A field is sought only when no property exists, so a property without a setter blocks
		// the write even if a field of that name exists.
		FieldInfo field = property == null ? ownerType.GetField(name, MEMBER_FLAGS) : null;
		if ((property == null || !property.CanWrite) && field == null)
		{
			Debug.LogWarning("Event effect: " + ownerType.Name + " has no writable " + name);
			return;
		}
		Type type = property != null ? property.PropertyType : field.FieldType;
		// A write-only property reads as null, which counts as 0 for relative operators.
		object current = property != null ? (property.CanRead ? property.GetValue(target, null) : null) : field.GetValue(target);

		object result;
		if (type == typeof(string))
		{
			// Strings take the raw Val text; the operator and number are ignored.
			result = text;
		}
		else if (type.IsEnum)
		{
			object parsed;
			// Enums are parsed from the text. Text that does not parse leaves the member
			// unchanged.
			if (!DataImporter.TryConvert(text, type, out parsed))
			{
				return;
			}
			result = parsed;
		}
		else
		{
			if (!hasNumber)
			{
				return;
			}
			// For example, current 5 with PLUS and number 3 gives 8.
			double value = op == ParameterEffect.EOperator.SET ? number : Operate(op, ToNumber(current), number);
			if (type == typeof(bool))
			{
				// Bools become true for any value above 0.
				result = value > 0.0;
			}
			else
			{
				try
				{
					// Convert rounds to the nearest even integer for integer types, so 2.5 becomes
					// 2. A value the type cannot hold leaves the member unchanged.
					result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return;
				}
			}
		}
		if (property != null)
		{
			property.SetValue(target, result, null);
		}
		else
		{
			field.SetValue(target, result);
		}
	}

	private static double Operate(ParameterEffect.EOperator op, double current, double operand)
	{
		switch (op)
		{
			case ParameterEffect.EOperator.PLUS:
				return current + operand;
			case ParameterEffect.EOperator.MINUS:
				return current - operand;
			case ParameterEffect.EOperator.TIMES:
				return current * operand;
			case ParameterEffect.EOperator.DIVIDED_BY:
				// Dividing by zero leaves the current value unchanged.
				return operand == 0.0 ? current : current / operand;
			default:
				// SET and any unlisted operator replace the value with the operand.
				return operand;
		}
	}

	private static double ToNumber(object value)
	{
		if (value == null)
		{
			return 0.0;
		}
		if (value is bool)
		{
			return (bool)value ? 1.0 : 0.0;
		}
		if (value is Enum)
		{
			// Enums count as their underlying integer value.
			return Convert.ToInt64(value, CultureInfo.InvariantCulture);
		}
		if (value is IConvertible && !(value is string))
		{
			try
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return 0.0;
			}
		}
		double parsed;
		// Strings and other objects are parsed from their text. Text that is not a number or a
		// bool counts as 1.
		if (TryNumber(value.ToString(), out parsed))
		{
			return parsed;
		}
		// Present objects (a country, a tech) count as true.
		return 1.0;
	}

	/// <summary>A literal: a number, or true/false as 1/0.</summary>
	private static double ParseLiteral(string text)
	{
		double number;
		if (TryNumber(text, out number))
		{
			return number;
		}
		bool flag;
		// Unparsable text gives 0.
		return bool.TryParse(text, out flag) && flag ? 1.0 : 0.0;
	}

	private static bool TryNumber(string text, out double number)
	{
		number = 0.0;
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		bool flag;
		// True and false are accepted as 1 and 0, ignoring surrounding whitespace.
		if (bool.TryParse(text.Trim(), out flag))
		{
			number = flag ? 1.0 : 0.0;
			return true;
		}
		// Invariant culture means "1.5" parses but "1,5" does not, whatever the player's locale.
		return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
	}

	private static bool TryFloat(string text, out float value)
	{
		// Uses the same invariant parsing as TryNumber, but without accepting bools.
		return float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}
	#endregion
}
