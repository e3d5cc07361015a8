using BravoVel;
using System;
using System.Collections.Generic;
using System.Linq;
using BravoVel.Tutorial;
using UnityEngine;

public class CGSGeneSubScreen : IGameSetupSubScreen, ITutorial {
    #region Member Variables
    public GeneTypeButton[] geneTypeButtons;
	public GeneSelectButton[] geneSelectButtons;
	public GeneTypeButton[] selectedGeneButtons;
	public UILabel geneCategoryLabel;
	public UILabel selectedGeneName;
	public UILabel selectedGeneDescription;
	public UISprite selectedGeneIcon;
	public UISprite selectedGeneBG;
	public UIButton insertGeneButtonIcon;
	public UIButton insertGeneButton;
	public UIButton clearGeneButton;
	public GameObject lockedGeneButton;
	public GameObject selectedGenePanel;
	public GameObject geneListPanel;

	private CGSScreen gameSetupScreen;
	private string mCurrentDescription;
	private GeneTypeButton selectedCategoryButton = null;
	public LayerMask layerMask;
    public bool isCureUIElement = false;
	private Gene.EGeneCategory[] standardCategories = new Gene.EGeneCategory[]
	{
		Gene.EGeneCategory.dna, Gene.EGeneCategory.mutation, Gene.EGeneCategory.travel, Gene.EGeneCategory.environmental, Gene.EGeneCategory.evolve
	};

	private Gene.EGeneCategory[] necroaCategories = new Gene.EGeneCategory[]
	{
		Gene.EGeneCategory.dna, Gene.EGeneCategory.mutation, Gene.EGeneCategory.travel, Gene.EGeneCategory.environmental, Gene.EGeneCategory.zombie
	};

	private Gene.EGeneCategory[] simianCategories = new Gene.EGeneCategory[]
	{
		Gene.EGeneCategory.dna, Gene.EGeneCategory.simian1, Gene.EGeneCategory.travel, Gene.EGeneCategory.environmental, Gene.EGeneCategory.simian2
	};

	private Gene.EGeneCategory[] vampireCategories = new Gene.EGeneCategory[]
	{
		Gene.EGeneCategory.blood, Gene.EGeneCategory.flight, Gene.EGeneCategory.travel, Gene.EGeneCategory.environmental, Gene.EGeneCategory.shadow
	};

	private Gene.EGeneCategory[] cureCategories = new Gene.EGeneCategory[]
	{
		Gene.EGeneCategory.cure_abilities, Gene.EGeneCategory.cure_country, Gene.EGeneCategory.cure_operation, Gene.EGeneCategory.cure_quarantine, Gene.EGeneCategory.cure_transmission
	};

	private Gene.EGeneCategory[] xenoLithCategories = new Gene.EGeneCategory[]
	{
		Gene.EGeneCategory.dna, Gene.EGeneCategory.outer_space, Gene.EGeneCategory.network, Gene.EGeneCategory.structure, Gene.EGeneCategory.environmental
	};

	private string[] spriteNames = new string[]
	{
		"Gene_Mod_Base_Selected",
		"Gene_Mod_Base_Locked",
		"Gene_Mod_Base_Normal",
		"Gene_Mod_Necroa_Selected",
		"Gene_Mod_Necroa_Locked",
		"Gene_Mod_Necroa_Normal",
		"Gene_Mod_Human_Selected",
		"Gene_Mod_Human_Locked",
		"Gene_Mod_Human_Normal",
		"Gene_Mod_Ape_Selected",
		"Gene_Mod_Ape_Locked",
		"Gene_Mod_Ape_Normal",
		"Gene_Mod_Vampire_Selected",
		"Gene_Mod_Vampire_Locked",
		"Gene_Mod_Vampire_Normal",
		"Gene_Mod_Cyan_Selected",
		"Gene_Mod_Cyan_Locked",
		"Gene_Mod_Cyan_Normal",
		"Gene_Mod_Xenolith_Selected",
		"Gene_Mod_Xenolith_Locked",
		"Gene_Mod_Xenolith_Normal"
	};


