// A value held by reference, so a dictionary entry can be updated in place.
public class Wrapper<T>
{
	/// <summary>
	/// Public and mutable, so every holder of this wrapper sees a change.
	/// </summary>
	public T value;

	public Wrapper(T value)
	{
		this.value = value;
	}
}
