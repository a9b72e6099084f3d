/*
 * Shows one skill's icon, name and value. Init stores the data and looks up the icon and name by
 * SkillID, and the name and value texts are optional.
 */
using UnityEngine;
using LanviMex.Utils;
using TMPro;

public class SkillDisplay : MonoBehaviour {
	public tk2dSprite Icon;
	public TextMeshPro NameText;
	public TextMeshPro ValueText;

	private bool _IsHighlighted;

	////////////////////////////////////////////////////////////////////////////
	// ACCESSORS
	////////////////////////////////////////////////////////////////////////////

	public ServiceSkillData model {
		get;
		private set;
	}

	public bool IsHighlighted {
		get { return _IsHighlighted; }
		set {
			// The text is recolored only when the value changes: yellow when highlighted, white
			// otherwise. Setting false on a fresh display therefore leaves the authored colors in
			// place.
			if(_IsHighlighted != value) {
				_IsHighlighted = value;
				if(_IsHighlighted) {
					if(NameText != null) NameText.color = Color.yellow;
					if(ValueText != null) ValueText.color = Color.yellow;
				}
				else {
					if(NameText != null) NameText.color = Color.white;
					if(ValueText != null) ValueText.color = Color.white;
				}
			}
		}
	}

	////////////////////////////////////////////////////////////////////////////
	// MAIN
	////////////////////////////////////////////////////////////////////////////

	public void Init(ServiceSkillData skillData) {
		model = skillData;
		ScreenUtil.SetSprite(Icon, Managers.Card.getSkillIcon(model.SkillID), "placeholderSkillIcon");
		if(NameText != null) NameText.text = Managers.Card.getSkillName(model.SkillID);
		// The value text is the skill's X field as plain text.
		if(ValueText != null) ValueText.text = model.X.ToString();
	}
}
