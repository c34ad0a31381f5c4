namespace RewardSystem
{
    /// <summary>
    /// Called once the prize of a video reward has been taken.
    /// </summary>
    public delegate void TakeRewardEvent();
}
