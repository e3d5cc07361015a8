/*
 * Drives one disease card in the selection list. SetDisease stores the type and fills the name,
 * overlay name, description and sprite, and OnEnable refreshes those texts once SetDisease has
 * run. Completion shows either a single medal or one medal per scenario, and each method hides the
 * other container. Each frame the card is scaled by its vertical distance from the scroll panel's
 * parent. SetSelected and SetLocked drive the highlight and lock sprites, and SetButtonText swaps
 * in locked text while the card is hovered or selected.
 */
using UnityEngine;

public class CGSDiseaseSelectButton : MonoBehaviour
{
    [Header("Text")]
    public UILabel diseaseName;
    [Header("Text")]
    public UILabel diseaseOverlayName;
    public UILabel diseaseDescription;

    [Header("Sprites")]
    public UISprite diseaseSprite;
	public UISprite selectedSprite;
	public UISprite lockSprite;
    public UISprite completionSprite;

    public UIImageButton   uiButton;
    public UIDraggablePanel scrollPanel;

    public Disease.EDiseaseType diseaseType;
    public CControllerCursorAnchor cursorAnchor;
    /// <summary>
    /// Guards OnEnable, so texts are not rewritten before SetDisease has given the card a disease.
    /// </summary>
    bool hasInitialised = false;

    public bool isCure;

    public GameObject scenarioRatingsContainer;
    public UISprite[] scenarioRatingSprites;
    public GameObject normalRatingContainer;

