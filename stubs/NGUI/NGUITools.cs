// Stand-in for the NGUI widget library: helpers (NGUITools, NGUIText) and UIAnchor.
using System;
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
		{
			go.SetActive(state);
		}
	}

	/// <summary>
	/// Changes the object's own active flag only when it differs.
	/// </summary>
	public static void SetActiveSelf(GameObject go, bool state)
	{
		if (go != null && go.activeSelf != state)
		{
			go.SetActive(state);
		}
	}
}

public static class NGUIText
{
	public enum Alignment
	{
		Automatic
	}

	/// <summary>
	/// Parses six hex digits "RRGGBB" at offset into an opaque colour.
	/// </summary>
	public static Color ParseColor(string text, int offset = 0)
	{
		int r = Convert.ToInt32(text.Substring(offset, 2), 16);
		int g = Convert.ToInt32(text.Substring(offset + 2, 2), 16);
		int b = Convert.ToInt32(text.Substring(offset + 4, 2), 16);
		return new Color(r / 255f, g / 255f, b / 255f, 1f);
	}

	/// <summary>
	/// The colour as "RRGGBB", the form used in [RRGGBB] text markup.
	/// </summary>
	public static string EncodeColor(Color c)
	{
		return ToByte(c.r).ToString("X2") + ToByte(c.g).ToString("X2") + ToByte(c.b).ToString("X2");
	}

	private static int ToByte(float v)
	{
		return (int)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
	}
}

public class UIAnchor : MonoBehaviour
{
	/// <summary>
	/// The object this one is anchored to, and the offset kept from it.
	/// </summary>
	public GameObject container;
	public Vector2 pixelOffset;

	public void UpdateAnchorPosition()
	{
		if (container != null)
		{
			Vector3 p = container.transform.position;
			transform.position = new Vector3(p.x + pixelOffset.x, p.y + pixelOffset.y, p.z);
		}
	}
}
