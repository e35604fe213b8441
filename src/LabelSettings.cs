/*
 * Bundles NGUI UILabel properties into a ScriptableObject asset, with one nested Setting per
 * property group, and pushes them onto a label through Apply. Each Setting carries an enabled
 * flag. When the flag is off, the same kind of setting is looked up in m_parentSettings, then in
 * that asset's parent, and so on, and the first enabled one found is applied. A property with no
 * enabled setting anywhere up the chain is left as the label already has it. Most ApplyInternal
 * bodies compare before assigning, so unchanged label properties are not reassigned.
 */
using System;
using UnityEngine;

// Settings that are bundled together and only configurable in NGUI using a native setting name that we can apply to any UILabel/UILabel component
// Note: We should try to bundle settings in the way that they are typically specified in the editor
public class LabelSettings : ScriptableObject
{
	/// <summary>
	/// T is the concrete subclass itself. This lets GetSetting return the subclass type, and lets
	/// GetSettingRecursive continue the walk on the parent's instance of the same kind.
	/// </summary>
	[Serializable]
	public abstract class Setting<T> where T : LabelSettings.Setting<T>
	{
		/// <summary>
		/// Reports only this instance's own flag; use HasSetting to include values inherited from
		/// parent assets.
		/// </summary>
		public bool Enabled { get { return m_enabled; } }
		[SerializeField] private bool m_enabled = false;

		// Applies this setting to the in/out label
		protected abstract void ApplyInternal(UILabel label);

		// Looks up this setting for the label from its owning LabelSettings
		// This will be called for parent settings when this setting is disabled
		protected abstract T GetSetting(LabelSettings settings);

		public bool HasSetting(LabelSettings owner)
		{
			// True when this setting, or the same setting in any ancestor asset, is enabled.
			return GetSettingRecursive(owner) != null;
		}

		public void Apply(UILabel label, LabelSettings owner)
		{
			// Resolution starts from owner, so the owner passed in must be the asset that holds
			// this setting; otherwise the parent walk follows the wrong chain.
			LabelSettings.Setting<T> subsetting = GetSettingRecursive(owner);
			if (subsetting != null)
				subsetting.ApplyInternal(label);
		}

		// Invokes GetSetting on the owner and its ancestors recursively until we find a setting that has it's m_enabled value set to true;
		private Setting<T> GetSettingRecursive(LabelSettings owner)
		{
			// Worked case: label asset A has parent B, whose parent is C. If the font size
			// settings of A and B are disabled and C's is enabled with 20, the walk returns C's
			// setting and the label gets size 20. The parent chain must not loop back to an
			// earlier asset, or the recursion never stops while every setting stays disabled.
			if (m_enabled) return this;
			// GetSetting picks the parent's field of the same kind, and the recursion then treats
			// the parent as the owner for the next step.
			if (owner.m_parentSettings != null)
				return GetSetting(owner.m_parentSettings).GetSettingRecursive(owner.m_parentSettings);
			// This is the end of the chain with nothing enabled: Apply does nothing and HasSetting
			// returns false.
			return null;
		}
	}

	// Font is specified by SotaFont in our system. We allow overriding the SotAFont -> UIFont mapping using materials
	[Serializable]
	public class FontSetting : Setting<FontSetting>
	{
		[SerializeField] private SotAFont m_sotaFont; // Accepts a SotaFont, which then gets translated to the equivalent NUIFont
		[SerializeField] private Material m_material = null; // Applies a specific material to the selected Font (overrides the 'default' material for the SotaFont)

		protected override void ApplyInternal(UILabel label)
		{
			// A null m_material is still assigned, so it clears any material the label had.
			if (label.material != m_material)
				label.material = m_material;
			
			Font targetFont = m_sotaFont.GetFont();
			if (label.trueTypeFont != targetFont)
				label.trueTypeFont = targetFont;

			// The bitmap font is cleared on every apply, which leaves the label with only the true
			// type font just set.
			label.bitmapFont = null;
		}

		/// <summary>
		/// Each GetSetting override maps to the field of the matching kind on the given asset. This
		/// is the only place where the walk learns which field to follow.
		/// </summary>
		protected override FontSetting GetSetting(LabelSettings settings) { return settings.m_font; }
	}

