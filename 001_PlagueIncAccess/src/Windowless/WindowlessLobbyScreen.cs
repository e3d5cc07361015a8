using System;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Plugin.Binders;

namespace PlagueIncAccess.Windowless
{
	/// <summary>
	/// "Multiplayer lobby". The pre-game setup: searching for an opponent, inviting a friend,
	/// editing your plague, and readying up.
	///
	/// The status row says plainly who is here, what rating and experience they have, which
	/// difficulty the match plays at, whether both of you are ready, and how long is left
	/// before the game readies you automatically. Every action says what it sets in motion.
	///
	/// All of the inspecting is reflection over the lobby in its current phase, because the
	/// lobby is built piece by piece as players join. The rows therefore read it freshly each
	/// time, and everything degrades to a quiet line when a piece is missing.
	/// </summary>
	public sealed class WindowlessLobbyScreen : WindowlessScreen
	{
		public override string Title => "Multiplayer lobby";

		/// <summary>Everything the lobby can be told to do. Each one checks the phase itself
		/// rather than trusting that the row is on screen.</summary>
		private readonly List<LobbyAction> _actions = new List<LobbyAction>();

		public WindowlessLobbyScreen()
		{
			_actions.Add(new LobbyAction
			{
				Label = () => MeReady() ? "Cancel ready" : "Ready up",
				What =
					"Tells your opponent you are ready. The match begins once both of you are ready, or when the lobby countdown runs out and readies you automatically.",
				Available = ReadyGate,
				Run = CommitReady
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Start the match",
				What =
					"Starts a practice match against the computer. In a match against a real player there is no start button: the game begins by itself once both of you are ready.",
				Available = () =>
				{
					// The phase is read once so every comparison here sees the same value.
					string p = Phase();
					if (p == SPractice) return Gate.Yes();
					if (p == SWaitStart)
						return Gate.No("the match starts by itself once both players are ready");
					if (p == SBothReady || p == SStarting) return Gate.No("the match is already starting");
					if (p == SEntrance || p == SInit) return Gate.No("you are not in a match yet");
					return Gate.No("waiting for an opponent");
				},
				Run = () => InvokeOnLobby("StartPracticeMatch")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Find a quick match",
				What = "Searches for a random opponent of a similar rating.",
				Available = () => LiveOnly(SEntrance, "you are already in a match"),
				Run = () => InvokeOnLobby("PressQuickMatch")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Invite a friend",
				What = "Creates a private lobby and lets you invite a Steam friend.",
				Available = () => LiveOnly(SEntrance, "you are already in a match"),
				Run = () => InvokeOnLobby("InviteFriend")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Send the Steam invite",
				What = "Opens the Steam overlay so you can pick which friend to invite to this lobby.",
				Available = () =>
				{
					if (Phase() != SWaitFriends) return Gate.No("choose Invite a friend first");
					// An owner value that cannot be read (null) does not block the invite. Only a
					// definite false blocks it.
					bool? owner = LobbyIsOwner();
					if (owner == false) return Gate.No("only the player who created the lobby can invite");
					return Gate.Yes();
				},
				Run = () => InvokeOnLobby("ShowInviteDialogue")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Practice against the computer",
				What =
					"Sets up an offline practice match against an AI plague. Nothing is sent over the network and your rating is not affected.",
				Available = () =>
				{
					if (Phase() != SEntrance) return Gate.No("you are already in a match");
					return Gate.Yes();
				},
				Run = () => InvokeOnLobby("ClickPracticeMatch")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Edit my plague",
				What =
					"Opens the plague editor to choose your disease type and your three genes. Leave it again with Finish and close, or with Escape.",
				Available = () =>
				{
					if (PlagueEditorOpen()) return Gate.No("the editor is already open");
					string p = Phase();
					if (p == SBothReady || p == SStarting)
						return Gate.No("your plague is locked in, the match is starting");
					if (p == SEntrance || p == SInit) return Gate.No("start looking for a match first");
					return Gate.Yes();
				},
				Run = () => InvokeOnLobby("EditPlague")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Finish editing my plague",
				What = "Closes the plague editor and saves your choices. You cannot ready up until the editor is closed.",
				Available = () =>
					PlagueEditorOpen() ? Gate.Yes() : Gate.No("the plague editor is not open"),
				Run = () => InvokeOnLobby("FinishEditPlague")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => {
					// Phase() is read twice and may change in between. Either way the result is
					// only a label choice.
					bool searching = Phase() == SSearching || Phase() == SWaitFriends;
					return searching ? "Stop searching" : "Leave the match";
				},
				What =
					"Disconnects from this lobby and returns you to the multiplayer entry screen.",
				Available = () =>
				{
					string p = Phase();
					if (p == SEntrance) return Gate.No("you are not in a match, use Back to leave multiplayer");
					if (p == SInit) return Gate.No("the lobby is still starting up");
					if (p == SStarting) return Gate.No("the match has already started");
					return Gate.Yes();
				},
				Run = () => InvokeOnLobby("CancelFromLobby")
			});
			_actions.Add(new LobbyAction
			{
				Label = () => "Back to the multiplayer menu",
				What = "Leaves the lobby entirely and returns to the versus and co-op chooser.",
				Available = () => LiveOnly(SEntrance, "leave the match first"),
				Run = () => InvokeOnLobby("PressGoBack")
			});
		}

