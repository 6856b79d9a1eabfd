/*
 * Generates a tiled quad mesh centred on the object, in edit mode too. tileSize times repeat gives
 * its size, and QuadManipulation.FillFaces adds one quad per tile, cropping the last row and
 * column together with their UVs when repeat is fractional. The mesh is hidden and unsaved, so
 * OnUnloadResources destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteInEditMode]
public class PatternRenderer : EditingComponent
{
	MeshFilter mf_;

	Mesh mesh_;

	public Vector2 repeat = Vector2.one;
	public Vector2 tileSize = Vector2.one;
	

	protected override void OnInitResources()
	{
		mf_ = GetComponent<MeshFilter>();
		mf_.sharedMesh = null;
		mesh_ = new Mesh();
		mesh_.hideFlags = HideFlags.HideAndDontSave;
		mf_.sharedMesh = mesh_;

		UpdateMesh();
	}

	protected override void OnUnloadResources()
	{
		mf_.sharedMesh = null;
		DestroyImmediate(mesh_);
	}

	protected override void OnUpdateResources()
	{
		UpdateMesh();
	}

	/// <summary>
	/// Mesh作成
	/// </summary>
	public void UpdateMesh()
	{
		mesh_.Clear();

		var vertices = new List<Vector3>();
		var uvs = new List<Vector2>();
		var triangles = new List<int>();

		// E.g. tileSize (2,1) and repeat (1.5,3) give a 3 by 3 mesh spanning -1.5 to 1.5 on each
		// axis.
		var size = new Vector2(tileSize.x * repeat.x, tileSize.y * repeat.y);
		var halfSize = size * 0.5f;

		// Same argument order as meshSize below, so each full tile maps the texture from 0 to 1 on
		// both axes.
		var so = new ScalableOffset(0, 1, 1, 0);
		var meshSize = new ScalableOffset(-halfSize.x, halfSize.x, halfSize.y, -halfSize.y);
		
		QuadManipulation.FillFaces(so, meshSize, tileSize, ref vertices, ref uvs, ref triangles);

		mesh_.vertices = vertices.ToArray();
		mesh_.uv = uvs.ToArray();
		mesh_.triangles = triangles.ToArray();

		// Runs after the triangles are set, on the finished mesh.
		mesh_.Optimize();
	}
}
