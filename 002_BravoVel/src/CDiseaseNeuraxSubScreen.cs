/*
 * Shows a disease's stage as a worm sprite and glow sprite that crossfade between stages.
 * EvolveTech moves currentStage one step by comparing a cost with costBounds, and Refresh renames
 * the front sprites and starts FadeInNeurax. The back sprites keep the previous image until that
 * fade finishes, and then they take the new names.
 */
using System.Collections;
using System.Collections.Generic;
using Accessibility;
using UnityEngine;

public class CDiseaseNeuraxSubScreen : CDiseaseBodySubScreen
{
	public override void SetActive(bool b)
	{
        AccessibilityMgr.OnScreenSetActive(this, b);
        base.SetActive(b);
		if (b)
		{
			// Reverse play drives the front alpha toward from (0) and forward play drives the back
			// alpha toward to (1), almost at once, so only the back layer shows.
			this.tweenFront.from = 0f;
			this.tweenFront.to = 1f;
			this.tweenFront.duration = 0.01f;
			this.tweenFront.PlayReverse();
			this.tweenBack.from = 0f;
			this.tweenBack.to = 1f;
			this.tweenBack.duration = 0.01f;
			this.tweenBack.PlayForward();
		}
	}

	public override void Setup()
	{
		base.Setup();
		this.currentStage = 1;
        string spriteName = prefix + "01";
        wormSpriteBack.spriteName = spriteName;
        glowSpriteBack.spriteName = spriteName + suffix;
    }

	public override void Refresh()
	{
		base.Refresh();
		// Pads the stage to two digits: stage 3 gives prefix + "03", and stage 12 gives prefix +
		// "12".
		string str = this.prefix + ((this.currentStage >= 10) ? "" : "0") + this.currentStage.ToString();
		this.wormSprite.spriteName = str;
		this.glowSprite.spriteName = str + this.suffix;
		// Unity does not run coroutines on an inactive object, so in that case the front names
		// change without a fade.
		if (base.gameObject.activeInHierarchy)
		{
			base.StartCoroutine(this.FadeInNeurax());
		}
	}

	public override void ForceRefresh()
	{
		Disease disease = CGameManager.localPlayerInfo.disease;
		// EvolveTech moves at most one stage, so each call can advance the display by only one
		// step.
		this.EvolveTech(disease, null, false, disease.evoPointsSpent);
	}

	public override void EvolveTech(Disease d, Technology tech, bool devolve, int cost)
	{
		int num = this.currentStage;
		if (devolve)
		{
			if (this.currentStage >= 2 && cost < this.costBounds[this.currentStage - 1])
			{
				this.currentStage--;
			}
		}
		else if (this.currentStage < this.costBounds.Length && cost >= this.costBounds[this.currentStage])
		{
			this.currentStage++;
		}
		if (num != this.currentStage)
		{
			this.Refresh();
		}
	}

	private IEnumerator FadeInNeurax()
	{
		this.tweenFront.from = 0f;
		this.tweenFront.to = 1f;
		this.tweenFront.duration = this.fadeTime;
		this.tweenFront.PlayForward();
		this.tweenBack.from = 0f;
		this.tweenBack.to = 1f;
		this.tweenBack.duration = this.fadeTime;
		this.tweenBack.PlayReverse();
		yield return new WaitForSeconds(this.fadeTime);
		// Copying the names to the back and then snapping back to the starting alphas lets the
		// next change fade from the same layout.
		this.wormSpriteBack.spriteName = this.wormSprite.spriteName;
		this.glowSpriteBack.spriteName = this.glowSprite.spriteName;
		this.tweenFront.from = 0f;
		this.tweenFront.to = 1f;
		this.tweenFront.duration = 0.01f;
		this.tweenFront.PlayReverse();
		this.tweenBack.from = 0f;
		this.tweenBack.to = 1f;
		this.tweenBack.duration = 0.01f;
		this.tweenBack.PlayForward();
		yield break;
	}

	public UISprite wormSpriteBack;

	public UISprite glowSpriteBack;

	public UISprite wormSprite;

	public UISprite glowSprite;

	public TweenAlpha tweenFront;

	public TweenAlpha tweenBack;

	public UIPanel panelFront;

	public UIPanel panelBack;

	public float fadeTime = 1f;

	public float numStages = 7f;

	protected int currentStage = 1;

	public int[] costBounds = new int[]
	{
		350,
		270,
		180,
		90,
		40,
		10,
		0
	};

	public string prefix = "";

	public string suffix = "";
}
