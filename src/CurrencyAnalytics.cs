/// <summary>
/// Reports the gem changes of the player's Currency. The reason for the next adds is set before
/// them and stays until set again; spends are always in-game purchases.
/// </summary>
public class CurrencyAnalytics
{
    private CurrencyAddReason _addReason = CurrencyAddReason.Gift;

    public void SetAddOperationReason(CurrencyAddReason reason)
    {
        _addReason = reason;
    }

    public void OnCurrencyAdd(int value)
    {
        AnalyticsController.Instance.EventIncreaseGems(GameGlobals.Instance.CurrentLevelIndex, _addReason, value);
    }

    public void OnFirstCurrencyAdd(int value)
    {
        AnalyticsController.Instance.EventFirstGemsAdd(GameGlobals.Instance.CurrentLevelIndex, value);
    }

    public void OnCurrencySub(int value)
    {
        AnalyticsController.Instance.EventDecreaseGems(GameGlobals.Instance.CurrentLevelIndex, CurrencySubReason.InGamePurchase, value);
    }

    public void OnFirstCurrencySub(int value)
    {
        AnalyticsController.Instance.EventFirstGemsSub(GameGlobals.Instance.CurrentLevelIndex, value);
    }
}
