using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Builds a text mesh from a dynamic font: one quad per visible character, lines split on '\n',
// each line aligned and the whole block anchored against the origin. An icon is written in the
// text as [icon:N], N a tile of the icon texture; icons go in a submesh after the characters'.
public class TextGenerator
{
	public enum XAnchorType
	{
		LEFT,
		CENTER,
		RIGHT
	}

	public enum YAnchorType
	{
		TOP,
		MIDDLE,
		BOTTOM
	}

	public enum EffectType
	{
		NONE,
		SHADOW,
		OUTLINE
	}

	public struct Result
	{
		public int CharSubmeshCount;
		public int IconSubmeshCount;
	}

	/// <summary>
	/// Glyphs are measured at this size and scaled by characterSize / 32: at characterSize 16 an
	/// advance of 20 becomes 10.
	/// </summary>
	const int FONT_SIZE = 32;
	const string ICON_TAG = "[icon:";
	/// <summary>
	/// At characterSize 20 a shadow copy lands 1 unit right and 1 unit down.
	/// </summary>
	const float EFFECT_OFFSET = 0.05f;

	static readonly Vector2[] shadowOffsets_ = { new Vector2(1f, -1f) };
	static readonly Vector2[] outlineOffsets_ = { new Vector2(-1f, 0f), new Vector2(1f, 0f), new Vector2(0f, -1f), new Vector2(0f, 1f) };

	struct Quad
	{
		public Vector3 min;
		public Vector3 max;
		public Vector2 uvMin;
		public Vector2 uvMax;
		public int line;
	}

	readonly List<Vector3> vertices_ = new List<Vector3>();
	readonly List<Vector2> uvs_ = new List<Vector2>();
	readonly List<Color> colors_ = new List<Color>();

	public Result Generate(Mesh mesh, string text, float characterSize, float charBottomMargin, float lineSpacing,
		TextAlignment alignment, XAnchorType anchorX, YAnchorType anchorY, Font font, Color color,
		EffectType effectType, Color32 effectColor, TextIconTileSize iconTileSize)
	{
		text = text ?? string.Empty;
		// GetCharacterInfo below answers only for characters requested at the same size, so this
		// call must come first.
		font.RequestCharactersInTexture(text, FONT_SIZE, FontStyle.Normal);
		var scale = characterSize / FONT_SIZE;
		var lineHeight = characterSize * lineSpacing + charBottomMargin;

		// Lay the lines out from the top left of the block.
		var lines = text.Split('\n');
		var chars = new List<Quad>();
		var icons = new List<Quad>();
		var lineWidths = new float[lines.Length];
		for (var l = 0; l < lines.Length; l++)
		{
			var line = lines[l];
			var baseline = -l * lineHeight - characterSize;
			var x = 0f;
			for (var i = 0; i < line.Length; i++)
			{
				int tile;
				var close = line.IndexOf(']', i);
				// For "[icon:3]" close is i + 7 and tile is 3; with no ']' after i (close is -1)
				// or no parsable number, the '[' is drawn as a plain character.
				if (string.CompareOrdinal(line, i, ICON_TAG, 0, ICON_TAG.Length) == 0 && close > 0 && int.TryParse(line.Substring(i + ICON_TAG.Length, close - i - ICON_TAG.Length), out tile))
				{
					icons.Add(IconQuad(tile, iconTileSize, x, baseline, characterSize, l));
					x += characterSize;
					i = close;
					continue;
				}
				CharacterInfo info;
				if (!font.GetCharacterInfo(line[i], out info, FONT_SIZE, FontStyle.Normal))
				{
					// A character the font cannot supply gets no quad and does not move the pen.
					continue;
				}
				if (!char.IsWhiteSpace(line[i]))
				{
					chars.Add(new Quad
					{
						min = new Vector3(x + info.minX * scale, baseline + info.minY * scale),
						max = new Vector3(x + info.maxX * scale, baseline + info.maxY * scale),
						uvMin = info.uvBottomLeft,
						uvMax = info.uvTopRight,
						line = l
					});
				}
				x += info.advance * scale;
			}
			lineWidths[l] = x;
		}

		// Align each line in the block, then anchor the block.
		var blockWidth = lineWidths.Max();
		// With the numbers above, three lines give 2 * 26 + 20 + 2 = 74.
		var blockHeight = (lines.Length - 1) * lineHeight + characterSize + charBottomMargin;
		var dx = anchorX == XAnchorType.LEFT ? 0f : anchorX == XAnchorType.CENTER ? -blockWidth * 0.5f : -blockWidth;
		// Layout grows downward from y = 0, so MIDDLE lifts the block's centre and BOTTOM its
		// lowest edge onto y = 0.
		var dy = anchorY == YAnchorType.TOP ? 0f : anchorY == YAnchorType.MIDDLE ? blockHeight * 0.5f : blockHeight;
		var lineOffsets = lineWidths.Select(width =>
			new Vector3(dx + (alignment == TextAlignment.Left ? 0f : alignment == TextAlignment.Center ? (blockWidth - width) * 0.5f : blockWidth - width), dy)).ToArray();

		vertices_.Clear();
		uvs_.Clear();
		colors_.Clear();
		var charTriangles = new List<int>();
		// Effect copies go in first, so they come before the main quads in submesh 0's index list;
		// NONE adds no copies.
		var offsets = effectType == EffectType.SHADOW ? shadowOffsets_ : effectType == EffectType.OUTLINE ? outlineOffsets_ : new Vector2[0];
		foreach (var effectOffset in offsets)
		{
			foreach (var quad in chars)
			{
				AddQuad(quad, lineOffsets[quad.line] + (Vector3)(effectOffset * (characterSize * EFFECT_OFFSET)), effectColor, charTriangles);
			}
		}
		foreach (var quad in chars)
		{
			AddQuad(quad, lineOffsets[quad.line], color, charTriangles);
		}
		var iconTriangles = new List<int>();
		foreach (var quad in icons)
		{
			AddQuad(quad, lineOffsets[quad.line], color, iconTriangles);
		}

		// Submesh 0 exists even with no characters; submesh 1 exists only when an icon tag was
		// read.
		var result = new Result { CharSubmeshCount = 1, IconSubmeshCount = icons.Count > 0 ? 1 : 0 };
		// Clearing first drops old triangles that could index past a shorter new vertex array.
		mesh.Clear();
		mesh.vertices = vertices_.ToArray();
		mesh.uv = uvs_.ToArray();
		mesh.colors = colors_.ToArray();
		mesh.subMeshCount = result.CharSubmeshCount + result.IconSubmeshCount;
		mesh.SetTriangles(charTriangles.ToArray(), 0);
		if (result.IconSubmeshCount > 0)
		{
			mesh.SetTriangles(iconTriangles.ToArray(), 1);
		}
		return result;
	}

