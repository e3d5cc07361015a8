using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's keyboard actions. Each action has a primary and an alternate key, a localisation key
/// and a context; the remapped keys are kept in PlayerPrefs. Listeners are registered per action
/// with an owning GameObject and a priority. When a key of an action goes down, only the listeners
/// with the highest priority whose GameObject is active (or that have none) are called, so an
/// overlay registered above a screen takes the key for itself.
/// </summary>
public class CActionManager : MonoBehaviour
{
	/// <summary>
	/// What happened to the action's key. Every name but INVALID means the key went down this frame;
	/// the code names that event differently in different places.
	/// </summary>
	public enum ActionType
	{
		START = 0,
		PRESSED = 0,
		Pressed = 0,
		DOWN = 0,
		EDown = 0,
		BUTTON_DOWN = 0,
		ACTION_DOWN = 0,
		Button_Press = 0,
		SYSTEM_PRESS = 0,
		CONTINUE = 0,
		Mission = 0,
		EAcQuit = 0,
		SC_INPUT_CHAT_MESSAGE = 0,
		ALL_INPUT = 0,
		INVALID = -1
	}

	/// <summary>
	/// Where an action is used. A key may serve two actions only when their contexts differ and
	/// neither is GLOBAL.
	/// </summary>
	public enum Context
	{
		GLOBAL,
		MENU,
		GAME
	}

	/// <summary>One registered callback; CActionMgrGuard reads these fields by name.</summary>
	public class Listener
	{
		public GameObject gameObject;
		public Action<ActionType> callback;
		public int priority;
	}

	private struct ActionDefinition
	{
		public string name;
		public string loc;
		public KeyCode key1;
		public KeyCode key2;
		public Context context;
		public bool active;

		public ActionDefinition(string name, string loc, KeyCode key1, KeyCode key2, Context context, bool active = true)
		{
			this.name = name;
			this.loc = loc;
			this.key1 = key1;
			this.key2 = key2;
			this.context = context;
			this.active = active;
		}
	}

	/// <summary>
	/// The default map. Controller-only actions (SC_INPUT_) come last and have no keys, so the
	/// options screen, which lists the keyboard actions in this order, can index by row.
	/// </summary>
	private static readonly ActionDefinition[] DefaultActions = new ActionDefinition[]
	{
		new ActionDefinition("INPUT_ACCEPT", "Accept", KeyCode.Return, KeyCode.KeypadEnter, Context.GLOBAL),
		new ActionDefinition("INPUT_CONTINUE", "Continue", KeyCode.Space, KeyCode.None, Context.GLOBAL),
		new ActionDefinition("INPUT_GOBACK", "Go Back", KeyCode.Backspace, KeyCode.None, Context.GLOBAL),
		new ActionDefinition("INPUT_EXIT", "Pause / Exit", KeyCode.Escape, KeyCode.None, Context.GLOBAL),
		new ActionDefinition("INPUT_UP", "Move Up", KeyCode.UpArrow, KeyCode.W, Context.GAME),
		new ActionDefinition("INPUT_DOWN", "Move Down", KeyCode.DownArrow, KeyCode.S, Context.GAME),
		new ActionDefinition("INPUT_LEFT", "Move Left", KeyCode.LeftArrow, KeyCode.A, Context.GAME),
		new ActionDefinition("INPUT_RIGHT", "Move Right", KeyCode.RightArrow, KeyCode.D, Context.GAME),
		new ActionDefinition("INPUT_WORLD", "World", KeyCode.Q, KeyCode.None, Context.GAME),
		new ActionDefinition("INPUT_DISEASE", "Disease", KeyCode.E, KeyCode.None, Context.GAME),
		new ActionDefinition("INPUT_SPEED1", "Speed 1", KeyCode.Z, KeyCode.None, Context.GAME),
		new ActionDefinition("INPUT_SPEED2", "Speed 2", KeyCode.X, KeyCode.None, Context.GAME),
		new ActionDefinition("INPUT_SPEED3", "Speed 3", KeyCode.C, KeyCode.None, Context.GAME),
		new ActionDefinition("INPUT_ABILITY1", "Ability 1", KeyCode.Alpha1, KeyCode.Keypad1, Context.GAME),
		new ActionDefinition("INPUT_ABILITY2", "Ability 2", KeyCode.Alpha2, KeyCode.Keypad2, Context.GAME),
		new ActionDefinition("INPUT_ABILITY3", "Ability 3", KeyCode.Alpha3, KeyCode.Keypad3, Context.GAME),
		new ActionDefinition("INPUT_APE_TOGGLE", "Toggle Apes", KeyCode.T, KeyCode.None, Context.GAME),
		new ActionDefinition("INPUT_MINIMAP_SWITCH", "Switch Map View", KeyCode.M, KeyCode.None, Context.GAME),
		new ActionDefinition("SC_INPUT_EVOLVE", "Evolve", KeyCode.None, KeyCode.None, Context.GLOBAL, false),
		new ActionDefinition("SC_INPUT_TAB_LEFT", "Previous Tab", KeyCode.None, KeyCode.None, Context.GLOBAL, false),
		new ActionDefinition("SC_INPUT_TAB_RIGHT", "Next Tab", KeyCode.None, KeyCode.None, Context.GLOBAL, false),
		new ActionDefinition("SC_INPUT_AA_UP", "Previous Ability", KeyCode.None, KeyCode.None, Context.GAME, false),
		new ActionDefinition("SC_INPUT_AA_DOWN", "Next Ability", KeyCode.None, KeyCode.None, Context.GAME, false),
		new ActionDefinition("SC_INPUT_CHAT_MESSAGE", "Chat", KeyCode.None, KeyCode.None, Context.GAME, false)
	};

