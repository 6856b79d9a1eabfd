using UnityEngine;

// Something that shows a colour the game hands on.
public interface ICustomColorRenderer
{
	void OnColorUpdate(Color color);
}
