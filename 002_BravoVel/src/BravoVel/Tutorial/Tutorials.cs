/*
 * Defines the data types that the tutorial XML is read into, and the overlay that shows one
 * tutorial popup. Tutorials is the root; it holds a list of Module, each Module holds Popups, and
 * each Popup holds Buttons. Complete and LocalisedDictionary are not read from XML: TutorialSystem
 * fills them at runtime from PlayerPrefs and from SetLocalisedDictionary. On the overlay, the
 * setters fill the labels and RegisterClickCallbacks wires the OK action. Update then swaps the OK
 * button for a controller close glyph every frame, and okButtonWanted records which OK state to
 * restore when no glyph is shown.
 */
using BravoVel.Tutorial;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using BravoVel;

#region Tutorial
namespace BravoVel.Tutorial
{
    /// <summary>
    /// Because the list has XmlElement and no wrapper, each repeated "Module" child of the root
    /// becomes one list entry.
    /// </summary>
    [XmlRoot("Tutorials")]
    public class Tutorials
    {
        [XmlElement("Module")]
        public List<Module> modules;
    }
}

namespace BravoVel.Tutorial
{
    /// <summary>
    /// One tutorial step. TutorialSystem keys its dictionary by Name, so a later module with the
    /// same Name replaces an earlier one.
    /// </summary>
    public class Module
    {
        [XmlElement("SectionName")]
        public string SectionName { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("ModuleOrder")]
        public ModuleOrder Order { get; set; }

        [XmlElement("Link")]
        public LinkType LinkType { get; set; }

        [XmlElement("ModuleType")]
        public ModuleType Type { get; set; }

        [XmlElement("Popup")]
        public List<Popup> Popup { get; set; }

        /// <summary>
        /// It is nullable, so a module with no Achievement element keeps null here.
        /// </summary>
        [XmlElement("Achievement")]
        public EAchievement? Achievement { get; set; }

        /// <summary>
        /// Completion flag kept at runtime: 0 means not done and 1 means done. TutorialSystem reads
        /// and writes it under a PlayerPrefs key equal to Name.
        /// </summary>
        [XmlIgnore]
        public int Complete { get; set; }

        /// <summary>
        /// Set through TutorialSystem.SetLocalisedDictionary, which either stores the given
        /// dictionary or merges its entries into the existing one.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> LocalisedDictionary { get; set; }
    }
}
#endregion

#region Tutorial Popup
namespace BravoVel.Tutorial
{
    /// <summary>
    /// Shows the title, message, optional highlight and OK button of one tutorial popup. Back and
    /// exit input are routed to the same OK action.
    /// </summary>
    public class TutorialPopupOverlay : CGameOverlay
    {
        // Popup setup
        [SerializeField] private PopupType popupType;
        [SerializeField] private UILabel popupTitle;
        [SerializeField] private UILabel popupMessage;
        [SerializeField] private TweenAlpha popupHighlight;

        // Buttons
        [SerializeField] private UIButton okButton;
        [SerializeField] private UILabel okButtonTitle;        

        //Major
        [SerializeField] private UISprite majorPopupSprite;

        public UIStretch frameStretch;
        public int standardFramePadding = -60;
        public int controllerFramePadding;

        // States
        public ButtonType ButtonType { get; set; }
        public bool hasButton => okButton.gameObject.activeSelf;
        /// <summary>
        /// Holds the state last asked for by SetButtonState, so Update can show the OK button again
        /// after a controller glyph has hidden it.
        /// </summary>
        private bool okButtonWanted = true;

        //Controller
        public GameObject glyphsGameObject;
        public GameObject glyph1GameObject;
        public GameObject glyph2GameObject;
        public UISprite glyph1Tex;
        public UISprite glyph2Tex;

        public GameObject controllerClose;
        public UISprite controllerGlyph;

        /// <summary>
        /// Set to the overlay whose OK callback ran most recently, and cleared in Initialise. The
        /// warning messages print it.
        /// </summary>
        public static TutorialPopupOverlay Current;

        /// <summary>
        /// Hides the highlight on every popup type except Cure, runs the base setup, and then sends
        /// both back and exit input to DoClickAction.
        /// </summary>
        public override void Initialise()
        {
            Current = null;
            if (popupType != PopupType.Cure)
                popupHighlight.gameObject.SetActive(false);

            base.Initialise();
            CActionManager.instance.AddListener("INPUT_GOBACK", DoClickAction, gameObject, 1);
            CActionManager.instance.AddListener("INPUT_EXIT", DoClickAction, gameObject, 10);
        }

        /// <summary>
        /// Hides the highlight again each time the overlay is enabled, so a highlight started
        /// earlier with PlayHighlight does not carry over.
        /// </summary>
        private void OnEnable()
        {
            if (popupType != PopupType.Cure)
                popupHighlight.gameObject.SetActive(false);
        }

        public void Update()
        {
            // Overlays without the controller widgets skip all of this, and Update then never
            // changes their OK button.
            if (controllerClose == null || controllerGlyph == null) return;

            var steamControllerManager = CSteamControllerManager.instance;
            if (steamControllerManager.controllerActive)
            {
                List<string> controllerGlyphNames;
                // main_back_deselect is tried before menu_back. A count above zero means a glyph
                // exists, and only the first name is used. The early return stops the OK button
                // from being shown again below.
                if (steamControllerManager.GetGlyphNames(ESteamControllerDigitalAction.main_back_deselect, out controllerGlyphNames, true) > 0)
                {
                    controllerGlyph.spriteName = controllerGlyphNames[0];
                    okButton.gameObject.SetActive(false);
                    controllerClose.SetActive(true);
                    return;
                }
                else if (steamControllerManager.GetGlyphNames(ESteamControllerDigitalAction.menu_back, out controllerGlyphNames, true) > 0)
                {
                    controllerGlyph.spriteName = controllerGlyphNames[0];
                    okButton.gameObject.SetActive(false);
                    controllerClose.SetActive(true);
                    return;
                }
            }
            
            // Runs every frame when no glyph was found, so the OK button is restored here to the
            // state last chosen by SetButtonState.
            controllerClose.SetActive(false);
            okButton.gameObject.SetActive(okButtonWanted);
        }


