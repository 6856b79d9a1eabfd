/// <summary>
/// Delegate type for a callback with no arguments and no result.
/// </summary>
public delegate void EmptyHandler();
