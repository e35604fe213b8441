/*
 * On Start, fills the build label with the full version string when alwaysShow is set, and sets
 * its text to null otherwise.
 */
using UnityEngine;

public class BuildLabelUI : MonoBehaviour 
{
	[SerializeField]
	private UILabel buildLabel = null;

	[SerializeField]
	private bool alwaysShow = false;

	void Start () 
	{
		bool show;

		if (this.alwaysShow)
		{
			show = true;
		}
		else 
		{
			show = false;
		}

		this.buildLabel.text = show ? GameVersion.GetFullVersionString () : null;
	}
}
