/*
 * At play time, copies one localized string into the NGUI label text and the input default text,
 * for whichever of them is assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LocalizedLabel : MonoBehaviour
{
	[SerializeField] private UILabel m_label;
	[SerializeField] private UIInput m_input;
	[SerializeField] private SerializedLocString m_text;

	private void Awake()
	{
		if (Application.isPlaying)
		{
			if (m_label != null)
			{
				m_label.text = m_text;
			}

			if (m_input != null)
			{
				m_input.defaultText = m_text;
			}
		}
	}
}
