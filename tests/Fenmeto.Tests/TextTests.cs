/*
 * Checks that PTextMesh builds one quad per glyph and per inline icon, in a submesh for each
 * material, and that NumberText counts toward a target. Private serialized fields are set with Set
 * before the change is applied.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TextTests : SceneTest
{
	static PTextMesh LoadText(Font font, string text)
	{
		var label = Create("label").AddComponent<PTextMesh>();
		label.Font = font;
		label.Text = text;
		return Load(label);
	}

	[Fact]
	public void TextMeshBuildsQuadsPerCharacterAndIcon()
	{
		var font = new Font("plain");
		var label = LoadText(font, "AB\nC");
		var mesh = label.GetComponent<MeshFilter>().sharedMesh;
		// Three glyphs at four vertices each make 12. The newline adds no quad.
		Assert.Equal(12, mesh.vertices.Length);
		Assert.Equal(new Bounds(Vector3.zero, new Vector3(1f, 2f, 0f)).size, mesh.bounds.size);
		Assert.Equal(Vector3.zero, mesh.bounds.center);
		Assert.Equal(new[] { font.material }, label.GetComponent<MeshRenderer>().sharedMaterials);

		var icons = new Material(Shader.Find("Sprites/Default"));
		Set(label, "iconMaterial", icons);
		Set(label, "iconTileSize", new TextIconTileSize { columns = 2, rows = 1 });
		Set(label, "alignment", TextAlignment.Right);
		Set(label, "anchorX", TextGenerator.XAnchorType.LEFT);
		Set(label, "effectType", TextGenerator.EffectType.SHADOW);
		label.Text = "AB\n[icon:1]";
		label.Color = new Color(1f, 0f, 0f);
		// The new text is applied on the next frame, so the old mesh is still in place here.
		Assert.Equal(12, mesh.vertices.Length);
		Frames(1);
		Assert.Equal(new[] { font.material, icons }, label.GetComponent<MeshRenderer>().sharedMaterials);
		Assert.Equal(2, mesh.subMeshCount);
		Assert.Equal(6, mesh.GetTriangles(1).Length);
		var icon = mesh.GetTriangles(1).Select(i => mesh.vertices[i]).ToArray();
		Assert.Equal(new Vector3(0f, -1f, 0f), new Vector3(icon.Min(v => v.x), icon.Min(v => v.y)));
		// Icon 1 in a grid of two columns and one row uses the right half of the texture, u 0.5 to
		// 1.
		Assert.Equal(new[] { 0.5f, 1f }, mesh.GetTriangles(1).Select(i => mesh.uv[i].x).Distinct().OrderBy(u => u));
		// Submesh 0 holds four quads, two glyphs each with a shadow. The first vertex has the
		// black shadow colour and the last has the red text colour.
		Assert.Equal(24, mesh.GetTriangles(0).Length);
		Assert.Equal(new[] { Color.black, new Color(1f, 0f, 0f) }, new[] { mesh.colors[mesh.GetTriangles(0)[0]], mesh.colors[mesh.GetTriangles(0).Last()] });

		label.Font = null;
		// ApplyChangesNow applies at once, without a frame, and a null font leaves no mesh.
		label.ApplyChangesNow();
		Assert.Null(label.GetComponent<MeshFilter>().sharedMesh);
	}

	[Fact]
	public void NumberTextCountsAndANewCountKillsTheRunningOne()
	{
		var go = Create("score");
		go.AddComponent<NumberText>();
		go.GetComponent<PTextMesh>().Font = new Font("plain");
		var number = Load(go.GetComponent<NumberText>());
		var text = go.GetComponent<PTextMesh>();
		Assert.Equal("0", text.Text);
		number.Number = 5;
		Assert.Equal("5", text.Text);
		// Assigning Number updates the text at once, while SetNumber counts there over frames:
		// from 5 the text reads 25 after two frames.
		number.SetNumber(50);
		Frames(2);
		Assert.Equal("25", text.Text);
		// A new SetNumber stops the running count and starts from the shown value: 40 after one
		// frame, then 10, where it stays.
		number.SetNumber(10);
		Frames(1);
		Assert.Equal("40", text.Text);
		Frames(3);
		Assert.Equal("10", text.Text);
		Frames(3);
		Assert.Equal("10", text.Text);
		Assert.Equal(10, number.Number);
	}
}
