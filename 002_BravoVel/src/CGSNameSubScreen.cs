using UnityEngine;

/// <summary>
/// The setup step that names the disease: the name is typed into the field or rolled by the
/// random name generator. The field starts with the name the setup holds (the type's name until
/// one is given); an empty name cannot be played.
/// </summary>
public class CGSNameSubScreen : IGameSetupSubScreen
{
	public UIInput input;

	private CGSScreen gameSetupScreen;

	public override void Initialise()
	{
		base.Initialise();
		gameSetupScreen = gameScreen as CGSScreen;
	}

	/// <summary>The field is filled before the screen is announced, so its name is read out.</summary>
	public override void SetActive(bool b)
	{
		if (b && gameSetupScreen != null)
		{
			input.value = gameSetupScreen.DiseaseName;
		}
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
	}

	/// <summary>Puts the keyboard in the name field.</summary>
	public void OnSelectChangeName()
	{
		input.isSelected = true;
	}

	public void OnClickRandomName()
	{
		if (RandomNameGenerator.instance != null)
		{
			input.value = RandomNameGenerator.instance.GenerateName();
		}
	}

	/// <summary>The name typed is the disease's name.</summary>
	public override bool ChooseOption()
	{
		string name = input.value.Trim();
		if (name.Length == 0)
		{
			return false;
		}
		gameSetupScreen.DiseaseName = name;
		return base.ChooseOption();
	}
}
