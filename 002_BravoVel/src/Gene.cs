/// <summary>
/// A gene chosen before a game; its fields come from the genes data file and change the disease
/// when the game starts (Disease.ApplyGene).
/// </summary>
public class Gene
{
	/// <summary>Ids no genes file uses: the editor's "no gene" choice, and a gene still in development.</summary>
	public const string ID_EMPTY = "_empty";
	public const string ID_INDEV = "_indev";

	public enum EGeneCategory
	{
		NONE,
		dna,
		travel,
		evolve,
		mutation,
		environmental,
		zombie,
		simian1,
		simian2,
		blood,
		shadow,
		flight,
		network,
		structure,
		outer_space,
		cure_abilities,
		cure_country,
		cure_operation,
		cure_quarantine,
		cure_transmission
	}

	public string id;
	public string geneName;
	public string geneDescription;
	public string geneGraphic;
	public EGeneCategory geneCategory;

	public float evolveCostMultiplier = 1f;
	public float bonusNonControlInfectAttack;
	public float bonusNonControlLethalAttack;
	public float nexusBonusTimeModifier;
	public int nexusBubbleDnaModifier;
	public int nexusOpponentSmashDnaModifier;
	public int nexusYouSmashDnaModifier;
	public bool nexusVisibility;
	public bool tARandomMutations;

	/// <summary>Genes of the cure categories belong to the cure game; the others to the classic one.</summary>
	public IGame.GameType GetGameType()
	{
		switch (geneCategory)
		{
			case EGeneCategory.cure_abilities:
			case EGeneCategory.cure_country:
			case EGeneCategory.cure_operation:
			case EGeneCategory.cure_quarantine:
			case EGeneCategory.cure_transmission:
				return IGame.GameType.Cure;
			default:
				return IGame.GameType.Classic;
		}
	}
}
