using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Threading;

/*!
 * \brief Handles internationalisation
 *
 * Used to provide localisation for various text items within the game.
 * Localisation is loaded from text files. Languages are registered in
 * CLocalisationManager::Initialise.
 *
 * Other languages can be added also via the method CLocalisationManager::AddLanguage
 * \class CLocalisationManager
 */
public static class CLocalisationManager
{
    // Event handler/delegate for when the language in use changes
    public delegate void LanguageChangeEvent(string language, string code);
    public static event        LanguageChangeEvent       languageChangeEvent;
	/*!
		Runs a test in the editor to ensure that all the language files load correctly
	*/
	public static void TestLocalisation()
	{
		if (Application.isPlaying)
		{
			Debug.LogError("Cannot run this test whilst application is playing.");
			return;
		}

		// The loaded tables and the subscribers are reset so that every language is loaded fresh
		// from its file in the editor.
		mpLocalisedTexts.Clear();
		languageChangeEvent = null;
		EncodedResources.instance = GameObject.FindObjectOfType<EncodedResources>();

		Initialise();
        foreach(var lang in mpLanguageCodes)
		{
			Debug.Log("***** TEST IMPORT: " + lang.Key);
			// Setting ActiveLanguage loads the file, and the parser logs any errors it finds.
			ActiveLanguage = lang.Key;
			Debug.Log("***** IMPORT COMPLETE: " + lang.Key);
		}
		
		EncodedResources.instance = null;
	}
	
	private const string        FALLBACK_LANGUAGE = "English";

	// Culture of the system before it was switched to the invariant culture
	public static CultureInfo systemCulture;

	// Promo localisations structure
	static private Dictionary<string, Dictionary<string, string>> promo = new Dictionary<string, Dictionary<string, string>>();

	// Main translations dictionary
	static Dictionary<string, Dictionary<string, string>>
		mpLocalisedTexts = new Dictionary<string, Dictionary<string, string>>();

	// Dictionary of translations for custom strings provided for the current selected language.
	// Only ever contains zero or one entries basically.
	static private Dictionary<string, Dictionary<string, string>> customLocalisationText
		= new Dictionary<string, Dictionary<string, string>>();
	// Custom strings for the current language
	static private Dictionary<string, string> customCurrentText = new Dictionary<string, string>();
	// As it says.
	static private string customDefaultLanguage = null;

	// Dictionary used to specify the current language in use
	static private Dictionary<string, string>
		mpCurrentLanguage;

	// Name of the current language in use
	static private string mCurrentLanguage = "";

	// Set once a language has been successfully activated
	static private bool mbHasInitialised = false;

	// Dictionary of language name -> language code, used to define all languages that will be imported.
	static private Dictionary<string, string>
		mpLanguageCodes;

    // Dictionary of language name -> localised language name only.
	static private Dictionary<string, string>
		localisatedLanguageNames;
    // Dictionary of key -> text for when loading a disease with custom localization. Raw strings rather
    // than desanitised.
	static private Dictionary<string, string>
        diseaseLocalisationText;
	
	
	// Text used to identify scenario we are playing
	static private Dictionary<string, string>
		customScenarioLanguage;
	static private string
		customLocalisedScenario = null;

	// Add this to any disease-specific key that needs to update when the language changes
	public static int ActiveLocalisationIteration = 0;

    public static string CustomLocalisedScenario { 
			get
			{
				return customLocalisedScenario;
			}
		}

    public static void Initialise()
	{

        // The system culture is kept before switching the thread to invariant, so number
        // formatting and parsing stay the same whatever the player's locale is.
        systemCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
    
		mpLanguageCodes = new Dictionary<string, string>();
		localisatedLanguageNames = new Dictionary<string, string>();
		customScenarioLanguage = new Dictionary<string, string>();
		// Registration order is the language ID order used by GetLanguageID and GetLanguageName.
		// The first entry is also the default for unknown names in ActiveLanguage, so English must
		// stay first.
		AddLanguage(CLocalisationManager.FALLBACK_LANGUAGE, CLocalisationManager.FALLBACK_LANGUAGE, "en");
		AddLanguage("French",	"Français",	"fr");
		AddLanguage("German",	"Deutsch",	"de");
		AddLanguage("Russian",	"Русский",	"ru");
		AddLanguage("Spanish",	"Español",	"es");
		AddLanguage("Italian",	"Italiano",	"it");
		// The name "Portuges" does not match "Portuguese" returned by SteamLanguageConversion and
		// AppLanguageConversion.
		AddLanguage("Portuges",	"Português","pt");
		AddLanguage("Chinese Simplified", "简体中文", "zh-Hans");
		AddLanguage("Chinese Traditional", "繁體中文", "zh-Hant");
		AddLanguage("Japanese", "日本の", "ja");
		AddLanguage("Norwegian", "Norsk", "nb");
		AddLanguage("Polish", "Polski", "pl");
		AddLanguage("Turkish", "Türkçe", "tr");
		AddLanguage("Korean", "한국어", "ko");

		// Load in promo data 
        TextAsset promoFile = EncodedResources.Load("Data/Languages/promo.txt");
		// Without promo.txt every GetPromoData call returns "". Languages are registered before
		// this point either way.
		if (promoFile == null)
		{
			Debug.Log("Promo txt error");
			return;
		}

		// Convert to UNIX endings and the Split
		string[] lines = promoFile.text.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
		int depth = 0;
		Dictionary<string, string> resource = null;

		for (int i = 0; i < lines.Length; i++)
		{
			string s = lines[i];
			if(!string.IsNullOrEmpty(s))
			{
				// allow comments
				if(s[0] == '#') continue;

				// depth is the column of the first non-space character. An all-space line gives
				// depth 0 unless a previous line already set it.
				for(int j = 0; j < s.Length; ++j)
				{
					if(s[j] != ' ')
					{
						depth = j;
						break;
					}
				}

				// A line at column 0 only moves depth on and does not open a section. A line
				// indented one space names a section, and the text before its first ':' is the
				// lowercased section key. Deeper lines are tag:value entries in that section.
				if(depth == 0)
				{
					depth++;
				}
				else if(depth == 1)
				{
					string[] res = s.Trim().Split(':');
					resource = new Dictionary<string, string>();
					promo[res[0].ToLower()] = resource;
					depth++;
				}
				else
				{
					string[] tokens = s.Trim().Split(':');
					if(tokens.Length >= 2)
					{
						// Values may contain ':'. The extra pieces are joined back, so "url: a:b"
						// gives the value " a:b" with its leading space kept.
						if(tokens.Length > 2)
						{
							for(int j = 2; j < tokens.Length; ++j)
							{
								tokens[1]+=":"+tokens[j];
							}
						}

						// Entries that appear before any section line are dropped.
						if(resource != null)
						{
							resource[tokens[0].ToLower()] = tokens[1];
						}
					}
				}
			}
		}
	}

