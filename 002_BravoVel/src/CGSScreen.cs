using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The setup of a new game: its setup sub-screens (disease, difficulty, genes and so on) are
/// stepped through in screenIndex order with Continue and Back. A step whose CheckScreenLocked
/// says so is skipped (a scenario can fix it). Continue on the last step makes the disease with
/// the choices made and moves on to picking the start country.
/// </summary>
public class CGSScreen : IGameScreen
{
	[Header("Navigation")]
	public UIButton continueButton;
	public UILabel continueLabel;
	public UIButton previousButton;
	public UILabel titleLabel;
	public UISlider progressSlider;
	public string continueText = "Continue";
	public string countrySelectScreenName = "CountrySelect";

	[Header("Background")]
	public UITexture backgroundTexture;

	private readonly List<IGameSetupSubScreen> mSteps = new List<IGameSetupSubScreen>();
	private readonly HashSet<IGameSetupSubScreen> mLockedSteps = new HashSet<IGameSetupSubScreen>();
	private int mStep = -1;
	private IGame mSetupGame;
	private Material mOriginalMaterial;
	private bool mMaterialReplaced;
	private List<Gene> mAllGenes;
	private Disease.ECheatType[] mCheats = new Disease.ECheatType[0];
	private string mDiseaseName;

	public Disease.EDiseaseType DiseaseType { get; set; }

	/// <summary>The name the player gives the disease; the type's name until one is given.</summary>
	public string DiseaseName
	{
		get { return string.IsNullOrEmpty(mDiseaseName) ? CGameManager.GetDiseaseNameLoc(DiseaseType) : mDiseaseName; }
		set { mDiseaseName = value; }
	}

	public uint Difficulty { get; set; }

	public int outbreakMissionSeed { get; set; } = -1;

	public int outbreakLoadout { get; set; } = -1;

	/// <summary>The gene chosen in each category.</summary>
	public Dictionary<Gene.EGeneCategory, Gene> SelectedGenes { get; private set; } = new Dictionary<Gene.EGeneCategory, Gene>();

	/// <summary>Every gene there is.</summary>
	public List<Gene> AllGenes
	{
		get
		{
			if (mAllGenes == null)
			{
				mAllGenes = DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt")) ?? new List<Gene>();
			}
			return mAllGenes;
		}
	}

	/// <summary>The genes the player has unlocked.</summary>
	public List<Gene> UnlockedGenes { get; private set; } = new List<Gene>();

	/// <summary>The disease types the player may pick (the expansion's only when it is owned).</summary>
	public List<Disease.EDiseaseType> DiseaseTypesUnlocked
	{
		get
		{
			List<Disease.EDiseaseType> types = new List<Disease.EDiseaseType>();
			IPlayerInfo player = CGameManager.localPlayerInfo;
			if (player != null)
			{
				types.AddRange(player.GetUnlockedDiseases());
			}
			if (CGameManager.IsCureGame && CGameManager.ActiveDiseases_Cure.Length > 0 && !types.Contains(CGameManager.ActiveDiseases_Cure[0]))
			{
				types.Add(CGameManager.ActiveDiseases_Cure[0]);
			}
			if (!Main.HasXenolithDLC())
			{
				types.Remove(Disease.EDiseaseType.XENOLITH_TYPE);
			}
			return types;
		}
	}

	public override void Initialise()
	{
		base.Initialise();
		mSteps.Clear();
		foreach (IGameSubScreen subScreen in subScreens)
		{
			IGameSetupSubScreen step = subScreen as IGameSetupSubScreen;
			if (step != null)
			{
				mSteps.Add(step);
			}
			CGSDiseaseXSubScreen diseaseX = subScreen as CGSDiseaseXSubScreen;
			if (diseaseX != null)
			{
				diseaseX.SetupDiseaseXScreen(this);
			}
		}
		// OrderBy keeps the list order among steps with the same index.
		List<IGameSetupSubScreen> ordered = mSteps.OrderBy((IGameSetupSubScreen s) => s.screenIndex).ToList();
		mSteps.Clear();
		mSteps.AddRange(ordered);
		if (continueButton != null)
		{
			EventDelegate.Add(continueButton.onClick, OnClickNext);
		}
		if (previousButton != null)
		{
			EventDelegate.Add(previousButton.onClick, OnClickPrevious);
		}
	}

