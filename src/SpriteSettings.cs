using System;
using UnityEngine;

// Settings that are bundled together and only configurable in NGUI using a native setting name that we can apply to any UISprite/UIWidget component
// Note: We should try to bundle settings in the way that they are typically specified in the editor
public class SpriteSettings : ScriptableObject
{
	/// <summary>
	/// Same inheritance scheme as LabelSettings: a disabled setting defers to the matching field on
	/// the parent preset.
	/// </summary>
	[Serializable]
	public abstract class Setting<T> where T : SpriteSettings.Setting<T>
	{
		public bool Enabled { get { return m_enabled; } }
		[SerializeField] private bool m_enabled = false;

		// Applies this setting to the in/out sprite
		protected abstract void ApplyInternal(UISprite sprite);

		// Looks up this setting for the sprite from its owning SpriteSettings
		// This will be called for parent settings when this setting is disabled
		protected abstract T GetSetting(SpriteSettings settings);

		public bool HasSetting(SpriteSettings owner)
		{
			return GetSettingRecursive(owner) != null;
		}

		public void Apply(UISprite sprite, SpriteSettings owner)
		{
			SpriteSettings.Setting<T> subsetting = GetSettingRecursive(owner);
			if (subsetting != null)
				subsetting.ApplyInternal(sprite);
		}

		// Invokes GetSetting on the owner and its ancestors recursively until we find a setting that has it's m_enabled value set to true;
		private Setting<T> GetSettingRecursive(SpriteSettings owner)
		{
			// The first enabled setting in the chain wins; a parent chain that loops with the
			// setting disabled everywhere recurses without end.
			if (m_enabled) return this;
			if (owner.m_parentSettings != null)
				return GetSetting(owner.m_parentSettings).GetSettingRecursive(owner.m_parentSettings);
			return null;
		}
	}

	//
	// Settings
	//

	[Serializable]
	public class SpriteNameSetting : Setting<SpriteNameSetting>
	{
		/// <summary>
		/// A null name is still assigned when this setting is enabled, so enabling it with no name
		/// clears the sprite's name.
		/// </summary>
		[SerializeField] private string m_spriteName = null;

		protected override void ApplyInternal(UISprite sprite)
		{
			// Unlike the other sprite settings, the name is assigned without an equality check.
			sprite.spriteName = m_spriteName;
		}

		protected override SpriteNameSetting GetSetting(SpriteSettings settings) { return settings.m_spriteName; }
	}

	[Serializable]
	public class GradientSetting : Setting<GradientSetting>
	{
		[SerializeField] private bool m_applyGradient = false;
		[SerializeField] private ColorAsset.SerializedColor m_topColor;
		[SerializeField] private ColorAsset.SerializedColor m_bottomColor;

		protected override void ApplyInternal(UISprite sprite)
		{
			if (sprite.applyGradient != m_applyGradient)
				sprite.applyGradient = m_applyGradient;

			if (sprite.gradientTop != m_topColor.Color)
				sprite.gradientTop = m_topColor.Color;

			if (sprite.gradientBottom != m_bottomColor.Color)
				sprite.gradientBottom = m_bottomColor.Color;
		}

		protected override GradientSetting GetSetting(SpriteSettings settings) { return settings.m_gradient; }
	}

	[Serializable]
	public class ColorSetting : Setting<ColorSetting>
	{
		[SerializeField] private ColorAsset.SerializedColor m_color;

		protected override void ApplyInternal(UISprite sprite)
		{
			if (sprite.color != m_color.Color)
				sprite.color = m_color.Color;
		}

		protected override ColorSetting GetSetting(SpriteSettings settings) { return settings.m_color; }
	}

	[Serializable]
	public class FillPassesSetting : Setting<FillPassesSetting>
	{
		[SerializeField] private int m_fillPasses = 1;

		protected override void ApplyInternal(UISprite sprite)
		{
			if (sprite.fillPasses != m_fillPasses)
				sprite.fillPasses = m_fillPasses;
		}

		protected override FillPassesSetting GetSetting(SpriteSettings settings) { return settings.m_fillPasses; }
	}

	//
	// Getters
	//

	public bool HasSpriteNameSetting	{ get { return m_spriteName.HasSetting(this); } }
	public bool HasGradientSetting		{ get { return m_gradient.HasSetting(this); } }
	public bool HasColorSetting			{ get { return m_color.HasSetting(this); } }
	public bool HasFillPassesSetting	{ get { return m_fillPasses.HasSetting(this); } }

	[SerializeField] private SpriteSettings m_parentSettings = null;
	[SerializeField] private SpriteNameSetting m_spriteName;
	[SerializeField] private GradientSetting m_gradient;
	[SerializeField] private ColorSetting m_color;
	[SerializeField] private FillPassesSetting m_fillPasses;

	/// <summary>
	/// A null sprite is ignored. The sprite name is applied before gradient, colour and fill
	/// passes.
	/// </summary>
	public void Apply(UISprite sprite)
	{
		if (sprite == null) return;

		m_spriteName.Apply(sprite, this);
		m_gradient.Apply(sprite, this);
		m_color.Apply(sprite, this);
		m_fillPasses.Apply(sprite, this);
	}
}
