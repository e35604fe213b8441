// Stand-in for the NGUI widget library: UIRect, the base of widgets and panels (alpha, parent chain, anchoring).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	private Transform m_anchorTarget;

	public abstract float alpha { get; set; }

	/// <summary>
	/// The nearest rect above this one in the hierarchy, or null.
	/// </summary>
	public UIRect parent
	{
		get
		{
			Transform t = transform.parent;
			while (t != null)
			{
				UIRect rect = t.GetComponent<UIRect>();
				if (rect != null)
				{
					return rect;
				}
				t = t.parent;
			}
			return null;
		}
	}

	/// <summary>
	/// Own alpha times the alpha of every rect above it: a hidden panel hides everything under it.
	/// </summary>
	public float finalAlpha
	{
		get
		{
			UIRect p = parent;
			return p != null ? alpha * p.finalAlpha : alpha;
		}
	}

	/// <summary>
	/// Anchors this rect to a target; UpdateAnchors moves it onto the target.
	/// </summary>
	public void SetAnchor(Transform target)
	{
		m_anchorTarget = target;
	}

	public void UpdateAnchors()
	{
		if (m_anchorTarget != null)
		{
			transform.position = m_anchorTarget.position;
		}
	}
}
