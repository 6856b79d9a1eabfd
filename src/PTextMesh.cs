/*
 * Builds a text mesh from a dynamic font through TextGenerator and puts it on the sibling
 * MeshFilter and MeshRenderer, in edit mode too. Setters and font texture rebuilds only mark it
 * dirty; LateUpdate regenerates once a frame when dirty, and ApplyChangesNow regenerates at once.
 * InitResources runs once until OnUnloadResources resets init_, creating the mesh and property
 * block and subscribing to the font's texture rebuild callback. That subscription is dropped
 * before any font change, before generating, and on unload.
 */
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class PTextMesh : EditingComponent
{
	/// <summary>
	/// FormerlySerializedAs keeps values saved under the old underscore names.
	/// </summary>
	[SerializeField, FormerlySerializedAs("charBottomMargin_")] float charBottomMargin = 0f;
	[SerializeField] float characterSize_ = 1f;
	[FormerlySerializedAs("lineSpacing_"), SerializeField] float lineSpacing = 1f;

	[FormerlySerializedAs("dynamicFont_"), SerializeField] Font dynamicFont;
	[FormerlySerializedAs("customMaterial_"), SerializeField] Material customMaterial;
	[FormerlySerializedAs("iconMaterial_"), SerializeField] Material iconMaterial;

	[SerializeField, FormerlySerializedAs("iconTileSize_")] TextIconTileSize iconTileSize;

	[SerializeField, FormerlySerializedAs("alignment_")] TextAlignment alignment;
	[FormerlySerializedAs("anchorX_"), SerializeField] TextGenerator.XAnchorType anchorX = TextGenerator.XAnchorType.CENTER;
	[SerializeField, FormerlySerializedAs("anchorY_")] TextGenerator.YAnchorType anchorY = TextGenerator.YAnchorType.MIDDLE;
	
	[FormerlySerializedAs("effectType_"), SerializeField] TextGenerator.EffectType effectType;
	
	[FormerlySerializedAs("color_"), SerializeField] Color color = Color.white;
	[FormerlySerializedAs("effectColor_"), SerializeField] Color effectColor = Color.black;
	
	[SerializeField, FormerlySerializedAs("text_"), TextArea] string text;

	TextGenerator generator_ = new TextGenerator();

	MeshFilter meshFilter_;
	MeshRenderer meshRenderer_;
	int mainTexId_;
	Mesh mesh_;

	bool init_;
	MaterialPropertyBlock propBlock_;

	bool isDirty_;

	/// <summary>
	/// Font whose textureRebuildCallback currently holds OnTextureRebuild, or null, so unbinding
	/// knows which font to detach from.
	/// </summary>
	Font bindedFont_;

	public float CharacterSize
	{
		get
		{
			return characterSize_;
		}
		set
		{
			// Unlike the other setters, marks dirty even when the size is unchanged.
			characterSize_ = value;
			MarkAsDirty();
		}
	}

	public string Text
	{
		get
		{
			return text;
		}
		set
		{
			if (text == value)
			{
				return;
			}

			text = value;
			MarkAsDirty();
		}
	}

	public Font Font
	{
		get
		{
			return dynamicFont;
		}
		set
		{
			if (dynamicFont == value)
			{
				return;
			}

			// Detaches from the old font first so its rebuilds no longer reach this component.
			UnbindTextureRebuild();
			dynamicFont = value;
			BindTextureRebuild(dynamicFont);
			MarkAsDirty();
		}
	}

	public Color Color
	{
		get
		{
			return color;
		}
		set
		{
			if (color == value)
			{
				return;
			}

			color = value;
			MarkAsDirty();
		}
	}

	void InitResources()
	{
		// Makes repeated calls from OnInitResources and ApplyChangesNow cheap until unload clears
		// init_.
		if (init_)
		{
			return;
		}

		init_ = true;

		meshFilter_ = this.AcquireDependencyComponent<MeshFilter>();
		meshRenderer_ = this.AcquireDependencyComponent<MeshRenderer>();
		propBlock_ = new MaterialPropertyBlock();

		mesh_ = new Mesh();
		mesh_.name = "Text Mesh";
		// HideAndDontSave keeps the generated mesh out of the hierarchy and the saved scene, so
		// OnUnloadResources has to destroy it explicitly.
		mesh_.hideFlags = HideFlags.HideAndDontSave;
		mainTexId_ = Shader.PropertyToID("_MainTex");

		// Subscribes to the current font's rebuilds; MarkAsDirty then makes OnInitResources draw
		// right away.
		OnDynamicFontChanged();
		MarkAsDirty();
	}
    
	protected override void OnInitResources()
	{
		InitResources();

		// Call DrawText when setup at first.
		if (IsDirty())
		{
			DrawText();
		}
	}

	protected override void OnUnloadResources()
	{
		if (!init_)
		{
			return;
		}
		// Cleared first so a second unload returns at the guard.
		init_ = false;

		UnbindTextureRebuild();

		// Detaches the mesh before destroying it so the filter is not left pointing at a destroyed
		// mesh.
		meshFilter_.sharedMesh = null;
		DestroyImmediate(mesh_);

		ReleaseDependencyComponent(meshFilter_);
		ReleaseDependencyComponent(meshRenderer_);
		meshFilter_ = null;
		meshRenderer_ = null;
	}

	protected override void OnUpdateResources()
	{
		// Rebinds to whatever font is now assigned and redraws on the next LateUpdate.
		OnDynamicFontChanged();
		MarkAsDirty();
	}

	void MarkAsDirty()
	{
		isDirty_ = true;
	}

	void ClearDirty()
	{
		isDirty_ = false;
	}

	bool IsDirty()
	{
		return isDirty_;
	}

	public void ApplyChangesNow()
	{
		InitResources();
		DrawText();
	}

	// Handler for rebuild texture
	void OnTextureRebuild()
	{
		// A rebuilt font atlas moves glyphs, so the mesh UVs are stale until regenerated on the
		// next LateUpdate.
		MarkAsDirty();
	}

	void LateUpdate()
	{
		// However many changes arrived this frame, the mesh is regenerated at most once.
		if (!IsDirty())
		{
			return;
		}

		DrawText();
	}

	void OnDynamicFontChanged()
	{
		UnbindTextureRebuild();
		BindTextureRebuild(dynamicFont);
	}

	void BindTextureRebuild(Font newFont)
	{
		if (newFont == null)
		{
			return;
		}

		// Only dynamic fonts rebuild their texture, so static fonts are never bound.
		if (!newFont.dynamic)
		{
			return;
		}

		newFont.textureRebuildCallback += OnTextureRebuild;
		bindedFont_ = newFont;
	}

	void UnbindTextureRebuild()
	{
		if (bindedFont_ == null)
		{
			return;
		}

		var fontToUnbind = bindedFont_;
		fontToUnbind.textureRebuildCallback -= OnTextureRebuild;
		bindedFont_ = null;
	}

	void DrawText()
	{
		ClearDirty();

		if (dynamicFont == null)
		{
			// For removing texture reference 
			meshFilter_.sharedMesh = null;
			return;
		}

		var mesh = mesh_;
		
		// Unbinding during generation keeps atlas rebuilds caused by this very generation from
		// marking the text dirty again.
		UnbindTextureRebuild();
		var result = generator_.Generate(mesh, text, characterSize_, charBottomMargin, lineSpacing, alignment, anchorX, anchorY, dynamicFont, color, effectType, effectColor, iconTileSize);
		// Font returns dynamicFont, so this rebinds the same font.
		BindTextureRebuild(Font);

		// Because meshFilter_ is removed when Mesh's Texture was removed
		meshFilter_ = GetComponent<MeshFilter>();
		meshFilter_.sharedMesh = mesh;

		var submeshCount = mesh.subMeshCount;

		var currentMat = GetCurrentMaterial();
		// Reassigns materials only when the submesh count or first material differs; e.g. 2
		// character submeshes and 1 icon submesh give [current, current, iconMaterial].
		if (meshRenderer_.sharedMaterials.Length != submeshCount || meshRenderer_.sharedMaterial != currentMat)
		{
			var materials = new Material[submeshCount];
			for (var i = 0; i < result.CharSubmeshCount; i++)
			{
				materials[i] = currentMat;
			}
			for (var i = 0; i < result.IconSubmeshCount; i++)
			{
				materials[result.CharSubmeshCount + i] = iconMaterial;
			}

			meshRenderer_.sharedMaterials = materials;
		}
		
		// Font has not been applied yet
		// Set texture explicitly here
		if (customMaterial != null)
		{
			// Clear then read back keeps other overrides on the renderer while _MainTex is
			// replaced with the font's texture.
			propBlock_.Clear();
			meshRenderer_.GetPropertyBlock(propBlock_);
			propBlock_.SetTexture(mainTexId_, Font.material.mainTexture);
			meshRenderer_.SetPropertyBlock(propBlock_);
		}
	}

	Material GetCurrentMaterial()
	{
		if (customMaterial != null)
		{
			return customMaterial;
		}

		// Only reached from DrawText after its null-font return, so dynamicFont is set here.
		return dynamicFont.material;
	}
}
