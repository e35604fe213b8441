// Stand-in for the NGUI widget library: input controls (UIToggle, UIInput, UIPopupList) and UITextList.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool m_value;

	/// <summary>
	/// Setting a different value fires onChange.
	/// </summary>
	public bool value
	{
		get { return m_value; }
		set
		{
			if (m_value != value)
			{
				m_value = value;
				EventDelegate.Execute(onChange);
			}
		}
	}

	/// <summary>
	/// A click flips the value unless the toggle is disabled.
	/// </summary>
	private void OnClick()
	{
		if (enabled)
		{
			value = !value;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>
	/// Shown while the value is empty.
	/// </summary>
	public string defaultText;

	private string m_value = "";

	/// <summary>
	/// Never null (null reads back as ""); a different value fires onChange.
	/// </summary>
	public string value
	{
		get { return m_value; }
		set
		{
			string v = value ?? "";
			if (m_value != v)
			{
				m_value = v;
				EventDelegate.Execute(onChange);
			}
		}
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<object> itemData = new List<object>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private string m_selectedItem;

	/// <summary>
	/// The chosen item's text; choosing a different one fires onChange.
	/// </summary>
	public string value
	{
		get { return m_selectedItem; }
		set
		{
			if (m_selectedItem != value)
			{
				m_selectedItem = value;
				EventDelegate.Execute(onChange);
			}
		}
	}

	/// <summary>
	/// The data added with the chosen item, or null.
	/// </summary>
	public object data
	{
		get
		{
			int index = items.IndexOf(m_selectedItem);
			return index >= 0 && index < itemData.Count ? itemData[index] : null;
		}
	}

	public void AddItem(string text)
	{
		AddItem(text, null);
	}

	public void AddItem(string text, object data)
	{
		items.Add(text);
		itemData.Add(data);
	}

	public void Clear()
	{
		items.Clear();
		itemData.Clear();
	}
}

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int paragraphHistory = 100;

	private readonly List<string> m_paragraphs = new List<string>();

	/// <summary>
	/// Appends a paragraph, drops the oldest past paragraphHistory and shows them all on textLabel.
	/// </summary>
	public void Add(string text)
	{
		m_paragraphs.Add(text);
		while (m_paragraphs.Count > paragraphHistory)
		{
			m_paragraphs.RemoveAt(0);
		}
		if (textLabel != null)
		{
			textLabel.text = string.Join("\n", m_paragraphs.ToArray());
		}
	}
}
