using UnityEngine;

/// <summary>
/// Lets animation clips drive the color and scale of a tk2d sprite or text mesh through plain
/// fields. It runs in edit mode too.
/// </summary>
[ExecuteInEditMode]
public class tk2dAnimationAdapter : MonoBehaviour
{
	private tk2dBaseSprite sprite;
	private tk2dTextMesh textMesh;

	public Color color = Color.white;
	public Vector3 scale = Vector3.one;

	public tk2dAnimationAdapter ()
	{
	}

	/// <summary>
	/// Takes its starting color and scale from the component, so animation begins from the current look. The
	/// text mesh color wins when both components exist.
	/// </summary>
	void Start ()
	{
		sprite = GetComponent<tk2dBaseSprite> ();
		textMesh = GetComponent<tk2dTextMesh> ();

		if (sprite != null) {
			color = sprite.color;
			scale = sprite.scale;
		}

		if (textMesh != null) {
			color = textMesh.color;
			scale = textMesh.scale;
		}
	}

	void Update ()
	{
		DoUpdate ();
	}

	void DoUpdate ()
	{
		// Writes only on change, which avoids rebuilding the sprite every frame.
		if (sprite != null) {
			if (sprite.color != color || sprite.scale != scale) {
				sprite.color = color;
				sprite.scale = scale;
			}
		}

		if (textMesh != null) {
			if (textMesh.color != color || textMesh.scale != scale) {
				if (textMesh.color != color) {
					textMesh.color = color;
				}
				if (textMesh.scale != scale) {
					textMesh.scale = scale;
				}
				// A text mesh needs Commit before a changed color or scale takes effect.
				textMesh.Commit ();
			}
		}
	}
}