	/*!
		Returns text from a specified section of the promo.txt file

			* If there is no promo section, an empty string is returned
			* If an optional part is given, the entry tag@optional is tried first
			* Otherwise the entry for tag is returned, or the section's default entry
	*/
	public static string GetPromoData(string section, string tag, string optional = null)
	{
		tag = tag.ToLower();
		// The section is not lowercased here, but the keys are stored lowercased. Callers must
		// pass a lowercase section name.
		if(!promo.ContainsKey(section))
		{
			return "";
		}

		if(optional != null)
		{
			optional = optional.ToLower();
			string optionalTag = tag + "@" + optional;

			if (promo[section].ContainsKey(optionalTag))
			{
				return promo[section][optionalTag];
			}
		}

		if(promo[section].ContainsKey(tag))
		{
			return promo[section][tag];
		}
		// Throws KeyNotFoundException if the section has no "default" entry and the tag is
		// missing.
		return promo[section]["default"];
	}	
	/*!
		Returns text from a specified section of the promo.txt file, like GetPromoData,
		but entries that are empty or "0" are skipped in favour of the next option
	*/
	public static string GetPromoDataForced(string section, string tag, string optional = null)
	{
		tag = tag.ToLower();
		if(!promo.ContainsKey(section))
		{
			return "";
		}

		if(optional != null)
		{
			optional = optional.ToLower();
			string optionalTag = tag + "@" + optional;

			if (promo[section].ContainsKey(optionalTag) && IsValidString(promo[section][optionalTag]))
			{
				return promo[section][optionalTag];
			}
		}

		if(promo[section].ContainsKey(tag) && IsValidString(promo[section][tag]))
		{
			return promo[section][tag];
		}
		return promo[section]["default"];
	}

    /// <summary>
    /// "0" is treated as empty, so promo data can switch off an entry and fall back to the next
    /// option.
    /// </summary>
    public static bool IsValidString(string s)
    {
		if(string.IsNullOrEmpty(s))
		{
			return false;
		}

		return s != "0";
    }

	/*!
		Replaces all dictionaries in the text with the variables
		Format of text: Hello, %arg if it's your first time please start to %action
		Format of Dictionary: { {"arg", "name"}, {"action", "load\nthe game"} }
		Output: Hello, Peter if it's your first time please start to load
				the game
	*/
	public static string GetLocalisedText(string localisationTag, Dictionary<string, string> variables = null)
	{
		string str = GetText(localisationTag);
		if(variables == null)
			return str;

		foreach(KeyValuePair<string, string> o in variables)
		{
			// Variable names are lowercased before matching, so the placeholders in the text must
			// be lowercase.
			str = str.Replace("%" + o.Key.ToLower(), o.Value);
		}

		// Needed if you want to use a percentage sign
		str = str.Replace("%%", "%");
		return str;
	}

	/*!
		Replaces all %s's with the variables in order of when they are given
		Format of text: Hello, %s's day is getting %s
		Format calls: GetLocalisedText(tag, "Bob", "worse");
		Output: Hello, Bob's day is getting worse
	*/
	public static string GetLocalisedText(string localisationTag, params string[] variables)
	{
		string str = GetText(localisationTag);
		if(variables == null)
			return str;

		int index = str.IndexOf("%s");
		int loop = 0;
		// Extra %s are left in the text when there are more of them than arguments, and extra
		// arguments are ignored.
		while(index != -1 && loop < variables.Length)
		{
			str = str.Substring(0, index) + variables[loop] + str.Substring(index + 2);
			loop++;
			index = str.IndexOf("%s");
		}
		// Needed if you want to use a percentage sign
		str = str.Replace("%%", "%");
		return str;
	}

    public static string GetParameterisedText(ParameterisedString msg, Disease disease, Country country)
    {
        return GetParameterisedText(msg, new Disease[] { disease }, (country != null) ? new Country[] { country } : null);
    }

