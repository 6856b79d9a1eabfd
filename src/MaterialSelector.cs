/*
 * Swaps the renderer's shared material for the indexed entry of materials, starting with the first
 * on Awake; out-of-range indices change nothing.
 */
using UnityEngine;

public class MaterialSelector : MonoBehaviour
{
	Renderer cRenderer_;
	public Material[] materials;

	void Awake()
	{
		cRenderer_ = GetComponent<Renderer>();
		SetImage(0);
	}

	public void SetImage(int index)
	{
		if (materials.Length <= index)
		{
			return;
		}

		if (index < 0)
		{
			return;
		}

		cRenderer_.sharedMaterial = materials[index];
	}
	
}
