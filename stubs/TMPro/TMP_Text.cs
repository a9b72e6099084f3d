// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshPro, TextMeshProUGUI, TextContainer): nothing is drawn; keeps text, colour, font and layout settings and lays lines out at a fixed advance.
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions { Left, Center }

	public enum TextContainerAnchors { BottomLeft, BottomRight }

	public class TMP_Text : MonoBehaviour
	{
		/// <summary>
		/// Every character advances 0.25 units and every line is 0.5 units tall, whatever the font,
		/// size or tags, unlike TextMesh Pro, which measures glyphs; for example "ab\nc" gives
		/// bounds 0.5 wide and 1 tall.
		/// </summary>
		const float Advance = 0.25f, LineHeight = 0.5f;

		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public TextAlignmentOptions alignment { get; set; }
		public TMP_FontAsset font { get; set; }
		public Material fontSharedMaterial { get; set; }

		public void SetText(string value) { text = value; }
		public void SetText(string format, float arg0) { text = format.Replace("{0}", arg0.ToString()); }

		public void ForceMeshUpdate() { }

		public Bounds bounds
		{
			get
			{
				TMP_TextInfo info = textInfo;
				float width = 0f, height = info.lineCount * LineHeight;
				foreach (TMP_LineInfo line in info.lineInfo) width = Mathf.Max(width, line.length);
				return new Bounds(new Vector3(width / 2, -height / 2, 0f), new Vector3(width, height, 0f));
			}
		}

		public TMP_TextInfo textInfo
		{
			get
			{
				string[] lines = (text ?? "").Split('\n');
				TMP_TextInfo info = new TMP_TextInfo { lineCount = lines.Length, lineInfo = new TMP_LineInfo[lines.Length] };
				for (int i = 0; i < lines.Length; i++)
				{
					float width = lines[i].Length * Advance;
					info.lineInfo[i].length = width;
					info.lineInfo[i].lineExtents = new Extents { min = new Vector2(0f, -(i + 1) * LineHeight), max = new Vector2(width, -i * LineHeight) };
				}
				return info;
			}
		}
	}

	[RequireComponent(typeof(TextContainer))]
	public class TextMeshPro : TMP_Text
	{
		public TextContainer textContainer { get { return GetComponent<TextContainer>(); } }
		public Vector4 margin { get { return textContainer.margins; } set { textContainer.margins = value; } }
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextContainer : Component
	{
		public Vector4 margins { get; set; }
		public float width { get; set; }
		public float height { get; set; }
		public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
		public TextContainerAnchors anchorPosition { get; set; }
	}

	public class TMP_TextInfo
	{
		public int lineCount;
		public TMP_LineInfo[] lineInfo;
	}

	public struct TMP_LineInfo
	{
		public float length;
		public Extents lineExtents;
	}

	public struct Extents
	{
		public Vector2 min;
		public Vector2 max;
	}
}