	[Serializable]
	public class FontSizeSetting : Setting<FontSizeSetting>
	{
		[SerializeField] private int m_fontSize = 16;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.fontSize != m_fontSize)
				label.fontSize = m_fontSize;
		}

		protected override FontSizeSetting GetSetting(LabelSettings settings) { return settings.m_fontSize; }
	}

	[Serializable]
	public class FontStyleSetting : Setting<FontStyleSetting>
	{
		[SerializeField] private FontStyle m_fontStyle = FontStyle.Normal;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.fontStyle != m_fontStyle)
				label.fontStyle = m_fontStyle;
		}

		protected override FontStyleSetting GetSetting(LabelSettings settings) { return settings.m_fontStyle; }
	}

	[Serializable]
	public class TextSetting : Setting<TextSetting>
	{
		[SerializeField] private SerializedLocString m_textLoc;

		protected override void ApplyInternal(UILabel label)
		{
			// Calls label.SetText on every apply without comparing first, passing the string built
			// by m_textLoc.ToLocString().
			label.SetText(m_textLoc.ToLocString());
		}

		protected override TextSetting GetSetting(LabelSettings settings) { return settings.m_text; }
	}

	[Serializable]
	public class OverflowMethodSetting : Setting<OverflowMethodSetting>
	{
		[SerializeField] private UILabel.Overflow m_overflowMethod = UILabel.Overflow.ResizeFreely;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.overflowMethod != m_overflowMethod)
				label.overflowMethod = m_overflowMethod;
		}

		protected override OverflowMethodSetting GetSetting(LabelSettings settings) { return settings.m_overflow; }
	}

	[Serializable]
	public class AlignmentSetting : Setting<AlignmentSetting>
	{
		[SerializeField] private NGUIText.Alignment m_alignment;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.alignment != m_alignment)
				label.alignment = m_alignment;
		}

		protected override AlignmentSetting GetSetting(LabelSettings settings) { return settings.m_alignment; }
	}

	[Serializable]
	public class CrispnessSetting : Setting<CrispnessSetting>
	{
		[SerializeField] private UILabel.Crispness m_crispness = UILabel.Crispness.Always;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.keepCrispWhenShrunk != m_crispness)
				label.keepCrispWhenShrunk = m_crispness;
		}

		protected override CrispnessSetting GetSetting(LabelSettings settings) { return settings.m_crispness; }
	}

	[Serializable]
	public class GradientSetting : Setting<GradientSetting>
	{
		[SerializeField] private bool m_applyGradient = false;
		[SerializeField] private ColorAsset.SerializedColor m_topColor;
		[SerializeField] private ColorAsset.SerializedColor m_bottomColor;

		protected override void ApplyInternal(UILabel label)
		{
			// All three gradient values are written independently. Enabling this setting with
			// m_applyGradient set to false still copies both colors onto the label.
			if (label.applyGradient != m_applyGradient)
				label.applyGradient = m_applyGradient;

			if (label.gradientTop != m_topColor.Color)
				label.gradientTop = m_topColor.Color;

			if (label.gradientBottom != m_bottomColor.Color)
				label.gradientBottom = m_bottomColor.Color;
		}

		protected override GradientSetting GetSetting(LabelSettings settings) { return settings.m_gradient; }
	}

	[Serializable]
	public class EffectSetting : Setting<EffectSetting>
	{
		[SerializeField] private UILabel.Effect m_style = UILabel.Effect.None;
		[SerializeField] private ColorAsset.SerializedColor m_color;
		[SerializeField] private Vector2 m_distance = Vector2.one;

		protected override void ApplyInternal(UILabel label)
		{
			// The effect color and distance below are copied even when the style is None.
			if (label.effectStyle != m_style)
				label.effectStyle = m_style;

			if (label.effectColor != m_color.Color)
				label.effectColor = m_color.Color;
			
			if (label.effectDistance != m_distance)
				label.effectDistance = m_distance;
		}

		protected override EffectSetting GetSetting(LabelSettings settings) { return settings.m_effect; }
	}

	[Serializable]
	public class SpacingSetting : Setting<SpacingSetting>
	{
		[SerializeField] private bool m_useFloatSpacing = false;
		[SerializeField] private float m_floatSpacingX = 0;
		[SerializeField] private float m_floatSpacingY = 0;
		[SerializeField] private int m_spacingX = 0;
		[SerializeField] private int m_spacingY = 0;
		
		protected override void ApplyInternal(UILabel label)
		{
			// Both the float and the integer spacing pairs are written regardless of
			// m_useFloatSpacing, so the label holds all four values whichever pair the flag
			// selects.
			if (label.useFloatSpacing != m_useFloatSpacing)
				label.useFloatSpacing = m_useFloatSpacing;

			if (label.floatSpacingX != m_floatSpacingX)
				label.floatSpacingX = m_floatSpacingX;

			if (label.floatSpacingY != m_floatSpacingY)
				label.floatSpacingY = m_floatSpacingY;

			if (label.spacingX != m_spacingX)
				label.spacingX = m_spacingX;

			if (label.spacingY != m_spacingY)
				label.spacingY = m_spacingY;
		}

		protected override SpacingSetting GetSetting(LabelSettings settings) { return settings.m_spacing; }
	}

	[Serializable]
	public class MaxLinesSetting : Setting<MaxLinesSetting>
	{
		[SerializeField] private int m_maxLines = 0;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.maxLineCount != m_maxLines)
				label.maxLineCount = m_maxLines;
		}

		protected override MaxLinesSetting GetSetting(LabelSettings settings) { return settings.m_maxLines; }
	}

	[Serializable]
	public class EncodingSetting : Setting<EncodingSetting>
	{
		[SerializeField] private bool m_useEncoding = false;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.supportEncoding != m_useEncoding)
				label.supportEncoding = m_useEncoding;
		}

		protected override EncodingSetting GetSetting(LabelSettings settings) { return settings.m_encoding; }
	}

	[Serializable]
	public class ColorSetting : Setting<ColorSetting>
	{
		[SerializeField] private ColorAsset.SerializedColor m_color;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.color != m_color.Color)
				label.color = m_color.Color;
		}

		protected override ColorSetting GetSetting(LabelSettings settings) { return settings.m_color; }
	}

	[Serializable]
	public class FillPassesSetting : Setting<FillPassesSetting>
	{
		[SerializeField] private int m_fillPasses = 1;

		protected override void ApplyInternal(UILabel label)
		{
			if (label.fillPasses != m_fillPasses)
				label.fillPasses = m_fillPasses;
		}

		protected override FillPassesSetting GetSetting(LabelSettings settings) { return settings.m_fillPasses; }
	}

	/// <summary>
	/// Each Has property is true when this asset or one of its ancestors enables that setting, even
	/// if this asset's own flag is off.
	/// </summary>
	public bool HasFontSetting		{ get { return m_font.HasSetting(this); } }
	public bool HasFontSizeSetting	{ get { return m_fontSize.HasSetting(this); } }
	public bool HasFontStyleSetting	{ get { return m_fontStyle.HasSetting(this); } }
	public bool HasTextSetting		{ get { return m_text.HasSetting(this); } }
	public bool HasOverflowSetting	{ get { return m_overflow.HasSetting(this); } }
	public bool HasAlignmentSetting	{ get { return m_alignment.HasSetting(this); } }
	public bool HasCrispnessSetting	{ get { return m_crispness.HasSetting(this); } }
	public bool HasGradientSetting	{ get { return m_gradient.HasSetting(this); } }
	public bool HasEffectSetting	{ get { return m_effect.HasSetting(this); } }
	public bool HasSpacingSetting	{ get { return m_spacing.HasSetting(this); } }
	public bool HasMaxLinesSetting	{ get { return m_maxLines.HasSetting(this); } }
	public bool HasEncodingSetting	{ get { return m_encoding.HasSetting(this); } }
	public bool HasColorSetting		{ get { return m_color.HasSetting(this); } }
	public bool HasFillPassesSetting	{ get { return m_fillPasses.HasSetting(this); } }

	/// <summary>
	/// Null ends the inheritance chain. The nested Setting classes read this private field through
	/// the owner passed to them.
	/// </summary>
	[SerializeField] private LabelSettings m_parentSettings = null;
	[SerializeField] private FontSetting m_font;
	[SerializeField] private FontSizeSetting m_fontSize;
	[SerializeField] private FontStyleSetting m_fontStyle;
	[SerializeField] private TextSetting m_text;
	[SerializeField] private OverflowMethodSetting m_overflow;
	[SerializeField] private AlignmentSetting m_alignment;
	[SerializeField] private CrispnessSetting m_crispness;
	[SerializeField] private GradientSetting m_gradient;
	[SerializeField] private EffectSetting m_effect;
	[SerializeField] private SpacingSetting m_spacing;
	[SerializeField] private MaxLinesSetting m_maxLines;
	[SerializeField] private EncodingSetting m_encoding;
	[SerializeField] private ColorSetting m_color;
	[SerializeField] private FillPassesSetting m_fillPasses;

	public void Apply(UILabel label)
	{
		// A null label is ignored rather than throwing.
		if (label == null) return;

		// Font comes first and fill passes last. Each call resolves on its own, so one asset can
		// inherit its font from a parent while supplying its own size.
		m_font.Apply(label, this);
		m_fontSize.Apply(label, this);
		m_fontStyle.Apply(label, this);
		m_text.Apply(label, this);
		m_overflow.Apply(label, this);
		m_alignment.Apply(label, this);
		m_crispness.Apply(label, this);
		m_gradient.Apply(label, this);
		m_effect.Apply(label, this);
		m_spacing.Apply(label, this);
		m_maxLines.Apply(label, this);
		m_encoding.Apply(label, this);
		m_color.Apply(label, this);
		m_fillPasses.Apply(label, this);
	}
}