	private const string PrefPrefix = "Pref_Input_";

	public static CActionManager instance;

	/// <summary>Action names, in map order.</summary>
	public List<string> mAction = new List<string>();

	/// <summary>Primary keys, parallel to mAction.</summary>
	public KeyCode[] mActions1;

	/// <summary>Alternate keys, parallel to mAction.</summary>
	public KeyCode[] mActions2;

	public Context[] mActionContext;

	private string[] mActionLoc;

	private bool[] mActionActive;

	/// <summary>Listeners by action name.</summary>
	public Dictionary<string, List<Listener>> delegates = new Dictionary<string, List<Listener>>();

	private void Awake()
	{
		instance = this;
		if (mAction.Count == 0)
		{
			BuildMap();
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void BuildMap()
	{
		int count = DefaultActions.Length;
		mAction = new List<string>(count);
		mActions1 = new KeyCode[count];
		mActions2 = new KeyCode[count];
		mActionContext = new Context[count];
		mActionLoc = new string[count];
		mActionActive = new bool[count];
		for (int i = 0; i < count; i++)
		{
			ActionDefinition def = DefaultActions[i];
			mAction.Add(def.name);
			mActionContext[i] = def.context;
			mActionLoc[i] = def.loc;
			mActionActive[i] = def.active;
			mActions1[i] = (KeyCode)PlayerPrefs.GetInt(PrefPrefix + def.name + "_1", (int)def.key1);
			mActions2[i] = (KeyCode)PlayerPrefs.GetInt(PrefPrefix + def.name + "_2", (int)def.key2);
		}
	}

	private void Update()
	{
		for (int i = 0; i < mAction.Count; i++)
		{
			KeyCode key1 = mActions1[i];
			KeyCode key2 = mActions2[i];
			if ((key1 != KeyCode.None && Input.GetKeyDown(key1)) || (key2 != KeyCode.None && Input.GetKeyDown(key2)))
			{
				Trigger(mAction[i], ActionType.START);
			}
		}
	}

	/// <summary>
	/// Calls the listeners of the action that have the highest priority among those whose
	/// GameObject is active; listeners added or removed by a callback take effect next time.
	/// </summary>
	public void Trigger(string action, ActionType type)
	{
		List<Listener> list;
		if (!delegates.TryGetValue(action, out list) || list.Count == 0)
		{
			return;
		}
		List<Listener> receivers = new List<Listener>();
		int best = int.MinValue;
		foreach (Listener listener in list)
		{
			if (listener == null || listener.callback == null)
			{
				continue;
			}
			if (!ReferenceEquals(listener.gameObject, null) && (listener.gameObject == null || !listener.gameObject.activeInHierarchy))
			{
				continue;
			}
			if (listener.priority > best)
			{
				best = listener.priority;
				receivers.Clear();
			}
			if (listener.priority == best)
			{
				receivers.Add(listener);
			}
		}
		foreach (Listener listener in receivers)
		{
			listener.callback(type);
		}
	}

	public void AddListener(string action, Action<ActionType> callback, GameObject gameObject, int priority = 0)
	{
		if (string.IsNullOrEmpty(action) || callback == null)
		{
			return;
		}
		List<Listener> list;
		if (!delegates.TryGetValue(action, out list))
		{
			list = new List<Listener>();
			delegates[action] = list;
		}
		list.Add(new Listener { gameObject = gameObject, callback = callback, priority = priority });
	}

	/// <summary>Removes every registration of the callback for the action by that GameObject.</summary>
	public void RemoveListener(string action, Action<ActionType> callback, GameObject gameObject)
	{
		List<Listener> list;
		if (delegates.TryGetValue(action, out list))
		{
			list.RemoveAll((Listener l) => l.gameObject == gameObject && Equals(l.callback, callback));
		}
	}

	private int IndexOf(string action)
	{
		return mAction.IndexOf(action);
	}

	/// <summary>The action's primary key, or its alternate one; None for an unknown action.</summary>
	public KeyCode ActionGetKey(string action, bool alternate = false)
	{
		int index = IndexOf(action);
		if (index < 0)
		{
			return KeyCode.None;
		}
		return alternate ? mActions2[index] : mActions1[index];
	}

	/// <summary>Binds the key to the action's primary or alternate slot and remembers it.</summary>
	public void ActionReplace(string action, KeyCode keyCode, bool isPrimary)
	{
		int index = IndexOf(action);
		if (index < 0)
		{
			return;
		}
		if (isPrimary)
		{
			mActions1[index] = keyCode;
			PlayerPrefs.SetInt(PrefPrefix + action + "_1", (int)keyCode);
		}
		else
		{
			mActions2[index] = keyCode;
			PlayerPrefs.SetInt(PrefPrefix + action + "_2", (int)keyCode);
		}
		PlayerPrefs.Save();
	}

	public void ResetToDefaultActions()
	{
		for (int i = 0; i < DefaultActions.Length; i++)
		{
			PlayerPrefs.DeleteKey(PrefPrefix + DefaultActions[i].name + "_1");
			PlayerPrefs.DeleteKey(PrefPrefix + DefaultActions[i].name + "_2");
		}
		PlayerPrefs.Save();
		BuildMap();
	}

	/// <summary>A copy of the primary keys, indexed like mAction; changing it changes nothing here.</summary>
	public List<KeyCode> ActionMap1KeyCodes()
	{
		return new List<KeyCode>(mActions1);
	}

	/// <summary>A copy of the alternate keys, indexed like mAction.</summary>
	public List<KeyCode> ActionMap2KeyCodes()
	{
		return new List<KeyCode>(mActions2);
	}

	/// <summary>The localisation key naming action i.</summary>
	public string GetLoc(int index)
	{
		return mActionLoc[index];
	}

	/// <summary>Whether action i can be bound on the keyboard (controller-only actions cannot).</summary>
	public bool IsActionActive(int index)
	{
		return index >= 0 && index < mActionActive.Length && mActionActive[index];
	}

	/// <summary>A short label for a key, as shown on buttons: "1" for Alpha1, "" for none.</summary>
	public static string FriendlyName(KeyCode key)
	{
		if (key == KeyCode.None)
		{
			return "";
		}
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
		{
			return ((int)(key - KeyCode.Alpha0)).ToString();
		}
		return CLocalisationManager.GetTextFromKeyCode(key);
	}
}
