/// <summary>
/// A count made of a free part (gifts, bonuses) and a purchased part. Adding goes to the part
/// asked for; spending uses the free part first. An add of less than one, or a spend of less than
/// one or of more than there is, is refused and changes nothing.
/// </summary>
public class FreeNPurchased
{
    public int Free;

    public int Purchased;

    public int Value
    {
        get { return Free + Purchased; }
    }

    public FreeNPurchased()
    {
    }

    public FreeNPurchased(int free, int purchased)
    {
        Free = free;
        Purchased = purchased;
    }

    public virtual bool Add(int delta = 1, bool free = true)
    {
        if (delta < 1)
            return false;

        if (free)
            Free += delta;
        else
            Purchased += delta;
        return true;
    }

    public virtual bool Sub(int delta)
    {
        if (delta < 1 || delta > Value)
            return false;

        int fromFree = System.Math.Min(Free, delta);
        Free -= fromFree;
        Purchased -= delta - fromFree;
        return true;
    }
}
