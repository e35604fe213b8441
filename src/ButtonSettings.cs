/*
 * Holds reusable button styling as an asset and writes it onto a UIButtonColor: a transition
 * duration plus hover, pressed and disabled colours, each with its own on/off switch. A settings
 * asset can inherit from a parent asset. Apply writes the parent chain first, so values enabled
 * here overwrite inherited ones, while disabled ones leave the parent's value in place. Colours
 * are resolved through SerializedColor when Apply runs, not stored as final values.
 */
using System;
using UnityEngine;

public class ButtonSettings : ScriptableObject
{
    /// <summary>
    /// True when this asset or any ancestor in the parent chain enables the transition setting; the
    /// three properties below follow the same rule for their own setting.
    /// </summary>
    public bool HasTransitionSetting     { get { return m_transition.Enabled || m_parentSettings != null && m_parentSettings.HasTransitionSetting;    } }
    public bool HasHoverSetting          { get { return m_hover.Enabled      || m_parentSettings != null && m_parentSettings.HasHoverSetting;         } }
    public bool HasPressedSetting        { get { return m_pressed.Enabled    || m_parentSettings != null && m_parentSettings.HasPressedSetting;       } }
    public bool HasDisabledSetting       { get { return m_disabled.Enabled   || m_parentSettings != null && m_parentSettings.HasDisabledSetting;      } }

    public void Apply(UIButtonColor button)
    {
        if(button == null)
        {
            return;
        }

        // The parent is applied first so the writes below win; with a parent hover of red and an
        // own enabled hover of blue, the button ends up blue.
        if(m_parentSettings != null)
        {
            m_parentSettings.Apply(button);
        }

        m_transition.Apply(button);
        m_hover.Apply(button);
        m_pressed.Apply(button);
        m_disabled.Apply(button);
    }

    [Serializable]
    public abstract class Setting
    {
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// A disabled setting writes nothing, so the button keeps whatever an earlier write or its
        /// own default left there.
        /// </summary>
        public void Apply(UIButtonColor button)
        {
            if(m_enabled)
            {
                ApplyInternal(button);
            }
        }

        protected abstract void ApplyInternal(UIButtonColor button);

        [SerializeField]
        private bool m_enabled;
    }

    [Serializable]
    public class TransitionDurationSetting : Setting
    {
        protected override void ApplyInternal(UIButtonColor button)
        {
            // The duration field defaults to 0.1 for a newly created setting.
            button.duration = m_duration;
        }

        [SerializeField]
        private float m_duration = 0.1f;
    }

    [Serializable]
    public abstract class ColorSetting : Setting
    {
        [SerializeField]
        protected ColorAsset.SerializedColor m_color;
    }

    [Serializable]
    public class HoverColorSetting : ColorSetting
    {
        protected override void ApplyInternal(UIButtonColor button)
        {
            button.hover = m_color.Color;
        }
    }

    [Serializable]
    public class PressedColorSetting : ColorSetting
    {
        protected override void ApplyInternal(UIButtonColor button)
        {
            button.pressed = m_color.Color;
        }
    }

    [Serializable]
    public class DisabledColorSetting : ColorSetting
    {
        protected override void ApplyInternal(UIButtonColor button)
        {
            button.disabledColor = m_color.Color;
        }
    }

    [SerializeField]
    private ButtonSettings m_parentSettings;

    [SerializeField]
    private TransitionDurationSetting m_transition;

    [SerializeField]
    private HoverColorSetting m_hover;

    [SerializeField]
    private PressedColorSetting m_pressed;

    [SerializeField]
    private DisabledColorSetting m_disabled;
}
