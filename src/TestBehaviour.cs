using UnityEngine;

// A component with a self-check that the editor runs on demand.
public abstract class TestBehaviour : MonoBehaviour
{
	/// <summary>
	/// Abstract, so every deriving component must supply its own check.
	/// </summary>
	public abstract void Test();
}
