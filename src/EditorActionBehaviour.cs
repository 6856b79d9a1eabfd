using UnityEngine;

// A component with one action, named for the editor's button, that also runs from code.
public abstract class EditorActionBehaviour : MonoBehaviour
{
	public abstract string GetActionName();

	public abstract void DoEditorAction();
}
