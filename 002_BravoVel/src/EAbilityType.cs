/// <summary>
/// Active abilities a player can use during a game. Technologies unlock them by these names
/// (Disease.SetAbilityActive), so each name must match its ability data.
/// </summary>
public enum EAbilityType
{
    move,
    help,
    bubble,
    nuke,
    neurax,
    infect_boost,
    lethal_boost,
    immune_shock,
    benign_mimic,
    unscheduled_flight,
    reanimate,
    zombie_horde,
    zombie_summon_aa,
    create_colony,
    rampage,
    bloodrage,
    vampiretravel,
    castle,
    economic_support,
    raise_priority,
    investigation_team,
    antivax_agenda_aa,
    antivax_capital_aa,
    antivax_convention_aa,
    alignment_aa,
    meteorite_aa,
    shatter_aa
}