		protected override void BuildRows(List<ModelRow> rows)
		{
			// Group "Lobby": the state, who is here, what is happening, how long there is.
			// The countdown to the forced ready sits on the state row rather than as a row of
			// its own, so there is exactly one thing holding that clock.
			rows.Add(new ModelRow
			{
				Label = PhaseRowLabel(),
				Tag = TagPhase,
				Group = "Lobby",
				Detail = StatusLine
			});

			rows.Add(new ModelRow { Label = MeRowLabel(), Tag = TagMe, Group = "Players", Detail = MeDetail });
			rows.Add(new ModelRow
			{
				Label = OpponentRowLabel(), Tag = TagOpponent, Group = "Players", Detail = OpponentDetail
			});
			rows.Add(new ModelRow { Label = SettingsRowLabel(), Tag = TagSettings, Group = "Match", Detail = SettingsDetail });

			// Group "Actions": every lobby choice, with an unavailable variant per reason so
			// arrow-walking reveals why an action is not on offer right now rather than the
			// row simply vanishing from under the focus.
			foreach (LobbyAction action in _actions)
			{
				// Each row's lambdas are bound to their own copy of the action, so Detail and
				// Commit act on that row's action.
				LobbyAction captured = action;
				// The gate is evaluated once when the row is built, for the label. Commit
				// evaluates it again at press time, because the phase may have moved on since.
				Gate gate = Evaluate(captured);
				string visible = SafeLabel(captured);
				rows.Add(new ModelRow
				{
					Label = gate.Ok ? visible : visible + ", unavailable, " + (gate.Reason ?? "not available right now"),
					Tag = captured,
					Group = "Actions",
					Detail = () => Describe(captured),
					Commit = () => Commit(captured)
				});
			}
		}

		// ------------------------------------------------------------------ Lobby actions

		/// <summary>
		/// Ready, said correctly. The widget is set first; if the game's own ready state did
		/// not follow, the game's own handler is run, which is what its click does. Both are
		/// checked afterwards, and a failure is spoken plainly, because the match starting
		/// without you is the cost of getting this wrong.
		/// </summary>
		private void CommitReady()
		{
			object lobby = Lobby();
			if (lobby == null)
			{
				Say("The lobby is not ready yet.", interrupt: true);
				return;
			}

			// The target state is worked out once, before anything is touched. Every check that
			// follows compares against it, not against a fresh read of the flag.
			bool willBeReady = !MeReady();
			object toggle = ReadyToggle(lobby);
			if (toggle == null)
			{
				Say(
					"The ready control is not on screen yet. Wait for your opponent to finish joining.",
					interrupt: true);
				return;
			}

			bool widgetWouldNotSet = false;
			try
			{
				PropertyInfo value = toggle.GetType().GetProperty("value", BF);
				if (value == null)
				{
					Say("The ready control could not be used.", interrupt: true);
					return;
				}

				// Setting the value can throw. That is caught below so the result is still
				// checked, and the failure is carried in widgetWouldNotSet.
				value.SetValue(toggle, willBeReady, null);
			}
			catch (Exception e)
			{
				// The handler is what matters; the widget is the game's own display afterwards.
				widgetWouldNotSet = true;
				AccessibilityUtils.LogFatalError(e);
			}

			bool now = MeReady();
			// The game's handler runs only when the game's flag lags behind but the widget already
			// holds the target value. An unreadable widget gives a null ToggleValue, which never
			// equals a bool, so the handler is skipped in that case.
			if (now != willBeReady && ToggleValue(toggle) == willBeReady &&
				InvokeReadyHandler(lobby))
				now = MeReady();

			// The announcement depends on the game's own flag, not on the widget. A widget that
			// threw is still reported as a success, with a caveat.
			if (now == willBeReady)
			{
				if (widgetWouldNotSet)
					Say(
						willBeReady
							? "You are ready, but your opponent may not have been told."
							: "Ready cancelled, but your opponent may not have been told.",
						interrupt: true);
				else if (willBeReady)
					Say(
						OppReady()
							? "You are ready. Both players ready, the match is starting."
							: "You are ready. Waiting for your opponent.",
						interrupt: true);
				else Say("Ready cancelled.", interrupt: true);
				return;
			}

			// This is checked only when cancelling. A toggle that refuses to clear keeps the
			// player ready, and that is reported as a rule of the game, not as a failed press.
			if (!willBeReady && ClearIsRefused(toggle))
			{
				// A toggle with "Can be None" off must have one option set, so clearing it is
				// refused by design. Say that rather than implying the press failed.
				Say(
					"Ready cannot be cancelled here; the game does not allow it. You are still ready.",
					interrupt: true);
				return;
			}

			Say(
				willBeReady
					? "Ready did not register, and retrying will not help. The lobby's ready control is not accepting input yet."
					: "Ready could not be cancelled. You are still ready.",
				interrupt: true);
		}

