// Stand-in for Unity's engine API: Component, Behaviour and Collider.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				Player.OnBehaviourEnabledChanged(this, value);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && (object)m_gameObject != null && m_gameObject.activeInHierarchy && !m_destroyed; }
		}
	}

	public class Collider : Component
	{
		/// <summary>
		/// Just a stored flag here; in Unity, false removes the collider from physics.
		/// </summary>
		public bool enabled { get; set; } = true;
	}
}
