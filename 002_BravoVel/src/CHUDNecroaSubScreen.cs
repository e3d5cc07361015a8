/*
 * Drives the Necroa HUD context panel, whose labels, icons and extra bar switch between three
 * modes: a scenario extra population, zombies once zdayOrDone holds, and the default infected/dead
 * view. mbZombie and mbCustom record the mode in use, so sprites, texts and bar colour are
 * reapplied only when the mode changes, while the numbers are written on every refresh. The world
 * and country refreshes share these flags. SetBar scales barZombie to the zombie plus dead share.
 */
using UnityEngine;

public class CHUDNecroaSubScreen : CHUDContextSubScreen
{
	[Header("Necroa Specific UI")]
	public GameObject actionsZombie;

	public UISprite barZombie;

	/// <summary>
	/// RGBA hex string, parsed with CUtils.ParseRGBA wherever the default colour is restored.
	/// </summary>
	private string defaultZombieBarColor = "690000ff";

	private string defaultZombieBarSprite = "Bar_Infected";

	private string customZombieBarSprite = "Bar_Default";

	/// <summary>
	/// These flags record which label set is applied, so a mode's sprites and texts are reapplied
	/// only when the mode changes.
	/// </summary>
	private bool mbZombie;

	private bool mbCustom;

	public override void Initialise()
	{
		hudScreen = (CHUDScreen)gameScreen;
		// Both the context button and the context box open the context screen.
		EventDelegate.Set(buttonContext.onClick, OpenContextScreen);
		EventDelegate.Set(buttonContextBox.onClick, OpenContextScreen);
	}

	public override void Setup()
	{
		base.Setup();
		// Setup returns the panel to the default infected/dead labels and bar.
		mbZombie = false;
		mbCustom = false;
		currentHumanText.SetInfectedSprite("Infected");
		currentHumanText.SetInfectedText("IG_Infected");
		currentHumanText.SetDeadSprite("Dead");
		currentHumanText.SetDeadText("IG_Dead");
		barZombie.spriteName = defaultZombieBarSprite;
		barZombie.color = CUtils.ParseRGBA(defaultZombieBarColor);
	}

	protected override void RefreshContextWorld()
	{
		long currentTotalInfected = mpDisease.GetCurrentTotalInfected();
		long currentTotalKilled = mpDisease.GetCurrentTotalKilled();
		// The scenario extra population takes priority over the zombie mode.
		if (mpDisease.HasScenExtraPop())
		{
			if (!mbCustom)
			{
				mbCustom = true;
				mbZombie = false;
				currentHumanText.SetInfectedSprite("Infected");
				currentHumanText.SetInfectedText("IG_Infected");
				// If the scenario has a console icon, the dead slot shows the extra population's
				// icon and name; otherwise it keeps the standard dead labels.
				if (!string.IsNullOrEmpty(mpDisease.scenExtraPopConsoleIcon))
				{
					currentHumanText.SetDeadSprite(mpDisease.scenExtraPopConsoleIcon);
					currentHumanText.SetDeadText(mpDisease.scenExtraPopName);
				}
				else
				{
					currentHumanText.SetDeadSprite("Dead");
					currentHumanText.SetDeadText("IG_Dead");
				}
				barZombie.spriteName = customZombieBarSprite;
				// The bar colour comes from the scenario's RGBA string.
				barZombie.color = CUtils.ParseRGBA(mpDisease.scenExtraPopColor);
			}
			// The same icon test picks the figure: the zombie total with an icon, the killed total
			// without.
			if (!string.IsNullOrEmpty(mpDisease.scenExtraPopConsoleIcon))
			{
				long currentTotalZombie = mpDisease.GetCurrentTotalZombie();
				currentHumanText.SetDeadNumber(currentTotalZombie.ToString());
			}
			else
			{
				currentHumanText.SetDeadNumber(currentTotalKilled.ToString());
			}
			currentHumanText.SetInfectedNumber(currentTotalInfected.ToString());
		}
		else if (mpDisease.zdayOrDone)
		{
			// The infected slot switches to zombies, and the bar returns to its default look.
			if (!mbZombie)
			{
				mbZombie = true;
				mbCustom = false;
				currentHumanText.SetInfectedSprite("Necroa_Small");
				currentHumanText.SetInfectedText("IG_Zombies");
				currentHumanText.SetDeadSprite("Dead");
				currentHumanText.SetDeadText("IG_Dead");
				barZombie.spriteName = defaultZombieBarSprite;
				barZombie.color = CUtils.ParseRGBA(defaultZombieBarColor);
			}
			long currentTotalZombie = mpDisease.GetCurrentTotalZombie();
			currentHumanText.SetInfectedNumber(currentTotalZombie.ToString());
			currentHumanText.SetDeadNumber(currentTotalKilled.ToString());
		}
		else
		{
			// Default visuals are restored only when leaving a special mode; otherwise only the
			// numbers change.
			if (mbZombie || mbCustom)
			{
				mbZombie = false;
				mbCustom = false;
				currentHumanText.SetInfectedSprite("Infected");
				currentHumanText.SetInfectedText("IG_Infected");
				currentHumanText.SetDeadSprite("Dead");
				currentHumanText.SetDeadText("IG_Dead");
				barZombie.spriteName = defaultZombieBarSprite;
				barZombie.color = CUtils.ParseRGBA(defaultZombieBarColor);
			}
			currentHumanText.SetInfectedNumber(currentTotalInfected.ToString());
			currentHumanText.SetDeadNumber(currentTotalKilled.ToString());
		}
	}

