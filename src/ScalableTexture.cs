/*
 * Asset pairing a texture with its pixel size, offsets and a pattern or solid type;
 * MeshTextureScale divides the size by 100, so 256x128 gives (2.56, 1.28).
 */
using UnityEngine;

public class ScalableTexture : ScriptableObject
{
	public ScalableOffset textureOffset;
	public Texture2D texture;
	public int textureWidth;
	public int textureHeight;
	public Type type;


	/// <summary>
	/// テクスチャサイズに合わせた定義
	/// 単位 cm
	/// </summary>
	public Vector2 MeshTextureScale
	{
		get { return new Vector2(textureWidth / 100.0f, textureHeight / 100.0f); }
	}

	public enum Type
	{
		PATTERN,
		SOLID
	}
}
