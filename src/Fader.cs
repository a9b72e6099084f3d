/*
 * Fades a GameObject and a list of other objects together by writing the alpha channel of
 * whichever supported renderer or text component each one carries. initialize inspects each child
 * once and stores its component kind and base alpha in arrays parallel to children. The alpha
 * setter then multiplies each base alpha by the group alpha. A child with its own Fader is driven
 * through that Fader's alpha, so nested faders cascade. Awake runs initialize, and Update reruns
 * it when autoUpdateChildren is set and the child count differs from the array length.
 */
using UnityEngine;
using System.Collections;

public class Fader : MonoBehaviour
{
	public enum FaderObjectType
	{
		unsupported,
		fader,
		sprite,
		image,
		text,
		text3d,
		textPro,
		text3dPro,
		tkAnimationAdapter,
		tkSprite,
		tkSlicedSprite
	}

	/// <summary>
	/// These objects are faded along with this one. They are refilled from the direct children when
	/// autoPopulateChildren is set and are otherwise assigned by hand.
	/// </summary>
	public GameObject[] children;

	public bool autoPopulateChildren;
	public bool autoUpdateChildren;
	/// <summary>
	/// When set, each child's starting alpha is kept as its base, so fading scales it. When clear,
	/// every base is 1 and the group alpha replaces the child's own alpha.
	/// </summary>
	public bool preserveOriginalAlphaOfChildren;

	/// <summary>
	/// These arrays are indexed like children and rebuilt by initialize, so they must match
	/// children's length before alpha is set.
	/// </summary>
	private FaderObjectType[] faderObjectTypes;
	private float[] originalAlphas;
	/// <summary>
	/// Maps a child's name to its index; when names repeat, the last index wins.
	/// </summary>
	private Hashtable childIndexByName;
	private FaderObjectType ownObjectType;

	private float _alpha = 1;
	public float alpha
	{
		get
		{
			return _alpha;
		}
		set
		{
			_alpha = value;
			// The object itself uses a base of 1, so its alpha equals the group alpha. Each child
			// gets base × alpha, e.g. base 0.5 at alpha 0.4 gives 0.2.
			setAlphaForElement(this.gameObject, ownObjectType, 1f, _alpha);
			for (int a = 0; a < children.Length; a++)
			{
				setAlphaForElement(children [a], faderObjectTypes [a], originalAlphas [a], _alpha);
			}
		}
	}

	void Awake()
	{
		initialize ();
	}

	void Update()
	{
		if (autoUpdateChildren && this.transform.childCount != children.Length)
		{
			initialize ();
		}
	}

	public void initialize()
	{
		if (autoPopulateChildren)
		{
			// Only direct children are collected; deeper objects fade only if a child's own Fader
			// covers them.
			children = new GameObject[this.transform.childCount];
			for (int a = 0; a < this.transform.childCount; a++)
			{
				children[a] = this.transform.GetChild(a).gameObject;
			}
		}

		childIndexByName = new Hashtable ();
		faderObjectTypes = new FaderObjectType[children.Length];
		originalAlphas = new float[children.Length];
		if (children.Length > 0)
		{
			for (int a = 0; a < children.Length; a++)
			{
				// A null entry keeps the array default, unsupported, which is the enum's first
				// value, so the alpha setter does nothing for it.
				if (children [a] == null)
				{
					continue;
				}

				// The first match wins, so an object with both a Fader and a SpriteRenderer is
				// treated as a Fader.
				if (children [a].GetComponent<Fader>() != null)
				{
					faderObjectTypes[a] = FaderObjectType.fader;
				}
				else if (children [a].GetComponent<SpriteRenderer>() != null)
				{
					faderObjectTypes[a] = FaderObjectType.sprite;
				}
				else if (children [a].GetComponent<UnityEngine.UI.Image>() != null)
				{
					faderObjectTypes[a] = FaderObjectType.image;
				}
				else if (children [a].GetComponent<UnityEngine.UI.Text>() != null)
				{
					faderObjectTypes[a] = FaderObjectType.text;
				}
				else if (children [a].GetComponent<TextMesh>() != null)
				{
					faderObjectTypes[a] = FaderObjectType.text3d;
				}
				else if (children [a].GetComponent<TMPro.TextMeshPro>() != null)
				{
					faderObjectTypes[a] = FaderObjectType.text3dPro;
				}
				else if (children [a].GetComponent<tk2dAnimationAdapter>() != null)
				{
					faderObjectTypes[a] = Fader.FaderObjectType.tkAnimationAdapter;
				}
				else if (children [a].GetComponent<tk2dSprite>() != null)
				{
					faderObjectTypes[a] = Fader.FaderObjectType.tkSprite;
				}
				else if (children [a].GetComponent<tk2dSlicedSprite>() != null)
				{
					faderObjectTypes[a] = Fader.FaderObjectType.tkSlicedSprite;
				}
				else
				{
					faderObjectTypes[a] = FaderObjectType.unsupported;
				}

				originalAlphas[a] = preserveOriginalAlphaOfChildren ? getAlphaForElement(children [a], faderObjectTypes [a]) : 1;
				childIndexByName[children [a].name] = a;
			}
			_alpha = preserveOriginalAlphaOfChildren ? 1 : getAlphaForElement(children[0], faderObjectTypes [0]);
		}

		// Fader is not checked here because this object always carries one; that check would
		// always match, and the alpha setter would then call itself.
		if (this.GetComponent<SpriteRenderer>() != null)
		{
			ownObjectType = FaderObjectType.sprite;
		}
		else if (this.GetComponent<UnityEngine.UI.Image> () != null)
		{
			ownObjectType = FaderObjectType.image;
		}
		else if (this.GetComponent<UnityEngine.UI.Text> () != null)
		{
			ownObjectType = FaderObjectType.text;
		}
		else if (this.GetComponent<TextMesh> () != null)
		{
			ownObjectType = FaderObjectType.text3d;
		}
		else if (this.GetComponent<TMPro.TextMeshPro>() != null)
		{
			ownObjectType = FaderObjectType.text3dPro;
		}
		else if (this.GetComponent<tk2dAnimationAdapter>() != null)
		{
			ownObjectType = FaderObjectType.tkAnimationAdapter;
		}
		else if (this.GetComponent<tk2dSprite>() != null)
		{
			ownObjectType = FaderObjectType.tkSprite;
		}
		else if (this.GetComponent<tk2dSlicedSprite>() != null)
		{
			ownObjectType = FaderObjectType.tkSlicedSprite;
		}
		else
		{
			ownObjectType = FaderObjectType.unsupported;
		}
	}

