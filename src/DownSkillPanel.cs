/// <summary>
/// The level screen's bottom row of power-up buttons.
/// </summary>
public class DownSkillPanel : BoosterPanel
{
	public void Initialization()
	{
		Initialization(SkillsType.Powerup, TypeScreen.DOWN_VIEWER);
	}
}