    private void OnEnable()
    {
        if (hasInitialised)
        {

            diseaseName.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(diseaseType));
            diseaseOverlayName.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(diseaseType));
            if (isCure)
            {
                diseaseDescription.text = CLocalisationManager.GetText(CGameManager.CureDiseaseDescriptions[diseaseType]);
            }
            else
            {
                diseaseDescription.text = CLocalisationManager.GetText(CGameManager.DiseaseDescriptions[diseaseType]);
            }

        }
    }


    public void SetDisease(Disease.EDiseaseType type)
    {
        hasInitialised = true;
        diseaseType = type;
        diseaseName.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(diseaseType));
        diseaseOverlayName.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(diseaseType));
            if (isCure)
            {
                diseaseDescription.text = CLocalisationManager.GetText(CGameManager.CureDiseaseDescriptions[diseaseType]);
            }
            else
            {
                diseaseDescription.text = CLocalisationManager.GetText(CGameManager.DiseaseDescriptions[diseaseType]);
            }

        // The sprite name is the enum name with only its first letter upper case, so a value named
        // ABC_DEF gives "Abc_def". DISEASEX is special-cased because this rule would give
        // "Diseasex".
        string spritestr = type.ToString();
        spritestr = spritestr.Substring(0, 1).ToUpper() + spritestr.Substring(1).ToLower();
        if(type == Disease.EDiseaseType.DISEASEX)
        {
            spritestr = "DiseaseX";
        }
        diseaseSprite.spriteName = spritestr;
    }

    public void SetScenarioCompletion(int[] scenStarValue)
    {
        scenarioRatingsContainer.SetActive(true);
        normalRatingContainer.SetActive(false);

        int totalVal = 0;
        

        // Stops at the shorter of the two arrays, so any extra sprites keep their previous names.
        for (int i = 0; i < scenarioRatingSprites.Length && i < scenStarValue.Length; i++)
        {
            totalVal += (scenStarValue[i] + 1); //because the scen star value were previously MOO for 0, SILVER for 1 and GOLD for 2, we need to add one to the total value as otherwise we would have gotten 50% on 3 silver medals
            scenarioRatingSprites[i].spriteName = CGameManager.GetDifficultyIcon(scenStarValue[i]);
        }

    }

    /// <summary>
    /// Levels 0 to 3 show the matching medal at full alpha. Any other level hides the sprite by
    /// setting its alpha to 0 and keeps the old sprite name.
    /// </summary>
    public void SetCompletion(int level)
    {
        scenarioRatingsContainer.SetActive(false);
        normalRatingContainer.SetActive(true);


        switch (level)
        {
            case 0:
                completionSprite.alpha = 1.0f;
                completionSprite.spriteName = "Rating_Copper";
                break;

            case 1:
                completionSprite.alpha = 1.0f;
                completionSprite.spriteName = "Rating_Silver";
                break;

            case 2:
                completionSprite.alpha = 1.0f;
                completionSprite.spriteName = "Rating_Gold";
                break;

            case 3:
                completionSprite.alpha = 1.0f;
                completionSprite.spriteName = "Rating_Mega";
                break;
            default:
                completionSprite.alpha = 0.0f;
                break;
        }
    }

    /// <summary>
    /// Caches the last offset, so the scale is recomputed only when the card moves or is forced.
    /// </summary>
    private float lastPosition = 0;

    void Update()
    {
        UpdateScale();
    }

	private bool selected = false;
	public bool locked = false;

    /// <summary>
    /// After the reset the next UpdateScale recomputes unless the offset is exactly 0, where full
    /// size is already correct.
    /// </summary>
    public void ClearScale()
    {
        transform.localScale = Vector3.one;
        lastPosition = 0.0f;
    }

    /// <summary>
    /// Within 0.25 units of centre the card stays full size. From 0.25 to 0.30 it shrinks linearly
    /// to 0.9 and stays at 0.9 beyond that; for example, d = 0.275 gives 1 - 0.1 * 0.5 = 0.95.
    /// Nothing happens without a scrollPanel.
    /// </summary>
    public void UpdateScale(bool force = false)
    {
        if (scrollPanel)
        {
            // diff in units
            float d = transform.position.y - scrollPanel.transform.parent.position.y;
            if (lastPosition != d || force)
            {
                lastPosition = d;
                float scale = 1;
                if (Mathf.Abs(lastPosition) >= 0.25f)
                {		//where we shrink each disease card depending on distance between its center and the UI cneter of DiseaseSelectScreen
                    scale = 1.0f - 0.1f * Mathf.Clamp01((Mathf.Abs(lastPosition) - 0.25f) / 0.05f);
                }
                transform.localScale = new Vector3(scale, scale, scale);
            }
        }
    }
	/// <summary>
	/// Selection also refreshes the description, passing the selection as the hover flag.
	/// </summary>
	public void SetSelected(bool b)
	{
		selected = b;
        NGUITools.SetActive(selectedSprite.gameObject, b);
		UIButtonColor.SetSelected(uiButton, b);
        SetButtonText(b);
    }
	public void SetLocked(bool b)
	{
		locked = b;
		NGUITools.SetActive(lockSprite.gameObject, b);
    }

    /// <summary>
    /// A locked card that is hovered or selected shows locked text: non-Official games use the
    /// locked-description key. Official games use the speedrun message with %s replaced by the
    /// localised disease name, and return early because that text is already localised. Otherwise
    /// the normal cure or standard description is shown.
    /// </summary>
    public void SetButtonText(bool hover)
    {
        string label;
        if ((hover || selected) && locked && (CGameManager.gameType != IGame.GameType.Official))
        {
            if (isCure)
                label = CGameManager.CureDiseaseDescriptionLocked[diseaseType];
            else
                label = CGameManager.DiseaseDescriptionLocked[diseaseType];
        }
        else if ((hover || selected) && locked && (CGameManager.gameType == IGame.GameType.Official))
        {
            label = "FE_Speedrun_Locked_Message";
            var text = CLocalisationManager.GetText(label);
            text = text.Replace("%s", CGameManager.GetDiseaseNameLoc(diseaseType));
            diseaseDescription.text = text;
            return;
        }
        else if (isCure)
            label = CGameManager.CureDiseaseDescriptions[diseaseType];
        else
            label = CGameManager.DiseaseDescriptions[diseaseType];
        diseaseDescription.text = CLocalisationManager.GetText(label);
    }

}