	public override void Setup()
	{
		base.Setup();
		mSetupGame = null;
		mStep = -1;
	}

	/// <summary>Opening the screen for a game not set up yet starts from its first step.</summary>
	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		if (b && CGameManager.game != null && CGameManager.game != mSetupGame)
		{
			BeginSetup();
		}
		if (b && overrideSubScreens == null && mStep >= 0)
		{
			List<IGameSubScreen> shown = new List<IGameSubScreen>();
			foreach (IGameSubScreen subScreen in initialSubScreens)
			{
				if (!(subScreen is IGameSetupSubScreen))
				{
					shown.Add(subScreen);
				}
			}
			shown.Add(mSteps[mStep]);
			overrideSubScreens = shown;
		}
		base.SetActive(b);
		if (b && mStep >= 0)
		{
			ShowStepLabels(mSteps[mStep]);
		}
	}

	/// <summary>Fresh choices for the new game; the scenario's locks are applied by the steps.</summary>
	private void BeginSetup()
	{
		mSetupGame = CGameManager.game;
		StandardGame standardGame = CGameManager.game as StandardGame;
		if (standardGame != null)
		{
			DiseaseType = standardGame.DiseaseType;
		}
		mDiseaseName = null;
		Difficulty = (uint)Mathf.Max(0, PlayerPrefs.GetInt("CGSDifficulty-last", 1));
		outbreakMissionSeed = -1;
		outbreakLoadout = -1;
		mCheats = new Disease.ECheatType[0];
		SelectedGenes.Clear();
		UnlockedGenes = CGameManager.localPlayerInfo == null ? new List<Gene>() : AllGenes.FindAll((Gene g) => CGameManager.localPlayerInfo.GetGeneUnlocked(g));
		mLockedSteps.Clear();
		foreach (IGameSetupSubScreen step in mSteps)
		{
			step.Setup();
			if (step.CheckScreenLocked())
			{
				mLockedSteps.Add(step);
			}
		}
		mStep = NextStep(-1, 1);
		SetCanContinue(true);
		SetHideContinueButton(false);
		SetContinueButtonText(null);
	}

	/// <summary>
	/// The next step from index in the direction that is not skipped, or -1. The disease X step
	/// only counts while disease X is being built.
	/// </summary>
	private int NextStep(int index, int direction)
	{
		for (int i = index + direction; i >= 0 && i < mSteps.Count; i += direction)
		{
			IGameSetupSubScreen step = mSteps[i];
			if (mLockedSteps.Contains(step) || (step is CGSDiseaseXSubScreen && !CGameManager.usingDiseaseX))
			{
				continue;
			}
			return i;
		}
		return -1;
	}

	private void ShowStep(int index)
	{
		mStep = index;
		IGameSetupSubScreen step = mSteps[index];
		SetCanContinue(true);
		SetHideContinueButton(false);
		SetContinueButtonText(null);
		SetActiveSubScreen(step);
		ShowStepLabels(step);
	}

	private void ShowStepLabels(IGameSetupSubScreen step)
	{
		if (titleLabel != null)
		{
			titleLabel.text = step.showTitle ? CLocalisationManager.GetText(step.title) : "";
		}
		if (progressSlider != null)
		{
			progressSlider.gameObject.SetActive(step.progressBar);
			progressSlider.value = step.GetProgress();
		}
	}

	/// <summary>The setup step showing (a step may show one of its own pages instead).</summary>
	private IGameSetupSubScreen CurrentStep
	{
		get
		{
			IGameSetupSubScreen shown = mStep >= 0 ? GetActiveSubScreen(mSteps[mStep].category) as IGameSetupSubScreen : null;
			return shown ?? (mStep >= 0 ? mSteps[mStep] : null);
		}
	}

	/// <summary>Confirms the step showing and goes on; after the last one the game begins.</summary>
	public void OnClickNext()
	{
		IGameSetupSubScreen step = CurrentStep;
		if (step == null)
		{
			// Every step is fixed by the scenario: there is nothing left to choose.
			if (NextStep(-1, 1) < 0)
			{
				StartGame();
			}
			return;
		}
		if (!step.ChooseOption())
		{
			return;
		}
		int index = mSteps.IndexOf(step);
		int next = NextStep(index >= 0 ? index : mStep, 1);
		if (next < 0)
		{
			StartGame();
			return;
		}
		ShowStep(next);
	}

	/// <summary>Goes back one step; from the first step, back out of the setup.</summary>
	public void OnClickPrevious()
	{
		IGameSetupSubScreen step = CurrentStep;
		if (step != null && !step.CheckClickPrevious())
		{
			return;
		}
		int index = step != null ? mSteps.IndexOf(step) : -1;
		int previous = NextStep(index >= 0 ? index : mStep, -1);
		if (previous >= 0)
		{
			ShowStep(previous);
			return;
		}
		mSetupGame = null;
		CUIManager.instance.GoBack();
	}

	/// <summary>Shows the step asked for (by a JumpToSubScreenButton).</summary>
	public void JumpToSubScreen(IGameSetupSubScreen subScreen)
	{
		int index = mSteps.IndexOf(subScreen);
		if (index >= 0)
		{
			ShowStep(index);
		}
		else if (subScreen != null)
		{
			SetActiveSubScreen(subScreen);
		}
	}

	/// <summary>Makes the disease with everything chosen, then shows the start country choice.</summary>
	private void StartGame()
	{
		IGame game = CGameManager.game;
		if (game == null)
		{
			return;
		}
		PlayerPrefs.SetInt("CGSDifficulty-last", (int)Difficulty);
		game.Difficulty = Difficulty;
		StandardGame standardGame = game as StandardGame;
		if (standardGame != null)
		{
			standardGame.ChooseCheats(GetCheats());
			if (CGameManager.IsOutbreakGame && outbreakMissionSeed >= 0)
			{
				standardGame.ChooseMission(outbreakMissionSeed, outbreakLoadout);
			}
			standardGame.ChooseGenes(SelectedGenes.Values.ToArray());
		}
		game.AddDisease(DiseaseName, DiseaseType);
		mSetupGame = null;
		CUIManager ui = CUIManager.instance;
		ui.SetupScreens();
		ui.ClearHistory();
		IGameScreen countrySelect = ui.GetModeScreen(countrySelectScreenName);
		if (countrySelect != null)
		{
			ui.SetActiveScreen(countrySelect);
		}
	}

	public void ChooseGene(Gene gene)
	{
		if (gene != null)
		{
			SelectedGenes[gene.geneCategory] = gene;
		}
	}

	public void ClearGene(Gene.EGeneCategory category)
	{
		SelectedGenes.Remove(category);
	}

	public Gene GetSelectedGene(Gene.EGeneCategory category)
	{
		Gene gene;
		return SelectedGenes.TryGetValue(category, out gene) ? gene : null;
	}

	public Disease.ECheatType[] GetCheats()
	{
		return (Disease.ECheatType[])mCheats.Clone();
	}

	public void SetCheats(Disease.ECheatType[] cheats)
	{
		mCheats = cheats != null ? (Disease.ECheatType[])cheats.Clone() : new Disease.ECheatType[0];
	}

	public void SetCanContinue(bool canContinue)
	{
		if (continueButton != null)
		{
			continueButton.isEnabled = canContinue;
		}
	}

	public void SetHideContinueButton(bool hide)
	{
		if (continueButton != null)
		{
			continueButton.gameObject.SetActive(!hide);
		}
	}

	/// <summary>Changes the continue button's text; null puts the usual text back.</summary>
	public void SetContinueButtonText(string text)
	{
		if (continueLabel != null)
		{
			continueLabel.text = CLocalisationManager.GetText(text ?? continueText);
		}
	}

	/// <summary>Shows the background with another material until RestoreRTMaterial.</summary>
	public void SetTemporaryRTMaterial(Material material)
	{
		if (backgroundTexture == null)
		{
			return;
		}
		if (!mMaterialReplaced)
		{
			mOriginalMaterial = backgroundTexture.material;
			mMaterialReplaced = true;
		}
		backgroundTexture.material = material;
	}

	public void RestoreRTMaterial()
	{
		if (backgroundTexture != null && mMaterialReplaced)
		{
			backgroundTexture.material = mOriginalMaterial;
		}
		mMaterialReplaced = false;
	}
}
