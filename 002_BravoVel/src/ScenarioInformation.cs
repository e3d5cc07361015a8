using UnityEngine;

/// <summary>
/// The description of a scenario, read from its scenario.txt ("Scenario Information:" section, see
/// ScenarioDataExporter). Every value is kept as text; "0" or an empty value means unset.
/// </summary>
public class ScenarioInformation
{
    /// <summary>Scenario id: the official folder name, or the published id of a custom one.</summary>
    public string id;

    /// <summary>Where the scenario's files are: a resource folder for official scenarios.</summary>
    public string filePath;

    public string scenTitle;
    public string scenDescription;
    public string scenIcon;
    public string scenCreatedDate;
    public string scenEditedDate;
    public string scenStartDate;
    public string scenName;
    public string scenPlagueType;
    public string scenDifficulty;
    public string scenGenes;

    public string scenNexus;
    public string scenNexusPopInfected;
    public string scenNexusPopDead;
    public string scenNexusPopZombie;
    public string scenAutoLoad;

    public string scenInitPopup1Title;
    public string scenInitPopup1Text;
    public string scenInitPopup2Title;
    public string scenInitPopup2Text;
    public string scenInitPopup2Image;

    public string scenEndMessageImage;
    public string scenEndMessageTitle;
    public string scenEndMessageText;
    public string scenEndGameTagline;
    public string scenEndGameScreenTitlePc;

    /// <summary>"More information" link of the scenario and its button caption.</summary>
    public string scenLink;
    public string scenLinkTitle;

    /// <summary>Icon uploaded with a custom scenario, shown instead of scenIcon.</summary>
    public Texture2D customScenIcon;
}
