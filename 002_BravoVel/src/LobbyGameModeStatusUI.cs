using UnityEngine;

/// <summary>
/// The lobby's status panel: the player's ready toggle, the buttons of each lobby state, the game's
/// status with its countdown, and the co-op difficulty.
/// </summary>
public class LobbyGameModeStatusUI : MonoBehaviour
{
	public UIToggle p1StatusToggle;

	[Header("Buttons")]
	public UIButton quickMatchButton;
	public UIButton practiceMatchButton;
	public UIButton startPracticeGameButton;
	public UIButton inviteFriendButton;
	public UIButton sendInviteButton;
	public UIButton cancelSearchButton;
	public UIButton quitGameButton;
	public UIButton backToMenuButton;

	[Header("Status")]
	public UILabel gameStatusLabel;
	public UILabel gameStatusTimerLabel;

	[Header("Difficulty")]
	public UIToggle[] difficultyToggles;
	public GameObject difficultyTogglesRoot;
	public UILabel difficultyStatusLabel;
	public UILabel difficultyPresetLabel;
}
