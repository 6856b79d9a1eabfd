/*
 * Places this object's children on a grid in child order when the editor action runs, spacing
 * cells by padding and centring the grid on the parent; with alterLines, odd rows run right to
 * left.
 */
using UnityEngine;

public class GridLayout : EditorActionBehaviour
{
	public bool alterLines;
	public Vector2 padding;
	public int cols = 2;
	public int rows = 2;

	public override string GetActionName()
	{
		return "Layout";
	}

	public void Layout()
	{
		var childCount = transform.childCount;

		// Distance between the first and last cell centres; e.g. padding (1,1) with 3 cols and 2
		// rows gives (2,1), so x runs -1, 0, 1 and y runs 0.5, -0.5.
		var paddingSize = new Vector2(padding.x * (cols - 1), padding.y * (rows - 1));
		var paddingSizeHalf = paddingSize * 0.5f;

		for (var row = 0; row < rows; row++)
		{
			for (var col = 0; col < cols; col++)
			{
				var index = row * cols + col;
				// Stops once the children run out; children beyond rows*cols keep their positions.
				if (index >= childCount)
					return;

				var trans = transform.GetChild(index);
				var pos = trans.localPosition;

				var isalter = row % 2 != 0 && alterLines;
				var actualCol = col;

				if (isalter)
				{
					// Mirrors the column on odd rows, e.g. with 3 cols column 0 goes to column 2.
					actualCol = cols - col - 1;
				}

				pos.x = -paddingSizeHalf.x + actualCol * padding.x;
				pos.y = paddingSizeHalf.y - row * padding.y;

				trans.localPosition = pos;
			}
		}
	}

	public override void DoEditorAction()
	{
		Layout();
	}
}