    static List<Technology> matchingTech = new List<Technology>();
    public enum ETextType
    {
        EAllText,
        ETutorialText
    }
	public static string GetParameterisedText(ParameterisedString msg, Disease[] diseases, Country[] countries)
	{
        // Each %s is turned into {0}, {1} and so on so that string.Format can fill them. A
        // parameter that failed to resolve stays null and formats as empty. A literal '{' or '}'
        // in the text would make string.Format throw.
        string text = (msg.useLocalisation) ? GetText(msg.text) : msg.text;

        string[] paramValues = new string[msg.parameters.Count];

		for(int i = 0; i < msg.parameters.Count; ++i)
		{
            StringParameter param = msg.parameters[i];

			if(param.techSelect != null)
			{
             	if(diseases == null || diseases.Length < 1)
				{
                    Debug.LogError("Tried to get a parameterised text with no disease object string: " + msg.text);
					continue;
				}

                // matchingTech is a shared static buffer, so it is not reentrant across threads.
                matchingTech.Clear();
                for(int j = 0; j < diseases[0].technologies.Count; ++j)
				{
                    Technology tech = diseases[0].technologies[j];
                    if(param.techSelect.researched == diseases[0].IsTechEvolved(tech) &&
                        World.instance.eventManager.EvaluateParameters(param.techSelect.conditions, tech) > 0.0 )
					{
                        matchingTech.Add(tech);
                        // When random is false, the first matching tech in list order is used and
                        // the search stops there.
                        if(!param.techSelect.random)
						{
							break;
						}
					}
				}

                if(matchingTech.Count > 0)
                {
                    Technology selectedTech;
                    if (param.techSelect.random)
                    {
                        selectedTech = matchingTech[UnityEngine.Random.Range(0, matchingTech.Count)];
                    }
                    else
                    {
                        selectedTech = matchingTech[0];
                    }
                    paramValues[i] = GetText(selectedTech.name);
                }
                else
				{
                    Debug.LogError("No matching tech for message: " + msg.text);
				}
			}
			else if(!string.IsNullOrEmpty(param.literal))
			{
                paramValues[i] = GetText(param.literal);
			}
			else if(!string.IsNullOrEmpty(param.field))
			{
                // A field reads "type.index.prop" or "type.prop". The index defaults to 0, so
                // "country.1.name" reads the second country and "disease.name" reads the first
                // disease.
                string[] fieldChain = param.field.Split('.');
                int index;
                string objectType = "";
                string prop = "";
                if(fieldChain.Length > 2)
				{
                    objectType = fieldChain[0];
                    prop = fieldChain[2];

                    if(!int.TryParse(fieldChain[1], out index))
                    {
                        index = 0;
                    }
				}
                else if(fieldChain.Length > 1)
                {
                    objectType = fieldChain[0];
                    prop = fieldChain[1];
                    index = 0;
                }
				else
				{
                    Debug.LogError("Bad parameterised string param: " + param.field);
					continue;
				}

                if (objectType == "guaranteedEventCountry")
                {
                    if (diseases == null || diseases.Length <= index)
                    {
                        Debug.LogError("No diseases found for index: " + index + " countries:" + countries + " string: " + msg.text);
                        continue;
                    }
                    // eventCountry is used without a null check.
                    Country eventCountry = diseases[index].GetGuaranteedEventCountry();
                    if (prop == "name")
                        paramValues[i] = GetText(eventCountry.name);
                    else if (prop == "dna")
                        paramValues[i] = eventCountry.startCountryEvoBonus.ToString();
                    else if (prop == "nukedBy")
                        paramValues[i] = eventCountry.nukedBy;
                    else if (prop == "continentType")
                        paramValues[i] = GetContinentName(eventCountry.continentType);
                }
                else if (objectType == "country")
                {
                    if (countries == null || countries.Length <= index || countries[index] == null)
                    {
                        Debug.LogError("No country found for index: " + index + " countries:" + countries + " string: " + msg.text);
                    }
                    else if (prop == "name")
                        paramValues[i] = GetText(countries[index].name);
                    else if (prop == "dna")
                        paramValues[i] = countries[index].startCountryEvoBonus.ToString();
                    else if (prop == "nukedBy")
                        paramValues[i] = countries[index].nukedBy;
                    else if (prop == "continentType")
                        paramValues[i] = GetContinentName(countries[index].continentType);
                }
                else if (objectType == "disease")
                {
                    if (diseases == null || diseases.Length <= index)
                    {
                        Debug.LogError("No diseases found for index: " + index + " countries:" + countries + " string: " + msg.text);
                    }
                    else if (prop == "name")
                        paramValues[i] = diseases[index].name;
                    else if (prop == "preemptiveTech")
                        paramValues[i] = GetText(diseases[index].preemptiveName);
                    else if (prop == "playerName" && CGameManager.IsCoopMPGame)
                        paramValues[i] = ((CoopDisease)diseases[index]).playerName;
                }
			}
			
		}
		
        int start = text.IndexOf("%s");
        int idx = 0;
		// Only as many %s are converted as there are parameters, and any extra %s are left
		// literal.
		while(start >= 0 && idx < paramValues.Length)
		{
            text = text.Substring(0, start) + "{" + idx + "}" + text.Substring(start+2);
            idx++;
            start = text.IndexOf("%s");
		}

        return string.Format(text, paramValues).Replace("%%", "%");
	}

	public static string GetContinentName(Country.EContinentType continentType)
	{
		switch (continentType)
		{
			case Country.EContinentType.NORTH_AMERICA:	return GetText("North America");
			case Country.EContinentType.SOUTH_AMERICA:	return GetText("South America");
			case Country.EContinentType.EUROPE: 		return GetText("Europe");
			case Country.EContinentType.AFRICA: 		return GetText("Africa");
			case Country.EContinentType.ASIA: 			return GetText("Asia-Pacific");
		}
		Debug.LogError("No matching continent type for " + continentType + " string, defaulting ERROR to avoid breakages and easy spotting in text");
		return "UNKNOWN CONTINENT: " + continentType;
	}

