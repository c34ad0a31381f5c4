/// <summary>
/// Model events type for windows that take none: ManagedWindow&lt;INoModel&gt; is given null as its
/// events object.
/// </summary>
public interface INoModel
{
}
