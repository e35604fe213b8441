using System.Collections.Generic;
using UnityEngine;

public static class GameObjectUIExt
{
	/// <summary>
	/// Fades the NGUI rects under the object (the top-most ones, and with them everything below) to
	/// their shown alpha or to 0 over duration seconds; 0 changes them at once. A hidden rect's
	/// widgets are not drawn.
	/// </summary>
	public static void ShowUIInChildren(this GameObject gameObject, bool show, float duration)
	{
		List<UIRect> rects = new List<UIRect>();
		CollectTopRects(gameObject.transform, rects);

		for (int i = 0; i < rects.Count; ++i)
		{
			UIShowTween tween = rects[i].GetComponent<UIShowTween>();
			if (tween == null)
			{
				tween = rects[i].gameObject.AddComponent<UIShowTween>();
			}
			tween.FadeTo(show, duration);
		}
	}

	private static void CollectTopRects(Transform parent, List<UIRect> rects)
	{
		UIRect rect = parent.GetComponent<UIRect>();
		if (rect != null)
		{
			rects.Add(rect);
			return;
		}

		for (int i = 0; i < parent.childCount; ++i)
		{
			CollectTopRects(parent.GetChild(i), rects);
		}
	}
}

/// <summary>
/// Fades the UIRect on its object between hidden (alpha 0) and the alpha it had when first faded.
/// </summary>
public class UIShowTween : MonoBehaviour
{
	private UIRect m_rect;
	private float m_shownAlpha = 1f;
	private float m_fromAlpha;
	private float m_toAlpha;
	private float m_startTime;
	private float m_duration;
	private bool m_running;

	public void FadeTo(bool show, float duration)
	{
		if (m_rect == null)
		{
			m_rect = GetComponent<UIRect>();
			if (m_rect.alpha > 0f)
			{
				m_shownAlpha = m_rect.alpha;
			}
		}

		m_toAlpha = show ? m_shownAlpha : 0f;
		if (duration <= 0f || !gameObject.activeInHierarchy)
		{
			m_rect.alpha = m_toAlpha;
			m_running = false;
			return;
		}

		m_fromAlpha = m_rect.alpha;
		m_startTime = Time.time;
		m_duration = duration;
		m_running = true;
	}

	private void Update()
	{
		if (!m_running)
		{
			return;
		}

		float t = (Time.time - m_startTime) / m_duration;
		if (t >= 1f)
		{
			m_rect.alpha = m_toAlpha;
			m_running = false;
		}
		else
		{
			m_rect.alpha = m_fromAlpha + (m_toAlpha - m_fromAlpha) * t;
		}
	}
}