	/*!
		Returns the localised ID at a particular tag with the default args
	*/
    public static bool TryGetText(string tagName, out string translated)
    {
        bool success;
        translated = GetTextInternal(tagName, out success);
        return success;
    }

    public static string GetText(string tagName, ETextType eTextType = ETextType.EAllText, GameObject caller = null)
        {
	        bool success;
	        return AutoReplaceActions(GetTextInternal(tagName, out success, eTextType, "", caller));
        }
	
	/*!
		Returns the localised ID at a particular tag with the default args, using a particular
		language if forcelanguage isn't empty
	*/
    private static string GetTextInternal(string tagName, out bool success, ETextType eTextType = ETextType.EAllText, string forceLanguage = "", GameObject caller = null)
    {
        success = false;
        // Until a language has been activated, every lookup returns "" instead of the tag.
        if(string.IsNullOrEmpty(tagName) || !mbHasInitialised)
		{
			return "";
		}

        // If we have special values for this disease, enable them
        if (diseaseLocalisationText != null)
        {
            string replacementTag;
            if (GetTextFromDictionary(diseaseLocalisationText, tagName, out replacementTag))
                tagName = replacementTag;
        }

		string newTagName = tagName;
		tagName = tagName.ToLower();

        string text;

        // The lookup order is custom strings for the current language, then scenario strings, then
        // the language table. The first match wins.
        if(GetTextFromDictionary(customCurrentText, tagName, out text))
        {
            success = true;
            return text;
        }

        if (GetTextFromDictionary(customScenarioLanguage, tagName, out text))
        {
            success = true;
            return text;
        }

        // A forced language with no loaded table returns the tag unchanged and does not fall back
        // again. This stops the English fallback from recursing.
        Dictionary<string, string> dictionary = mpCurrentLanguage;
        if (!string.IsNullOrEmpty(forceLanguage))
        {
            if (!mpLocalisedTexts.ContainsKey(forceLanguage))
            {
                return newTagName;
            }
            dictionary = mpLocalisedTexts[forceLanguage];
        }
        
        if(GetTextFromDictionary(dictionary, tagName, out text))    
        {
            success = true;
            return text;
        }

        // A tag with a literal backslash-n is retried with real newlines, matching the extra keys
        // the parser adds.
        string alt = newTagName.Replace("\\n", "\n");
        if (alt != newTagName)
        {
            // The fallback is called without the caller argument, which only matters if that
            // argument is used.
            return GetTextInternal(alt, out success, eTextType, forceLanguage);
        }

        // If the active language has no entry, it is retried in English. success stays false, so
        // TryGetText still reports the miss even when English text comes back.
        if (forceLanguage != FALLBACK_LANGUAGE)
        {
            // Try to find text in the fallback language, success stays false
            bool fallbackSuccess;
            return GetTextInternal(newTagName, out fallbackSuccess, eTextType, FALLBACK_LANGUAGE);
        }

        return newTagName;
    }

	static void GetObjectPath(Transform transform, StringBuilder sb)
	{
		if(transform.parent != null)
		{
			// Make sure all parents before this are added
			GetObjectPath(transform.parent, sb);
			sb.Append(".");
		}
		sb.Append(transform.name);
	}

    /*!
        Gets text from the dictionary map provided. Will try to get the lower case version of the string provided
        first, then the trimmed version.
    */
    static bool GetTextFromDictionary(Dictionary<string, string> map, string tag, out string text)
    {
        if (map == null)
        {
            text = "";
            return false;
        }
        // The tag is normally lowercased already by the caller. The trimmed form is tried second,
        // but it keeps its case.
        string lowercaseTag = tag.ToLower();
        string trimmedTag = tag.Trim();

        if(map.ContainsKey(lowercaseTag))
        {
            text = map[lowercaseTag];
        }
        else if(map.ContainsKey(trimmedTag))
        {
            text = map[trimmedTag];
        }
        else
        {
            text = "";
            return false;
        }

		// A key that is present but blank returns its own tag, and still counts as a success.
		if (string.IsNullOrEmpty(text.Trim()))
			text = tag;

        return true;
    }
	
	static string AutoReplaceActions(string text)
	{
        if (CActionManager.instance != null && text.Contains("%INPUT_"))
        {
            List<KeyCode> actionMap1KeyCodes = CActionManager.instance.ActionMap1KeyCodes();

            for  (int i = 0; i < CActionManager.instance.mAction.Count; i++)
            {
                string action = CActionManager.instance.mAction[i];
                // actionMap1KeyCodes is indexed in parallel with mAction, so both lists must have
                // the same length and order.
                string remappedKey = GetTextFromKeyCode(actionMap1KeyCodes[i]);

                // Every action is replaced before %INPUT_WASD. If an action named INPUT_W existed,
                // it would consume part of "%INPUT_WASD" first.
                text = text.Replace("%" + action, remappedKey);
            }

            string moveKeys = GetTextFromKeyCode(GetMoveKey("INPUT_UP")) + GetTextFromKeyCode(GetMoveKey("INPUT_LEFT")) +
                            GetTextFromKeyCode(GetMoveKey("INPUT_DOWN")) + GetTextFromKeyCode(GetMoveKey("INPUT_RIGHT"));
            text = text.Replace("%INPUT_WASD", moveKeys);
        }

		return text;
	}


    static KeyCode GetMoveKey(string action)
    {
        // Get the PRIMARY input
        KeyCode key = CActionManager.instance.ActionGetKey(action);
        // An arrow key is swapped for its alternative binding so the prompt can show the letter
        // keys. Non-arrow keys are kept as they are.
        if (key == KeyCode.LeftArrow ||
            key == KeyCode.RightArrow ||
            key == KeyCode.UpArrow ||
            key == KeyCode.DownArrow)
        {
            KeyCode altKey = CActionManager.instance.ActionGetKey(action, true);
            if (altKey != KeyCode.None)
            {
                // Use the alt key WASD instead of arrow keys
                return altKey;
            }
        }

        // Stick with the arrows
        return key;
    }

