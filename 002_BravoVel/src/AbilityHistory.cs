/// <summary>
/// An active ability used by a disease.
/// </summary>
public class AbilityHistory : History
{
    public EAbilityType ability { get; private set; }

    public AbilityHistory(EAbilityType ability, int turn, int sort, Disease disease) : base(turn, sort, disease)
    {
        this.ability = ability;
    }
}
