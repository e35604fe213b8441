// Stand-in for Unity's engine API: MonoBehaviour, the base of script components run by the player loop.
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_enabledCalled;

		/// <summary>Runs routine up to its first yield now and continues it in later frames.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (m_destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Player.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				Player.StopCoroutines(this, routine);
			}
		}

		/// <summary>Calls the method named methodName after time seconds, then every repeatRate seconds.</summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			if (repeatRate <= 0.00001f && repeatRate != 0f)
			{
				throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
			}
			Player.AddInvoke(this, methodName, time, repeatRate);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		/// <summary>A new instance with its fields' default values; Awake and OnEnable run as in Unity.</summary>
		public static ScriptableObject CreateInstance(Type type)
		{
			if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				throw new ArgumentException(type + " is not a ScriptableObject type that can be created.");
			}
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			Player.SendMessageTo(instance, "Awake");
			Player.SendMessageTo(instance, "OnEnable");
			return instance;
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