	public static string GetTextFromKeyCode(KeyCode keyCode)
	{
		// Try to find it in the localisation file first, if it exists, use it
		bool success;
		string text = GetTextInternal("FE_Options_Controls_" + keyCode.ToString(), out success);
        // A missing entry returns the tag itself, which is why the check looks for the prefix. The
        // tag is lowercased, so the test is case-insensitive.
        if (text.ToLower().Contains("FE_Options_Controls_".ToLower()))
        {
            // It didn't exist, so let's tweak the name instead :)
            char[] characterArray = keyCode.ToString().ToCharArray();
            char lastCharacter = ' ';
            StringBuilder tweakedKeyCodeName = new StringBuilder();
            for (int i = 0; i < characterArray.Length; i++)
            {
                char currentCharacter = characterArray[i];

                // Spaces go in before an upper-case letter or a digit that starts a new run. For
                // example, "LeftShift" becomes "Left Shift" and "Keypad1" becomes "Keypad 1".
                bool nonCapitalToCapitalJump = Char.IsUpper(currentCharacter) && !Char.IsUpper(lastCharacter);
                bool nonNumberToNumberJump = Char.IsNumber(currentCharacter) && !Char.IsNumber(lastCharacter);
                if ((nonCapitalToCapitalJump || nonNumberToNumberJump) && lastCharacter != ' ')
                {
                    // Split words
                    tweakedKeyCodeName.Append(' ');
                }

                tweakedKeyCodeName.Append(currentCharacter);
                lastCharacter = currentCharacter;
            }

            text = tweakedKeyCodeName.ToString().TrimStart();

        }

        // Fallback
        return text;
	}
	
	/*!
		Returns the localised ID at a particular tag from a language
	*/
	public static string GetTextFromLanguage(string languageName, string tagName)
	{
		if(mpLocalisedTexts.ContainsKey(languageName))
		{
			// Lowercasing happens only when the language exists, so the error text may show the
			// tag in its original case.
			tagName = tagName.ToLower();
			if(mpLocalisedTexts[languageName].ContainsKey(tagName))
			{
				return mpLocalisedTexts[languageName][tagName];
			}
		}
		return "Cannot find Localication Text from Tag: " + tagName + "  Language: " + languageName;
	}

    /*!
        Gets the list of languages that are supported.
    */
    public static string[] GetLanguages()
    {
        return mpLanguageCodes.Keys.ToArray();
    }
	
	/*!
		Registers a language by its name, its localised name and its code.
		The code is also the name of the language file under Data/Languages.
	*/
	public static void AddLanguage(string languageName, string languageLoc, string filepath)
	{
		mpLanguageCodes[languageName] = filepath;
        localisatedLanguageNames[languageName] = languageLoc;
	}
	
	public static bool LanguageExists(string languageName)
	{
		return mpLanguageCodes.ContainsKey(languageName);
	}
	
	/*!
		Loads the language file for languageName if it isn't loaded yet
	*/
	public static void InitialiseLanguage(string languageName)
	{
		// Check it might work first!
		if(!mpLocalisedTexts.ContainsKey(languageName) && mpLanguageCodes.ContainsKey(languageName))
		{
			// A missing file stores null for this language. ContainsKey then stays true, so
			// activating it later makes the current table null.
			mpLocalisedTexts[languageName] = LoadLanguageFile("Data/Languages/" + mpLanguageCodes[languageName]);
		}
	}
	
	public static string GetLanguageCode(string languageName)
	{
		if(mpLanguageCodes.ContainsKey(languageName))
		{
			return mpLanguageCodes[languageName];
		}

        if (!string.IsNullOrEmpty(languageName))
        {
            UnityEngine.Debug.LogError("Unknown language: '" + languageName + "'");
        }

		// Unknown names fall back to the English code. An empty name logs nothing.
		return "en";
	}
	/*!
		Defines the current language
	*/
	public static string ActiveLanguage
	{
		get { return mCurrentLanguage; }
		set
		{
			Debug.Log("SET ACTIVE LANGUAGE: " +  value);
			if(string.IsNullOrEmpty(value))
			{
				mCurrentLanguage = "";
				mpCurrentLanguage = null;
				return;
			}

			// An unknown name is first matched against the localised names, for example "Deutsch"
			// becomes "German". Otherwise the first registered language is used.
			if(!mpLanguageCodes.ContainsKey(value))
			{
                // Try treating the `value` as a localised language name. This is due to the
                // fact that the collection restart menu selects a language and expects it to
                // carry across to the actual game - but the language selected may be the localised
                // name for the language (obv) and we need the language code.
                if (localisatedLanguageNames.ContainsValue(value))
                {
                    // Convert to non-local language name.
                    foreach (var kvp in localisatedLanguageNames)
                    {
                        if (kvp.Value == value)
                        {
                            value = kvp.Key;
                        }
                    }
                }
                else
                {
                    // Doesn't exist, use default.
                    value = mpLanguageCodes.Keys.First();
                }
			}
			
			if(!mpLocalisedTexts.ContainsKey(value))
			{
				// Make sure it's loaded in first
				InitialiseLanguage(value);
			}

			// Set the value and set it to the current language
			if (mpLocalisedTexts.ContainsKey(value))
			{
				mCurrentLanguage = value;
                // Custom strings are switched before the table is swapped and the event is raised,
                // so listeners already see the new strings.
                SetCustomLanguage(mCurrentLanguage);
				mpCurrentLanguage = mpLocalisedTexts[mCurrentLanguage];
				mbHasInitialised = true;

				if (languageChangeEvent != null)
				{
					languageChangeEvent(mCurrentLanguage, GetLanguageCode(mCurrentLanguage));
				}
			}
			else
			{
				// Crap its broken :(
				Debug.LogError("Could not find Language: " + value);
				// Do it to avoid breakages
				if (mpLocalisedTexts.Count > 0)
				{
					mCurrentLanguage = mpLocalisedTexts.First().Key;
					mpCurrentLanguage = mpLocalisedTexts[mCurrentLanguage];
				}
			}

			// Always ensure fallback loaded!
			if(value != CLocalisationManager.FALLBACK_LANGUAGE && !mpLocalisedTexts.ContainsKey(CLocalisationManager.FALLBACK_LANGUAGE))
			{
				InitialiseLanguage(FALLBACK_LANGUAGE);
			}
        }
    }
	