	private string[] outbreakSpriteNames = new string[]
	{
		"Gene_Mod_Yellow_Available_Outbreak",
		"Gene_Mod_Yellow_Locked_Outbreak",
		"Gene_Mod_Yellow_Unlocked_Outbreak"
	};
	#endregion

	#region Initialise Methods
	FocusGroup geneTypeFocus;
	FocusGroup geneSelectFocus;
	FocusGroup geneButtonFocus;

	Gene selectedGene = null;

	public override bool CheckScreenLocked() {
		if (CGameManager.game.SetupParameters.lockAllGenes) {
			var defaultGenes = CGameManager.game.SetupParameters.defaultGenes;
			gameSetupScreen.SelectedGenes.Clear();

			for (int i = 0; i < defaultGenes.Count; i++) {
				InsertGene(defaultGenes[i]);
			}

			return true;
		}

		return false;
	}

	public override void Initialise() {
		base.Initialise();

		gameSetupScreen = gameScreen as CGSScreen;
		EventDelegate.Set(insertGeneButtonIcon.onClick, OnClickInsertGene);
		EventDelegate.Set(insertGeneButton.onClick, OnClickInsertGene);
		EventDelegate.Set(clearGeneButton.onClick, OnClickClearGene);

		TutorialSystem.RegisterInterface(this);
		List<UIButton> _geneTypeButtons = new List<UIButton>();
		for (int i = 0; i < geneTypeButtons.Length; i++)
		{
			_geneTypeButtons.Add(geneTypeButtons[i].GetComponent<UIImageButton>());
		}
		List<UIButton> _geneSelectButtons = new List<UIButton>();
		for (int i = 0; i < geneSelectButtons.Length; i++)
		{
			_geneSelectButtons.Add(geneSelectButtons[i].GetComponent<UIImageButton>());
		}

		geneTypeFocus = new FocusGroup(EFocusGroupAxis.Vertical, _geneTypeButtons.ToArray());
		geneSelectFocus = new FocusGroup(EFocusGroupAxis.Vertical, _geneSelectButtons.ToArray());
		geneButtonFocus = new FocusGroup(EFocusGroupAxis.Vertical, new UIWidgetContainer[] { clearGeneButton, insertGeneButton });

		FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { geneTypeFocus, geneSelectFocus, geneButtonFocus });
		FocusGroupController.PreventGroupTransition = true;
	}

	public override void Setup() {
		base.Setup();

		gameSetupScreen.SelectedGenes.Clear();
		for (int i = 0; i < selectedGeneButtons.Length; i++)
		{
			selectedGeneButtons[i].ChooseGene(null);
		}
	}

	public override void SetActive(bool isActive) {
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, isActive);
        base.SetActive(isActive);

		if (isActive) {
			var pieTutorial = (PIETutorialSystem)TutorialSystem.Instance;
			if(pieTutorial != null && pieTutorial.JustPlayedTutorial && !pieTutorial.CompletedGeneTutorial) {
				geneListPanel.SetActive(false);
				TutorialSystem.CheckModule(() => { return true; }, "34A", true);
				pieTutorial.CompletedGeneTutorial = true;
			}

			selectedGene = null;
			Disease.EDiseaseType diseaseType = (gameScreen as CGSScreen).DiseaseType;
			for (int i = 0; i < geneTypeButtons.Length; i++) {
				if (CGameManager.IsCureGame) {
					geneTypeButtons[i].category = cureCategories[i];
				} else if (diseaseType == Disease.EDiseaseType.NECROA) {
					geneTypeButtons[i].category = necroaCategories[i];
				} else if (diseaseType == Disease.EDiseaseType.SIMIAN_FLU) {
					geneTypeButtons[i].category = simianCategories[i];
				} else if (diseaseType == Disease.EDiseaseType.VAMPIRE) {
					geneTypeButtons[i].category = vampireCategories[i];
				} else if (diseaseType == Disease.EDiseaseType.XENOLITH_TYPE) {
					geneTypeButtons[i].category = xenoLithCategories[i];
				} else {
					geneTypeButtons[i].category = standardCategories[i];
				}

				geneTypeButtons[i].subScreen = this;
				geneTypeButtons[i].Clear();

				gameSetupScreen.ClearGene(geneTypeButtons[i].category);
			}

			for (int i = 0; i < geneTypeButtons.Length; i++) {
                var prefsGene = PlayerPrefs.GetString("CGSGene-" + gameSetupScreen.DiseaseType.ToString() + "-" + geneTypeButtons[i].category.ToString(), null);

                if (!string.IsNullOrEmpty(prefsGene)) {
                    var gene = gameSetupScreen.AllGenes.Find(a => a.id == prefsGene);

                    if (gene != null && gameSetupScreen.UnlockedGenes.Contains(gene)) {
                        PrefsGeneAdd(geneTypeButtons[i], gene);
                    }
                } else {
                    PrefsGeneRemove(geneTypeButtons[i]);
                }
                
			}

			ChooseCategory(Gene.EGeneCategory.NONE);
			ViewGene(null);

			CheckUnlockPopups();
		}
	}

	void CheckUnlockPopups() {
		foreach (var gene in gameSetupScreen.UnlockedGenes) {
			// We only want to check genes that are unlocked and in the AllGenes list
			if (!gameSetupScreen.AllGenes.Contains(gene)) {
				continue;
			}

			// Only check for unlock popups if we haven't fired off the unlock popup for this gene yet
			if (PlayerPrefs.GetInt("UnlockPopupGeneShown-" + gene.id, 0) >= 1) {
				continue;
			}

			IGame.GameType gameType = gene.GetGameType();

			// If this is regular disease setup and the gene is a cure gene, don't check for unlocks
			if (gameType == IGame.GameType.Cure && !isCureUIElement) {
				continue;
			}

			// If this is cure disease setup and the gene is not a cure gene, don't check for unlocks
			if (gameType != IGame.GameType.Cure && isCureUIElement) {
				continue;
			}

			PlayerPrefs.SetInt("UnlockPopupGeneShown-" + gene.id, 1);

			// display popup and break out of loop
			CUIManager.Unlock unlock = new CUIManager.Unlock();
			unlock.gene = gene;
			unlock.gameType = gameType;
			CUIManager.instance.ShowUnlockPopup(unlock);
			break;
		}
	}

	public override float GetProgress() {
		Gene.EGeneCategory[] categories = null;
		Disease.EDiseaseType diseaseType = (gameScreen as CGSScreen).DiseaseType;
		if (CGameManager.IsCureGame) {
			categories = cureCategories;
		} else if (diseaseType == Disease.EDiseaseType.NECROA) {
			categories = necroaCategories;
		} else if (diseaseType == Disease.EDiseaseType.SIMIAN_FLU) {
			categories = simianCategories;
		} else if (diseaseType == Disease.EDiseaseType.VAMPIRE) {
			categories = vampireCategories;
		} else if (diseaseType == Disease.EDiseaseType.XENOLITH_TYPE) {
			categories = xenoLithCategories;
		} else {
			categories = standardCategories;
		}

		List<Gene.EGeneCategory> categoryList = new List<Gene.EGeneCategory>(categories);

		return (float)(((float)gameSetupScreen.UnlockedGenes.FindAll(a => categoryList.Contains(a.geneCategory)).Count) / ((float)gameSetupScreen.AllGenes.FindAll(a => categoryList.Contains(a.geneCategory)).Count));
	}

	#endregion

	#region Gene Data Methods
	public void ChooseCategory(Gene.EGeneCategory category) {
		Debug.Log(string.Format("Choose category: {0}", category));

		// Abort choosing category if we're currently on the disease setup tutorial genes section
		if (TutorialSystem.IsModuleSectionActive("Genes")) {
			return;
		}

		if (selectedCategoryButton != null && category == selectedCategoryButton.category) {
			return;
		}

		if (selectedCategoryButton != null) {
			selectedCategoryButton.SetSelected(false);
		}

		Debug.Log(string.Format("Select category {0}", category));

		List<Gene> genes;
		if (category == Gene.EGeneCategory.NONE) {
			genes = new List<Gene>();
			selectedCategoryButton = null;
		} else {
			// Get a list of the level gene of this category
			genes = gameSetupScreen.AllGenes.FindAll(a => a.geneCategory == category);

			// Find the category button
			for (int i = 0; i < geneTypeButtons.Length; i++) {
				if (geneTypeButtons[i].category == category) {
					selectedCategoryButton = geneTypeButtons[i];
					selectedCategoryButton.SetSelected(true);
					break;
				}
			}

			geneCategoryLabel.text = CLocalisationManager.GetText(CGameManager.GeneCategoryNames[category], CLocalisationManager.ETextType.EAllText);
		}

		NGUITools.SetActive(selectedGenePanel, false);

		for (int i = 0; i < geneSelectButtons.Length; i++) {
			geneSelectButtons[i].subScreen = this;

			if (genes.Count > i) {
				geneSelectButtons[i].SetGene(genes[i]);
				geneSelectButtons[i].SetActive(true);
				geneSelectButtons[i].SetLocked(!gameSetupScreen.UnlockedGenes.Contains(genes[i]));
			} else {
				geneSelectButtons[i].SetActive(false);
			}
		}

		if (gameSetupScreen.SelectedGenes.ContainsKey(category)) {
			ViewGene(gameSetupScreen.SelectedGenes[category]);
		} else {
			ViewGene(null);
		}

		geneListPanel.SetActive(category != Gene.EGeneCategory.NONE);

		if (category == Gene.EGeneCategory.NONE) {
			FocusGroupController.ForceFocus(geneTypeFocus, false);
			FocusGroupController.Refocus();
		} else {
			FocusGroupController.ForceFocus(geneSelectFocus, true);
		}
	}

	public bool IsGeneSelected() {
		return (selectedGene != null);
	}

	public void ViewGene(Gene gene) {
		bool locked;
		string graphicID;
		string[] spriteNames;
		int spriteNameOffset;

		if (gene == null) {
			NGUITools.SetActive(selectedGenePanel, false);
			for (int j = 0; j < geneSelectButtons.Length; j++) {
				geneSelectButtons[j].SetSelected(false);
			}
			if (selectedGene != null) {
				FocusGroupController.ForceFocus(geneSelectFocus, false);
			}
			selectedGene = null;
			return;
		}

		selectedGene = gene;
		if (!CSteamControllerManager.instance.controllerActive) {
			for (int j = 0; j < geneSelectButtons.Length; j++) {
				geneSelectButtons[j].SetSelected((gene != null && geneSelectButtons[j].gene == gene));
			}
		}

		spriteNames = this.spriteNames;
		spriteNameOffset = 0;

		if (isCureUIElement) {
			spriteNameOffset = 15;
		} else if (gene.geneCategory == Gene.EGeneCategory.zombie) {
			spriteNameOffset = 3;
		} else if (gene.geneCategory == Gene.EGeneCategory.simian1) {
			spriteNameOffset = 6;
		} else if (gene.geneCategory == Gene.EGeneCategory.simian2) {
			spriteNameOffset = 9;
		} else if (gene.geneCategory == Gene.EGeneCategory.blood || gene.geneCategory == Gene.EGeneCategory.flight || gene.geneCategory == Gene.EGeneCategory.shadow) {
			spriteNameOffset = 12;
		} else if (gene.geneCategory == Gene.EGeneCategory.outer_space || gene.geneCategory == Gene.EGeneCategory.network || gene.geneCategory == Gene.EGeneCategory.structure) {
			spriteNameOffset = 18;
		}

		if (CGameManager.IsOutbreakGame) {
			spriteNames = outbreakSpriteNames;
			spriteNameOffset = 0;
		}

		selectedGeneName.text = CLocalisationManager.GetText(gene.geneName, CLocalisationManager.ETextType.EAllText);

		mCurrentDescription = gene.geneDescription;
		selectedGeneDescription.text = CLocalisationManager.GetText(mCurrentDescription, CLocalisationManager.ETextType.EAllText);
		locked = !gameSetupScreen.UnlockedGenes.Contains(gene);
		graphicID = gene.geneGraphic.Replace("'", "");
		if (gameSetupScreen.GetSelectedGene(gene.geneCategory) == gene) {
			selectedGeneIcon.spriteName = graphicID + "_0";
			NGUITools.SetActive(clearGeneButton.gameObject, true);
			NGUITools.SetActive(insertGeneButton.gameObject, false);
			NGUITools.SetActive(lockedGeneButton, false);
			selectedGeneIcon.alpha = 1;
			selectedGeneBG.spriteName = spriteNames[spriteNameOffset];
		} else {
			selectedGeneIcon.spriteName = graphicID;
			NGUITools.SetActive(clearGeneButton.gameObject, false);
			NGUITools.SetActive(insertGeneButton.gameObject, !locked);
			NGUITools.SetActive(lockedGeneButton, locked);
			selectedGeneIcon.alpha = (!locked ? 1f : 0.5f);
			selectedGeneBG.spriteName = spriteNames[spriteNameOffset + (!locked ? 2 : 1)];
		}

		NGUITools.SetActive(selectedGenePanel, true);

		FocusGroupController.ForceFocus(geneButtonFocus, false);
		FocusGroupController.Refocus();
	}

	public void OnClickInsertGene() {
		ToggleGene(selectedGene);
	}

	void OnClickClearGene() {
		if (selectedCategoryButton != null) {
			ClearGene();
		}
	}

	public void ToggleGene(Gene g = null) {
		if (!gameSetupScreen.UnlockedGenes.Contains(g)) {
			return;
		}

		if (g != null) {
			selectedGene = g;
		}

		for (int i = 0; i < geneTypeButtons.Length; i++) {
			if (geneTypeButtons[i].selected == selectedGene) {
				ClearGene();
				FocusGroupController.Refocus();
				return;
			}
		}

		InsertGene(selectedGene);
		FocusGroupController.Refocus();
	}

	public void ClearGene() {
        PlayerPrefs.DeleteKey("CGSGene-" + gameSetupScreen.DiseaseType.ToString() + "-" + selectedCategoryButton.category.ToString());

		selectedCategoryButton.ChooseGene(null);
		gameSetupScreen.ClearGene(selectedCategoryButton.category);
		ViewGene(selectedGene);
	}

	public void PrefsGeneAdd(GeneTypeButton selectedCategoryButton, Gene gene) {
		if (!gameSetupScreen.UnlockedGenes.Contains(gene)) {
			return;
		}

		selectedCategoryButton.ChooseGene(gene);
		gameSetupScreen.ChooseGene(gene);
	}

	public void PrefsGeneRemove(GeneTypeButton selectedCategoryButton) {
		selectedCategoryButton.ChooseGene(null);
		gameSetupScreen.ClearGene(selectedCategoryButton.category);
	}

	public void InsertGene(Gene gene) {
		gameSetupScreen.ChooseGene(gene);

        PlayerPrefs.SetString("CGSGene-" + gameSetupScreen.DiseaseType.ToString() + "-" + gene.geneCategory.ToString(), gene.id);
        for (int i = 0; i < geneTypeButtons.Length; i++) {
			if (geneTypeButtons[i].category == gene.geneCategory) {
				geneTypeButtons[i].ChooseGene(gene);
				break;
			}
		}

		for (int i = 0; i < selectedGeneButtons.Length; i++) {
			if (selectedGeneButtons[i].category == gene.geneCategory) {
				selectedGeneButtons[i].ChooseGene(gene);
				break;
			}
		}

		if (!selectedGeneIcon.spriteName.EndsWith("_0")) {
			selectedGeneIcon.spriteName += "_0";
		}

		int spriteNameOffset = 0;
		if (gene.geneCategory == Gene.EGeneCategory.zombie) {
			spriteNameOffset = 3;
		}

		if (gene.geneCategory == Gene.EGeneCategory.simian1) {
			spriteNameOffset = 6;
		}

		if (gene.geneCategory == Gene.EGeneCategory.simian2) {
			spriteNameOffset = 9;
		}

		if (gene.geneCategory == Gene.EGeneCategory.blood || gene.geneCategory == Gene.EGeneCategory.flight || gene.geneCategory == Gene.EGeneCategory.shadow) {
			spriteNameOffset = 12;
		}

		if (gene.geneCategory == Gene.EGeneCategory.outer_space || gene.geneCategory == Gene.EGeneCategory.network || gene.geneCategory == Gene.EGeneCategory.structure) {
			spriteNameOffset = 18;
		}

		string[] spriteNames = this.spriteNames;

		if (CGameManager.IsOutbreakGame) {
			spriteNames = outbreakSpriteNames;
			spriteNameOffset = 0;
		}

		selectedGeneBG.spriteName = spriteNames[spriteNameOffset];

		NGUITools.SetActive(clearGeneButton.gameObject, true);
		NGUITools.SetActive(insertGeneButton.gameObject, false);
	}
	#endregion

	#region Update Methods
	void Update() {
		if (gameSetupScreen == null || gameSetupScreen.SelectedGenes == null || gameSetupScreen.UnlockedGenes == null) {
			return;
		}

		if (CUIManager.instance.GetHover() == lockedGeneButton) {
			if (gameSetupScreen.UnlockedGenes.Contains(selectedGene)) {
				selectedGeneDescription.text = CLocalisationManager.GetText(mCurrentDescription, CLocalisationManager.ETextType.EAllText);
			} else if (isCureUIElement) {
				selectedGeneDescription.text = CLocalisationManager.GetText("Unlock an advisor everytime you beat a disease in Cure Mode.", CLocalisationManager.ETextType.EAllText);
			} else {
				selectedGeneDescription.text = CLocalisationManager.GetText("FE_Disease_Gene_Locked_Message", CLocalisationManager.ETextType.EAllText);
			}
		} else {
			selectedGeneDescription.text = CLocalisationManager.GetText(mCurrentDescription, CLocalisationManager.ETextType.EAllText);
		}

#if !CONTROLLER_SUPPORT
		RaycastHit hit;
		if (Input.GetMouseButtonDown(0)) {
			if (!Physics.Raycast(CUIManager.instance.NGUICamera.ScreenPointToRay(Input.mousePosition), out hit, 1000000f, layerMask)) {
				ChooseCategory(Gene.EGeneCategory.NONE);
			}
		}
#endif
	}
	#endregion

	#region Tutorial Methods
	public void OnTutorialBegin(Module withModule) {
		switch (withModule.Name) {
			case "34A":
				EventDelegate.Remove(insertGeneButtonIcon.onClick, OnClickInsertGene);
				EventDelegate.Remove(insertGeneButton.onClick, OnClickInsertGene);
				EventDelegate.Remove(clearGeneButton.onClick, OnClickClearGene);
				break;
		}
	}

	public void OnTutorialComplete(Module completedModule) {
		switch (completedModule.Name) {
			case "34D":
				EventDelegate.Set(insertGeneButtonIcon.onClick, OnClickInsertGene);
				EventDelegate.Set(insertGeneButton.onClick, OnClickInsertGene);
				EventDelegate.Set(clearGeneButton.onClick, OnClickClearGene);
				break;
		}
	}

	public void OnTutorialSkip(Module skippedModule) {
	}

	public void OnTutorialModeExit(Module currentModule) {
		EventDelegate.Set(insertGeneButtonIcon.onClick, OnClickInsertGene);
		EventDelegate.Set(insertGeneButton.onClick, OnClickInsertGene);
		EventDelegate.Set(clearGeneButton.onClick, OnClickClearGene);
	}

	public void OnTutorialSuspend(Module currentModule) {
	}

	public void OnTutorialResume(Module currentModule) {
	}
	#endregion
}
