/*
 * Places a speech bubble beside a character sprite and pops it in and out with scale tweens. Init
 * sets the text, puts the bubble at the character's left or right edge, and grows it to fit the
 * wrapped lines. Show and Hide are coroutines that wait out their animations, and Start hides the
 * bubble initially.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class SpeechBubble : MonoBehaviour {

	public tk2dSlicedSprite Bubble;
	public TextMeshPro DialogText;

	private tk2dSprite _character;
	private bool _flipped;
	
	////////////////////////////////////////////////////////////////////////////
	
	// Use this for initialization
	void Start () {
		Bubble.gameObject.SetActive(false);
	}

	public void Init(tk2dSprite character, string dialog, bool flipped, float width = 3.2f, float offsetX = 0f, float offsetY = 0f) {
		DialogText.text = dialog;
		// Width is in world units, while the sliced sprite uses 100 pixels per unit, so 3.2 gives
		// 320.
		DialogText.textContainer.width = width;
		Bubble.dimensions = new Vector2(width*100, Bubble.dimensions.y);

		if(flipped) {
			// The margins are left, top, right and bottom, with extra space kept at the bottom.
			DialogText.textContainer.margins = new Vector4(0.15f, 0.15f, 0.15f, 0.55f);
			Bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
			Bubble.FlipX = true;
			// The flipped bubble sits at the left edge of the character's bounds and moves a
			// further offsetX left. The unflipped bubble uses the right edge and moves right.
			// Vertically, both sit at the center plus half the vertical extent, scaled by the
			// world scale.
			float lx = (character.GetBounds().center.x - character.GetBounds().extents.x) * character.transform.lossyScale.x - offsetX;
			float ly = (character.GetBounds().center.y  + character.GetBounds().extents.y * 0.5f) * character.transform.lossyScale.y + offsetY;
			float lz = Bubble.transform.position.z;
			Bubble.transform.position = new Vector3(character.transform.position.x + lx, character.transform.position.y + ly, lz);
			DialogText.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomRight;
			DialogText.ForceMeshUpdate();
		}
		else {
			DialogText.textContainer.margins = new Vector4(0.15f, 0.15f, 0.15f, 0.55f);
			Bubble.anchor = tk2dBaseSprite.Anchor.LowerLeft;
			Bubble.FlipX = false;
			float lx = (character.GetBounds().center.x  + character.GetBounds().extents.x) * character.transform.lossyScale.x + offsetX;
			float ly = (character.GetBounds().center.y + character.GetBounds().extents.y * 0.5f) * character.transform.lossyScale.y + offsetY;
			float lz = Bubble.transform.position.z;
			Bubble.transform.position = new Vector3(character.transform.position.x + lx, character.transform.position.y + ly, lz);
			DialogText.textContainer.anchorPosition = TMPro.TextContainerAnchors.BottomLeft;
			DialogText.ForceMeshUpdate();
		}

		// Height is the top and bottom margins plus each line's height. For example, 0.15 + 0.55
		// plus two 0.4 lines gives 1.5, which the minimums raise to 1.6 for the text box and 160
		// for the bubble.
		float height = DialogText.textContainer.margins.y + DialogText.textContainer.margins.w;
		for(var i=0; i<DialogText.textInfo.lineCount; i++) {
			height += DialogText.textInfo.lineInfo[i].lineExtents.max.y - DialogText.textInfo.lineInfo[i].lineExtents.min.y;
		}
		
		DialogText.textContainer.height = Mathf.Max(1.6f, height);
		// Lays the text out again after the text box is resized.
		DialogText.ForceMeshUpdate();
		
		Bubble.dimensions = new Vector2(Bubble.dimensions.x, Mathf.Max(160f, height*100f));
	}
	
	public IEnumerator Show() {
		Bubble.transform.localScale = Vector3.one * 0.5f;
		Bubble.gameObject.SetActive(true);

		GoTweenChain popInAnim = new GoTweenChain();
		GoTween popIn  = new GoTween(Bubble.transform, 0.1f, new GoTweenConfig()
			.scale(new Vector3(1.1f,1.1f,1.1f),false)
			.setEaseType(GoEaseType.QuadIn));
		GoTween settle  = new GoTween(Bubble.transform, 0.075f, new GoTweenConfig()
			.scale(new Vector3(1f,1f,1f),false)
			.setEaseType(GoEaseType.QuadOut));
		popInAnim
			.append(popIn)
			.append(settle);
		popInAnim.play();

		// The 0.2 s wait covers the 0.175 s of the two tweens.
		yield return new WaitForSeconds(0.2f);
	}

	public IEnumerator Hide() {
		GoTweenChain popOutAnim = new GoTweenChain();
		GoTween scaleUp  = new GoTween(Bubble.transform, 0.075f, new GoTweenConfig()
			.scale(new Vector3(1.1f,1.1f,1.1f),false)
			.setEaseType(GoEaseType.QuadOut));
		GoTween scaleDown = new GoTween(Bubble.transform, 0.1f, new GoTweenConfig()
			.scale(new Vector3(0.5f,0.5f,0.5f),false)
			.setEaseType(GoEaseType.QuadIn));

		popOutAnim
			.append(scaleUp)
			.append(scaleDown);
		popOutAnim.play();
		
		yield return new WaitForSeconds(0.175f);
		// The bubble is deactivated once both tweens (0.175 s) have run.
		Bubble.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.025f);
	}
}
