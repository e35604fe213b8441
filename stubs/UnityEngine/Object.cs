// Stand-in for Unity's engine API: UnityEngine.Object, the base of everything the engine owns.
namespace UnityEngine
{
	public class Object
	{
		private static int s_nextInstanceId = 1;

		private readonly int m_instanceId;
		private string m_name = string.Empty;
		internal bool m_destroyed;

		public Object()
		{
			m_instanceId = System.Threading.Interlocked.Increment(ref s_nextInstanceId);
		}

		public string name
		{
			// Reading the name of a destroyed object still returns it in this stub, while Unity
			// throws MissingReferenceException.
			get
			{
				Component component = this as Component;
				if (component != null && (object)component.m_gameObject != null)
				{
					return component.m_gameObject.name;
				}
				return m_name;
			}
			set
			{
				Component component = this as Component;
				if (component != null && (object)component.m_gameObject != null)
				{
					component.m_gameObject.name = value;
					return;
				}
				m_name = value ?? string.Empty;
			}
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override bool Equals(object other)
		{
			Object otherObject = other as Object;
			if ((object)otherObject == null && other != null)
			{
				return false;
			}
			return CompareBaseObjects(this, otherObject);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static implicit operator bool(Object exists)
		{
			return !CompareBaseObjects(exists, null);
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		// A destroyed object compares equal to null, as in Unity.
		private static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null || lhs.m_destroyed;
			bool rhsNull = (object)rhs == null || rhs.m_destroyed;
			if ((object)rhs == null)
			{
				return lhsNull;
			}
			if ((object)lhs == null)
			{
				return rhsNull;
			}
			return ReferenceEquals(lhs, rhs);
		}
	}
}
