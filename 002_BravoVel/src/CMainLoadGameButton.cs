/*
 * Save-slot row used in a load or save list. Rows are pooled in three static free lists chosen by
 * the isCure and isOutbreak flags, with isCure checked first. Create reuses the oldest pooled row
 * of the template's kind or instantiates the template. Recycle deactivates a row and puts it back
 * in its pool. SetSave fills the labels from save metadata, and clicks are passed on to the static
 * subScreen, which must be assigned before any click.
 */
using UnityEngine;
using System.Collections.Generic;

public class CMainLoadGameButton : MonoBehaviour 
{
	public bool isCure = false;
	public bool isOutbreak = false;

    public UILabel gameName;
    public UILabel diseaseType;
    public UILabel difficulty;
    public UILabel diseaseName;
    public UILabel saveDate;
    public UILabel saveTime;
    public UILabel gameType;
    public UILabel textDash1;
    public UILabel textDash2;
    public UILabel textDash3;

	public static CLoadSaveSubScreen subScreen;
	
    public ISaves.SaveMetaData save;

    public CControllerCursorAnchor cursorAnchor;

	protected UIButton uiButton;
	internal UIToggle toggle;

	/// <summary>
	/// The pools are static, so they outlive any one screen and are shared by every list that uses
	/// this class.
	/// </summary>
	private static List<CMainLoadGameButton> mBuffer = new List<CMainLoadGameButton>();
	private static List<CMainLoadGameButton> mBufferCure = new List<CMainLoadGameButton>();
	private static List<CMainLoadGameButton> mBufferOutbreak = new List<CMainLoadGameButton>();

	public static void Recycle (CMainLoadGameButton button)
	{
		if (button == null) return;

		button.gameObject.SetActive(false);

		if (button.isCure)
		{
			mBufferCure.Add(button);
		}
		else if (button.isOutbreak)
		{
			mBufferOutbreak.Add(button);
		}
		else
		{
			mBuffer.Add(button);
		}
	}

	public static CMainLoadGameButton Create (CMainLoadGameButton template)
	{
		CMainLoadGameButton button = null;
		// A null template falls through to the default branch, which returns a pooled default row
		// if one exists and null otherwise.
		if (template != null && template.isCure)
		{
			if (mBufferCure.Count > 0)
			{
				button = mBufferCure[0];
				mBufferCure.RemoveAt(0);
			}
			else if (template != null)
			{
				// The copy keeps the template's serialized flags, so Recycle later returns it to
				// this same pool.
				button = Object.Instantiate(template);
			}
		}
		else if (template != null && template.isOutbreak)
		{
			if (mBufferOutbreak.Count > 0)
			{
				button = mBufferOutbreak[0];
				mBufferOutbreak.RemoveAt(0);
			}
			else if (template != null)
			{
				button = Object.Instantiate(template);
			}
		}
		else
		{
			if (mBuffer.Count > 0)
			{
				button = mBuffer[0];
				mBuffer.RemoveAt(0);
			}
			else if (template != null)
			{
				button = Object.Instantiate(template);
			}
		}
		return button;
	}

	void Awake ()
	{
		// Requires a UIButton on the same object. The click handler is added only here, once per
		// instance, so a reused pooled row gets no extra handler.
		uiButton = GetComponent<UIButton>();
		toggle = GetComponent<UIToggle>();
		EventDelegate.Add(uiButton.onClick, OnClick);
	}

    public void SetSave(ISaves.SaveMetaData metaData)
    {
        save = metaData;

        // Null metadata stands for the empty new-save slot; the dashes are blanked as well, so no
        // separators show.
        if (save == null)
        {
            gameName.text = CLocalisationManager.GetText("FE_Options_New_Save", CLocalisationManager.ETextType.EAllText);
            diseaseType.text = "";
            difficulty.text = "";
            diseaseName.text = "";
            saveDate.text = "";
            saveTime.text = "";
            textDash1.text = "";
            textDash2.text = "";
            textDash3.text = "";
        }
        else
        {
            textDash1.text = "-";
            textDash2.text = "-";
            textDash3.text = "-";
            gameName.text = CLocalisationManager.GetText("Save", CLocalisationManager.ETextType.EAllText) + " " + save.saveSlot;
            // Cure saves take their name through scenario, then cure scenario type, then disease
            // type, then name key, and Disease X overrides that. Other saves use the GUI text when
            // it is valid and the disease type's name otherwise.
            if (save.diseaseType == Disease.EDiseaseType.CURE)
            {
                diseaseType.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(CGameManager.GetCureDiseaseType(CGameManager.GetCureScenarioType(save.scenario))), CLocalisationManager.ETextType.EAllText);
                if (save.isDiseaseX)
                {
                    diseaseType.text = CLocalisationManager.GetText("Disease X", CLocalisationManager.ETextType.EAllText);
                }
            }  
			else if(CUtils.IsValidScenarioText(save.diseaseTypeGui))
			{
				diseaseType.text = CLocalisationManager.GetText(save.diseaseTypeGui, CLocalisationManager.ETextType.EAllText);
			}
            else
            {
                diseaseType.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(save.diseaseType), CLocalisationManager.ETextType.EAllText);
            }
            // The difficulty is cast to uint to index DifficultyNames, so every difficulty value
            // must fall inside that array.
            difficulty.text = CLocalisationManager.GetText(CGameManager.DifficultyNames[(uint) save.difficulty], CLocalisationManager.ETextType.EAllText);
            diseaseName.text = save.diseaseName;
            saveDate.text = save.date.ToShortDateString();
            saveTime.text = save.date.ToShortTimeString();
        }
    }

	void OnClick ()
	{
		subScreen.OnSelectGameButtonClicked(this);
	}
}
