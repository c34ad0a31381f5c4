using UnityEngine.UI;

/// <summary>
/// Shown at the last gate of the map: the next stage is not built yet.
/// </summary>
public class UnderConstructionPopUp : ManagedWindow<INoModel>
{
	public Button CloseButton;

	private void Awake()
	{
		CloseButton.onClick.AddListener(() => Manager.HideWindow(Me));
	}
}
