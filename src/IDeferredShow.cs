/// <summary>
/// Marks a window that UIManager creates and initializes but leaves hidden: the caller fills it and
/// then passes its ID to UIManager.ShowWindow.
/// </summary>
public interface IDeferredShow
{
}
