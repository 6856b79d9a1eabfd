/*
 * Downloads profile images by URL and packs them into shared atlas textures, handing out sprites
 * cut from those atlases. Fetch returns the default sprite for an empty URL and a cached sprite
 * for a URL seen before. Otherwise it downloads through the required TextureDownloader, and
 * AddTexture copies the pixels into the last page of the named atlas group, opening a new page
 * when the image does not fit. OnDestroy destroys every generated sprite and atlas page.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

[RequireComponent(typeof(TextureDownloader))]
public sealed class ProfileSpriteManager : MonoBehaviour {
  public int atlasWidth = 512;
  public int atlasHeight = 512;
  public int atlasPadding = 1;
  public TextureFormat atlasFormat = TextureFormat.RGB565;
  public bool atlasMipmap = false;
  public Sprite defaultProfileSprite;
  private TextureDownloader texDownloader_;

  public List<Texture2D> __debug__textures = new List<Texture2D>();

  // Atlas
  #region Atlas
  public class TextureAtlasPage {
    private Texture2D atlasTex_;
    private List<Rect> rects_ = new List<Rect>();

    public TextureAtlasPage(int width, int height, TextureFormat format, bool useMipmap) {
      this.atlasTex_ = new Texture2D(width, height, format, useMipmap);
      this.atlasTex_.wrapMode = TextureWrapMode.Clamp;
    }

    public Texture2D AtlasTexture {
      get { return atlasTex_; }
    }

    /// <summary>
    /// Reserves a slot of the texture size plus padding and copies the pixels into its lower-left
    /// corner. If there is no room it returns null and leaves the source texture alone.
    /// </summary>
    public Sprite AddTexture(Texture2D texture, int padding, bool destroyTextureIfSucceed) {
      Rect? rect = FindNextRect(atlasTex_.width, atlasTex_.height, texture.width+padding, texture.height+padding);
      if (rect == null) {
        return null;
      }
      Rect myRect = (Rect)rect;

      rects_.Add(myRect);

      Color32[] pixels = texture.GetPixels32();
      atlasTex_.SetPixels32((int)myRect.x, (int)myRect.y, texture.width, texture.height, pixels);
      // Apply(true) uploads the atlas and recomputes mipmaps after every single added image.
      atlasTex_.Apply(true);

      if (destroyTextureIfSucceed) {
        UnityEngine.Object.Destroy(texture);
      }

      Sprite sprite = Sprite.Create (atlasTex_, new Rect (myRect.x, myRect.y, texture.width, texture.height), Vector2.one * 0.5f);

      return sprite;
    }

    public void Destroy() {
      UnityEngine.Object.Destroy(atlasTex_);
    }

    /// <summary>
    /// Replays every earlier placement as a row packer: slots go left to right, and a row wraps
    /// once the running x reaches the width. rowHeight is the tallest slot so far over all rows.
    /// Example: width 512 with two 201-wide slots gives pivotX 402; a third 201-wide slot would end
    /// at 603 &gt; 512, so it starts at x 0 and y equal to that height.
    /// </summary>
    private Rect? FindNextRect(int spaceWidth, int spaceHeight, int itemWidth, int itemHeight) {
      float pivotX = 0f;
      float pivotY = 0f;
      float rowHeight = 0f;

      for (int i = 0; i < rects_.Count; ++i) {
        Rect rect = rects_[i];
        pivotX += rect.width;
        rowHeight = Mathf.Max(rowHeight, rect.height);

        if (pivotX >= spaceWidth) {
          pivotX = rect.width;
          pivotY += rowHeight;
        }
      }

      if (pivotX + itemWidth > spaceWidth) {
        pivotY += rowHeight;
        pivotX = 0f;
      }

      // never use last pixel of atlas
      Rect result = new Rect(pivotX, pivotY, itemWidth, itemHeight);
      // Example: on a 512-wide page, a 201-wide slot at x 311 ends at 512 and is rejected.
      if (result.xMax >= spaceWidth || result.yMax >= spaceHeight) {
        return null;
      }

      return result;
    }
  }

  /// <summary>
  /// Only the last page ever receives new images; earlier pages are not searched for free space.
  /// </summary>
  public class TextureAtlas {
    private List<TextureAtlasPage> pages_ = new List<TextureAtlasPage>();

    public TextureAtlasPage LastPage {
      get {
        if (pages_.Count == 0) {
          return null;
        }
        return pages_[pages_.Count-1];
      }
    }

    public TextureAtlasPage CreatePage(int atlasWidth, int atlasHeight, TextureFormat textureFormat, bool useMipmap) {
      TextureAtlasPage page = new TextureAtlasPage(atlasWidth, atlasHeight, textureFormat, useMipmap);
      pages_.Add(page);
      return page;
    }

    public void Destroy() {
      for (int i = 0; i < pages_.Count; ++i) {
        pages_[i].Destroy();
      }
      pages_.Clear();
    }
  }

  private readonly Dictionary<string, TextureAtlas> atlases_ = new Dictionary<string, TextureAtlas>();
  /// <summary>
  /// Keyed by URL alone, so fetching the same URL for a different atlas group returns the sprite
  /// made in the first group.
  /// </summary>
  private readonly Dictionary<string, Sprite> generatedSprites_ = new Dictionary<string, Sprite>();
  #endregion

  // MonoBehaviours
  #region MonoBehaviours
  void Awake() {
    texDownloader_ = GetComponent<TextureDownloader>();
  }
  #endregion

  // Life cycle
  #region Life cycle
  void OnDestroy() {
    foreach (Sprite sprite in generatedSprites_.Values) {
      Destroy(sprite);
    }

    foreach (TextureAtlas atlas in atlases_.Values) {
      atlas.Destroy();
    }
    generatedSprites_.Clear();
    atlases_.Clear();
  }
  #endregion

  // Public methods
  #region Public methods
  public void Fetch(string atlasGroup, string url, int width, int height, Action<Sprite> onSuccess, Action onFailure) {
    // A null or empty URL reports the default sprite at once and never calls onFailure.
    if (url == null || url.Length <= 0) {
      if (onSuccess != null){
        onSuccess(defaultProfileSprite);
      }
      return;
    }

    Sprite sprite = null;
    if (generatedSprites_.TryGetValue(url, out sprite)) {
      if (onSuccess != null) {
        onSuccess(sprite);
      }
      return;
    }

    // The callback can run later; download failures go straight to onFailure.
    texDownloader_.DownloadTexture(url, new Vector2(width, height), tex => {
      Sprite addedSprite = AddTexture(atlasGroup, url, tex);
      if (addedSprite == null) {
        if (onFailure != null) {
          onFailure();
        }
        return;
      }

      if (onSuccess != null) {
        onSuccess(addedSprite);
      }
    }, onFailure);
  }

  private Sprite AddTexture(string atlasGroup, string url, Texture2D tex) {
    Sprite cachedSprite = null;
    // Checked again because two Fetch calls for the same URL can both download before either
    // finishes; the later texture is then dropped.
    if (generatedSprites_.TryGetValue(url, out cachedSprite)) {
      Destroy(tex);
      return cachedSprite;
    }

    TextureAtlas atlas = null;
    atlases_.TryGetValue(atlasGroup, out atlas);
    if (atlas == null) {
      atlas = new TextureAtlas();
      atlases_.Add(atlasGroup, atlas);
    }

    TextureAtlasPage lastPage = atlas.LastPage;
    if (lastPage == null) {
      lastPage = atlas.CreatePage(atlasWidth, atlasHeight, atlasFormat, atlasMipmap);
    }

    Sprite sprite = lastPage.AddTexture(tex, atlasPadding, true);
    if (sprite == null) {
      // Second try on a fresh page; an image that does not fit an empty page, such as 512 wide
      // plus padding 1 in a 512 atlas, still fails.
      lastPage = atlas.CreatePage(atlasWidth, atlasHeight, atlasFormat, atlasMipmap);
      sprite = lastPage.AddTexture(tex, atlasPadding, true);
    }

    if (sprite == null) {
      // On success AddTexture destroys the source and on failure it is destroyed here, so the
      // downloaded texture never outlives this call.
      Destroy(tex);
      return null;
    }

    generatedSprites_.Add(url, sprite);

    return sprite;
  }
  #endregion

}
