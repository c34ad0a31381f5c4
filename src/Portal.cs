/*
 * Keeps a level's portal layout: in cells, out cells and directed links from an in to an out, all
 * serialized with the component. The editing methods keep each cell in at most one of the two
 * sets, refuse links whose ends are not registered, and drop links when one of their ends is
 * removed. The query methods match entries by cell reference, and the Portals addon uses them to
 * reroute neighbors and moving elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class Portal : MonoBehaviour
{
    /// <summary>
    /// When cells are added through AddOut and AddIn, a cell appears at most once and in only one
    /// of these two lists.
    /// </summary>
    [SerializeField]
    private List<PortalOut> _outs = new List<PortalOut>();

    [SerializeField]
    private List<PortalIn> _inss = new List<PortalIn>();

    /// <summary>
    /// Each link holds its own PortalIn and PortalOut objects built by AddLink, separate from the
    /// entries in _inss and _outs, so links are matched to ends by Cell only.
    /// </summary>
    [SerializeField]
    private List<PortalPair> _links = new List<PortalPair>();

    [SerializeField]
    private bool randomly;

    /// <summary>
    /// Values compared with cell.IndX in OnGenerateElement; a listed value makes that method return
    /// true.
    /// </summary>
    private readonly List<int> _blockedGenerate = new List<int>();

    public List<PortalIn> Inss
    {
        get { return _inss; }
    }

    public List<PortalOut> Outs
    {
        get { return _outs; }
    }

    public List<PortalPair> Links
    {
        get { return _links; }
    }

    /// <summary>
    /// Chooses how Initialize picks an in for each out: at random when true, otherwise the lowest
    /// Order.
    /// </summary>
    public bool Randomly
    {
        get { return randomly; }
        set { randomly = value; }
    }

    public void AddOut( Match3.MatchCell cell )
    {
        // A cell already registered as either end is ignored, so repeated or conflicting calls do
        // nothing.
        if (_outs.Any( o => o.Cell == cell ) || _inss.Any( i => i.Cell == cell ))
            return;

        _outs.Add( new PortalOut( cell ) );
    }

    public void AddIn( Match3.MatchCell cell )
    {
        if (_outs.Any( o => o.Cell == cell ) || _inss.Any( i => i.Cell == cell ))
            return;

        _inss.Add( new PortalIn( cell ) );
    }

    public void RemoveIn( Match3.MatchCell cell )
    {
        // Links are cleaned only when an in was actually removed, and only those whose in end is
        // this cell.
        if (_inss.RemoveAll( i => i.Cell == cell ) > 0)
            _links.RemoveAll( lnk => lnk.Key.Cell == cell );
    }

    public void RemoveOut( Match3.MatchCell cell )
    {
        if (_outs.RemoveAll( o => o.Cell == cell ) > 0)
            _links.RemoveAll( lnk => lnk.Value.Cell == cell );
    }

    public void AddLink( Match3.MatchCell in_, Match3.MatchCell out_ )
    {
        // Both ends must already be registered, as in and as out respectively, or nothing is
        // added.
        if (_inss.All( i => i.Cell != in_ ) || _outs.All( o => o.Cell != out_ ))
            return;

        // A link between the same two cells is stored only once.
        if (_links.Any( lnk => lnk.Key.Cell == in_ && lnk.Value.Cell == out_ ))
            return;

        _links.Add( new PortalPair( new PortalIn( in_ ), new PortalOut( out_ ) ) );
    }

    public void RemoveLink( Match3.MatchCell in_, Match3.MatchCell out_ )
    {
        if (_inss.All( i => i.Cell != in_ ) || _outs.All( o => o.Cell != out_ ))
            return;

        _links.RemoveAll( lnk => lnk.Key.Cell == in_ && lnk.Value.Cell == out_ );
    }

    public void RemoveLink( Match3.MatchCell cell )
    {
        // Drops every link touching the cell on either side and leaves the in and out lists as
        // they are.
        _links.RemoveAll( lnk => lnk.Key.Cell == cell || lnk.Value.Cell == cell );
    }

    public bool IsLinked( Match3.MatchCell cell1, Match3.MatchCell cell2 )
    {
        return _links.Any( portalPair => portalPair.Key.Cell == cell1 && portalPair.Value.Cell == cell2 );
    }

    public bool IsIn( Match3.MatchCell cell )
    {
        return _inss.Any( i => i.Cell == cell );
    }

    public bool IsOut( Match3.MatchCell cell )
    {
        return _outs.Any( o => o.Cell == cell );
    }

    /// <summary>
    /// Returns -1 when the cell is not an in.
    /// </summary>
    public int GetInIndex( Match3.MatchCell cell )
    {
        return _inss.FindIndex( i => i.Cell == cell );
    }

    public List<PortalIn> GetIns( Match3.MatchCell out_ )
    {
        // Null means the cell is not an out of this portal, while an empty list means an out with
        // no links; Portals.GetNeighbor treats both as no match.
        if (_outs.All( o => o.Cell != out_ ))
            return null;

        return _links.Where( lnk => lnk.Value.Cell == out_ ).Select( i => i.Key ).ToList();
    }

    public List<Match3.MatchCell> GetInsCells(Match3.MatchCell out_)
    {
        if (_outs.All(o => o.Cell != out_))
            return null;

        return _links.Where(lnk => lnk.Value.Cell == out_).Select(i => i.Key.Cell).ToList();
    }

    public PortalIn GetIn( Match3.MatchCell out_ )
    {
        // When no link has this out, FirstOrDefault yields a default PortalPair whose Key is null,
        // so the result is null; Portals.GetIn relies on that.
        return _links.FirstOrDefault( portalPair => portalPair.Value.Cell == out_ ).Key;
    }

    public void RemoveAll()
    {
        _inss.Clear();
        _outs.Clear();
        _links.Clear();
    }

    public void Initialize( AddonManager manager, Match3.MatchLevel level )
    {
        foreach (PortalOut out_ in _outs)
        {
            // Out particles sit 0.45 above the cell and are turned 180 degrees about z, while in
            // particles below sit 0.45 under the cell unrotated; both use z 8.
            var particle = Utils.SpawnParticle( GameGlobals.Instance.ParticlesPool.Portal,
                new Vector3( out_.Cell.BrickPosition.x, out_.Cell.BrickPosition.y + 0.45f, 8f ) );
            particle.transform.rotation = Quaternion.Euler( 0, 0, 180 );

            // GetIns builds a new list, so the sorting and removal below leave _links unchanged.
            List<PortalIn> ins = GetIns( out_.Cell );
            if (ins == null)
                continue;

            PortalIn in_ = null;
            if (Randomly)
            {
                // The random choice takes the linked ins as they are, without the empty-or-ghost
                // filter used below.
                in_ = Zenrevik.RandomHelper.Any( ins );
            }
            else
            {
                // Sorted by ascending Order, then empty or ghost cells are dropped; for Orders 2,
                // 0, 1 with none dropped, the entry with 0 comes first and becomes 1.
                ins.Sort( new SortPortalsIn() );
                ins.RemoveAll( i => i.Cell.IsEmptyOrGhost );
                if (ins.Count > 0)
                {
                    in_ = ins.First();
                    // This changes the link's own PortalIn object, not the matching entry in
                    // _inss.
                    in_.Order++;
                }
            }
        }

        foreach (PortalIn in_ in _inss)
        {
            Utils.SpawnParticle( GameGlobals.Instance.ParticlesPool.Portal,
                new Vector3( in_.Cell.BrickPosition.x, in_.Cell.BrickPosition.y - 0.45f, 8f ) );
        }
    }

    public bool CheckMove( Match3.MatchCell c1, Match3.MatchCell c2 )
    {
        // True when either cell is an end of any link; registered ends with no link do not count.
        return
            _links.Any(
                l => l.Key.Cell == c1 || l.Key.Cell == c2 || l.Value.Cell == c1 || l.Value.Cell == c2 );
    }

    public bool OnGenerateElement( Match3.MatchCell cell, out int id )
    {
        // id is always -1; only the return value carries meaning, true when this cell's IndX is
        // listed in _blockedGenerate.
        id = -1;
        if (_blockedGenerate.Contains(cell.IndX) )
            return true;

        return false;
    }
}
