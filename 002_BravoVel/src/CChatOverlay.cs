/*
 * Shows the game's chat history as a scrollable window over a fixed pool of message items, with an
 * input field for sending. Init binds to an IGame and subscribes to its chat event, and every
 * scroll, open, hide or new message rebuilds the visible window through Redraw. scrollIndex counts
 * how many of the newest entries are skipped, so 0 means the window ends at the latest message.
 * Open and Hide drive Animator triggers and turn CActionManager.instance off while the chat is
 * open. Awake must have built the item pool before Redraw runs, because Redraw indexes that pool
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CChatOverlay : MonoBehaviour
{
	public bool isOpen { get; private set; }

	public int scrollIndex { get; private set; }

	/// <summary>
	/// Wires the buttons and input to their handlers, then builds the item pool once: one inactive
	/// ChatMessageItem per visible row, parented to logContainer.
	/// </summary>
	private void Awake()
	{
		EventDelegate.Set(this.mainChatBtn.onClick, delegate()
		{
			this.Toggle(true);
		});
		// Muting disables mainChatTgl and closes an open chat. Unmuting only enables the toggle
		// again and does not reopen the chat.
		EventDelegate.Set(this.muteChatTgl.onChange, delegate()
		{
			this.game.SetChatMute(this.muteChatTgl.value);
			this.mainChatTgl.enabled = !this.game.isChatMuted;
			if (this.game.isChatMuted)
			{
				this.Hide(false);
			}
		});
		EventDelegate.Set(this.chatIpt.onSubmit, delegate()
		{
			this.SubmitEnter();
		});
		EventDelegate.Set(this.chatIpt.onEscape, delegate()
		{
			this.Hide(false);
		});
		EventDelegate.Set(this.scrollDownBtn.onClick, delegate()
		{
			this.ScrollDown();
		});
		EventDelegate.Set(this.scrollUpBtn.onClick, delegate()
		{
			this.ScrollUp();
		});
		EventDelegate.Set(this.scrollToEndBtn.onClick, delegate()
		{
			this.ScrollToEnd();
		});
		for (int i = 0; i < this.maxChatEntries; i++)
		{
			ChatMessageItem chatMessageItem = UnityEngine.Object.Instantiate<ChatMessageItem>(this.chatItemPfb);
			chatMessageItem.transform.parent = this.logContainer;
			chatMessageItem.gameObject.SetActive(false);
			this.chatMessageItems.Add(chatMessageItem);
		}
	}

	/// <summary>
	/// Skips the redraw within half a second of Init, leaving the first draw to DelayedRedrawCo.
	/// </summary>
	private void OnEnable()
	{
		if (this.game != null && Time.time - this.timestampInit > 0.5f)
		{
			this.Redraw();
		}
	}

	private void OnDestroy()
	{
		if (this.game != null)
		{
			this.game.onChatAdded -= this.HandleOnChatAdded;
		}
	}

	/// <summary>
	/// Unsubscribes from any previously bound game first, so rebinding never leaves two handlers
	/// running. The first redraw is deferred one frame on Main.instance, so it does not depend on
	/// this component's own active state.
	/// </summary>
	public void Init(IGame game, bool isShowChatItemBG = false, bool isInitOpen = false, int initScrollIndex = 0, string initText = "")
	{
		Debug.Log("ChatOverlay.Init");
		CActionManager.instance.enabled = true;
		this.isShowChatItemBG = isShowChatItemBG;
		this.timestampInit = Time.time;
		if (this.game != null)
		{
			this.game.onChatAdded -= this.HandleOnChatAdded;
		}
		this.game = game;
		this.scrollIndex = initScrollIndex;
		this.chatIpt.value = initText;
		game.onChatAdded += this.HandleOnChatAdded;
		Main.instance.StartCoroutine(this.DelayedRedrawCo());
	}

	private IEnumerator DelayedRedrawCo()
	{
		yield return null;
		this.Redraw();
		yield break;
	}

	private void HandleOnChatAdded(ChatEntry chatEntry)
	{
		this.OnAddChatMessage(chatEntry);
	}

	public void Clear()
	{
		this.Redraw();
	}

	private void ScrollDown()
	{
		this.scrollIndex--;
		if (this.scrollIndex < 0)
		{
			this.scrollIndex = 0;
		}
		this.Redraw();
	}

	/// <summary>
	/// The upper limit keeps the oldest message in the last row. With 12 entries and 5 rows,
	/// scrollIndex stops at 7, which shows entries 4 down to 0. With 5 or fewer entries, the index
	/// does not move.
	/// </summary>
	private void ScrollUp()
	{
		if (this.game.chatHistory.Count > this.maxChatEntries)
		{
			this.scrollIndex++;
			if (this.scrollIndex > this.game.chatHistory.Count - this.maxChatEntries)
			{
				this.scrollIndex = this.game.chatHistory.Count - this.maxChatEntries;
			}
		}
		this.Redraw();
	}

	private void ScrollToEnd()
	{
		this.scrollIndex = 0;
		this.Redraw();
	}

	/// <summary>
	/// Any new message jumps the view back to the newest entries, whatever the current scroll
	/// position.
	/// </summary>
	public void OnAddChatMessage(ChatEntry chatEntry)
	{
		this.scrollIndex = 0;
		this.Redraw();
	}

	/// <summary>
	/// Relies on chatMessageItems holding at least maxChatEntries items, as Awake creates them.
	/// </summary>
	private void ClearEntries()
	{
		for (int i = 0; i < this.maxChatEntries; i++)
		{
			this.chatMessageItems[i].Clear();
			this.chatMessageItems[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fills rows from the newest visible entry backwards. With 12 entries, 5 rows and scrollIndex
	/// 2, newest is 9 and oldest is 5, so rows 0 to 4 show entries 9, 8, 7, 6 and 5. With 3
	/// entries, oldest clamps to 0 and only rows 0 to 2 are used. With an empty history, no row is
	/// shown.
	/// </summary>
	private void Redraw()
	{
		this.ClearEntries();
		int newestIndex = this.game.chatHistory.Count - this.scrollIndex - 1;
		int oldestIndex = newestIndex - (this.maxChatEntries - 1);
		if (oldestIndex < 0)
		{
			oldestIndex = 0;
		}
		int itemIndex = 0;
		float offsetY = 0f;
		for (int i = newestIndex; i >= oldestIndex; i--)
		{
			if (i >= 0)
			{
				ChatMessageItem chatMessageItem = this.chatMessageItems[itemIndex];
				chatMessageItem.gameObject.SetActive(true);
				// Each item is repopulated with the current open state, so Open and Hide must
				// change isOpen before they call Redraw.
				chatMessageItem.Populate(this.game.chatHistory[i], !this.isOpen, this.isShowChatItemBG);
				// Row 0 (the newest) sits lowest. Each older row is raised by its label height
				// plus ENTRY_GAP.
				offsetY += chatMessageItem.chatMessageLbl.height;
				Vector3 localPosition = chatMessageItem.transform.localPosition;
				localPosition.y = offsetY;
				chatMessageItem.transform.localPosition = localPosition;
				offsetY += ENTRY_GAP;
			}
			itemIndex++;
		}
		offsetY -= ENTRY_GAP;
		Vector3 localPosition2 = this.logContainer.transform.localPosition;
		// Puts the container's origin at the bottom edge of the panel's clip area (clipRange.w is
		// its height), so rows stack upward from there.
		localPosition2.y = -(this.logParentPanel.clipRange.w / 2f);
		this.logContainer.transform.localPosition = localPosition2;
	}

	public void SubmitEnter()
	{
		// Input that is empty or only whitespace closes the chat instead of sending.
		string text = this.chatIpt.value.Trim();
		if (!string.IsNullOrEmpty(text))
		{
			this.SubmitChat(text);
			return;
		}
		this.Hide(false);
	}

	/// <summary>
	/// While chat is muted, a closed chat plays the "Chat_Muted" trigger instead of opening.
	/// Nothing happens until a game and an animator are set.
	/// </summary>
	public void Toggle(bool isButtonToggle = false)
	{
		if (this.game == null)
		{
			return;
		}
		if (this.anim == null)
		{
			return;
		}
		if (this.isOpen)
		{
			this.Hide(isButtonToggle);
		}
		else if (this.game.isChatMuted)
		{
			this.anim.SetTrigger("Chat_Muted");
		}
		else
		{
			this.Open(isButtonToggle);
		}
	}

	public void Open(bool isManualClick = false)
	{
		if (this.isOpen)
		{
			return;
		}
		CActionManager.instance.StartCoroutine(this.OpenDelayedCo(isManualClick));
	}

	/// <summary>
	/// Opening waits one frame. Non-manual opens also set mainChatTgl to true.
	/// </summary>
	private IEnumerator OpenDelayedCo(bool isManualClick = false)
	{
		yield return null;
		this.isOpen = true;
		this.anim.ResetTrigger("Minimize");
		this.anim.SetTrigger("Expand");
		if (!isManualClick)
		{
			this.mainChatTgl.value = true;
		}
		CActionManager.instance.enabled = false;
		Vector3 localPosition = this.chatIpt.label.transform.localPosition;
		// Places the input text just after the "say" label. If that label is 80 wide, x is 16 + 80
		// = 96 and the width is 576 − 80 = 496, so the right edge stays at 592.
		localPosition.x = (float)(0x10 + this.chatSayLbl.width);
		this.chatIpt.label.transform.localPosition = localPosition;
		this.chatIpt.label.width = 0x240 - this.chatSayLbl.width;
		this.Redraw();
		if (CSteamControllerManager.instance.IsSteamDeck && isManualClick)
		{
			CSteamControllerManager.instance.StartChatMessageAction(CActionManager.ActionType.START);
		}
		yield break;
	}

	/// <summary>
	/// Global actions are turned back on only on the next frame, through HideDelayedCo.
	/// </summary>
	public void Hide(bool isManualClick = false)
	{
		if (!this.isOpen)
		{
			return;
		}
		this.anim.ResetTrigger("Expand");
		this.anim.SetTrigger("Minimize");
		this.isOpen = false;
		if (!isManualClick)
		{
			this.mainChatTgl.value = false;
		}
		this.chatIpt.isSelected = false;
		this.Redraw();
		CActionManager.instance.StartCoroutine(this.HideDelayedCo());
	}

	private IEnumerator HideDelayedCo()
	{
		yield return null;
		CActionManager.instance.enabled = true;
		yield break;
	}

	/// <summary>
	/// Adds the message to the local history before sending it. The player comes from CGameManager,
	/// or from the network layer if that is null. The chat closes even when nothing could be sent.
	/// </summary>
	public void SubmitChat(string message)
	{
		if (message != null)
		{
			IPlayerInfo playerInfo = CGameManager.localPlayerInfo ?? CNetworkManager.network.LocalPlayerInfo;
			if (playerInfo != null && this.game != null)
			{
				this.game.AddChatMessage(playerInfo, message);
				this.game.SendChat(message);
			}
			if (this.chatIpt != null)
			{
				this.chatIpt.value = "";
			}
		}
		this.Hide(false);
	}

	private IEnumerator ResetDelayedCo()
	{
		yield return null;
		this.chatIpt.isSelected = true;
		yield break;
	}

	/// <summary>
	/// Outside Steam Deck, the input is refocused on every frame while the chat is open.
	/// </summary>
	private void Update()
	{
		if (!CSteamControllerManager.instance.IsSteamDeck && this.isOpen && !this.chatIpt.isSelected)
		{
			this.chatIpt.isSelected = true;
		}
	}

	public ChatMessageItem chatItemPfb;

	public UIPanel logParentPanel;

	public Transform logContainer;

	public Animator anim;

	[Header("UI")]
	public UIToggledComponents comp;

	public UIToggle mainChatTgl;

	public UIButton mainChatBtn;

	public UIToggle muteChatTgl;

	public UIButton scrollUpBtn;

	public UIButton scrollDownBtn;

	public UIButton scrollToEndBtn;

	public UILabel chatSayLbl;

	public UIInput chatIpt;

	[Header("Variables")]
	public int maxChatEntries = 5;

	private const float ENTRY_GAP = 3f;

	private List<ChatMessageItem> chatMessageItems = new List<ChatMessageItem>();

	private bool isShowChatItemBG;

	private float timestampInit;

	private IGame game;
}
