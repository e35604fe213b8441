// Stand-in for the NGUI widget library: UIPanel, which draws the widgets under it.
using UnityEngine;

public class UIPanel : UIRect
{
	private float m_alpha = 1f;

	public override float alpha
	{
		get { return m_alpha; }
		set { m_alpha = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// A panel shows its widgets while it is active and not faded out.
	/// </summary>
	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; }
	}
}
