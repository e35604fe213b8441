// Stand-in for Unity's engine API: GameObject, a named holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		private readonly Transform m_transform;
		private bool m_activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Player.RegisterGameObject(this);
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf)
				{
					return false;
				}
				Transform parent = m_transform.parent;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			// Calling SetActive on a destroyed object returns here without doing anything. In
			// Unity, touching a destroyed GameObject throws MissingReferenceException.
			if (m_activeSelf == value || m_destroyed)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			Player.OnHierarchyActiveChanged(this, wasActive);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				throw new ArgumentException("AddComponent: " + componentType + " is not a component type that can be added.");
			}
			if (componentType == typeof(Transform))
			{
				throw new InvalidOperationException("A GameObject has exactly one Transform.");
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.m_gameObject = this;
			m_components.Add(component);
			Player.OnComponentAdded(component);
			return component;
		}

		public T GetComponent<T>()
		{
			object found = GetComponent(typeof(T));
			return found == null ? default(T) : (T)found;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (!component.m_destroyed && type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			CollectComponents(typeof(T), found);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default(T);
		}

		/// <summary>This object's and its descendants' components, depth first, this object first.</summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(typeof(T), includeInactive, found);
			return found.ToArray();
		}

		internal void CollectComponents<T>(Type type, List<T> found)
		{
			foreach (Component component in m_components)
			{
				if (!component.m_destroyed && type.IsInstanceOfType(component))
				{
					found.Add((T)(object)component);
				}
			}
		}

		private void CollectInChildren<T>(Type type, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			CollectComponents(type, found);
			foreach (Transform child in m_transform.m_children.ToArray())
			{
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}
	}
}
