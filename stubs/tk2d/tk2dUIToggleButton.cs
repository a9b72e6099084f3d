// Stand-in for 2D Toolkit's toggle, up/down, drag, sound, mask and text input controls: no input is read; keeps the state callers set and read back and raises OnToggle / OnChange when it changes.
using System;
using UnityEngine;

public class tk2dUIToggleButton : MonoBehaviour
{
	public GameObject onStateGO;
	public GameObject offStateGO;
	[SerializeField] bool isOn;

	public event Action<tk2dUIToggleButton> OnToggle;

	public bool IsOn
	{
		get { return isOn; }
		set
		{
			bool changed = isOn != value;
			isOn = value;
			if (onStateGO != null) onStateGO.SetActive(value);
			if (offStateGO != null) offStateGO.SetActive(!value);
			if (changed && OnToggle != null) OnToggle(this);
		}
	}
}

public class tk2dUIToggleButtonGroup : MonoBehaviour
{
	public tk2dUIToggleButton[] ToggleBtns = new tk2dUIToggleButton[0];
	[SerializeField] int selectedIndex;

	public event Action<tk2dUIToggleButtonGroup> OnChange;

	public int SelectedIndex
	{
		get { return selectedIndex; }
		set
		{
			bool changed = selectedIndex != value;
			selectedIndex = value;
			for (int i = 0; i < ToggleBtns.Length; i++) ToggleBtns[i].IsOn = i == value;
			if (changed && OnChange != null) OnChange(this);
		}
	}

	public tk2dUIToggleButton SelectedToggleButton
	{
		get { return selectedIndex >= 0 && selectedIndex < ToggleBtns.Length ? ToggleBtns[selectedIndex] : null; }
		set { SelectedIndex = Array.IndexOf(ToggleBtns, value); }
	}

	public void AddNewToggleButtons(tk2dUIToggleButton[] buttons)
	{
		int count = ToggleBtns.Length;
		Array.Resize(ref ToggleBtns, count + buttons.Length);
		buttons.CopyTo(ToggleBtns, count);
		SelectedIndex = selectedIndex;
	}
}

public class tk2dUIUpDownButton : MonoBehaviour
{
	public GameObject upStateGO;
	public GameObject downStateGO;
}

public class tk2dUIDragItem : MonoBehaviour
{
	public Vector2 swipeVector;
}

public class tk2dUISoundItem : MonoBehaviour
{
}

public class tk2dUIMask : MonoBehaviour
{
}

public class tk2dUITextInput : MonoBehaviour
{
	public string emptyDisplayText = "";
	string text = "";

	public string Text { get { return text; } set { text = value ?? ""; } }

	/// <summary>
	/// SetFocus does nothing in this stub; in 2D Toolkit it selects or deselects the field for text
	/// entry.
	/// </summary>
	public void SetFocus(bool focus) { }
}