        #region Widget Setters

        /// <summary>
        /// The wanted state is stored even when okButton is null, so Update will use it.
        /// </summary>
        public void SetButtonState(bool state)
        {
            okButtonWanted = state;
            if (okButton != null)
                okButton.gameObject.SetActive(state);
            else
                Debug.LogWarning("Trying to set button state when not available for" + Current);
        }

        public void SetTitle(string titleText)
        {
            if (popupTitle != null)
                popupTitle.text = titleText;
            else
                Debug.LogWarning("Trying to set title when not available for" + Current);
        }

        public void SetMessage(string messageText)
        {
            // Accessibility is told about the message before the label is checked, so it hears it
            // even when the label is missing.
            Accessibility.AccessibilityMgr.OnTutorialPopupShown(this, messageText);

            if (popupMessage != null)
                popupMessage.text = messageText;
            else
                Debug.LogWarning("Trying to set text when not available for" + Current);
        }
        public void PlayHighlight()
        {
            if (popupHighlight != null)
            {
                popupHighlight.gameObject.SetActive(true);
                // Resetting before PlayForward restarts the alpha tween from the beginning on each
                // call.
                popupHighlight.Reset();
                popupHighlight.PlayForward();
            }
            else
                Debug.LogWarning("Trying to play highlight when not available for" + Current);
        }

        public void SetButtonTitle(string buttonText)
        {
            if (okButtonTitle != null)
                okButtonTitle.text = buttonText;
            else
                Debug.LogWarning("Trying to set button title when not available for" + Current);
        }

        #endregion

        #region Widget Callbacks

        private void DoClickAction(CActionManager.ActionType action)
        {
            if (action == CActionManager.ActionType.SYSTEM_PRESS)
            {
                // Back or exit input dismisses the popup only while a dismiss control is visible
                // in the hierarchy, either the OK button or the controller close glyph.
                if ((okButton != null && okButton.gameObject.activeInHierarchy) ||
                    (controllerClose != null && controllerClose.activeInHierarchy))
                {
                    DoClick();
                    return;
                }
            }
        }

        /// <summary>
        /// Runs every delegate on okButton.onClick, the same path as clicking OK. After
        /// RegisterClickCallbacks, that list holds the wrapper set up there.
        /// </summary>
        public void DoClick()
        {
            Accessibility.AccessibilityMgr.OnTutorialPopupDismissed(this);
            foreach (EventDelegate clickOk in okButton.onClick)
                clickOk.Execute();
        }

        public void RegisterClickCallbacks(EventDelegate.Callback okButtonCallback)
        {
            // The wrapper sets Current before the game callback runs, so the callback can see
            // which overlay was dismissed. Afterwards it clears ButtonType to Invalid and hides
            // the highlight on non-Cure popups.
            EventDelegate.Callback toolTutorialPopup_OKCallback = delegate ()
            {
                Current = this;
                okButtonCallback();
                ButtonType = ButtonType.Invalid;
                if (popupType != PopupType.Cure) popupHighlight.gameObject.SetActive(false); 
                return;
            };

            // EventDelegate.Set replaces any handlers already on onClick, so only the most
            // recently registered callback stays.
            EventDelegate.Set(okButton.onClick, toolTutorialPopup_OKCallback);
        }

        #endregion

        #region Cure Specific
        // Cure specific
        public void SetMajorPopupImage(string spriteName)
        {
            // Only Major popups use this sprite; on other popup types the call does nothing.
            if (popupType == PopupType.Major)
            {
                majorPopupSprite.spriteName = spriteName;
                majorPopupSprite.GetAtlasSprite();
            }
        }

        #endregion
    }

    #region XML TutData
    public class Button
    {
        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("ButtonType")]
        public ButtonType ButtonType { get; set; }
    }

    /// <summary>
    /// One popup entry of a module. The four controller digital actions and the analog action are
    /// kept as raw strings, and DismissTimeout is 0 when its element is absent.
    /// </summary>
    public class Popup
    {
        [XmlElement("PopupType")]
        public PopupType PopupType { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("SCDescription")]
        public string SCDescription { get; set; }

        [XmlElement("ControllerDigitalAction1")]
        public string ControllerDigitalAction1 { get; set; }

        [XmlElement("ControllerDigitalAction2")]
        public string ControllerDigitalAction2 { get; set; }

        [XmlElement("ControllerDigitalAction3")]
        public string ControllerDigitalAction3 { get; set; }

        [XmlElement("ControllerDigitalAction4")]
        public string ControllerDigitalAction4 { get; set; }

        [XmlElement("ControllerAnalogAction")]
        public string ControllerAnalogAction { get; set; }

        [XmlElement("Title")]
        public string Title { get; set; }

        [XmlElement("Button")]
        public List<Button> Buttons { get; set; }

        [XmlElement("DismissTimeout")]
        public int DismissTimeout { get; set; }


    }
    #endregion
}
#endregion