		private Gate ReadyGate()
		{
			if (Lobby() == null) return Gate.No("the lobby is not open");
			if (PlagueEditorOpen()) return Gate.No("finish editing your plague first");
			string p = Phase();
			if (p == SWaitStart) return Gate.Yes();
			if (p == SBothReady || p == SStarting)
				return Gate.No("both players are ready, the match is starting");
			if (p == SPractice) return Gate.No("practice matches use Start the match instead");
			if (p == SSearching) return Gate.No("still searching for an opponent");
			if (p == SWaitFriends) return Gate.No("waiting for your friend to join");
			if (p == SConnecting) return Gate.No("still connecting to your opponent");
			if (p == SEntrance || p == SInit) return Gate.No("you are not in a match yet");
			// Phases not listed here, including an empty string when the lobby cannot be read, are
			// refused.
			return Gate.No("not available in this phase");
		}

		/// <summary>
		/// This gate is true only in exactly the given phase. Every other phase gives the single
		/// reason passed in.
		/// </summary>
		private Gate LiveOnly(string state, string why)
		{
			return Phase() == state ? Gate.Yes() : Gate.No(why);
		}

		// ------------------------------------------------------------------ Status lines

		/// <summary>
		/// The whole lobby: who is here, whether both of you are ready, how long is left
		/// before the game takes that decision away from you, and the match settings. Spoken
		/// as one paragraph so a single arrow press gives the whole picture.
		/// </summary>
		public string StatusLine()
		{
			System.Text.StringBuilder sb =
				new System.Text.StringBuilder(StatusCapacity);
			try
			{
				object lobby = Lobby();
				// Once the lobby is missing, nothing else can be read, so this returns before
				// anything is appended.
				if (lobby == null) return "The multiplayer lobby is not open.";

				sb.Append(PhaseSentence());

				string who = OpponentName();
				if (string.IsNullOrEmpty(who)) { sb.Append(" No opponent yet."); }
				else if (ReadyIsMeaningful()) { sb.Append(" Opponent ").Append(who).Append(", "); sb.Append(OppReady() ? "ready." : "not ready."); }
				else { sb.Append(" Opponent ").Append(who).Append('.'); }
				if (ReadyIsMeaningful()) sb.Append(" You are ").Append(MeReady() ? "ready." : "not ready.");

				int secs = CountdownSeconds();
				// A value of -1 means there is no countdown, and the sentence is then left out.
				if (secs >= 0)
				{
					sb.Append(' ').Append(CountdownSentence(secs));
				}

				string settings = SettingsRowLabel();
				if (!string.IsNullOrEmpty(settings)) sb.Append(' ').Append(settings).Append('.');
			}
			catch (Exception e)
			{
				PIALog.Error("WindowlessLobby StatusLine", e);
				// If reading fails partway, whatever was already built is still spoken. The fixed
				// sentence is used only when nothing was appended.
				if (sb.Length == 0) return "Lobby status could not be read.";
			}

			return sb.ToString();
		}

		/// <summary>Just the state. The countdown belongs to the state, not to a row of its own.</summary>
		private string PhaseRowLabel()
		{
			string label = "Status, " + PhaseName();
			int secs = CountdownSeconds();
			// "1 second left" is singular, and every other count is plural, including 0.
			if (secs >= 0) label += ", " + secs + (secs == 1 ? " second left" : " seconds left");
			return label;
		}

		private string MeRowLabel()
		{
			string name = MeName();
			return "You" + (string.IsNullOrEmpty(name) ? "" : ", " + name) +
			       (ReadyIsMeaningful() ? ", " + (MeReady() ? "ready" : "not ready") : "") +
			       (PlagueEditorOpen() ? ", editing your plague" : "");
		}

		/// <summary>
		/// Whether the ready rows say anything. In the search, the friend wait and the
		/// connecting phase "not ready" describes a lobby that never got this far.
		/// </summary>
		private bool ReadyIsMeaningful()
		{
			// In an AI game the ready wording is dropped everywhere, because the computer is
			// always ready.
			if (IsAiGame()) return false;
			string p = Phase();
			// Ready is meaningful only in these three phases. In every earlier phase "not ready"
			// would describe a step the lobby has not reached.
			return p == SWaitStart || p == SBothReady || p == SStarting;
		}

		private string OpponentRowLabel()
		{
			if (IsAiGame()) return "Opponent, the computer, always ready";
			string name = OpponentName();
			if (string.IsNullOrEmpty(name))
			{
				string p = Phase();
				if (p == SSearching) return "Opponent, none yet, searching";
				if (p == SWaitFriends) return "Opponent, none yet, waiting for your friend";
				if (p == SConnecting) return "Opponent, connecting";
				return "Opponent, none yet";
			}

			if (!ReadyIsMeaningful()) return "Opponent, " + name;
			return "Opponent, " + name + ", " + (OppReady() ? "ready" : "not ready");
		}

		private string SettingsRowLabel()
		{
			List<string> parts = new List<string>(4);
			parts.Add(IsCoop() ? "Co-op" : "Versus");
			string difficulty = DifficultyName();
			if (!string.IsNullOrEmpty(difficulty)) parts.Add(difficulty);
			if (IsAiGame()) parts.Add("practice against the computer");
			else
			{
				string friendMode = FriendModeName();
				if (!string.IsNullOrEmpty(friendMode)) parts.Add(friendMode);
			}

			return "Match, " + string.Join(", ", parts.ToArray());
		}

