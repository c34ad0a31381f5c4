/*
 * Serializable data for portal ends: PortalOut and PortalIn each wrap a board cell with an Order
 * counter, and PortalPair joins one in (Key) to one out (Value).
 */
using System;
using UnityEngine;

[Serializable]
public class PortalOut
{
    [SerializeField]
    public Match3.MatchCell Cell;

    [SerializeField]
    public int Order;

    public PortalOut()
    {
    }

    public PortalOut( Match3.MatchCell cell )
    {
        Cell = cell;
    }
}
[Serializable]
public class PortalIn
{
    public int LastUsage
    {
        get; set;
    }

    [SerializeField]
    public Match3.MatchCell Cell;

    [SerializeField]
    public int Order;

    public PortalIn()
    {
    }

    public PortalIn( Match3.MatchCell cell )
    {
        Cell = cell;
    }
}
[Serializable]
public struct PortalPair
{
    [SerializeField]
    public PortalIn Key;
    [SerializeField]
    public PortalOut Value;

    /// <summary>
    /// As a struct, a default PortalPair has null Key and Value, which Portal.GetIn turns into a
    /// null result.
    /// </summary>
    public PortalPair( PortalIn key, PortalOut value )
    {
        Key = key;
        Value = value;
    }
}
