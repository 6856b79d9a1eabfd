// Stand-in for the Unity engine (the host): renderers, meshes, materials, textures, sprites, canvases.
// Nothing is drawn; each keeps the state that src/ sets and reads.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
		RGB565 = 7
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public class Renderer : Component
	{
		Material[] sharedMaterials_ = new Material[0];
		[NonSerialized] MaterialPropertyBlock propertyBlock_ = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; }

		public Material sharedMaterial
		{
			get { return sharedMaterials_.Length > 0 ? sharedMaterials_[0] : null; }
			set
			{
				if (sharedMaterials_.Length == 0)
				{
					sharedMaterials_ = new Material[1];
				}
				sharedMaterials_[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])sharedMaterials_.Clone(); }
			set { sharedMaterials_ = (Material[])value.Clone(); }
		}

		// World-space bounds of what the renderer draws.
		public Bounds bounds
		{
			get
			{
				var local = LocalBounds();
				var result = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (var i = 1; i < 8; i++)
				{
					var corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
					result.Encapsulate(transform.TransformPoint(corner));
				}
				return result;
			}
		}

		protected virtual Bounds LocalBounds()
		{
			return new Bounds();
		}

		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.CopyFrom(propertyBlock_);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			propertyBlock_ = new MaterialPropertyBlock();
			if (properties != null)
			{
				propertyBlock_.CopyFrom(properties);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		protected override Bounds LocalBounds()
		{
			var filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		protected override Bounds LocalBounds()
		{
			return sprite != null ? sprite.bounds : new Bounds();
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] vertices_ = new Vector3[0];
		List<int[]> submeshes_ = new List<int[]> { new int[0] };

		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])vertices_.Clone(); }
			// Any length is accepted here; Unity reports an error when the new array is smaller
			// than the triangles reference.
			set { vertices_ = (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return GetTriangles(0); }
			set
			{
				submeshes_ = new List<int[]> { (int[])value.Clone() };
			}
		}

		public int subMeshCount
		{
			get { return submeshes_.Count; }
			set
			{
				while (submeshes_.Count < value)
				{
					submeshes_.Add(new int[0]);
				}
				submeshes_.RemoveRange(value, submeshes_.Count - value);
			}
		}

		public Bounds bounds
		{
			get
			{
				if (vertices_.Length == 0)
				{
					return new Bounds();
				}
				var result = new Bounds(vertices_[0], Vector3.zero);
				foreach (var v in vertices_)
				{
					result.Encapsulate(v);
				}
				return result;
			}
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])submeshes_[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			// Indices are not checked against the vertex count here; Unity reports an error for
			// indices past the last vertex.
			submeshes_[submesh] = (int[])triangles.Clone();
		}

		public void Clear()
		{
			vertices_ = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			submeshes_ = new List<int[]> { new int[0] };
		}

		/// <summary>
		/// Does nothing here; Unity's Optimize reorders the mesh data for rendering.
		/// </summary>
		public void Optimize()
		{
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids_ = new Dictionary<string, int>();

		public static int PropertyToID(string name)
		{
			if (!ids_.TryGetValue(name, out var id))
			{
				id = ids_.Count + 1;
				ids_.Add(name, id);
			}
			return id;
		}

		/// <summary>
		/// Always gives a new shader named as asked; Unity returns null for a shader it cannot
		/// find.
		/// </summary>
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader.name;
		}

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> values_ = new Dictionary<int, object>();

		public void Clear()
		{
			values_.Clear();
		}

		public void SetFloat(int nameID, float value)
		{
			values_[nameID] = value;
		}

		public void SetTexture(int nameID, Texture value)
		{
			values_[nameID] = value;
		}

		public float GetFloat(int nameID)
		{
			return values_.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
		}

		public Texture GetTexture(int nameID)
		{
			return values_.TryGetValue(nameID, out var v) ? v as Texture : null;
		}

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			values_.Clear();
			foreach (var entry in other.values_)
			{
				values_[entry.Key] = entry.Value;
			}
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	// Pixels kept in memory, row 0 at the bottom as in Unity.
	public sealed class Texture2D : Texture
	{
		Color32[] pixels_;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The format and mip chain arguments are ignored here; a Unity texture keeps both.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			pixels_ = new Color32[width * height];
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels_.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			SetPixels32(0, 0, width, height, colors);
		}

		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			for (var row = 0; row < blockHeight; row++)
			{
				Array.Copy(colors, row * blockWidth, pixels_, (y + row) * width + x, blockWidth);
			}
		}

		/// <summary>
		/// Does nothing here; Unity uploads the pixel changes to the GPU.
		/// </summary>
		public void Apply(bool updateMipmaps = true)
		{
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}

		public Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				var center = new Vector3(rect.width * 0.5f - pivot.x, rect.height * 0.5f - pivot.y, 0f) / pixelsPerUnit;
				return new Bounds(center, size);
			}
		}
	}

	public sealed class Camera : Behaviour
	{
	}

	public sealed class Canvas : Behaviour
	{
		public bool overrideSorting { get; set; }
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public float planeDistance { get; set; } = 100f;
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On
	}
}

namespace UnityEngine.UI
{
	public class Image : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class CanvasScaler : MonoBehaviour
	{
	}
}

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal
	}

	public struct CharacterInfo
	{
		public int advance;
		public int minX;
		public int maxX;
		public int minY;
		public int maxY;
		public Vector2 uvBottomLeft;
		public Vector2 uvTopRight;
	}

	// A dynamic font with plain fixed-width glyphs: each is half as wide as the size asked for and as
	// tall, standing on the baseline, its uvs a cell of a 16 x 16 grid on a blank texture.
	public sealed class Font : Object
	{
		public delegate void FontTextureRebuildCallback();

		readonly System.Collections.Generic.HashSet<(char, int)> requested_ = new System.Collections.Generic.HashSet<(char, int)>();

		public Font(string name)
		{
			this.name = name;
			material = new Material(Shader.Find("GUI/Text Shader")) { mainTexture = new Texture2D(256, 256) };
		}

		public Material material { get; set; }
		/// <summary>
		/// This stub never invokes it, since its font texture never rebuilds; Unity calls it after
		/// a dynamic font's texture is rebuilt.
		/// </summary>
		public FontTextureRebuildCallback textureRebuildCallback { get; set; }

		public bool dynamic
		{
			get { return true; }
		}

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			foreach (var ch in characters)
			{
				requested_.Add((ch, size));
			}
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo();
			if (!requested_.Contains((ch, size)))
			{
				return false;
			}
			info.advance = info.maxX = Math.Max(1, size / 2);
			info.maxY = size;
			var cell = new Vector2(ch % 16, 15 - ch / 16 % 16) * (1f / 16f);
			info.uvBottomLeft = cell;
			info.uvTopRight = cell + Vector2.one * (1f / 16f);
			return true;
		}
	}
}
