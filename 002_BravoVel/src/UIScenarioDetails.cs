/*
 * Fills the modding-center scenario detail panel. Initialize must run first: it creates the lists
 * that track spawned tag labels and wires the two tab buttons. Two SetScenarioDetails overloads
 * take either plain strings with a tag list or a CustomScenarioMetadata. Both destroy previously
 * spawned tag labels, instantiate tagLabelPrefab under per-group sub-tables, and chain
 * onReposition callbacks so each table lays out after the one before it and the main table goes
 * last. SetState swaps between a refreshing view and the description tab, while SetVote and
 * SetSubscribed mirror the workshop state.
 */
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// UI Script for the Scenario Details Screen (Modding Center > Scenario Details)
/// </summary>
public class UIScenarioDetails : MonoBehaviour 
{
    public UILabel scenarioNameTitleLabel;
    public UILabel authorNameLabel;
    public UILabel versionNumberLabel;
    public UILabel dateLabel;
    public UISprite scenarioIconSprite;
    public UITexture scenarioIconTexture;
    public UITable settingsTable;
    public UILabel scenarioDescriptionLabel;

    public GameObject settingsListPanel;
    
    public UIToggle rateDownToggle;
    public UIToggle rateUpToggle;
    
    public UIDraggablePanel scrollPanel;
    
    public List<GameObject> disabledObjects;
    public List<GameObject> enabledObjects;

    public ulong publishID;
    public bool isSubscribed;

    /// <summary>
    /// Set by SetAuthorName and by the string overload of SetScenarioDetails; the metadata overload
    /// does not update scenarioTitle.
    /// </summary>
    internal string authorName;
    internal string scenarioTitle;

    [Header("Description and Tag tabs")]
    public GameObject tabDescriptionGameObject;
    public GameObject tagTabGameObject;

    public UITable tagMainTable;
    public UITable languageTagsSubTable;
    public UITable categoryTagsSubTable;
    public UITable otherSubTable;

    public GameObject tagLabelPrefab;

    public UIButton showDescriptionTabButton;
    public UIButton showTagsTabButton;

    /// <summary>
    /// Labels spawned for each tag group, kept so that the next SetScenarioDetails call can destroy
    /// them. These lists are null until Initialize runs, so passing tags before that throws.
    /// </summary>
    private List<GameObject> categoryTagObjects;
    private List<GameObject> languageTagObjects;
    private List<GameObject> otherTagObjects;

    /// <summary>
    /// Function to call at start up; loads up tag lists
    /// </summary>
    public void Initialize()
    {
        categoryTagObjects = new List<GameObject>();
        languageTagObjects = new List<GameObject>();
        otherTagObjects = new List<GameObject>();
        
        // Both tabs start hidden until SetState(false) or one of the tab buttons shows one.
        tagTabGameObject.SetActive(false);
        tabDescriptionGameObject.SetActive(false);

        // EventDelegate.Set replaces the existing onClick list instead of appending to it, so
        // calling Initialize again does not stack handlers.
        EventDelegate.Set(showDescriptionTabButton.onClick, OnDescriptionTabButtonClick);
        EventDelegate.Set(showTagsTabButton.onClick, OnTagsTabButtonClick);
    }
    
    /// <summary>
    /// Function to set vote status as indicated by the Steam Workshop
    /// </summary>
    /// <param name="vote"></param>
    public void SetVote(int vote)
    {
        // The sign of vote chooses the state: 1 turns up on and down off, -1 does the reverse, and
        // 0 clears both.
        if (vote > 0) 
        {
            rateUpToggle.Set(true);
            rateDownToggle.Set(false);
            return;
        }
        if (vote < 0)
        {
            rateDownToggle.Set(true);
            rateUpToggle.Set(false);
            return;
        }

        rateUpToggle.Set(false);
        rateDownToggle.Set(false);
    }

    /// <summary>
    /// Function to set subscribed status of the selected mod
    /// </summary>
    /// <param name="subscribed"></param>
    public void SetSubscribed(bool subscribed)
    {
        isSubscribed = subscribed;
    }
    
