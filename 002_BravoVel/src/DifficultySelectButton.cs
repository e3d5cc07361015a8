/*
 * Marks one difficulty option as selected or not through its UIImageButton, reports clicks to the
 * owning difficulty sub-screen, and can show or hide the whole option.
 */
using UnityEngine;

public class DifficultySelectButton : MonoBehaviour
{
	private void Awake()
	{
		this.button = base.GetComponent<UIImageButton>();
	}

	public bool isSelected
	{
		get
		{
			return this._isSelected;
		}
		private set
		{
			this._isSelected = value;
		}
	}

	public void SetSelected(bool isActive)
	{
		if (!this.button)
		{
			// Fetched again here in case SetSelected runs before Awake has cached the button.
			this.button = base.GetComponent<UIImageButton>();
		}
		this.button.OnSelected(isActive);
		this.isSelected = isActive;
	}

	public void OnButtonClick()
	{
		this.subScreen.ChooseDifficulty(this, CSteamControllerManager.instance.controllerNavActive);
	}

	public void SetEnabled(bool isActive)
	{
		base.gameObject.SetActive(isActive);
	}

	public UIImageButton button;

	internal CGSDifficultySubScreen subScreen;

	public int difficulty;

	private bool _isSelected;
}
