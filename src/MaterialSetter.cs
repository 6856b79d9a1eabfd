/*
 * On Awake gives the renderer the configured shared material and turns shadow casting on if
 * castShadows is set, otherwise leaving the mode as it is.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class MaterialSetter : MonoBehaviour
{
	[SerializeField] private Material materialOnAwake = null;
	[SerializeField] private bool castShadows = true;

	private void Awake()
	{
		var renderer = GetComponent<Renderer>();
		renderer.sharedMaterial = materialOnAwake;

		if (castShadows)
		{
			renderer.shadowCastingMode = ShadowCastingMode.On;
		}
	}
}
