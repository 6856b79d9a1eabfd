// Stand-in for UnityToolbag's SortingLayerAttribute: in the editor it draws an int field as a sorting
// layer picker; here it only marks the field.
using UnityEngine;

namespace UnityToolbag
{
	public sealed class SortingLayerAttribute : PropertyAttribute
	{
	}
}