	protected override void RefreshContextCountry()
	{
		// The base fills the panel first; the branches below then override the infected and dead
		// figures with this country's values.
		base.RefreshContextCountry();
		if (mpDisease.HasScenExtraPop() && !string.IsNullOrEmpty(mpDisease.scenExtraPopConsoleIcon))
		{
			// The country view reuses mbZombie to track the extra-population labels for the dead
			// slot.
			if (!mbZombie)
			{
				mbZombie = true;
				mpDisease.GetCurrentTotalZombie();
				currentHumanText.SetDeadSprite(mpDisease.scenExtraPopConsoleIcon);
				currentHumanText.SetDeadText(mpDisease.scenExtraPopName);
			}
			// The figures come from the country's local disease rather than the world totals.
			currentHumanText.SetDeadNumber(mpLocalDisease.zombie.ToString());
			currentHumanText.SetInfectedNumber(mpLocalDisease.infectedPopulation.ToString());
		}
		else if (mpDisease.zdayOrDone)
		{
			if (!mbZombie)
			{
				mbZombie = true;
				mbCustom = false;
				currentHumanText.SetInfectedSprite("Necroa_Small");
				currentHumanText.SetInfectedText("IG_Zombies");
			}
			// In zombie mode the infected slot shows local zombies and the dead slot shows local
			// killed.
			currentHumanText.SetInfectedNumber(mpLocalDisease.zombie.ToString());
			currentHumanText.SetDeadNumber(mpLocalDisease.killedPopulation.ToString());
		}
		else
		{
			// Leaving zombie mode restores only the infected labels; the dead labels stay as they
			// are.
			if (mbZombie)
			{
				mbZombie = false;
				currentHumanText.SetInfectedSprite("Infected");
				currentHumanText.SetInfectedText("IG_Infected");
			}
			currentHumanText.SetInfectedNumber(mpLocalDisease.infectedPopulation.ToString());
			currentHumanText.SetDeadNumber(mpLocalDisease.killedPopulation.ToString());
		}
	}

	protected override void SetBar()
	{
		Population population = CreatePopulation(Population.Type.Necroa);
		currentHumanBar.Population = population;
		// The bar's x scale is the zombie share plus the dead share: shares of 0.2 and 0.1 give a
		// scale of 0.3.
		System.Collections.Generic.Dictionary<Population.Demographic, float> dictionary = population.FudgedPercentages(0.01f);
		float zombieShare = dictionary[Population.Demographic.Zombie];
		float deadShare = dictionary[Population.Demographic.Dead];
		barZombie.transform.localScale = new Vector3(zombieShare + deadShare, 1f, 1f);
	}
}
