using System;

// Edges of a quad area: texture coordinates or mesh extents.
[Serializable]
public struct ScalableOffset
{
	public float left;
	public float right;
	public float top;
	public float bottom;

	public ScalableOffset(float left, float right, float top, float bottom)
	{
		this.left = left;
		this.right = right;
		this.top = top;
		this.bottom = bottom;
	}

	public float width
	{
		get { return right - left; }
	}

	public float height
	{
		get { return top - bottom; }
	}
}
