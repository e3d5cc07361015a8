/*
 * Extends the confirm dialog with a message image that is either an atlas sprite or a custom
 * texture, and anchors the text to whichever one is shown. The later of the two setters decides
 * which image is visible. When shown, it also moves button A left to make room for a visible
 * button B.
 */
using UnityEngine;

public class CConfirmImageOverlay : CConfirmOverlay
{
	public string SpriteName
	{
		get
		{
			return this.messageImage.spriteName;
		}
		set
		{
			// A null sprite name only hides the sprite and leaves the custom texture as it is.
			if (value != null)
			{
				this.messageImage.spriteName = value;
				this.messageImage.MakePixelPerfect();
				this.messageImage.enabled = true;
				this.messageCustomImage.enabled = false;
				this.messageCustomImage.gameObject.SetActive(false);
				this.textAnchor.container = this.messageImage.gameObject;
				return;
			}
			this.messageImage.enabled = false;
		}
	}

	public Texture2D CustomImage
	{
		set
		{
			if (value == null)
			{
				this.messageImage.MakePixelPerfect();
				this.messageCustomImage.enabled = false;
				this.messageCustomImage.gameObject.SetActive(false);
			}
			else
			{
				this.messageImage.enabled = false;
				this.messageCustomImage.enabled = true;
				this.messageCustomImage.gameObject.SetActive(true);
				this.messageCustomImage.mainTexture = value;
				this.textAnchor.container = this.messageCustomImage.gameObject;
			}
		}
	}

	/// <summary>
	/// With button B showing, button A moves to x = −200. Otherwise it is centred at 0.
	/// </summary>
	public override void SetActive(bool b)
	{
		base.SetActive(b);
		if (b)
		{
			float x = 0f;
			if (this.buttonB.gameObject.activeInHierarchy)
			{
				x = -200f;
			}
			Vector3 localPosition = this.buttonA.transform.localPosition;
			localPosition.x = x;
			this.buttonA.transform.localPosition = localPosition;
		}
	}

	public UISprite messageImage;

	public UITexture messageCustomImage;

	public UIAnchor textAnchor;
}
