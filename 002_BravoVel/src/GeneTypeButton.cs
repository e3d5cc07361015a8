/*
 * A gene slot button that shows an empty, placeholder or filled state. It picks a base sprite from
 * a flat table laid out in groups of three (unselected, locked, selected), plus the chosen gene's
 * own icon and localised name. ChooseGene stores the gene and redraws the slot. SetSelected
 * toggles the attached image button and puts the selected base sprite back when a gene is held,
 * and Clear runs both to empty the slot. Clicking passes the button's category to the owning sub
 * screen. In outbreak games a separate three-entry table is used instead of the category groups.
 */
using UnityEngine;

public class GeneTypeButton : MonoBehaviour
{
    public Gene.EGeneCategory category;
    public UISprite icon;
    public UISprite iconBase;
    public UILabel nameLabel;

    internal CGSGeneSubScreen subScreen;

    public Gene selected;

    public UILabel selectedOverlay;

    public bool isCureUIElement; //So we know to swap out sprite for "add a cure here!"

    private UIImageButton imageButton;

    public bool showAddNew = true;
    /// <summary>
    /// Each group of three is read at offsets +0 (unselected), +1 (locked) and +2 (selected) from a
    /// start index chosen per category, so inserting entries shifts the start of every later group.
    /// </summary>
    private string[] spriteNames =
    {
        "Gene_Small_Base_Unselected",
        "Gene_Small_Base_Locked",
        "Gene_Small_Base_Selected",
        "Gene_Small_Base_Unselected",
        "Gene_Small_Necroa_Locked",
        "Gene_Small_Necroa_Selected",
        "Gene_Small_Base_Unselected",
        "Gene_Small_Human_Locked",
        "Gene_Small_Human_Selected",
        "Gene_Small_Base_Unselected",
        "Gene_Small_Ape_Locked",
        "Gene_Small_Ape_Selected",
		"Gene_Small_Base_Unselected",
		"Gene_Small_Vampire_Locked",
		"Gene_Small_Vampire_Selected",
        "Gene_Small_Base_Unselected_Cure",//Cure only has three. We don't want gene classes to affect cure sprites.
        "Gene_Small_Base_Locked_Cure",
        "Gene_Small_Base_Selected_Cure",
        "Gene_Small_Base_Unselected",
		"Gene_Small_Xenolith_Locked",
		"Gene_Small_Xenolith_Selected"
    };

    /// <summary>
    /// In outbreak games only these three entries are used, at start index 0, whatever the category
    /// or cure flag.
    /// </summary>
    private string[] outbreakSpriteNames =
    {
        "Gene_Small_Base_Unselected_Outbreak",
        "Gene_Small_Base_Locked_Outbreak",
        "Gene_Small_Base_Selected_Outbreak"
    };

    void Awake()
    {
		// The image button may be missing; SetSelected checks for it before calling it.
		imageButton = GetComponent<UIImageButton>();
    }
	
	public void Clear()
	{
		// This deselects first; the base sprite that SetSelected may write while a gene is still
		// held is then replaced by the empty-slot sprite from ChooseGene(null).
		SetSelected(false);
		ChooseGene (null);
	}

    public void ChooseGene(Gene gene)
    {
        string[] spriteNamesToUse = spriteNames;
        int startingIndex = 0;
        // The cure flag wins over the category, and any category not listed keeps start 0, the
        // base group. For example, simian2 starts at 9, so a chosen gene shows entry 11, the Ape
        // selected sprite.
        if(isCureUIElement)
        {
            startingIndex = 15;
        }
        else if (category == Gene.EGeneCategory.zombie)
        {
            startingIndex = 3;
        }
        else if (category == Gene.EGeneCategory.simian1)
        {
            startingIndex = 6;
        }
        else if (category == Gene.EGeneCategory.simian2)
        {
            startingIndex = 9;
        }
        else if (category == Gene.EGeneCategory.blood || category == Gene.EGeneCategory.flight || category == Gene.EGeneCategory.shadow)
        {
            startingIndex = 12;
        }
        else if (category == Gene.EGeneCategory.outer_space || category == Gene.EGeneCategory.network || category == Gene.EGeneCategory.structure)
        {
            startingIndex = 18;
        }

        if(CGameManager.IsOutbreakGame)
        {
            startingIndex = 0;
            spriteNamesToUse = outbreakSpriteNames;
        }

        // The gene is stored before the visuals change, and SetSelected later reads it to decide
        // whether to redraw the base sprite.
        selected = gene;

        if (gene == null)
        {
            // With showAddNew the slot shows a prompt text and the +0 sprite; without it, it shows
            // "None" and the +1 sprite.
            if (showAddNew)
            {
                nameLabel.text = isCureUIElement?CLocalisationManager.GetText("Select Advisor"):CLocalisationManager.GetText("Insert Gene");
                icon.enabled = false;
                iconBase.spriteName = spriteNamesToUse[startingIndex + 0];
            }
            else
            {
                nameLabel.text = CLocalisationManager.GetText("None");
                icon.enabled = false;
                iconBase.spriteName = spriteNamesToUse[startingIndex + 1];
            }
        }
        else
        {
            iconBase.spriteName = spriteNamesToUse[startingIndex + 2];
            nameLabel.text = CLocalisationManager.GetText(gene.geneName);
            // The icon name is the gene graphic with apostrophes removed plus "_0", so a graphic
            // "Ab'c" gives "Abc_0".
            icon.spriteName = gene.geneGraphic.Replace("'", "") + "_" + "0";
            icon.enabled = true;
        }        
    }

    public void OnClick()
    {
        // The sub screen is assigned by its owner; while it is null, clicks do nothing.
        if (subScreen != null)
        {
            subScreen.ChooseCategory(category);
        }
    }

    public void SetSelected(bool isActive)
    {
        if (imageButton)
        {
            imageButton.OnSelected(isActive);
        }
        // With a gene held, the base sprite is set to the selected entry whether isActive is true
        // or false, using the same start-index rule as ChooseGene; an empty slot keeps its sprite.
        if (selected != null)
        {
            string[] spriteNamesToUse = spriteNames;
            int startingIndex = 0;
            if(isCureUIElement)
            {
                startingIndex = 15;
            }
            else if (category == Gene.EGeneCategory.zombie)
            {
                startingIndex = 3;
            }
            else if (category == Gene.EGeneCategory.simian1)
            {
                startingIndex = 6;
            }
            else if (category == Gene.EGeneCategory.simian2)
            {
                startingIndex = 9;
            }
            else if (category == Gene.EGeneCategory.blood || category == Gene.EGeneCategory.flight || category == Gene.EGeneCategory.shadow)
            {
                startingIndex = 12;
            }
            else if (category == Gene.EGeneCategory.outer_space || category == Gene.EGeneCategory.network || category == Gene.EGeneCategory.structure)
            {
                startingIndex = 18;
            }
            if (CGameManager.IsOutbreakGame)
            {
                startingIndex = 0;
                spriteNamesToUse = outbreakSpriteNames;
            }

            iconBase.spriteName = spriteNamesToUse[startingIndex + 2];
        }
    }
}