	private float getAlphaForElement(GameObject faderObject, FaderObjectType faderObjectType)
	{
		// Objects of the unsupported kind read as fully opaque (1).
		switch (faderObjectType)
		{
		case FaderObjectType.fader:
			return faderObject.GetComponent<Fader>().alpha;
		case FaderObjectType.sprite:
			return faderObject.GetComponent<SpriteRenderer>().color.a;
		case FaderObjectType.image:
			return faderObject.GetComponent<UnityEngine.UI.Image>().color.a;
		case FaderObjectType.text:
			return faderObject.GetComponent<UnityEngine.UI.Text>().color.a;
		case FaderObjectType.text3d:
			return faderObject.GetComponent<Renderer> ().material.color.a;
		case FaderObjectType.text3dPro:
			return faderObject.GetComponent<TMPro.TextMeshPro>().color.a;
		case FaderObjectType.tkAnimationAdapter:
			return faderObject.GetComponent<tk2dAnimationAdapter>().color.a;
		case FaderObjectType.tkSprite:
			return faderObject.GetComponent<tk2dSprite>().color.a;
		case FaderObjectType.tkSlicedSprite:
			return faderObject.GetComponent<tk2dSlicedSprite>().color.a;
		default:
			return 1;
		}
	}

	private void setAlphaForElement(GameObject faderObject, FaderObjectType faderObjectType, float originalAlpha, float alpha)
	{
		switch (faderObjectType)
		{
		// Assigning the nested Fader's alpha runs its setter, which fades that object and its own
		// children in turn.
		case FaderObjectType.fader:
			Fader fader = faderObject.GetComponent<Fader> ();
			fader.alpha = originalAlpha * alpha;
			break;
		// In this and the following cases only alpha changes: red, green and blue are copied from
		// the current color, so a tint set elsewhere is kept.
		case FaderObjectType.sprite:
			SpriteRenderer spriteRenderer = faderObject.GetComponent<SpriteRenderer> ();
			spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, originalAlpha * alpha);
			break;
		case FaderObjectType.image:
			UnityEngine.UI.Image image = faderObject.GetComponent<UnityEngine.UI.Image>();
			image.color = new Color(image.color.r, image.color.g, image.color.b, originalAlpha * alpha);
			break;
		case FaderObjectType.text:
			UnityEngine.UI.Text text = faderObject.GetComponent<UnityEngine.UI.Text>();
			text.color = new Color(text.color.r, text.color.g, text.color.b, originalAlpha * alpha);
			break;
		case FaderObjectType.text3d:
			Color color = faderObject.GetComponent<TextMesh> ().color;
			faderObject.GetComponent<TextMesh>().color = new Color (color.r, color.g, color.b, originalAlpha * alpha);
			break;
		case FaderObjectType.text3dPro:
			color = faderObject.GetComponent<TMPro.TextMeshPro>().color;
			faderObject.GetComponent<TMPro.TextMeshPro>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
			break;
		case FaderObjectType.tkAnimationAdapter:
			color = faderObject.GetComponent<tk2dAnimationAdapter>().color;
			faderObject.GetComponent<tk2dAnimationAdapter> ().color = new Color (color.r, color.g, color.b, originalAlpha * alpha);
			break;
		case FaderObjectType.tkSprite:
			color = faderObject.GetComponent<tk2dSprite>().color;
			faderObject.GetComponent<tk2dSprite>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
			break;
		case FaderObjectType.tkSlicedSprite:
			color = faderObject.GetComponent<tk2dSlicedSprite>().color;
			faderObject.GetComponent<tk2dSlicedSprite>().color = new Color(color.r, color.g, color.b, originalAlpha * alpha);
			break;
		default:
			break;
		}
	}
}
