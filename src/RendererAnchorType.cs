/// <summary>
/// Five anchor positions: the four sides and the centre.
/// </summary>
public enum RendererAnchorType
{
	LEFT,
	RIGHT,
	TOP,
	BOTTOM,
	CENTER
}
