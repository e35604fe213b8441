// Stand-in for Unity's engine API: Transform, the position and parent/child links of a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		private Transform m_parent;

		internal Transform()
		{
		}

		public Vector3 localPosition { get; set; }

		/// <summary>
		/// World position here is the parent's world position plus localPosition, with no rotation
		/// or scale applied, unlike Unity, which transforms localPosition through the parent's
		/// rotation and scale.
		/// </summary>
		public Vector3 position
		{
			get
			{
				if ((object)m_parent == null)
				{
					return localPosition;
				}
				return m_parent.position + localPosition;
			}
			set
			{
				if ((object)m_parent == null)
				{
					localPosition = value;
					return;
				}
				localPosition = value - m_parent.position;
			}
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return (object)m_parent == null ? this : m_parent.root; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		/// <summary>Moves this object under parent (null = scene root); with worldPositionStays the world position is kept.</summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent == (object)m_parent)
			{
				return;
			}
			for (Transform ancestor = parent; (object)ancestor != null; ancestor = ancestor.m_parent)
			{
				if ((object)ancestor == this)
				{
					throw new InvalidOperationException("A transform can't be parented under itself or its children.");
				}
			}
			Vector3 worldPosition = position;
			bool wasActive = gameObject.activeInHierarchy;
			if ((object)m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = parent;
			if ((object)parent != null)
			{
				parent.m_children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
			}
			Player.OnHierarchyActiveChanged(gameObject, wasActive);
		}
	}
}
