/*
 * Static mesh helpers. FillFaces appends to caller-owned lists one quad per tile over a rectangle,
 * cropping the last row and column in both position and UV. WeldUvs and WeldVertices snap entries
 * that lie close to an earlier kept entry onto it. The weld methods share static scratch lists
 * that each call clears first.
 */
using UnityEngine;
using System.Collections.Generic;

public static class QuadManipulation
{
	// How much vertex and uv are close to be welded ?
	public static void WeldUvs(ref List<Vector2> uvs, float error = 0.008f)
	{
		addedUvs_.Clear();
		for (var i = 0; i < uvs.Count; i++)
		{
			var uv = uvs[i];
			var welded = false;
			for (var j = 0; j < addedUvs_.Count; j++)
			{
				var added = addedUvs_[j];
				// Compares squared distance with error, so the default 0.008 welds points closer
				// than about 0.089.
				if ((added - uv).sqrMagnitude < error)
				{
					welded = true;
					// Only values are replaced, never removed, so the count and any triangle
					// indices into the list stay valid.
					uvs[i] = added;
					break;
				}
			}

			if (welded)
			{
				continue;
			}

			addedUvs_.Add(uv);
		}
	}

	public static void WeldVertices(ref List<Vector3> vertices, float error = 0.008f)
	{
		addedVertices_.Clear();
		for (var i = 0; i < vertices.Count; i++)
		{
			var vertex = vertices[i];
			var welded = false;
			for (var j = 0; j < addedVertices_.Count; j++)
			{
				var added = addedVertices_[j];
				// Same squared-distance test as WeldUvs, applied to positions.
				if ((added - vertex).sqrMagnitude < error)
				{
					welded = true;
					vertices[i] = added;
					break;
				}
			}

			if (welded)
			{
				continue;
			}

			addedVertices_.Add(vertex);
		}
	}
	public static void FillFaces(ScalableOffset texOffset, ScalableOffset meshSize, Vector2 tileSize, ref List<Vector3> vertices, ref List<Vector2> uvs, ref List<int> triangles)
	{
		var height = meshSize.height;
		var width = meshSize.width;
		// CeilToInt counts partial tiles, e.g. width 3 with tile width 2 gives 2 columns, the
		// second only 1 wide.
		var rowCount = Mathf.CeilToInt(height / tileSize.y);
		var colCount = Mathf.CeilToInt(width / tileSize.x);

		var uv = new Vector2(texOffset.left, texOffset.top);
		var uv2 = new Vector2(texOffset.left, texOffset.bottom);
		var vert = new Vector3(meshSize.left, meshSize.top);
		// vert tracks a tile's top-left corner and vert2 its bottom-left; both start at the mesh's
		// top-left.
		var vert2 = new Vector3(meshSize.left, meshSize.top);
        
		for (var row = 0; row < rowCount; row++)
		{
			var th = tileSize.y;
			var uv3 = new Vector2(texOffset.right, texOffset.top);
			var uv4 = new Vector2(texOffset.right, texOffset.bottom);

			// Last partial row; e.g. half a tile with UV running 1 to 0 pulls the bottom UV up to
			// 0.5.
			if (th * (row + 1) > height)
			{
				th = height - th * row;
				var heightRatio = th / tileSize.y;
				uv2.y = uv.y - (uv.y - uv2.y) * heightRatio;
				uv4.y = uv2.y;
			}

			vert.x = meshSize.left;
			vert2.x = meshSize.left;

			// A new row starts at the previous row's bottom-left, moved back to the left edge by
			// the two lines above.
			vert = vert2;
			vert2.y -= th;

			for (var col = 0; col < colCount; col++)
			{
				var tw = tileSize.x;

				if (tw * (col + 1) > width)
				{
					tw = width - tw * col;
					var widthRatio = tw / tileSize.x;
					// E.g. UV 0 to 1 and a 1-wide remainder of a 2-wide tile give a right UV of
					// 0.5; uv3 is reset at each new row.
					uv3.x = uv.x + (uv3.x - uv.x) * widthRatio;
					uv4.x = uv3.x;
				}

				var vert3 = new Vector3(vert.x + tw, vert.y);
				var vert4 = new Vector3(vert2.x + tw, vert2.y);

				var vertCount = vertices.Count;
				vertices.Add(vert);
				vertices.Add(vert3);
				vertices.Add(vert2);
				vertices.Add(vert4);

				uvs.Add(uv);
				uvs.Add(uv3);
				uvs.Add(uv2);
				uvs.Add(uv4);

				// Two triangles per quad, 0-1-2 and 3-2-1, over top-left, top-right, bottom-left
				// and bottom-right; with y up these wind clockwise, Unity's front face.
				triangles.Add(vertCount + 0);
				triangles.Add(vertCount + 1);
				triangles.Add(vertCount + 2);

				triangles.Add(vertCount + 3);
				triangles.Add(vertCount + 2);
				triangles.Add(vertCount + 1);

				// The next tile starts at this tile's right edge.
				vert = vert3;
				vert2 = vert4;
			}
		}
	}

	/// <summary>
	/// Scratch lists reused by the weld methods.
	/// </summary>
	static List<Vector2> addedUvs_ = new List<Vector2>(100);
	static List<Vector3> addedVertices_ = new List<Vector3>(100);
}
