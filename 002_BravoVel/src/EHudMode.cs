/// <summary>
/// What a click on the map does in the in-game HUD. Normal selects countries; the others aim an
/// active ability. Select* modes pick where the ability starts, the matching Send* mode picks where
/// it goes.
/// </summary>
public enum EHudMode
{
	None,
	Normal,
	Dead,
	UseEvent,
	Neurax,
	SelectHorde,
	SendHorde,
	Reanimate,
	ZombieSummon,
	SelectApeHorde,
	SendApeHorde,
	SendApeColony,
	ApeCreateColony,
	ApeRampage,
	SelectUnscheduledFlight,
	SendUnscheduledFlight,
	ImmuneShock,
	BenignMimic,
	InfectBoost,
	LethalBoost,
	NukeStrike,
	BloodRage,
	SelectVampire,
	SendVampire,
	CreateCastle,
	SendInvestigationTeam,
	RaisePriority,
	EconomicSupport,
	Alignment,
	Shatter,
	Meteor,
	AntivaxAgenda,
	AntivaxCapital,
	AntivaxConvention,
	PlaceGem,
	MoveGem
}
