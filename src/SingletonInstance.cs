/// <summary>
/// Creates one T with its parameterless constructor on the first read of instance and returns that
/// same object afterwards.
/// </summary>
public class SingletonInstance<T> where T : new()
{
	private static T instance_;
	public static T instance {
		get {
			if (SingletonInstance<T>.instance_ == null) {
				SingletonInstance<T>.instance_ = new T();
			}
			return SingletonInstance<T>.instance_;
		}
	}
}
