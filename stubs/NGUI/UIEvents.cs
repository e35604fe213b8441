// Stand-in for the NGUI widget library: events (EventDelegate, UIEventListener) and UICamera.Notify, which delivers input to an object.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	private readonly Callback m_callback;

	public EventDelegate(Callback call)
	{
		m_callback = call;
	}

	public bool Execute()
	{
		if (m_callback == null)
		{
			return false;
		}
		m_callback();
		return true;
	}

	/// <summary>
	/// Adds the callback once; adding the same callback again returns the existing entry.
	/// </summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i].m_callback == callback)
			{
				return list[i];
			}
		}
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// <summary>
	/// Runs every delegate of the list in order.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		EventDelegate[] copy = list.ToArray();
		for (int i = 0; i < copy.Length; ++i)
		{
			copy[i].Execute();
		}
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	private void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
		{
			listener = go.AddComponent<UIEventListener>();
		}
		return listener;
	}
}

public class UICamera : MonoBehaviour
{
	/// <summary>
	/// Sends an input event (OnPress, OnHover, OnClick...) to every script on an active object, as
	/// the engine's SendMessage does: each script's method of that name runs.
	/// </summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return;
		}
		MonoBehaviour[] behaviours = go.GetComponents<MonoBehaviour>();
		for (int i = 0; i < behaviours.Length; ++i)
		{
			MethodInfo method = FindMethod(behaviours[i].GetType(), funcName);
			if (method == null)
			{
				continue;
			}
			object[] args = method.GetParameters().Length == 0 ? null : new object[] { obj };
			method.Invoke(behaviours[i], args);
		}
	}

	private static MethodInfo FindMethod(Type type, string funcName)
	{
		for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == funcName && m.GetParameters().Length <= 1)
				{
					return m;
				}
			}
		}
		return null;
	}
}
