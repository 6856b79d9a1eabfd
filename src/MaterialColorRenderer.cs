/*
 * Applies each colour update by writing it to the assigned material's colour.
 */
using UnityEngine;

public class MaterialColorRenderer : MonoBehaviour, ICustomColorRenderer
{
    public Material material;

    public void OnColorUpdate(Color color)
    {
        material.color = color;
    }
}
