// Stand-in for 2D Toolkit's tk2dSpriteAnimator and tk2dTextMesh: no frames or glyphs are drawn; keeps the clip, colour and scale callers read back.
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimationClip DefaultClip;

	public void Play() { }

	public void Play(string name) { }

	public void Stop() { }
}

public class tk2dSpriteAnimationClip
{
}

public class tk2dTextMesh : MonoBehaviour
{
	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;

	public void Commit() { }
}
