// Stand-in for the NGUI UI toolkit: UIRect, UIWidget, UILabel, UISprite, UITexture and UIPanel (values held, nothing drawn).
using UnityEngine;

/// <summary>Base of widgets and panels: anything with an alpha.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

/// <summary>
/// A drawable rectangle. Nothing is rendered: colour, size, depth, material and texture are only held.
/// Sizes are in pixels; the widget's transform position is its centre.
/// </summary>
public class UIWidget : UIRect
{
    public delegate void OnDimensionsChanged();

    /// <summary>Called when the widget's size or (for labels) its text changes.</summary>
    public OnDimensionsChanged onChange;

    Color mColor = Color.white;
    int mWidth = 100, mHeight = 100;
    UIPanel mPanel;

    public int depth { get; set; }

    public Color color
    {
        get => mColor;
        set => mColor = value;
    }

    public override float alpha
    {
        get => mColor.a;
        set { Color c = mColor; c.a = Mathf.Clamp01(value); mColor = c; }
    }

    public int width
    {
        get => mWidth;
        set { if (mWidth == value) return; mWidth = value; MarkAsChanged(); onChange?.Invoke(); }
    }

    public int height
    {
        get => mHeight;
        set { if (mHeight == value) return; mHeight = value; MarkAsChanged(); onChange?.Invoke(); }
    }

    public Vector2 localSize => new Vector2(mWidth, mHeight);

    /// <summary>The nearest UIPanel on this object or above it.</summary>
    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            return mPanel;
        }
        set => mPanel = value;
    }

    public virtual Material material { get; set; }

    public virtual Texture mainTexture { get; set; }

    /// <summary>Nothing is drawn, so there is no pixel size to snap to.</summary>
    public virtual void MakePixelPerfect() { }

    /// <summary>Nothing is drawn, so there is no geometry to rebuild.</summary>
    public virtual void MarkAsChanged() { }

    public void UpdateGeometry(UIPanel p, bool forceVisible)
    {
        if (p != null) mPanel = p;
    }
}

public class UILabel : UIWidget
{
    string mText = "";

    /// <summary>Setting a different text calls onChange.</summary>
    public string text
    {
        get => mText;
        set
        {
            value ??= "";
            if (mText == value) return;
            mText = value;
            MarkAsChanged();
            onChange?.Invoke();
        }
    }

    public void SetText(string value) => text = value;
}

public class UIBasicSprite : UIWidget
{
    float mFillAmount = 1f;

    public float fillAmount
    {
        get => mFillAmount;
        set => mFillAmount = Mathf.Clamp01(value);
    }
}

/// <summary>What an atlas holds for one sprite name (only the name here: there are no atlases).</summary>
public class UISpriteData
{
    public string name;
}

public class UISprite : UIBasicSprite
{
    string mSpriteName;

    public string spriteName
    {
        get => mSpriteName;
        set { if (mSpriteName == value) return; mSpriteName = value; MarkAsChanged(); }
    }

    /// <summary>The sprite data for spriteName, or null when no sprite is set.</summary>
    public UISpriteData GetAtlasSprite() => string.IsNullOrEmpty(mSpriteName) ? null : new UISpriteData { name = mSpriteName };
}

public class UITexture : UIBasicSprite
{
}

/// <summary>A group of widgets with a shared alpha and an optional clipping rectangle.</summary>
public class UIPanel : UIRect
{
    public delegate void OnChangeDelegate();

    /// <summary>Called when the clip range changes or the panel is refreshed.</summary>
    public OnChangeDelegate onChange;

    float mAlpha = 1f;
    Vector4 mClipRange;

    public int depth { get; set; }

    public override float alpha
    {
        get => mAlpha;
        set => mAlpha = Mathf.Clamp01(value);
    }

    /// <summary>Clip centre (x, y) and size (z = width, w = height); all zero when the panel does not clip.</summary>
    public Vector4 clipRange
    {
        get => mClipRange;
        set { if (mClipRange.Equals(value)) return; mClipRange = value; onChange?.Invoke(); }
    }

    /// <summary>Sets the alpha of this panel and of every panel below it.</summary>
    public void SetAlphaRecursive(float val, bool rebuildList)
    {
        foreach (UIPanel p in GetComponentsInChildren<UIPanel>(true)) p.alpha = val;
    }

    public void Refresh(bool immediate = false) => onChange?.Invoke();
}
