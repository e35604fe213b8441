/*
 * Pushes a three-way state to serialized lists of toggle entries and to nested controllers, which
 * repeat the push down their own lists. Each entry changes one aspect of an object: its active
 * flag, widget color, collider enable, parent, or local position. An entry acts only when its
 * state changes and the new state is not DEFAULT, so DEFAULT leaves objects as they were. Start
 * applies the inspector's initial state only if nothing set State earlier, and Changed fires after
 * the entries are updated on each real change. Toggle is a plain holder for the same state with a
 * callback.
 */
using UnityEngine;
using System;

public class ToggleController : MonoBehaviour
{
	public abstract class ToggleObject<TObject> where TObject : UnityEngine.Object
	{
		[SerializeField] protected TObject m_objectToToggle;

		private ToggleState m_state;
		public ToggleState State
		{
			get
			{
				return m_state;
			}
			set
			{
				if(m_state != value)
				{
					m_state = value;
					// Runs only on a real change: going ON, then DEFAULT, then ON calls this three
					// times, and the DEFAULT call does nothing in every subclass.
					UpdateObject();
				}
			}
		}

		protected abstract void UpdateObject();
	}

	[Serializable]
	public class ActiveStateToggle : ToggleObject<GameObject>
	{
		[SerializeField] private bool m_ActiveWhenOn = true;

		protected override void UpdateObject()
		{
			if(m_objectToToggle != null && State != ToggleState.DEFAULT)
			{
				// With m_ActiveWhenOn false the mapping inverts, so the object is active in OFF
				// and inactive in ON.
				NGUITools.SetActiveSelf(m_objectToToggle, m_ActiveWhenOn ? State == ToggleState.ON : State == ToggleState.OFF);
			}
		}
	}

	[Serializable]
	public class ColorToggle : ToggleObject<UIWidget>
	{
		[SerializeField] private Color m_onColor = Color.white;
		[SerializeField] private Color m_offColor = Color.gray;

		protected override void UpdateObject()
		{
			if(m_objectToToggle != null && State != ToggleState.DEFAULT)
			{
				m_objectToToggle.color = State == ToggleState.ON ? m_onColor : m_offColor;
			}
		}
	}

	[Serializable]
	public class ColliderToggle : ToggleObject<Collider>
	{
		protected override void UpdateObject()
		{
			if(m_objectToToggle != null && State != ToggleState.DEFAULT)
			{
				m_objectToToggle.enabled = State == ToggleState.ON;
			}
		}
	}

	[Serializable]
	public class ParentTransformToggle : ToggleObject<Transform>
	{
		[SerializeField] private Transform m_parentWhenOn;
		[SerializeField] private Transform m_parentWhenOff;

		protected override void UpdateObject()
		{
			if(m_objectToToggle != null && State != ToggleState.DEFAULT)
			{
				// Either parent may be unassigned; assigning null moves the object to the scene
				// root.
				m_objectToToggle.parent = State == ToggleState.ON ? m_parentWhenOn : m_parentWhenOff;
			}
		}
	}

	[Serializable]
	public class PositionToggle : ToggleObject<Transform>
	{
		[SerializeField] private Vector3 m_positionWhenOn = Vector3.zero;
		[SerializeField] private Vector3 m_positionWhenOff = Vector3.zero;

		protected override void UpdateObject()
		{
			if(m_objectToToggle != null && State != ToggleState.DEFAULT)
			{
				m_objectToToggle.localPosition = State == ToggleState.ON ? m_positionWhenOn : m_positionWhenOff;
			}
		}
	}

	[SerializeField] private ToggleState m_initialState = ToggleState.DEFAULT;

	[SerializeField] private ActiveStateToggle[] m_activeStateToggles;
	[SerializeField] private ColorToggle[] m_colorToggles;
	[SerializeField] private ColliderToggle[] m_colliderToggles;
	[SerializeField] private ParentTransformToggle[] m_parentTransformToggles;
	[SerializeField] private PositionToggle[] m_positionToggles;
	[SerializeField] private ToggleController[] m_subToggleControllers;

	public enum ToggleState
	{
		DEFAULT,
		ON,
		OFF
	}

	bool m_initialized = false;

	private ToggleState m_state = ToggleState.DEFAULT;
	public ToggleState State
	{
		get
		{
			return m_state;
		}
		set
		{
			// Set before the equality check, so even assigning the current value marks the
			// controller as set and stops Start from applying m_initialState.
			m_initialized = true;
			if(m_state != value)
			{
				m_state = value;
				UpdateObjects();
				if (Changed != null)
				{
					Changed();
				}
			}
		}
	}

	public void Toggle(bool turnOn)
	{
		State = turnOn ? ToggleState.ON : ToggleState.OFF;
	}

	public event Action Changed;

	void Start()
	{
		// When m_initialState is DEFAULT the setter sees no change, so no entries update and
		// Changed does not fire.
		if (!m_initialized)
		{
			State = m_initialState;
		}
	}

	protected virtual void UpdateObjects()
	{
		for (int i = 0; i < m_activeStateToggles.Length; ++i)
		{
			m_activeStateToggles[i].State = State;
		}

		for (int i = 0; i < m_colorToggles.Length; ++i)
		{
			m_colorToggles[i].State = State;
		}

		for (int i = 0; i < m_colliderToggles.Length; ++i)
		{
			m_colliderToggles[i].State = State;
		}

		for (int i = 0; i < m_parentTransformToggles.Length; ++i)
		{
			m_parentTransformToggles[i].State = State;
		}

		for (int i = 0; i < m_positionToggles.Length; ++i)
		{
			m_positionToggles[i].State = State;
		}

		for (int i = 0; i < m_subToggleControllers.Length; ++i)
		{
			// Null slots are skipped; each sub-controller's own setter updates its entries and
			// fires its own Changed.
			if (m_subToggleControllers[i] == null)
			{
				continue;
			}
			m_subToggleControllers[i].State = State;
		}
	}
}

public class Toggle
{
	private readonly Action<ToggleController.ToggleState> m_onStateChanged;
	/// <summary>
	/// Starts at DEFAULT, the enum's first value, so the first Set(true) or Set(false) on a new
	/// instance always reports a change.
	/// </summary>
	private ToggleController.ToggleState m_state;

	public Toggle(Action<ToggleController.ToggleState> onStateChanged)
	{
		m_onStateChanged = onStateChanged;
	}

	public ToggleController.ToggleState State
	{
		get
		{
			return m_state;
		}
		set
		{
			if (m_state != value)
			{
				m_state = value;
				// The callback is optional and receives the new state only when it differs from
				// the old one.
				if(m_onStateChanged != null)
				{
					m_onStateChanged(value);
				}
			}
		}
	}

	public void Set(bool turnOn)
	{
		State = turnOn ? ToggleController.ToggleState.ON : ToggleController.ToggleState.OFF;
	}
}
