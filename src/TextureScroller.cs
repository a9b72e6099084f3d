/*
 * Scrolls the renderer's main texture by growing its offset every frame.
 */
using UnityEngine;

[AddComponentMenu("Effects/Scripts/TextureScroller")]
public class TextureScroller : MonoBehaviour
{
	private float _xOffset;
	private float _yOffset;

	public float horScrolling = 0.5f;
	public float vertScrolling = 0.5f;

	public TextureScroller ()
	{
	}

	void Start ()
	{
	}

	void Update ()
	{
		// Speeds are divided by 10: horScrolling 0.5 moves 0.05 texture widths per second, one
		// full width every 20 seconds, and the offsets keep growing without reset.
		_xOffset += Time.deltaTime * horScrolling / 10f;
		_yOffset += Time.deltaTime * vertScrolling / 10f;
		GetComponent<Renderer> ().material.mainTextureOffset = new Vector2 (_xOffset, _yOffset);
	}
}