	/*!
		Gets the language ID from a language's name
	*/
	public static int GetLanguageID(string languageName)
	{
		int loop = 0;
		// IDs depend on the order of Dictionary enumeration. With insert-only use this matches
		// registration order.
		foreach (string str in mpLanguageCodes.Keys)
		{
			if (str == languageName)
			{
				return loop;
			}
			++loop;
		}
		return -1;
	}
	
	/*!
		Returns the language ID of the currently loaded language
	*/
	public static int GetCurrentLanguageID()
	{
		int loop = 0;
		foreach (string str in mpLanguageCodes.Keys)
		{
			if (str == ActiveLanguage)
			{
				return loop;
			}
			++loop;
		}
		return -1;
	}
	
	/*!
		Determines how many languages are loaded into the game
	*/
	public static int GetLanguageNum()
	{
		return mpLanguageCodes.Count;
	}
	/*!
		Gets the language's name from an ID number
	*/
	public static string GetLanguageName(int index)
	{
		int loop = 0;
		foreach (string str in mpLanguageCodes.Keys)
		{
			if (index == loop++)
			{
				return str;
			}
		}
		return "Invalid Language";
	}

    public static string GetLanguageNameLocalised(string languageName)
    {
        if (localisatedLanguageNames.ContainsKey(languageName))
        {
            return localisatedLanguageNames[languageName];
        }

        return string.Empty;
    }

    public static string SteamLanguageConversion(string steamLanguageName)
    {
        switch(steamLanguageName)
        {
            case "english":
                return CLocalisationManager.FALLBACK_LANGUAGE;
            case "german":
                return "German";
            case "french":
                return "French";
            case "russian":
                return "Russian";
            case "spanish":
                return "Spanish";
            case "italian":
                return "Italian";
            case "portuguese":
                return "Portuguese";
            case "brazilian":
                return "Brazilian";
            case "schinese":
                return "Chinese Simplified";
            case "tchinese":
                return "Chinese Traditional";
            case "japanese":
                return "Japanese";
            case "norwegian":
                return "Norwegian";
            case "polish":
                return "Polish";
            case "turkish":
                return "Turkish";
            case "korean":
                return "Korean";
            default:
                Debug.Log("Unhandled steam language name: '" + steamLanguageName + "'");
                return string.Empty;
        }
    }

    public static string AppLanguageConversion(SystemLanguage sysLang)
    {
        switch (sysLang)
        {
            case SystemLanguage.English:
                return CLocalisationManager.FALLBACK_LANGUAGE;
            case SystemLanguage.German:
                return "German";
            case SystemLanguage.French:
                return "French";
            case SystemLanguage.Russian:
                return "Russian";
            case SystemLanguage.Spanish:
                return "Spanish";
            case SystemLanguage.Italian:
                return "Italian";
            case SystemLanguage.Portuguese:
                return "Portuguese";
            case SystemLanguage.ChineseSimplified:
                return "Chinese Simplified";
            case SystemLanguage.ChineseTraditional:
                return "Chinese Traditional";
            case SystemLanguage.Japanese:
                return "Japanese";
            case SystemLanguage.Norwegian:
                return "Norwegian";
            case SystemLanguage.Polish:
                return "Polish";
            case SystemLanguage.Turkish:
                return "Turkish";
            case SystemLanguage.Korean:
                return "Korean";
            default:
                return string.Empty;
        }
    }

	/// <summary>
	/// This returns the name itself if it is registered, not a separate tag.
	/// </summary>
	public static string GetSteamLanguageTag(string forLanguageName)
	{
        if (localisatedLanguageNames.ContainsKey(forLanguageName))
        {
            return forLanguageName;
        }

        return string.Empty;
	}
	
	public static void ClearCustomLocalisation()
	{
		customScenarioLanguage.Clear();
		customLocalisationText.Clear();
		customCurrentText.Clear();
		customDefaultLanguage = null;
		customLocalisedScenario = null;
        ClearDiseaseCustomStrings();
			
	}
		
	public static string GetTranslator(string steamLanguageName)
	{
		switch (steamLanguageName)
		{
			case "German":
				return "Jonas Feldberg";

			case "French":
				return "Luc Marchand";

			case "Russian":
				return "Ivan Petrov";

			case "Spanish":
				return "Pablo Ortega 'Pardal'";

			case "Italian":
				return "Marco Bellini";

			case "Portuguese":
				return "Rui 'Vento' Almeida";

			case "Norwegian":
				return "Erik N. Solberg";

			case "Brazilian":
				return "Rui 'Vento' Almeida";

			case "Chinese":
				return "Lin";

            case "Japanese":
                return "Kenji 'kz' Tanaka";

			case "Polish":
				return "Piotr 'Ogien' Nowak";

			case "Turkish":
				return "Emre Demir";

			default:
				return string.Empty;
		}
	}

