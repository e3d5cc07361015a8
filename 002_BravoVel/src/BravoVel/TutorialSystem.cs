/*
 * Loads the tutorial module list from one of two XML files, chosen by game type, and stores the
 * global enabled flag and each module's completion in PlayerPrefs. Game code asks for module
 * progress through CheckModule, which checks the gating rules, evaluates a condition, and then
 * tells the registered ITutorial listeners and records the module as current. The static methods
 * all go through Instance. Most of them do nothing, or return false or an empty value, unless
 * TutorialState is 1. Awake must create the listener list before RegisterInterface can add to it,
 * and Initialize must load modules before lookups work. currentModuleName and
 * currentModuleSectionName hold the active module: OnModuleUpdate sets them, and disable, enable
 * and reset clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravoVel.Tutorial;
using UnityEngine;

namespace BravoVel
{
    public class TutorialSystem : MonoBehaviour
    {
        [SerializeField]
        private Camera[] uiCameras;

        /// <summary>
        /// Keyed by Module.Name. It stays null until Initialize loads the XML successfully.
        /// </summary>
        protected IDictionary<string, Module> modules;

        /// <summary>
        /// Listeners told when a module begins, is skipped, or when tutorial mode is left. Created
        /// in Awake; RegisterInterface ignores calls made while it is null.
        /// </summary>
        protected IList<ITutorial> tutorialInterfaces;

        /// <summary>
        /// An empty string means no module is active. IsModuleActive and DisableTutorial depend on
        /// that.
        /// </summary>
        protected string currentModuleName;
        protected string currentModuleSectionName;

        protected bool StandaloneTutorialMode { get; set; }

        /// <summary>
        /// PlayerPrefs key for TutorialState: -1 means no stored value yet, 0 means disabled and 1
        /// means enabled.
        /// </summary>
        protected static string tutorialActivePrefKey = "TutorialActive";

        public int TutorialState { get; protected set; }

        public static bool CureTutorialDisableTechRestrictions = false;
        public static bool CureTutorialFreeTechSelection = false;

        private static bool _cureTutorialBlockCancelTechDisable = true;
        /// <summary>
        /// The getter returns true only inside a Cure tutorial game. The setter stores the flag in
        /// any game.
        /// </summary>
        public static bool CureTutorialBlockCancelTechDisable
        {
            get => CGameManager.IsCureTutorialGame && _cureTutorialBlockCancelTechDisable;
            set => _cureTutorialBlockCancelTechDisable = value;
        }

        private static bool _cureTutorialModulesPauseSimulation = true;
        public static bool CureTutorialModulesPauseSimulation
        {
            // The && operators short-circuit, so the current screen is only looked up during a
            // Cure tutorial game. Pausing also needs the screen named HUDScreen_Cure.
            get => CGameManager.IsCureTutorialGame &&                 
                   CUIManager.instance.GetCurrentScreen().name == "HUDScreen_Cure" &&
                   _cureTutorialModulesPauseSimulation;
            set => _cureTutorialModulesPauseSimulation = value;
        }

        protected static bool isSuspended = false;

        public static TutorialSystem Instance;

        void Awake()
        {
            tutorialInterfaces = new List<ITutorial>();
        }

        protected virtual void Initialize()
        {
            // Cure games load the Cure XML and every other game loads the standard one.
            string xmlFilePath = CGameManager.IsCureGame ?
                "Data/Tutorials/CureTutorialXMLData.xml" :
                "Data/Tutorials/TutorialXMLData.xml";
            
            TextAsset tutorialXML = EncodedResources.Load(xmlFilePath);
            Tutorials tutorials = XMLManager.LoadXMLData<Tutorials>(tutorialXML.text);

            if (tutorials != null)
            {
                modules = new Dictionary<string, Module>();
                foreach (Module module in tutorials.modules)
                {
                    // Indexer assignment instead of Add, so a duplicate Name keeps the last module
                    // rather than throwing.
                    modules[module.Name] = module;
                }
                
                TutorialState = PlayerPrefs.GetInt(tutorialActivePrefKey, -1);
                foreach (KeyValuePair<string, Module> item in modules)
                {
                    item.Value.Complete = PlayerPrefs.GetInt(item.Value.Name, 0);
                }
            

                // Enable if all false
                if (TutorialState == -1)
                {
                    TutorialState = 1;
                    PlayerPrefs.SetInt(tutorialActivePrefKey, TutorialState);
                    foreach (KeyValuePair<string, Module> item in modules)
                    {
                        item.Value.Complete = 0;
                        PlayerPrefs.SetInt(item.Value.Name, item.Value.Complete);
                    }
                }
                else if (TutorialState == 0)
                {
                    // When disabled, only PlayerPrefs are set to 1 here. Complete in memory keeps
                    // the value read just above.
                    foreach (KeyValuePair<string, Module> item in modules)
                    {
                        PlayerPrefs.SetInt(item.Value.Name, 1);
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, Module> item in modules)
                    {
                        item.Value.Complete = PlayerPrefs.GetInt(item.Value.Name, 0);
                    }
                }
            }
            else
                Debug.LogError("Could not load XML:Data/Tutorials/ TutorialXMLData.xml");
            
            // Runs after the stored state is applied and overrides it, turning tutorials back on
            // and resetting every module. The null check covers the case where the XML failed to
            // load.
            if (StandaloneTutorialMode && modules != null) // we force tutorial on
            {
                TutorialState = 1;
                PlayerPrefs.SetInt(tutorialActivePrefKey, TutorialState);
                foreach (KeyValuePair<string, Module> item in modules)
                {
                    item.Value.Complete = 0;
                    PlayerPrefs.SetInt(item.Value.Name, item.Value.Complete);
                }
            }

            currentModuleName = string.Empty;
            currentModuleSectionName = string.Empty;
        }

        ////////////// OUTLINE FOR MODULE EVALUATION ///////////////
        /////////////     INTERNAL METHOD USAGE       //////////////
        //// CheckModule(() =>                                ////
        ////                                                  ////
        ////    ////////////////////////////////////////////   ////
        ////    /////  INPUT CONDITIONAL CHECK HERE  ///////   ////
        ////    ////////////////////////////////////////////   ////
        ////                                                  ////
        //// }, "Module_1");                                  ////
        ////                                                  ////
        ////   - Module_1: Refers to module inside            ////
        ////               tutorialsXMLData.xml               ////
        ////                                                  ////
        ////    <Module>                                      ////
        ////       <Name>Module_1<Name/>                      ////
        ////       <SectionName>Section_1<Name/>              ////
        ////    <Module/>                                     ////
        ///////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////
        public static void CheckModule(Func<bool> withCondition, string moduleName, bool updateSection = false)
        {
            // Checks are made in order: tutorials enabled, module found, not already complete,
            // same section as the current one. The condition is only invoked once all of them
            // pass. Example: with current section "Section_1", a module in "Section_2" is ignored
            // unless updateSection is true; in that case a true condition makes it current and
            // moves the section to "Section_2". CheckModule does not mark the module complete.
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 1)
                return;

            instance.modules.TryGetValue(moduleName, out Module module);

            if (module == null)
            {
                Debug.LogError("Could not find module :" + moduleName + " to evaluate condition");
                return;
            }

            // Completion is read again from PlayerPrefs, so a module marked complete elsewhere is
            // caught. The value in memory is the fallback when the key is absent.
            module.Complete = PlayerPrefs.GetInt(moduleName, module.Complete); // Update value from PlayerPrefs

            if (module.Complete == 1)
            {
                Debug.LogWarning("Tutorial :" + module.Name + " already complete");
                return;
            }

            if (!updateSection && module.SectionName != instance.currentModuleSectionName)
            {
                Debug.LogWarning("Current section name do not match checked module section name [" + moduleName + "] ignoring module check");
                return;
            }

            bool condition = withCondition.Invoke();
            if (condition)
            {
                // ToList iterates over a copy, so a listener can call RegisterInterface during the
                // callback without breaking the loop.
                foreach (ITutorial itt in instance.tutorialInterfaces.ToList())
                {
                    itt.OnTutorialBegin(module);
                }

                instance.OnModuleUpdate(module);

                if (CureTutorialModulesPauseSimulation) 
                    CGameManager.SetPaused(true, true);
            }
        }

        /// <summary>
        /// Turns tutorials off once no module has Complete 0. DisableTutorial itself does nothing
        /// unless the state is 1.
        /// </summary>
        public void Refresh()
        {
            if (!modules.Any(x => x.Value.Complete == 0))
            {
                DisableTutorial();
            }
        }

        public static void DisableTutorial()
        {
            // Only works from the enabled state. It sets the state to 0 and marks every module
            // complete in PlayerPrefs and in memory. If a module is current, listeners then get
            // OnTutorialModeExit for it; the module found may be null if its name is no longer a
            // key. The current names are cleared last.
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 1)
                return;
            instance.TutorialState = 0;
            PlayerPrefs.SetInt(tutorialActivePrefKey, instance.TutorialState);
            foreach (KeyValuePair<string, Module> item in instance.modules)
            {
                PlayerPrefs.SetInt(item.Value.Name, 1);
                item.Value.Complete = 1;
            }

            if (!string.IsNullOrEmpty(instance.currentModuleName))
            {
                instance.modules.TryGetValue(instance.currentModuleName, out Module module);
                foreach (ITutorial itt in instance.tutorialInterfaces.ToList())
                {
                    itt.OnTutorialModeExit(module);
                }
            }

            instance.currentModuleName = string.Empty;
            instance.currentModuleSectionName = string.Empty;
        }

        /// <summary>
        /// Enables Tutorials and resets player data
        /// </summary>
        public static void EnableTutorial()
        {
            // Only switches on from the disabled state (0). From 1 or -1 it does nothing.
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 0)
                return;
            instance.TutorialState = 1;
            PlayerPrefs.SetInt(tutorialActivePrefKey, instance.TutorialState);
            foreach (KeyValuePair<string, Module> item in instance.modules)
            {
                PlayerPrefs.SetInt(item.Value.Name, 0);
                item.Value.Complete = 0;
            }
            instance.currentModuleName = string.Empty;
            instance.currentModuleSectionName = string.Empty;
        }

        /// <summary>Forgets the current module; the game's tutorial system also rewinds and reloads.</summary>
        public virtual void ResetAndRewind() { currentModuleName = currentModuleSectionName = string.Empty; }

        protected virtual void OnModuleUpdate(Module module)
        {
            // The active module's names are recorded here. Later checks compare by string value,
            // so the copies compare equal to the module's own names.
            currentModuleName = string.Copy(module.Name);
            currentModuleSectionName = string.Copy(module.SectionName);
        }

        public static void RegisterInterface(ITutorial tutorialInterface)
        {
            TutorialSystem instance = Instance;
            // Duplicate registrations are ignored. Nothing is added if Instance is missing or
            // Awake has not run.
            if (instance != null && instance.tutorialInterfaces != null && !instance.tutorialInterfaces.Contains(tutorialInterface))
                instance.tutorialInterfaces.Add(tutorialInterface);
        }

        /// <param name="moduleName">Compares current module with module given as argument, returns "false" if instance is null or no module is active</param>
        public static bool IsModuleActive(string moduleName = "")
        {
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 1)
                return false;
            // With no argument, this asks whether any module is active. For example, with current
            // module "Module_1", IsModuleActive() and IsModuleActive("Module_1") return true and
            // IsModuleActive("Module_2") returns false.
            if (string.IsNullOrEmpty(moduleName))
            {
                if (!string.IsNullOrEmpty(instance.currentModuleName))
                {
                    return true;
                }
            }
            else if (instance.currentModuleName == moduleName)
            {
                return true;
            }

            return false;
        }

        /// <param name="moduleSectionName">Compares current module with a module with matching SectionName, returns "false" if instance is null or no module is active</param>
        public static bool IsModuleSectionActive(string moduleSectionName = "")
        {
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 1)
                return false;
            // Works the same way as IsModuleActive, but against the current section name.
            if (string.IsNullOrEmpty(moduleSectionName))
            {
                if (!string.IsNullOrEmpty(instance.currentModuleSectionName))
                {
                    return true;
                }
            }
            else if (instance.currentModuleSectionName == moduleSectionName)
            {
                return true;
            }
            return false;
        }

        public static bool IsModuleComplete(string moduleName)
        {
            // Reads PlayerPrefs directly, without Instance or TutorialState, so it also answers
            // while tutorials are disabled. Any nonzero value counts as complete, and a missing
            // key counts as not complete.
            int complete = PlayerPrefs.GetInt(moduleName, 0);
            if (complete == 0)
            {
                return false;
            }
            return true;
        }

        /// <param name="moduleSectionName">Returns true if all modules in a "ModuleSection" are completed</param>
        public static bool IsModuleSectionComplete(string moduleSectionName = "")
        {
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 1)
                return false;
            // Both branches use Complete in memory, not PlayerPrefs. An empty name checks every
            // module. A section name that matches no module gives an empty list, so it returns
            // true.
            if (string.IsNullOrEmpty(moduleSectionName))
            {
                foreach (KeyValuePair<string, Module> item in instance.modules)
                {
                    if (item.Value.Complete == 0)
                        return false;
                }
                return true;
            }
            else
            {
                List<Module> sectionModules = new List<Module>();
                foreach (KeyValuePair<string, Module> item in instance.modules)
                {
                    if (item.Value.SectionName == moduleSectionName)
                    {
                        sectionModules.Add(item.Value);
                    }
                }

                return !sectionModules.Exists(s => s.Complete == 0);
            }
        }

        /// <param name="moduleName">Marks module by name as complete, calling OnTutorialSkip() on listening ITutorial instances</param>
        public static void MarkModuleComplete(string moduleName)
        {
            // Does not check TutorialState. It searches by Name, stops at the first match, and
            // does nothing for an unknown name.
            TutorialSystem instance = Instance;
            if (instance == null || instance.modules == null)
                return;
            foreach (KeyValuePair<string, Module> item in instance.modules)
            {
                if (item.Value.Name == moduleName)
                {
                    item.Value.Complete = 1;
                    PlayerPrefs.SetInt(item.Value.Name, item.Value.Complete);
                    Debug.LogWarning("Module marked complete/skipped :" + moduleName);

                    foreach (ITutorial itt in instance.tutorialInterfaces.ToList())
                    {
                        itt.OnTutorialSkip(item.Value);
                    }
                    return;
                }
            }
        }

        public static Module GetModule(string moduleName)
        {
            TutorialSystem instance = Instance;
            if (instance == null)
                return null;
            // Keys come from module names, so at most one pair matches. With no match,
            // SingleOrDefault returns a default pair whose Value is null.
            return instance.modules.SingleOrDefault(x => x.Value.Name == moduleName).Value;
        }

        public static void SetLocalisedDictionary(string moduleName, Dictionary<string, string> localisedDictionary)
        {
            SetLocalisedDictionary(new string[] { moduleName }, localisedDictionary);
        }

        public static void SetLocalisedDictionary(string[] moduleNames, Dictionary<string, string> localisedDictionary)
        {
            // All modules are looked up first, and unknown names give null and are skipped. A
            // module with no dictionary stores the reference passed in, so modules set in the same
            // call share one dictionary object. Later calls overwrite existing keys.
            Module[] modules = new Module[moduleNames.Length];
            for (int i = 0; i < modules.Length; i++)
            {
                modules[i] = GetModule(moduleNames[i]);
            }

            foreach (Module module in modules)
            {
                if (module != null)
                {
                    if (module.LocalisedDictionary == null)
                    {
                        module.LocalisedDictionary = localisedDictionary;
                    }
                    else
                    {
                        foreach (KeyValuePair<string, string> item in localisedDictionary)
                        {
                            module.LocalisedDictionary[item.Key] = item.Value;
                        }
                    }
                }
            }
        }


        /// <returns>
        /// Returns the name of the currently active tutorial module.
        /// </returns>
        public static string GetActiveModuleName()
        {
            // Returns an empty string when tutorials are not enabled, even if a module name is
            // still stored.
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 1)
                return "";

            return instance.currentModuleName;
        }

        /// <returns>
        /// Returns the name of the last completed tutorial module.
        /// If tutorials are not enabled returns an empty string.
        /// </returns>
        public static string GetLastCompletedModule()
        {
            TutorialSystem instance = Instance;
            if (instance == null || instance.TutorialState != 1)
                return "";

            // Keeps the last key, in the dictionary's enumeration order, whose PlayerPrefs value
            // is nonzero. The result reflects that order, not the time a module was completed.
            string lastCompletedModuleName = "";
            foreach(KeyValuePair<string, Module> item in instance.modules)
            {
                if (PlayerPrefs.GetInt(item.Key, 0) != 0)
                {
                    lastCompletedModuleName = item.Key;
                }
            }

            return lastCompletedModuleName;
        }
    }
}
