/*
 * Checks the rendering components one at a time: tiling in PatternRenderer, welding in
 * QuadManipulation, property-block writes by the gauge and cutoff, selection of materials, colours
 * and sprites, grid layout and anchoring, and distance sorting by RenderLayerSorter. Each case
 * builds objects inactive, sets fields, wakes them with Load and steps frames.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class RenderTests : SceneTest
{
	[Fact]
	public void PatternMeshTilesWithAPartialLastTile()
	{
		var pattern = Create("pattern").AddComponent<PatternRenderer>();
		pattern.repeat = new Vector2(2.5f, 2f);
		pattern.tileSize = new Vector2(2f, 1f);
		Load(pattern);
		var mesh = pattern.GetComponent<MeshFilter>().sharedMesh;
		Assert.NotNull(pattern.GetComponent<MeshRenderer>());
		// A repeat of 2.5×2 gives three columns, the last one half wide, by two rows. That is 6
		// quads, 24 vertices and 36 indices, and with 2×1 tiles the mesh is 5×2.
		Assert.Equal(24, mesh.vertices.Length);
		Assert.Equal(36, mesh.triangles.Length);
		Assert.Equal(new Vector3(5f, 2f, 0f), mesh.bounds.size);
		// Vertex 9 belongs to the third quad, the half tile. x 2.5 is the right edge of a mesh
		// centred on the origin, and u 0.5 means only half the texture is shown.
		Assert.Equal(new Vector2(0.5f, 1f), mesh.uv[9]);
		Assert.Equal(new Vector3(2.5f, 1f, 0f), mesh.vertices[9]);

		pattern.repeat = new Vector2(1f, 1f);
		pattern.UpdateMesh();
		// UpdateMesh rebuilds the same Mesh object, now with one quad.
		Assert.Equal(4, mesh.vertices.Length);
		// The scale is pixels divided by 100: 4 gives 0.04 and 5 gives 0.05.
		Assert.Equal(new Vector2(0.04f, 0.05f), new ScalableTexture { textureWidth = 4, textureHeight = 5 }.MeshTextureScale);
	}

	[Fact]
	public void WeldSnapsNearPoints()
	{
		var vertices = new List<Vector3> { Vector3.zero, new Vector3(0.05f, 0f, 0f), new Vector3(1f, 0f, 0f) };
		var uvs = new List<Vector2> { Vector2.one, new Vector2(1f, 0.95f), Vector2.zero };
		// A point 0.05 from an earlier one snaps onto it, and the point 1 away stays.
		QuadManipulation.WeldVertices(ref vertices);
		QuadManipulation.WeldUvs(ref uvs);
		Assert.Equal(new[] { Vector3.zero, Vector3.zero, new Vector3(1f, 0f, 0f) }, vertices);
		Assert.Equal(new[] { Vector2.one, Vector2.one, Vector2.zero }, uvs);
	}

	[Fact]
	public void ShaderPropertiesAreWrittenOnlyWhenChanged()
	{
		var go = Create("gauge");
		go.AddComponent<MeshRenderer>();
		var gauge = go.AddComponent<RendererGauge>();
		gauge.progress = 0.25f;
		var cutoff = go.AddComponent<RendererCutoff>();
		cutoff.cutoffTex = new Texture2D(2, 2);
		Load(gauge);
		var renderer = go.GetComponent<Renderer>();
		var block = new MaterialPropertyBlock();
		renderer.GetPropertyBlock(block);
		Assert.Equal(0.25f, block.GetFloat(Shader.PropertyToID("_Progress")));
		// The cutoff block starts with _Cutoff at 1.
		Assert.Equal(1f, block.GetFloat(Shader.PropertyToID("_Cutoff")));
		Assert.Same(cutoff.cutoffTex, block.GetTexture(Shader.PropertyToID("_CutoffTex")));

		// An outside write to _Progress survives a frame while the gauge's progress is unchanged.
		// Only a change to progress makes the gauge write again.
		block.SetFloat(Shader.PropertyToID("_Progress"), 0.9f);
		renderer.SetPropertyBlock(block);
		Frames(1);
		renderer.GetPropertyBlock(block);
		Assert.Equal(0.9f, block.GetFloat(Shader.PropertyToID("_Progress")));
		gauge.progress = 0.5f;
		Frames(1);
		renderer.GetPropertyBlock(block);
		Assert.Equal(0.5f, block.GetFloat(Shader.PropertyToID("_Progress")));
	}

	[Fact]
	public void MaterialsColoursAndSprites()
	{
		var shader = Shader.Find("Standard");
		var materials = new[] { new Material(shader), new Material(shader) };
		var go = Create("materials");
		var renderer = go.AddComponent<MeshRenderer>();
		var selector = go.AddComponent<MaterialSelector>();
		selector.materials = materials;
		Load(selector);
		Assert.Same(materials[0], renderer.sharedMaterial);
		selector.SetImage(1);
		selector.SetImage(2);
		// Indexes 2 and -1 are out of range for two materials and leave material 1 in place.
		selector.SetImage(-1);
		Assert.Same(materials[1], renderer.sharedMaterial);

		var colored = new GameObject("colored").AddComponent<MaterialColorRenderer>();
		colored.material = materials[0];
		((ICustomColorRenderer)colored).OnColorUpdate(Color.black);
		Assert.Equal(Color.black, materials[0].color);

		var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.one * 0.5f);
		var platform = Create("platform").AddComponent<PlatformSpriteSelector>();
		platform.android = sprite;
		Load(platform);
		// The selector places the android sprite on a SpriteRenderer of its own object.
		Assert.Same(sprite, platform.GetComponent<SpriteRenderer>().sprite);
	}

	[Fact]
	public void GridLayoutAnchorAndAligner()
	{
		var grid = Create("grid").AddComponent<GridLayout>();
		for (var i = 0; i < 5; i++)
		{
			Create("cell" + i, grid.transform);
		}
		grid.cols = 3;
		grid.rows = 2;
		grid.padding = new Vector2(2f, 1f);
		grid.alterLines = true;
		Load(grid).DoEditorAction();
		var cells = Enumerable.Range(0, 5).Select(i => (Vector2)grid.transform.GetChild(i).localPosition);
		// Three columns with x padding 2 give x -2, 0 and 2, and two rows with y padding 1 give y
		// 0.5 and -0.5. With alterLines the second row runs backwards, so cell 3 is at x 2 and
		// cell 4 at x 0.
		Assert.Equal(new[] { new Vector2(-2f, 0.5f), new Vector2(0f, 0.5f), new Vector2(2f, 0.5f), new Vector2(2f, -0.5f), new Vector2(0f, -0.5f) }, cells);

		var target = Create("target").AddComponent<SpriteRenderer>();
		// At Sprite.Create's default of 100 pixels per unit this sprite is 2×1 units with a
		// centred pivot, so its top is y 0.5. Adding 0.1 puts the anchor at (10, 0.6).
		target.sprite = Sprite.Create(new Texture2D(200, 100), new Rect(0, 0, 200, 100), Vector2.one * 0.5f);
		target.transform.position = new Vector3(10f, 0f, 0f);
		var anchor = Create("anchor").AddComponent<RendererAnchor>();
		anchor.target = target;
		anchor.anchorType = RendererAnchorType.TOP;
		anchor.addPosition = new Vector3(0f, 0.1f, 0f);
		Load(target);
		Load(anchor);
		var aligner = Create("aligned", target.transform).AddComponent<RendererAligner>();
		aligner.gameObject.AddComponent<SpriteRenderer>().sprite = target.sprite;
		Load(aligner);
		Frames(1);
		Assert.Equal(new Vector3(10f, 0.6f, 0f), anchor.transform.position);
		Assert.Equal(new Vector3(1f, 0f, 0f), aligner.transform.localPosition);
	}

	[Fact]
	public void SorterOrdersSortablesOfItsLayerByDistance()
	{
		var camera = Create("camera").AddComponent<RenderLayerSorter>();
		camera.transform.position = new Vector3(0f, 5f, -10f);
		camera.transform.Rotate(new Vector3(1f, 0f, 0f), 30f);
		Load(camera);
		var renderers = new List<SpriteRenderer>();
		foreach (var position in new[] { new Vector3(0f, 0f, 3f), new Vector3(0f, 0f, -2f), new Vector3(0f, 20f, 8f), Vector3.zero })
		{
			var go = Create("z" + position.z);
			go.transform.position = position;
			renderers.Add(go.AddComponent<SpriteRenderer>());
			Load(go.AddComponent<RenderLayerSortable>());
		}
		renderers[1].GetComponent<RenderLayerSortable>().addDistance = 3f;
		var canvasGo = Create("canvas");
		canvasGo.transform.position = new Vector3(0f, 0f, 20f);
		var canvas = canvasGo.AddComponent<Canvas>();
		Load(canvasGo.AddComponent<RenderLayerSortable>());
		Frames(1);
		// Order follows straight-line distance from the camera at (0, 5, -10), farthest lowest.
		// The canvas at about 30.4 gets 0, y20/z8 at about 23.4 gets 1, z3 at about 13.9 gets 2,
		// z-2 at 9.4 plus 3 gets 3, and the origin at about 11.2 gets 4.
		Assert.Equal(new[] { 2, 3, 1, 4 }, renderers.Select(r => r.sortingOrder));
		Assert.True(canvas.overrideSorting);
		Assert.Equal(0, canvas.sortingOrder);

		renderers[2].gameObject.SetActive(false);
		renderers[0].transform.position = new Vector3(0f, 0f, -5f);
		Frames(1);
		// With one sortable inactive and renderer 0 moved to about 7.1 away, the orders become
		// canvas 0, renderer 1 (about 12.4) 1, renderer 3 (about 11.2) 2, and renderer 0 3.
		Assert.Equal(new[] { 3, 1, 2 }, new[] { 0, 1, 3 }.Select(i => renderers[i].sortingOrder));
	}
}