    /// <summary>
    /// Function to set the state of the UI
    /// </summary>
    /// <param name="refreshing"></param>
    public void SetState(bool refreshing = true) 
    {
        // With refreshing true, enabledObjects are shown, disabledObjects are hidden and both tabs
        // close. With false, this reverses and the description tab opens.
        foreach (GameObject go in disabledObjects)
        {
            go.SetActive(!refreshing);
        }
        foreach (GameObject go1 in enabledObjects)
        {
            go1.SetActive(refreshing);
        }

        if (refreshing)
        {
            tagTabGameObject.SetActive(false);
            tabDescriptionGameObject.SetActive(false);
        }
        else
        {
            tabDescriptionGameObject.SetActive(true);
            tagTabGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Function that sets the Author name based on Steam or current user
    /// </summary>
    /// <param name="authorName">steam name of author</param>
    public void SetAuthorName(string authorName)
    {
        this.authorName = authorName;
        authorNameLabel.text = authorName;
    }

    /// <summary>
    /// Function that sets the scenario details for Unity Web Request and Local mod
    /// </summary>
    /// <param name="scenarioName">scenario title</param>
    /// <param name="scenarioDetails">scenario description</param>
    /// <param name="versionNumber">version number</param>
    /// <param name="date">date and time</param>
    /// <param name="scenarioIcon">scenario icon</param>
    /// <param name="isLocal">whether this mod is local or not</param>
    /// <param name="tags">mod tags as returned by the Steam Workshop</param>
    public void SetScenarioDetails(string scenarioName, string scenarioDetails, string versionNumber, string date, Texture scenarioIcon, bool isLocal, bool isElvotix, IList<string> tags = null)
    {
        scenarioTitle = scenarioName;
        scenarioNameTitleLabel.text = scenarioName;
        scenarioDescriptionLabel.text = scenarioDetails;
        // Scrolls the description back to the top for each newly shown scenario.
        scrollPanel.verticalScrollBar.value = 0;

        // This overload hides the version, date and fallback sprite, leaving the texture to show
        // the icon.
        versionNumberLabel.gameObject.SetActive(false);
        dateLabel.gameObject.SetActive(false);
        scenarioIconSprite.gameObject.SetActive(false);

        //Fix to make icon work with shaders
        scenarioIconTexture.mainTexture = scenarioIcon;

        // The vote toggles are hidden for local mods and whenever isElvotix is set.
        rateUpToggle.gameObject.SetActive(!isLocal && !isElvotix);
        rateDownToggle.gameObject.SetActive(!isLocal && !isElvotix);

        if (tags != null)
        {
            // A tag counts as a category if it appears in CSCategoryTags.categoryTags, and as a
            // language if it matches a name from GetLanguages; both checks ignore case under the
            // current culture. A tag matching both lists is labelled in both groups.
            List<string> languageTags = CLocalisationManager.GetLanguages().ToList();
            List<string> categories = tags.Where(t => CSCategoryTags.categoryTags.Contains(t, StringComparer.CurrentCultureIgnoreCase)).ToList();
            List<string> languages = tags.Where(t => languageTags.Contains(t, StringComparer.CurrentCultureIgnoreCase)).ToList();
            List<string> combinedTags = new List<string>();
            combinedTags.AddRange(categories);
            combinedTags.AddRange(languages);
            // Except compares exact strings and drops duplicates, so a tag listed twice that is in
            // neither list still yields one label under others.
            List<string> others = tags.Except(combinedTags).ToList();

            // Empty tags are stripped only after classification, so no blank labels get spawned.
            languages.RemoveAll(s => string.IsNullOrEmpty(s));
            others.RemoveAll(s => string.IsNullOrEmpty(s));
            categories.RemoveAll(s => string.IsNullOrEmpty(s));


            // Cleanup
            foreach (var go in categoryTagObjects)
            {
                // DestroyImmediate removes the old labels at once, so the reposition requested
                // below does not lay them out alongside the new ones.
                DestroyImmediate(go);
            }
            foreach (var go in languageTagObjects)
            {
                DestroyImmediate(go);
            }
            foreach (var go in otherTagObjects)
            {
                DestroyImmediate(go);
            }


            categoryTagObjects.Clear();
            languageTagObjects.Clear();
            otherTagObjects.Clear();


            foreach (string tag in categories)
            {
                GameObject instance = GameObject.Instantiate(tagLabelPrefab);
                // Assigning transform.parent keeps the world scale, so localScale is reset to one
                // to match the table's own scale.
                instance.transform.parent = categoryTagsSubTable.transform;
                instance.transform.localScale = Vector3.one;
                categoryTagObjects.Add(instance);
                
                instance.GetComponent<UILabel>().SetText(tag);
            }
            foreach (string tag in languages)
            {
                GameObject instance = GameObject.Instantiate(tagLabelPrefab);
                instance.transform.parent = languageTagsSubTable.transform;
                instance.transform.localScale = Vector3.one;
                languageTagObjects.Add(instance);
                
                instance.GetComponent<UILabel>().SetText(tag);
            }
            foreach (string tag in others)
            {
                GameObject instance = GameObject.Instantiate(tagLabelPrefab);
                instance.transform.parent = otherSubTable.transform;
                instance.transform.localScale = Vector3.one;
                otherTagObjects.Add(instance);

                instance.GetComponent<UILabel>().SetText(tag);
            }
        }

        // The category table lays out now. Its callback triggers the language table, which
        // triggers the other-tags table, which finally repositions tagMainTable so it measures
        // sub-tables that are already sized. This runs even when tags is null, and each call
        // overwrites the callbacks set by earlier calls.
        categoryTagsSubTable.repositionNow = true;
        categoryTagsSubTable.onReposition = () => {
            languageTagsSubTable.repositionNow = true;
        };
        languageTagsSubTable.onReposition = () => {
            otherSubTable.repositionNow = true;
        };
        otherSubTable.onReposition =  () => {
            tagMainTable.repositionNow = true;
        };
    }

    /// <summary>
    /// Function that sets the scenario details for a custom scenario
    /// </summary>
    /// <param name="scenario">metadata of custom scenario</param>
    /// <param name="scenarioIcon">preview scenario icon</param>
    public void SetScenarioDetails(CustomScenarioMetadata scenario, Texture scenarioIcon)
    {
        // Unlike the string overload, this one leaves the vote toggles, version label visibility
        // and scenarioTitle untouched.
        scenarioNameTitleLabel.text = scenario.Title;
        scenarioDescriptionLabel.text = scenario.Description;
        scrollPanel.verticalScrollBar.value = 0;

        dateLabel.text = scenario.DateUpdated.ToString("yyyy-MM-dd HH:mm");

        // A null icon shows the fallback sprite and hides the texture; otherwise the texture is
        // shown instead.
        if (scenarioIcon == null)
        {
            scenarioIconSprite.gameObject.SetActive(true);
            scenarioIconTexture.gameObject.SetActive(false);
        }
        else
        {
            scenarioIconSprite.gameObject.SetActive(false);
            scenarioIconTexture.gameObject.SetActive(true);
            scenarioIconTexture.material.mainTexture = scenarioIcon;
        }

        if (scenario.Tags != null)
        {
            List<string> localisationlangs = new List<string>(CLocalisationManager.GetLanguages());
            List<int> categoryTagIndexes = new List<int>();

            foreach (string scenariotag in scenario.Tags)
            {
                // Category tags are matched by exact, case-sensitive IndexOf. The index is later
                // used to read CategoryTagStrings, so that list must stay aligned with
                // CategoryTags.
                int index = CustomScenarioMetadata.CategoryTags.IndexOf(scenariotag);
                if (index != -1)
                {
                    categoryTagIndexes.Add(index);
                }
            }

            List<string> languages = new List<string>();
            foreach (string curtag in scenario.Tags)
            {
                // Language tags match case-insensitively, but the localisation manager's own
                // spelling is stored and later passed to GetLanguageNameLocalised.
                string slang = localisationlangs.Find( (string L) => L.Equals(curtag, StringComparison.InvariantCultureIgnoreCase) );
                if (slang != null)
                {
                    languages.Add(slang);
                }
            }

            // Cleanup
            foreach (var go in categoryTagObjects)
            {
                DestroyImmediate(go);
            }
            foreach (var go in languageTagObjects)
            {
                DestroyImmediate(go);
            }

            categoryTagObjects.Clear();
            languageTagObjects.Clear();

            foreach (int cat in categoryTagIndexes)
            {
                GameObject instance = GameObject.Instantiate(tagLabelPrefab);
                instance.transform.parent = categoryTagsSubTable.transform;
                instance.transform.localScale = Vector3.one;
                categoryTagObjects.Add(instance);
                instance.GetComponent<UILabel>().SetText(CLocalisationManager.GetText(CustomScenarioMetadata.CategoryTagStrings[cat]));
            }
            foreach (string lang in languages)
            {
                GameObject instance = GameObject.Instantiate(tagLabelPrefab);
                instance.transform.parent = languageTagsSubTable.transform;
                instance.transform.localScale = Vector3.one;
                languageTagObjects.Add(instance);
                instance.GetComponent<UILabel>().SetText(CLocalisationManager.GetLanguageNameLocalised(lang));
            }
        }

        // A shorter chain: languages, then the main table. It also replaces the
        // languageTagsSubTable callback installed by the string overload.
        categoryTagsSubTable.repositionNow = true;
        categoryTagsSubTable.onReposition = () => {
            languageTagsSubTable.repositionNow = true;
        };
        languageTagsSubTable.onReposition =  () => {
            tagMainTable.repositionNow = true;
        };
    }

    #region tabbutton related functions

    /// <summary>
    /// Registered in Initialize; each tab handler shows its own tab and hides the other one.
    /// </summary>
    private void OnDescriptionTabButtonClick()
    {

        tagTabGameObject.SetActive(false);
        tabDescriptionGameObject.SetActive(true);
    }

    private void OnTagsTabButtonClick()
    {
        tagTabGameObject.SetActive(true);
        tabDescriptionGameObject.SetActive(false);
    }
    #endregion
}
