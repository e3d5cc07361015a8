/*
 * Drives one disease entry in a selection list. SetDisease fills in the localised name, the icon
 * and the locked message. SetScore turns a star count into filled or empty hazard icons, and
 * SetSelected and SetLocked switch which child objects show. OnEnable re-reads the two localised
 * texts each time the object is enabled, but only after SetDisease has run once.
 */
using UnityEngine;

public class CMainDiseaseSelectButton : MonoBehaviour 
{
    public UILabel diseaseName;
	public UISprite diseaseSprite;
	public UISprite selectedSprite;
	public UISprite lockSprite;
	public UIButton uiButton;
    public UILabel unlockText;
    public GameObject rankingsParent;
	public UISprite[] scoreSprites;

	public Disease.EDiseaseType diseaseType;

	public long score;
	public int stars;
	public bool locked;

    public CControllerCursorAnchor cursorAnchor;

    /// <summary>
    /// Stays false until SetDisease has set diseaseType, so OnEnable writes no text before then.
    /// </summary>
    private bool hasInitialised = false;

    void OnEnable()
    {
        if(hasInitialised)
        {
            diseaseName.text = CGameManager.GetDiseaseNameLoc(diseaseType);
            unlockText.text = CLocalisationManager.GetText("FE_Speedrun_Locked_Message", CLocalisationManager.ETextType.EAllText).Replace("%s", CGameManager.GetDiseaseNameLoc(diseaseType));
        }
    }

	public void SetDisease(Disease.EDiseaseType type)
	{
		hasInitialised = true;

        diseaseType = type;
        diseaseName.text = CGameManager.GetDiseaseNameLoc(type);
		string spriteName = type.ToString();
		// The sprite name is the enum name with only its first letter in upper case, so a value
		// named ABC would give Abc; an empty name would make Substring throw.
		spriteName = spriteName.Substring (0, 1).ToUpper() + spriteName.Substring (1).ToLower();
		diseaseSprite.spriteName = spriteName;

        unlockText.text = CLocalisationManager.GetText("FE_Speedrun_Locked_Message", CLocalisationManager.ETextType.EAllText).Replace("%s", CGameManager.GetDiseaseNameLoc(type));
	}

	public void SetScore(long sc, int st)
	{
		score = sc;
		stars = st;
		for(int i = 0; i < scoreSprites.Length; ++i)
		{
			// Icon i is full when i is below stars, so three sprites with stars 2 give Full, Full,
			// Empty; a star count above the sprite count fills them all.
			scoreSprites[i].spriteName = "Bio_Hazard_Small_" + ( i < stars ? "Full" : "Empty" );
		}
	}

	public void SetSelected(bool b)
	{
        NGUITools.SetActive(selectedSprite.gameObject, b);
	}

	public void SetLocked(bool b)
	{
		locked = b;

        NGUITools.SetActive(diseaseSprite.gameObject, !b);
        NGUITools.SetActive(lockSprite.gameObject, b);
        NGUITools.SetActive(unlockText.gameObject, b);
        NGUITools.SetActive(rankingsParent, !b);
	}
}