	static Quad IconQuad(int tile, TextIconTileSize tileSize, float x, float baseline, float size, int line)
	{
		// Without a tile size the whole texture is one tile.
		var columns = tileSize != null ? tileSize.columns : 1;
		var rows = tileSize != null ? tileSize.rows : 1;
		// Tiles run left to right, then down from the top: with 4 columns and 2 rows, tile 6 is
		// column 2, row 1, with u from 0.5 to 0.75 and v from 0 to 0.5.
		var col = tile % columns;
		var row = tile / columns;
		return new Quad
		{
			min = new Vector3(x, baseline),
			max = new Vector3(x + size, baseline + size),
			uvMin = new Vector2((float)col / columns, 1f - (float)(row + 1) / rows),
			uvMax = new Vector2((float)(col + 1) / columns, 1f - (float)row / rows),
			line = line
		};
	}

	/// <summary>
	/// Corners go top left, top right, bottom left, bottom right, and the uvs follow the same
	/// order; triangles (0, 1, 2) and (3, 2, 1) both turn clockwise with y up.
	/// </summary>
	void AddQuad(Quad quad, Vector3 offset, Color color, List<int> triangles)
	{
		var start = vertices_.Count;
		vertices_.Add(new Vector3(quad.min.x, quad.max.y) + offset);
		vertices_.Add(quad.max + offset);
		vertices_.Add(quad.min + offset);
		vertices_.Add(new Vector3(quad.max.x, quad.min.y) + offset);
		uvs_.Add(new Vector2(quad.uvMin.x, quad.uvMax.y));
		uvs_.Add(quad.uvMax);
		uvs_.Add(quad.uvMin);
		uvs_.Add(new Vector2(quad.uvMax.x, quad.uvMin.y));
		for (var i = 0; i < 4; i++)
		{
			colors_.Add(color);
		}
		triangles.AddRange(new[] { start, start + 1, start + 2, start + 3, start + 2, start + 1 });
	}
}
