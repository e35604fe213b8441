// Stand-in for the NGUI widget library: widgets (UIWidget, UILabel, UISprite, UITexture) and UIFont.
using UnityEngine;

public class UIWidget : UIRect
{
	private Color m_color = Color.white;
	private Material m_material;

	public Color color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public override float alpha
	{
		get { return m_color.a; }
		set { m_color.a = value; }
	}

	public virtual Material material
	{
		get { return m_material; }
		set { m_material = value; }
	}

	/// <summary>
	/// The panel that draws this widget: the nearest UIPanel on this object or above it.
	/// </summary>
	public UIPanel panel
	{
		get
		{
			Transform t = transform;
			while (t != null)
			{
				UIPanel p = t.GetComponent<UIPanel>();
				if (p != null)
				{
					return p;
				}
				t = t.parent;
			}
			return null;
		}
	}

	/// <summary>
	/// Drawn: enabled, active in the hierarchy, inside a panel and not faded out.
	/// </summary>
	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && panel != null && finalAlpha > 0.001f; }
	}
}

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ResizeFreely
	}

	public enum Crispness
	{
		OnDesktop,
		Always
	}

	public enum Effect
	{
		None,
		Outline
	}

	private string m_text = "";

	public string text
	{
		get { return m_text; }
		set { m_text = value; }
	}

	public Font trueTypeFont { get; set; }
	public UIFont bitmapFont { get; set; }
	public int fontSize { get; set; } = 16;
	public FontStyle fontStyle { get; set; } = FontStyle.Normal;
	public Overflow overflowMethod { get; set; } = Overflow.ShrinkContent;
	public NGUIText.Alignment alignment { get; set; } = NGUIText.Alignment.Automatic;
	public Crispness keepCrispWhenShrunk { get; set; } = Crispness.OnDesktop;
	public bool applyGradient { get; set; }
	public Color gradientTop { get; set; } = Color.white;
	public Color gradientBottom { get; set; } = Color.white;
	public Effect effectStyle { get; set; } = Effect.None;
	public Color effectColor { get; set; } = Color.black;
	public Vector2 effectDistance { get; set; } = Vector2.one;
	public bool useFloatSpacing { get; set; }
	public float floatSpacingX { get; set; }
	public float floatSpacingY { get; set; }
	public int spacingX { get; set; }
	public int spacingY { get; set; }
	public int maxLineCount { get; set; }
	public bool supportEncoding { get; set; } = true;
	public int fillPasses { get; set; } = 1;
}

public class UISprite : UIWidget
{
	public string spriteName { get; set; }
	public bool applyGradient { get; set; }
	public Color gradientTop { get; set; } = Color.white;
	public Color gradientBottom { get; set; } = Color.white;
	public int fillPasses { get; set; } = 1;
}

public class UITexture : UIWidget
{
	public Texture mainTexture { get; set; }
}

/// <summary>
/// A bitmap font; the stand-in draws text only, so it holds nothing.
/// </summary>
public class UIFont : MonoBehaviour
{
}
