/*
 * Downloads an image in a coroutine and calls onFailure on an error or a missing texture;
 * otherwise it resizes the image nearest-neighbour when its size differs and passes the result to
 * onSuccess.
 */
using UnityEngine;
using System;
using System.Collections;

// Downloads images into textures of the size asked for.
public sealed class TextureDownloader : MonoBehaviour {
  public void DownloadTexture(string url, Vector2 size, Action<Texture2D> onSuccess, Action onFailure) {
    // Sizes are truncated to ints, so 63.9 asks for 63 pixels.
    StartCoroutine(Download(url, (int)size.x, (int)size.y, onSuccess, onFailure));
  }

  private IEnumerator Download(string url, int width, int height, Action<Texture2D> onSuccess, Action onFailure) {
    using WWW www = new WWW(url);
    yield return www;

    Texture2D texture = www.error == null ? www.texture : null;
    if (texture == null) {
      if (onFailure != null) {
        onFailure();
      }
      yield break;
    }

    if (texture.width != width || texture.height != height) {
      texture = Scale(texture, width, height);
    }
    onSuccess(texture);
  }

  // Nearest-neighbour scaling; the source is destroyed.
  private static Texture2D Scale(Texture2D source, int width, int height) {
    Color32[] pixels = source.GetPixels32();
    Color32[] scaled = new Color32[width * height];
    for (int y = 0; y < height; ++y) {
      for (int x = 0; x < width; ++x) {
        // Integer division picks the source pixel. Scaling 4x4 to 2x2, target (1,1) reads row 2,
        // column 2, index 2*4+2=10.
        scaled[y * width + x] = pixels[y * source.height / height * source.width + x * source.width / width];
      }
    }
    // The downloaded texture is destroyed here, so after scaling only the returned one is usable.
    Destroy(source);
    Texture2D result = new Texture2D(width, height);
    result.SetPixels32(scaled);
    result.Apply();
    return result;
  }
}
