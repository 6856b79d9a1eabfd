using System;

// How the icon material's texture is cut into tiles: columns x rows, numbered from the top left.
[Serializable]
public class TextIconTileSize
{
	public int columns = 1;
	public int rows = 1;
}