    public static Dictionary<string, string> SanitisePairs(Dictionary<string, string> pairs)
    {
        Dictionary<string, string> sanitisedPairs = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> kvp in pairs)
        {
            sanitisedPairs[CUtils.SanitiseString(kvp.Key)] = CUtils.SanitiseString(kvp.Value);
        }

        return sanitisedPairs;
    }

	// There are some characters we dont care about being sanitised, but are important in the input/output, this gets rid of the sanitisation of those keys
	// as well as converting the string itself back to actual characters
	public static Dictionary<string, string> DesanitisePairs(Dictionary<string, string> pairs)
    {
        Dictionary<string, string> desanitisedPairs = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> kvp in pairs)
        {
            desanitisedPairs[CUtils.DesanitiseString(kvp.Key)] = CUtils.DesanitiseString(kvp.Value);
            desanitisedPairs[kvp.Key] = CUtils.DesanitiseString(kvp.Value);
        }

        return desanitisedPairs;
    }

    public static void ClearDiseaseCustomStrings()
    {
        if (diseaseLocalisationText != null)
        {
            diseaseLocalisationText = null;
            // The iteration is bumped only when something was cleared, so disease-keyed caches
            // rebuild only on a real change.
            ActiveLocalisationIteration++;
        }
    }
    
    public static void LoadDiseaseCustomStrings(TextAsset textAsset)
    {
        // Later loads overwrite keys from earlier ones and keep the rest, so several disease files
        // can be layered.
        var pairs = DesanitisePairs(LanguageDataToPairs(textAsset.name, textAsset.text));
        if (diseaseLocalisationText == null)
        {
            diseaseLocalisationText = pairs;
        }
        else
        {
            foreach (var kvp in pairs)
            {
                diseaseLocalisationText[kvp.Key] = kvp.Value;
            }
        }

        // Any key built with ActiveLocalisationIteration changes after this call, so those texts
        // are looked up again.
        ActiveLocalisationIteration++;
    }

    public static void TriggerLanguageChange()
	{
		if (languageChangeEvent != null)
		{
			languageChangeEvent(mCurrentLanguage, GetLanguageCode(mCurrentLanguage));
		}
	}
	static Dictionary<string, bool> missingLocalisations = new Dictionary<string, bool>();
	
	public static void AddCustomLanguages(Dictionary<string, string> languageData, string defaultLanguage)
	{
		// Figured out where we are
		if(CGameManager.game != null && CGameManager.game.CurrentLoadedScenario != null)
		{
            customLocalisedScenario = CGameManager.game.CurrentLoadedScenario.scenarioInformation.id;
		}
		
		customDefaultLanguage = defaultLanguage;
		
        foreach(var localisationText in languageData)
		{
			// Make sure the key is right
			customLocalisationText[localisationText.Key] = DesanitisePairs(LanguageDataToPairs(localisationText.Key, localisationText.Value));
		}
	}
	
	/// <summary>
	/// The order is the exact language, then the custom default language, then an empty table.
	/// Missing custom strings then fall through to the normal lookup.
	/// </summary>
	public static void SetCustomLanguage(string language)
	{
		if(customLocalisationText.ContainsKey(language))
		{
			customCurrentText = customLocalisationText[language];
		}
		else if(!string.IsNullOrEmpty(customDefaultLanguage) && customLocalisationText.ContainsKey(customDefaultLanguage))
		{
			customCurrentText = customLocalisationText[customDefaultLanguage];
		}
		else
        {
            customCurrentText = new Dictionary<string, string>();
        }
	}
	
	public static void AddCustomString(string s, bool force = false)
	{
		// Don't allow erroneous values
		if(string.IsNullOrEmpty(s))
			return;

		//Check to see if this text is already in dictionary, if it is, unless force is true, return, as no need to add again.

		string key = s.ToLower();

		// This throws if no language is active, because mpCurrentLanguage is then null.
		if( !force && mpCurrentLanguage.ContainsKey(key) )
			return;

		if(CGameManager.game != null && CGameManager.game.CurrentLoadedScenario != null)
		{
			customLocalisedScenario = CGameManager.game.CurrentLoadedScenario.scenarioInformation.id;
		}
		// Let's check first...
		if (!customScenarioLanguage.ContainsKey(key))
		{
			customScenarioLanguage[key] = s;
		}
	}
	
	/// <summary>
	/// The line-ending arguments are passed on, but the parser ignores them and treats both \r and
	/// \n as line breaks.
	/// </summary>
	private static Dictionary<string, string> LoadLanguageFile(string filepath, string comparitor = "\r\n", string backup = "\n", string backup2 = "\r")
	{
		TextAsset localisationFile = EncodedResources.Load(filepath);
		
		// Fail-case
		if(localisationFile == null)
		{
			Debug.Log("Failed to load: " + filepath);
			return null;
		}

		string localisationText = localisationFile.text;
		
		return LanguageDataToPairs(filepath, localisationText, comparitor, backup, backup2);
	}

    /// <summary>
    /// Parses the "key" = "value" format in one pass. A line holds a quoted key and a quoted value;
    /// spaces, '=' and ';' between them are ignored. '#' or '/' outside quotes ends the line as a
    /// comment. Keys are lowercased, trailing spaces are cut, and for a duplicate key the first
    /// value wins. Each error is reported once per line, and the result is desanitised before it is
    /// returned.
    /// </summary>
    private static Dictionary<string, string> LanguageDataToPairs(string filepath, string data, string comparitor = "\r\n", string backup = "\n", string backup2 = "\r")
    {
        Dictionary<string, string> pairs = new Dictionary<string, string>();

        int textLength = data.Length;

        bool searching = false;
        bool commentMode = false;

        int startIdx = 0;
        int endIdx = 0;

        bool collectKey = false;
        bool escaped = false;

        string key = null;
        string newlineKey = null;
        string value = null;

        int tweakCount = 0;

        char c;
        bool lineStart = true;
        int textPos = 0;
        int x = 0;
        
        int lineNumber = 1;
        StringBuilder errors = new StringBuilder();
        StringBuilder warnings = new StringBuilder();
        bool isError = false;

        textPos = 0;

        for (; textPos < textLength; textPos++)
        {
            c = data[textPos];

            // Inside quotes, only a backslash escape, a closing quote or a line break matters.
            // Everything else belongs to the key or value and is picked up later by Substring.
            if (!commentMode && searching)
            {
                if (escaped)
                {
                    // Skip the escaped character
                    escaped = false;
                }
                else
                {
                    if (c == '\n' || c == '\r')
                    {
                        // A line break inside quotes only ends the line if this line already has
                        // an error. Otherwise it is a warning, and the quoted text carries on over
                        // the break, so a multi-line value is still accepted.
                        if (isError)
                        {
                            errors.AppendLine(string.Format("{0} Line: {1} - newline found in quote in {2}", filepath, lineNumber, collectKey ? "LHS" : "RHS"));
                            lineNumber++;
                            lineStart = true;
                            commentMode = false;
                            isError = false;
                            searching = false;
                            continue;
                        }
                        warnings.AppendLine(string.Format("{0} Line: {1} - newline found in quote in {2}", filepath, lineNumber, collectKey ? "LHS" : "RHS"));
                    }

                    if (c == '\\')
                    {
                        escaped = true;
                    }
                    else if (c == '\"')
                    {
                        if (collectKey)
                        {
                            // startIdx points just past the opening quote, so the key excludes
                            // both quotes. For the line "Hi" = "Hello", the key is "hi".
                            key = data.Substring(startIdx, textPos - startIdx).ToLower();
                            // A key written with a literal backslash-n is also stored under a form
                            // with a real newline. Lookups built from either form then find it.
                            newlineKey = key.Replace("\\n", "\n");
                        }
                        else if (textPos >= endIdx)
                        {
                            // To offset tags with trailing spaces
                            x = key.Length - 1;
                            for (; x >= 0; x--)
                            {
                                if (key[x] != ' ')
                                {
                                    break;
                                }
                            }

                            if (x < (key.Length - 1))
                            {
                                key = key.Remove(x + 1);
                            }

                            // The first value found for a key is kept
                            if (!pairs.ContainsKey(key))
                            {
                                value = data.Substring(endIdx, textPos - endIdx).Replace("\\n", "\n");

                                // track how many we load in for debugging
                                tweakCount++;

                                pairs.Add(key, value);
                                if (newlineKey != key)
                                {
                                    pairs.Add(newlineKey, value);
                                }
                            }
                        }

                        searching = false;
                    }
                }
            }
            else if (c == '\"')
            {
                if (lineStart)
                {
					// A quote at the start of a line while the previous key never got its value
					// means that key was left without a value. It is reported once and then the
					// new key is started.
					if(collectKey && !isError)
					{
						isError = true;
						errors.AppendLine(string.Format("{0} Line: {1} - incomplete tag: '{2}'", filepath, lineNumber, key));
					}
                    startIdx = textPos + 1;
                    lineStart = false;
                    collectKey = true;
                }
                else
                {
					// A second quoted section after the value has been closed has no slot to fill,
					// so it is flagged.
					if(!collectKey && !isError)
					{
						isError = true;
						errors.AppendLine(string.Format("{0} Line: {1} - quote outside tag - '{2}' : '{3}'", filepath, lineNumber, key, value));
					}

					endIdx = textPos + 1;
                    collectKey = false;
                }

                searching = true;
            }
            else
            {
                switch (c)
                {
                    case ' ':
                    case '=':
                    case ';':
                        continue;

                    case '\n':
                    case '\r':
						// A \r\n pair counts as one line break, so lineNumber in the messages
						// matches the file's lines.
						if(c == '\r' && textPos + 1 < textLength && data[textPos + 1] == '\n')
						{
							textPos++;
						}

                        lineNumber++;
                        lineStart = true;
                        commentMode = false;
						isError = false;
						searching = false;
                        continue;

                    case '#':
                    case '/':
                        commentMode = true;
						// isError is set so the rest of the comment line adds no more errors or
						// warnings.
						isError = true;
                        continue;

                    default:
						if(!isError)
						{
							// don't repeat errors
							if(lineStart)
							{
								// Stray text before any quote on a line is only a warning; after a
								// quote it is an error naming the current key.
								warnings.AppendLine(string.Format("{0} Line: {1} - non-whitespace/newlines outside of tag", filepath, lineNumber));
							}
							else
							{
								errors.AppendLine(string.Format("{0} Line: {1} - non-whitespace/newlines outside of tag: [{2}]", filepath, lineNumber, key));
							}
						}
						isError = true;
                        break;
                }
            }
        }
                    
        if(warnings.Length > 0)
            Debug.LogWarning(warnings.ToString());
        
        if(errors.Length > 0)
            Debug.LogError(errors.ToString());
        
        // Values here are still sanitised. LoadDiseaseCustomStrings and AddCustomLanguages
        // desanitise the result a second time.
        return DesanitisePairs(pairs);
    }
	
}
