// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dTiledSprite): nothing is drawn; keeps the sprite, colour, scale and size callers read back (local bounds at 100 pixels a unit).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, MiddleLeft, MiddleRight }

	public int bundleID;
	public string spriteName;

	[SerializeField] tk2dSpriteCollectionData collection;
	[SerializeField] int id = -1;
	tk2dSpriteDefinition current = new tk2dSpriteDefinition();

	public tk2dSpriteCollectionData Collection { get { return collection; } }
	public tk2dSpriteDefinition CurrentSprite { get { return current; } }
	public int spriteId { get { return id; } set { SetSprite(value); } }
	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;
	public bool FlipX { get; set; }

	public tk2dSpriteDefinition GetCurrentSpriteDef() { return current; }

	/// <summary>
	/// Zero for plain sprites here, so their GetBounds is empty, unlike 2D Toolkit, which measures
	/// the sprite's mesh.
	/// </summary>
	protected virtual Vector3 Size { get { return Vector3.zero; } }

	public Bounds GetBounds() { return new Bounds(Vector3.zero, Vector3.Scale(Size, scale)); }

	public void SetSprite(int newSpriteId)
	{
		id = newSpriteId;
		if (collection != null && id >= 0 && id < collection.spriteDefinitions.Count) current = collection.spriteDefinitions[id];
	}

	public void SetSprite(string name)
	{
		int found = collection != null ? collection.GetSpriteIdByName(name, -1) : -1;
		if (found >= 0) SetSprite(found);
		else { id = -1; current = new tk2dSpriteDefinition { name = name }; }
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		SetSprite(newSpriteId);
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, string name)
	{
		collection = newCollection;
		SetSprite(name);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions { get; set; }
	public Anchor anchor { get; set; }

	protected override Vector3 Size { get { return dimensions * 0.01f; } }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	/// <summary>
	/// Does nothing here; 2D Toolkit rebuilds the tiled sprite's mesh.
	/// </summary>
	public void Build() { }
}