		private string MeDetail()
		{
			List<string> parts = new List<string>(5);
			string name = MeName();
			parts.Add(string.IsNullOrEmpty(name) ? "You" : name);
			if (ReadyIsMeaningful()) parts.Add(MeReady() ? "ready" : "not ready");
			string plague = MyPlagueName();
			if (!string.IsNullOrEmpty(plague)) parts.Add("plague " + plague);
			string type = MyDiseaseTypeName();
			if (!string.IsNullOrEmpty(type)) parts.Add(type);
			string record = RatingSummary(MePlayer());
			if (!string.IsNullOrEmpty(record)) parts.Add(record);
			if (PlagueEditorOpen()) parts.Add("the plague editor is open; close it before you ready up");
			return string.Join(". ", parts.ToArray()) + ".";
		}

		private string OpponentDetail()
		{
			if (IsAiGame())
				return "Your opponent is the computer. Practice matches do not change your rating.";

			string name = OpponentName();
			if (string.IsNullOrEmpty(name)) return "No opponent has joined yet. " + PhaseSentence();

			List<string> parts = new List<string>(5);
			parts.Add(name);
			if (ReadyIsMeaningful()) parts.Add(OppReady() ? "ready" : "not ready yet");
			string record = RatingSummary(OpponentPlayer());
			if (!string.IsNullOrEmpty(record)) parts.Add(record);
			string plague = OppPlagueName();
			if (!string.IsNullOrEmpty(plague)) parts.Add("plague " + plague);
			string type = OppDiseaseTypeName();
			if (!string.IsNullOrEmpty(type)) parts.Add(type);
			// The hint is given only when the opponent is not ready and no plague name has been
			// read.
			if (!OppReady() && string.IsNullOrEmpty(plague))
				parts.Add("their plague is not revealed until they ready up");
			return string.Join(". ", parts.ToArray()) + ".";
		}

		private string SettingsDetail()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(160);
			sb.Append(IsCoop()
				? "Co-op: you and your opponent play the same plague against the world."
				: "Versus: two plagues racing each other.");

			string difficulty = DifficultyName();
			if (!string.IsNullOrEmpty(difficulty))
			{
				sb.Append(" Difficulty ").Append(difficulty);
				int mine = Int(Lobby(), "p1Difficulty");
				int theirs = Int(Lobby(), "p2Difficulty");
				// This mirrors the Math.Min in DifficultyName. The note is added only when the two
				// choices differ.
				if (IsCoop() && !IsAiGame() && mine != theirs)
					sb.Append(", the easier of the two players' choices");
				sb.Append('.');
			}

			if (!IsAiGame())
			{
				string friendMode = FriendModeName();
				if (!string.IsNullOrEmpty(friendMode)) sb.Append(' ').Append(friendMode).Append('.');
			}

			int secs = CountdownSeconds();
			if (secs >= 0) sb.Append(' ').Append(CountdownSentence(secs));
			return sb.ToString();
		}

		// ------------------------------------------------------------------ Action plumbing

		private void Commit(LobbyAction a)
		{
			Gate gate = Evaluate(a);
			if (!gate.Ok)
			{
				Say(SafeLabel(a) + " is unavailable. " + (gate.Reason ?? "It cannot be used right now") + ".",
					interrupt: true);
				return;
			}

			if (a.Run == null)
			{
				Say(SafeLabel(a) + " cannot be used from here.", interrupt: true);
				return;
			}

			try
			{
				a.Run();
			}
			catch (Exception e)
			{
				AccessibilityUtils.LogFatalError(e);
				Say(SafeLabel(a) + " failed.", interrupt: true);
			}
		}

		private static Gate Evaluate(LobbyAction a)
		{
			// An action with no gate is always offered.
			if (a.Available == null) return Gate.Yes();
			try
			{
				return a.Available();
			}
			catch (Exception e)
			{
				PIALog.Error("WindowlessLobby gate", e);
				// A gate that throws counts as available, so a broken check cannot hide an action.
				// Any failure of Run is still caught in Commit.
				return Gate.Yes();
			}
		}

		private static string SafeLabel(LobbyAction a)
		{
			try
			{
				// A missing label delegate and a null label both read "Action".
				return (a.Label == null ? "Action" : a.Label()) ?? "Action";
			}
			catch
			{
				return "Action";
			}
		}

