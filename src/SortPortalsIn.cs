/*
 * Orders portal ins by ascending Order, with equal Orders comparing as equal; Portal.Initialize
 * uses it to put the lowest first.
 */
using System.Collections.Generic;

public class SortPortalsIn : IComparer<PortalIn>
{
    public int Compare(PortalIn x, PortalIn y)
    {
        if (x.Order == y.Order)
            return 0;

        if (x.Order > y.Order)
            return 1;

        return -1;
    }
}
