/*
 * Wraps a colour in a shareable asset whose value comes from a SerializedColor. A SerializedColor
 * picks one of three sources: a standard text colour looked up through the global font settings,
 * another ColorAsset, or a custom value stored inline. Chained assets are followed recursively
 * each time the colour is read, and nothing is cached.
 */
using System;
using UnityEngine;

public class ColorAsset : ScriptableObject
{
    [Serializable]
    public class SerializedColor
    {
        public enum ColorType
        {
            StandardTextColor,
            ColorAsset,
            Custom
        }

        private const int kMaxRecurseLevels = 10;
        private static readonly Color kErrorColor = Color.magenta;
        private static readonly Color kNullColor = Color.clear;

        public Color Color { get { return GetColorInternal(0); } }

        [SerializeField]
        private ColorType m_colorType;

        [SerializeField]
        private TextColor m_textColor;

        [SerializeField]
        private ColorAsset m_colorAsset;

        [SerializeField]
        private Color m_color = Color.white;

        private Color GetColorInternal(int recurseLevel)
        {
            // Depth starts at 0 and grows by one per asset hop, so ten chained assets resolve and
            // the eleventh returns magenta; this also ends any loop of assets that refer back to
            // each other.
            if(recurseLevel > kMaxRecurseLevels)
            {
                PortDebug.LogErrorFormat("Exceeded {0} levels of recursion for SerializedColor.GetColor.  Did you make an infinite loop?", kMaxRecurseLevels);
                return kErrorColor;
            }

            switch(m_colorType)
            {
                case ColorType.StandardTextColor:
                {
                    return m_textColor.GetColor();
                }
                case ColorType.ColorAsset:
                {
                    // A missing referenced asset reads as magenta rather than throwing.
                    if(m_colorAsset == null)
                        return kErrorColor;
                    return m_colorAsset.m_color.GetColorInternal(recurseLevel + 1);
                }
                case ColorType.Custom:
                {
                    return m_color;
                }
                default:
                {
                    PortDebug.LogErrorFormat("Unrecognized ColorType: {0}", m_colorType);
                    return kErrorColor;
                }
            }
        }

        public static implicit operator Color(SerializedColor serializedColor)
        {
            // A null reference converts to transparent rather than to the error colour.
            return serializedColor != null ? serializedColor.Color : kNullColor;
        }
    }

    public Color Color { get { return m_color.Color; } }

    [SerializeField]
    private SerializedColor m_color;
}