		private string Describe(LobbyAction a)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(192);
			sb.Append(SafeLabel(a)).Append(". ");
			Gate gate = Evaluate(a);
			if (!gate.Ok) sb.Append("Unavailable: ").Append(gate.Reason ?? "not available right now").Append(". ");
			if (!string.IsNullOrEmpty(a.What)) sb.Append(a.What);
			return sb.ToString();
		}

		// ------------------------------------------------------------------ Reading the game

		/// <summary>The lobby's own phase name, with nothing between to translate.</summary>
		private string Phase()
		{
			try
			{
				object lobby = Lobby();
				// The phase is the enum's name from ToString. Any failure gives "", which matches
				// no phase constant.
				object p = lobby?.GetType().GetField("currentUIState", BF)?.GetValue(lobby);
				return p == null ? "" : p.ToString();
			}
			catch
			{
				return "";
			}
		}

		private string PhaseName()
		{
			switch (Phase())
			{
				case SInit: return "starting up";
				case SEntrance: return "choosing how to play";
				case SSearching: return "searching for an opponent";
				case SWaitFriends: return "waiting for a friend to join";
				case SConnecting: return "connecting to your friend";
				case SWaitStart: return "opponent found, get ready";
				case SBothReady: return "both players ready, match starting";
				case SStarting: return "match starting";
				case SPractice: return "practice match ready to start";
				// An unknown phase name is spoken as it stands, so a new state is heard instead of
				// being hidden.
				default: return Phase() == "" ? "unknown" : "unrecognised phase " + Phase();
			}
		}

		/// <summary>One sentence about what this screen is waiting for.</summary>
		private string PhaseSentence()
		{
			switch (Phase())
			{
				case SInit: return "The lobby is still starting up.";
				case SEntrance: return "Lobby. Choose quick match, invite a friend, or practice.";
				case SSearching: return "Searching for an opponent.";
				case SWaitFriends: return "Waiting for your friend to join.";
				case SConnecting: return "Connecting to your friend.";
				case SWaitStart: return "Opponent found. Edit your plague, then ready up.";
				case SBothReady: return "Both players ready. The match is starting.";
				case SStarting: return "The match is starting now.";
				case SPractice: return "Practice match ready. Choose Start the match.";
				default: return "Lobby.";
			}
		}

		/// <summary>
		/// Seconds left on whichever countdown is running in the current phase: the editing
		/// countdown, or the final one once both players are ready. -1 when there is none to
		/// speak of (no countdown running, the game already underway, or no lobby).
		/// </summary>
		public int CountdownSeconds()
		{
			try
			{
				object lobby = Lobby();
				if (lobby == null) return -1;
				if (Flag(lobby, "hasGameStarted")) return -1;

				// Only when both flags are set does the final countdown apply. In every other case
				// the editing countdown is read. OppReady is always true in an AI game, so there
				// MeReady alone decides.
				bool bothReady = MeReady() && OppReady();
				DateTime stamp = bothReady
					? Date(lobby, "startFinalReadiedCountdownTimeStamp")
					: Date(lobby, "startEditingCountdownTimeStamp");
				// A stamp of DateTime.MaxValue or default(DateTime) means the countdown was never
				// started. Date() also returns default when the field is missing or is not a
				// DateTime.
				if (stamp == DateTime.MaxValue || stamp == default(DateTime)) return -1;

				TimeSpan total = bothReady
					? Span(lobby, "readyDuration", "READY_DURATION_SECS", fallbackSecs: 10)
					: Span(lobby, "editingDuration", "EDITING_DURATION_SECS", fallbackSecs: 60);

				// The time elapsed since the stamp is taken from the full duration. For example, a
				// 60 s editing window stamped 15.3 s ago leaves 44.7 s, which is rounded up to 45,
				// so "0 seconds" is spoken only once the time has truly run out.
				double left = total.TotalSeconds - (DateTime.Now - stamp).TotalSeconds;
				// Anything more than 6000 s away cannot belong to a 10 s or 60 s window, so the
				// stamp is treated as meaningless and no countdown is spoken.
				if (left > 6000.0) return -1;
				// This clamp keeps an overdue countdown at 0 instead of going negative, because -1
				// is the "no countdown" value.
				if (left < 0.0) left = 0.0;
				return (int)Math.Ceiling(left);
			}
			catch
			{
				return -1;
			}
		}

		private string CountdownSentence(int secs)
		{
			string when = secs + (secs == 1 ? " second" : " seconds");
			return MeReady() && OppReady()
				? "The match starts in " + when + "."
				: when + " left to finish editing; you will be readied automatically when it runs out.";
		}

		private bool MeReady()
		{
			return Flag(Lobby(), "hasMeReadied");
		}

		private bool OppReady()
		{
			// An AI opponent is always ready; reporting otherwise would leave a practice match
			// looking as if it could never start.
			if (IsAiGame()) return true;
			return Flag(Lobby(), "hasOppReadied");
		}

		// ------------------------------------------------------------------ Players and plagues

		/// <summary>The local player's record, from the lobby or else from the network manager.</summary>
		private object MePlayer()
		{
			object lobby = Lobby();
			object p = Get(lobby, "myPlayer");
			if (p != null) return p;
			// The lobby's own field is read first. The network manager is the fallback while the
			// lobby has not filled it in.
			return NetProp("LocalPlayerInfo");
		}

		private object OpponentPlayer()
		{
			object lobby = Lobby();
			object p = Get(lobby, "opponentPlayer");
			if (p != null) return p;
			p = NetProp("OpponentPlayerInfo");
			if (p != null) return p;
			// Last resort: the second entry of the network manager's player list.
			try
			{
				// This is used only when the list has at least two entries. Index 1 is taken as
				// the opponent.
				if (NetProp("PlayerInfos") is System.Collections.IList infos && infos.Count > 1)
					return infos[1];
			}
			catch
			{
			}

			return null;
		}

		private string MeName()
		{
			return Str(MePlayer(), "name");
		}

		private string OpponentName()
		{
			// The game's localised AI name is preferred. When the key cannot be resolved, "the
			// computer" is used.
			if (IsAiGame()) return Localise("MP_AI_Name") ?? "the computer";
			return Str(OpponentPlayer(), "name");
		}

		/// <summary>
		/// "rating 2400, 18 matches played", from the profile the game has already fetched for
		/// that player. The count is the one of the mode being played: versus and co-op
		/// matches are counted apart, so the screen never substitutes one for the other.
		/// </summary>
		private string RatingSummary(object player)
		{
			try
			{
				object stats = Get(player, "playerStats");
				if (stats == null) return null;
				int rating = Int(stats, "MP_Rating");
				// The played count comes from versus and co-op counters that are kept apart, and
				// the one for the current mode is read.
				int played = Int(stats, IsCoop() ? "MP_Coop_GamesPlayed" : "MP_GamesPlayed");
				List<string> parts = new List<string>(2);
				// A zero rating or zero count is left out, because a missing field also reads as
				// 0. When both are missing the result is null.
				if (rating > 0) parts.Add("rating " + rating);
				if (played > 0) parts.Add(played + (played == 1 ? " match played" : " matches played"));
				return parts.Count == 0 ? null : string.Join(", ", parts.ToArray());
			}
			catch
			{
				return null;
			}
		}

		/// <summary>"my Crimson Death", exactly as the lobby's own name box reads it.</summary>
		private string MyPlagueName()
		{
			try
			{
				object lobby = Lobby();
				MethodInfo getName = lobby?.GetType().GetMethod("GetDiseaseName", BF, null,
					Type.EmptyTypes, null);
				return getName?.Invoke(lobby, null) as string;
			}
			catch
			{
				return null;
			}
		}

		private string MyDiseaseTypeName()
		{
			try
			{
				object editor = Get(Lobby(), "plagueEditorUI");
				object type = editor?.GetType().GetProperty("insertedDiseaseType", BF)
					?.GetValue(editor, null);
				return DiseaseDisplayName(type);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The opponent's plague, only once revealed. Until then the plague panel has nothing
		/// to show and naming a plague that is not in play would just be wrong.
		/// </summary>
		private string OppPlagueName()
		{
			return Str(Lobby(), "previewOpponentName");
		}

		private string OppDiseaseTypeName()
		{
			// The disease type stays hidden until the opponent readies, except against the AI.
			if (!OppReady() && !IsAiGame()) return null;
			return DiseaseDisplayName(Get(Lobby(), "previewOpponentDisease"));
		}

		private static string DiseaseDisplayName(object diseaseTypeEnum)
		{
			if (diseaseTypeEnum == null) return null;
			try
			{
				string loc = InvokeStatic1("CGameManager", "GetDiseaseNameLoc", diseaseTypeEnum) as string;
				if (!string.IsNullOrEmpty(loc)) return loc;
				// GetDiseaseName returns a localisation key; resolve it because speaking the
				// key is no use at all.
				string key = InvokeStatic1("CGameManager", "GetDiseaseName", diseaseTypeEnum) as string;
				// The key itself is spoken only when localisation returns nothing.
				return string.IsNullOrEmpty(key) ? null : Localise(key) ?? key;
			}
			catch
			{
				return null;
			}
		}

		private bool IsCoop()
		{
			try
			{
				object type = Get(Lobby(), "gameType");
				return type != null && string.Equals(type.ToString(), "CoopMP", StringComparison.Ordinal);
			}
			catch
			{
				return false;
			}
		}

		private bool IsAiGame()
		{
			return Flag(Lobby(), "isAIGame");
		}

		/// <summary>
		/// Which difficulty preset this co-op match will play at, by its real name. Against a
		/// person the two of you can have chosen different presets; the row names the easier
		/// of the two.
		/// </summary>
		private string DifficultyName()
		{
			// A difficulty is named only in co-op, so the settings in versus stay at mode and
			// friend mode.
			if (!IsCoop()) return null;
			try
			{
				object lobby = Lobby();
				if (lobby == null) return null;
				int mine = Int(lobby, "p1Difficulty");
				int theirs = Int(lobby, "p2Difficulty");
				// In a co-op match against a person, the lower preset index is used. For example,
				// mine 3 and theirs 1 gives 1. Against the AI, only the local choice counts.
				int effective = IsAiGame() ? mine : Math.Min(mine, theirs);

				Type cgm = TypeCache.Resolve("CGameManager");
				MethodInfo name = cgm?.GetMethod("GetDifficultyLocalisedString",
					SF, null,
					new Type[] { typeof(int), typeof(bool) }, null);
				// The signature is fixed at (int, bool), and false is always passed. If the method
				// is missing or returns empty, the number is spoken instead.
				string text = name?.Invoke(null, new object[] { effective, false }) as string;
				return !string.IsNullOrEmpty(text) ? text : "difficulty " + effective;
			}
			catch
			{
				return null;
			}
		}

		private string FriendModeName()
		{
			try
			{
				object mode = Get(Get(Lobby(), "lobbyParams"), "friendMode");
				if (mode == null) return null;
				switch (mode.ToString())
				{
					case "Public": return "public match";
					case "Friends": return "friends only";
					case "Private": return "private";
					default: return null;
				}
			}
			catch
			{
				return null;
			}
		}

		private bool PlagueEditorOpen()
		{
			return Flag(Get(Lobby(), "plagueEditorUI"), "isActive");
		}

		// ------------------------------------------------------------------ Ready

		/// <summary>The player-one ready widget, the only one that is the local player's.</summary>
		private static object ReadyToggle(object lobby)
		{
			try
			{
				object status = Get(lobby, "gameModeStatusUI");
				object toggle = Get(status, "p1StatusToggle");
				return Alive(toggle) ? toggle : null;
			}
			catch
			{
				return null;
			}
		}

		private static bool? ToggleValue(object toggle)
		{
			try
			{
				if (toggle == null) return null;
				PropertyInfo value = toggle.GetType().GetProperty("value", BF);
				if (value == null) return null;
				return Convert.ToBoolean(value.GetValue(toggle, null));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Runs the game's own ready handler, the same call its click makes. The handler is
		/// private and takes no arguments, so it is found by name.
		/// </summary>
		private static bool InvokeReadyHandler(object lobby)
		{
			try
			{
				if (lobby == null) return false;
				// The lookup is by name only. Overloads with that name make GetMethod throw
				// AmbiguousMatchException, which is caught and reported as false. A method that
				// takes parameters is also refused, because it is invoked with none.
				MethodInfo handler = lobby.GetType().GetMethod(ReadyHandlerName, BF);
				if (handler == null || handler.GetParameters().Length != 0) return false;
				handler.Invoke(lobby, null);
				return true;
			}
			catch (Exception e)
			{
				AccessibilityUtils.LogFatalError(e);
				return false;
			}
		}

		/// <summary>
		/// Whether the toggle refuses to be cleared, so an unwound ready is not mistaken for
		/// something the screen failed to do.
		/// </summary>
		private static bool ClearIsRefused(object toggle)
		{
			try
			{
				if (toggle == null) return false;
				Type type = toggle.GetType();
				// Group 0 means the toggle is not in a group, and an ungrouped toggle can always
				// be cleared.
				int group = Convert.ToInt32(type.GetField("group", BF)?.GetValue(toggle) ?? 0);
				if (group == 0) return false;
				bool canBeNone =
					Convert.ToBoolean(type.GetField("optionCanBeNone", BF)?.GetValue(toggle) ?? false);
				if (canBeNone) return false;
				// Only after it has been set up; before that nothing is selected and there is
				// simply nothing to undo.
				bool started = Convert.ToBoolean(type.GetField("mStarted", BF)?.GetValue(toggle) ?? false);
				return started;
			}
			catch
			{
				return false;
			}
		}

		// ------------------------------------------------------------------ Calling the game

		/// <summary>
		/// Invokes a method the game defines on the lobby. Resolved by name and required to
		/// take nothing: a wrong signature is refused rather than guessed at.
		/// </summary>
		private void InvokeOnLobby(string method)
		{
			object lobby = Lobby();
			if (lobby == null)
			{
				Say("The lobby is not ready yet.", interrupt: true);
				return;
			}

			// Type.EmptyTypes limits the match to a parameterless overload. When none exists the
			// throw is caught in Commit, which logs it and says the action failed.
			MethodInfo m = lobby.GetType().GetMethod(method, BF, null, Type.EmptyTypes, null);
			if (m == null) throw new MissingMethodException("MultiplayerLobbyScreen." + method);
			m.Invoke(lobby, null);
		}

		private static object Lobby()
		{
			try
			{
				Type t = TypeCache.Resolve("MultiplayerLobbyScreen");
				if (t == null) return null;
				// The instance reference first; FindObjectOfType only when that is gone.
				object inst = t.GetField("instance", SF)
					?.GetValue(null);
				if (Alive(inst)) return inst;
				// UnityEngine.Object's == treats a destroyed object as null, so a stale result
				// also reads as no lobby.
				UnityEngine.Object found = UnityEngine.Object.FindObjectOfType(t);
				return found == null ? null : (object)found;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>A property of the network manager, which is where the lobby keeps both players.</summary>
		private static object NetProp(string prop)
		{
			try
			{
				Type t = TypeCache.Resolve("CNetworkManager");
				object net = t?.GetField("network", SF)
					?.GetValue(null);
				if (!Alive(net)) return null;
				return net.GetType().GetProperty(prop, BF)?.GetValue(net, null);
			}
			catch
			{
				return null;
			}
		}

		private static bool? LobbyIsOwner()
		{
			try
			{
				Type t = TypeCache.Resolve("CNetworkManager");
				object net = t?.GetField("network", SF)
					?.GetValue(null);
				if (!Alive(net)) return null;
				object handler = net.GetType().GetProperty("LobbyHandler", BF)?.GetValue(net, null);
				if (handler == null) return null;
				object owner = handler.GetType().GetProperty("IsOwner", BF)?.GetValue(handler, null);
				// The result is null when the owner cannot be determined, so callers can tell
				// "unknown" apart from "not owner".
				return owner == null ? (bool?)null : Convert.ToBoolean(owner);
			}
			catch
			{
				return null;
			}
		}

		// ------------------------------------------------------------------ Field reads

		private static object Get(object owner, string field)
		{
			try
			{
				return owner?.GetType().GetField(field, BF)?.GetValue(owner);
			}
			catch
			{
				return null;
			}
		}

		private static string Str(object owner, string field)
		{
			try
			{
				string s = owner?.GetType().GetField(field, BF)?.GetValue(owner) as string;
				// Strings come back trimmed, and an empty one becomes null, so callers only need
				// an IsNullOrEmpty check.
				return string.IsNullOrEmpty(s) ? null : s.Trim();
			}
			catch
			{
				return null;
			}
		}

		private static bool Flag(object owner, string field)
		{
			try
			{
				object v = owner?.GetType().GetField(field, BF)?.GetValue(owner);
				// A missing field, a non-bool field or a null owner all read as false.
				return v is bool && (bool)v;
			}
			catch
			{
				return false;
			}
		}

		private static int Int(object owner, string field)
		{
			try
			{
				object v = owner?.GetType().GetField(field, BF)?.GetValue(owner);
				// Null reads as 0. A value that cannot be converted throws inside the try, which
				// also gives 0.
				return v == null ? 0 : Convert.ToInt32(v);
			}
			catch
			{
				return 0;
			}
		}

		private static DateTime Date(object owner, string field)
		{
			try
			{
				object v = owner?.GetType().GetField(field, BF)?.GetValue(owner);
				return v is DateTime ? (DateTime)v : default(DateTime);
			}
			catch
			{
				return default(DateTime);
			}
		}

		private static TimeSpan Span(object owner, string field, string constName, int fallbackSecs)
		{
			try
			{
				object v = owner?.GetType().GetField(field, BF)?.GetValue(owner);
				// The order is the instance field, then the static constant, then the fallback. A
				// zero or negative value at either step moves on to the next.
				if (v is TimeSpan && ((TimeSpan)v).TotalSeconds > 0)
					return (TimeSpan)v;
				object k = owner?.GetType().GetField(constName, SF)?.GetValue(null);
				if (k != null)
				{
					int secs = Convert.ToInt32(k);
					if (secs > 0) return TimeSpan.FromSeconds(secs);
				}
			}
			catch
			{
				// Fall through to the default; a stale field is not worth aborting over.
			}

			return TimeSpan.FromSeconds(fallbackSecs);
		}

		// ------------------------------------------------------------------ Misc

		/// <summary>A static method taking one argument, for the two plague-name lookups.</summary>
		private static object InvokeStatic1(string typeName, string method, object arg)
		{
			try
			{
				Type t = TypeCache.Resolve(typeName);
				// A null argument has no type to match an overload against, so the lookup stops
				// there.
				if (t == null || arg == null) return null;
				MethodInfo m = t.GetMethod(method, SF, null,
					new Type[] { arg.GetType() }, null);
				return m?.Invoke(null, new object[] { arg });
			}
			catch
			{
				return null;
			}
		}

		private static string Localise(string key)
		{
			if (string.IsNullOrEmpty(key)) return null;
			try
			{
				string r = Accessibility.AccessibilityMgr.LocaliseGameKey(key);
				return string.IsNullOrEmpty(r) ? null : r;
			}
			catch
			{
				return null;
			}
		}

		private static bool Alive(object o)
		{
			if (o == null) return false;
			UnityEngine.Object uo = o as UnityEngine.Object;
			// Unity overloads == so that a destroyed UnityEngine.Object compares equal to null
			// even though the reference is still set. A plain C# object fails the cast, leaves uo
			// as a true null and counts as alive. A Unity object counts as alive only while its
			// overloaded comparison says it is not destroyed.
			return (object)uo == null || uo != null;
		}

		private const BindingFlags BF =
			BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		private const BindingFlags SF =
			BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

		private const string SInit = "Init";
		private const string SEntrance = "LobbyEntrance";
		private const string SSearching = "SearchingForPlayers";
		private const string SWaitFriends = "WaitingForFriends";
		private const string SConnecting = "ConnectingToFriend";
		private const string SWaitStart = "WaitingToStart";
		private const string SBothReady = "PlayersReadied";
		private const string SStarting = "StartingGame";
		private const string SPractice = "StartingPractice";

		private static readonly string TagPhase = "lobby.row.phase";
		private static readonly string TagMe = "lobby.row.me";
		private static readonly string TagOpponent = "lobby.row.opponent";
		private static readonly string TagSettings = "lobby.row.settings";

		/// <summary>
		/// The game's own ready handler, a private compiler-generated method, called by its name.
		/// </summary>
		private const string ReadyHandlerName = "<InitUIHandlers>b__112_16";

		/// <summary>Long enough for a full lobby to be spoken as one paragraph.</summary>
		private const int StatusCapacity = 224;

		/// <summary>
		/// A gate is either open with no reason, or closed with one. Callers still cope with a null
		/// reason.
		/// </summary>
		private struct Gate
		{
			public bool Ok;
			public string Reason;

			public static Gate Yes() { return new Gate { Ok = true, Reason = null }; }
			public static Gate No(string why) { return new Gate { Ok = false, Reason = why }; }
		}

		/// <summary>
		/// Label is a delegate so it can change with the state. What is fixed text. Available and
		/// Run may be null, and both Evaluate and Commit handle that.
		/// </summary>
		private sealed class LobbyAction
		{
			public Func<string> Label;
			public string What;
			public Func<Gate> Available;
			public Action Run;
		}
	}
}
