/// <summary>
/// Currency balance on top of FreeNPurchased that reports each successful base Add or Sub to its
/// CurrencyAnalytics and marks GameGlobals data dirty. The first successful add and the first
/// successful subtract per instance also raise a one-time analytics event. Failed operations report
/// nothing and return false.
/// </summary>
public class Currency: FreeNPurchased
{
	public bool FirstGemsAdded;
	public bool FirstGemsSubtracted;

	public CurrencyAnalytics Analytics=new CurrencyAnalytics();
	public Currency(int FreeValue, int PurchasedValue) : base(FreeValue, PurchasedValue)
	{
	}

	public override bool Add(int delta=1, bool free=true)
	{
		if (base.Add(delta, free))
		{
			if (!FirstGemsAdded)
			{
				FirstGemsAdded=true;
				Analytics.OnFirstCurrencyAdd(delta);
			}
			Analytics.OnCurrencyAdd(delta);
			SingletonBehaviour<GameGlobals>.Instance.isDataDirty=true;
			return true;
		}
		return false;
	}

	public override bool Sub(int delta)
	{
		if (!base.Sub(delta)) return false;
		if (!FirstGemsSubtracted)
		{
			FirstGemsSubtracted=true;
			Analytics.OnFirstCurrencySub(delta);
		}
		Analytics.OnCurrencySub(delta);
		SingletonBehaviour<GameGlobals>.Instance.isDataDirty=true;
		return true;
	}
}
