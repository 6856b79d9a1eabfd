/*
 * On Awake shows the ios sprite on iPhone players and the android sprite on every other platform,
 * the editor included.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class PlatformSpriteSelector : MonoBehaviour
{
	public Sprite android;
	public Sprite ios;

	SpriteRenderer cRenderer_;

	void Awake()
	{
		cRenderer_ = GetComponent<SpriteRenderer>();
		cRenderer_.sprite = Application.platform == RuntimePlatform.IPhonePlayer ? ios : android;
	}
}
