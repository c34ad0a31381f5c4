/// <summary>
/// Builds the transition params that callers put among a window's ShowWindow params.
/// </summary>
public static class TransitionUtils
{
	/// <summary>
	/// A new T carrying the flag, e.g. AddParam&lt;WinTransitionBase.ParamForInit&gt;(false) turns off
	/// TransitionDefault's focus moves.
	/// </summary>
	public static object AddParam<T>(bool value) where T : WinTransitionBase.Param, new()
	{
		return new T { boolValue = value };
	}
}
