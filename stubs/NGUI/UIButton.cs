// Stand-in for the NGUI widget library: UIButtonColor (state colours tweened on the target widget) and UIButton (onClick).
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	/// <summary>
	/// This stub has no Disabled state and never uses disabledColor, unlike NGUI, whose button
	/// colour also tints a disabled button.
	/// </summary>
	public enum State
	{
		Normal,
		Hover,
		Pressed
	}

	public GameObject tweenTarget;
	public Color hover = new Color(0.88f, 0.78f, 0.59f, 1f);
	public Color pressed = new Color(0.72f, 0.64f, 0.48f, 1f);
	public Color disabledColor = Color.gray;
	public float duration = 0.2f;

	private bool m_initDone;
	private UIWidget m_widget;
	private Color m_defaultColor;
	private State m_state = State.Normal;
	private bool m_tweening;
	private Color m_from;
	private Color m_to;
	private float m_startTime;

	/// <summary>
	/// Only the component's enabled flag counts here, even for UIButton, unlike NGUI, whose
	/// UIButton also requires an enabled collider.
	/// </summary>
	public bool isEnabled
	{
		get { return enabled; }
	}

	private void Init()
	{
		if (m_initDone)
		{
			return;
		}
		m_initDone = true;
		if (tweenTarget == null)
		{
			tweenTarget = gameObject;
		}
		m_widget = tweenTarget.GetComponent<UIWidget>();
		m_defaultColor = m_widget != null ? m_widget.color : Color.white;
	}

	private Color GetStateColor(State s)
	{
		switch (s)
		{
			case State.Hover: return hover;
			case State.Pressed: return pressed;
			default: return m_defaultColor;
		}
	}

	/// <summary>
	/// Tweens the target widget's colour to the state's colour over duration seconds.
	/// </summary>
	public virtual void SetState(State s, bool instant)
	{
		Init();
		if (m_state == s)
		{
			return;
		}
		m_state = s;
		if (m_widget == null)
		{
			return;
		}
		m_to = GetStateColor(s);
		if (instant || duration <= 0f || !gameObject.activeInHierarchy)
		{
			m_widget.color = m_to;
			m_tweening = false;
		}
		else
		{
			m_from = m_widget.color;
			m_startTime = Time.time;
			m_tweening = true;
		}
	}

	protected virtual void Update()
	{
		if (!m_tweening)
		{
			return;
		}
		float t = (Time.time - m_startTime) / duration;
		if (t >= 1f)
		{
			m_widget.color = m_to;
			m_tweening = false;
		}
		else
		{
			m_widget.color = Color.Lerp(m_from, m_to, t);
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled)
		{
			SetState(isOver ? State.Hover : State.Normal, false);
		}
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled)
		{
			SetState(isPressed ? State.Pressed : State.Normal, false);
		}
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected virtual void OnClick()
	{
		if (isEnabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}
