/*
 * Board addon that gathers every Portal under the level and lets elements pass through their
 * links. GetNeighbor replaces the upward neighbor of an out cell with one of its linked ins.
 * TryModifyPath splits an element's move at the first linked in-to-out step into two animated
 * passes with a jump between them. GetIn searches all portals for the in linked to a given out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Zenrevik;
using UnityEngine;
using Random = UnityEngine.Random;

public class Portals : Addon
{
    private readonly List<Portal> portalsList = new List<Portal>();

    public override void Initialize( AddonManager manager, Match3.MatchLevel level )
    {
        // Portal components anywhere under the level are gathered before base initialization, then
        // each is initialized with the same manager and level.
        portalsList.AddRange( level.GetComponentsInChildren<Portal>() );

        base.Initialize( manager, level );

        foreach(var portal in portalsList)
            portal.Initialize( manager, level );
    }

    public override void CellAfterDestroy( Match3.MatchCell cell )
    {}

    public Match3.MatchCell GetNeighbor( Match3.MatchCell cell, int dir )
    {
        // Only the upward direction is redirected: the first portal where the cell is an out with
        // links supplies a random one of its in cells. Other directions and unlinked cells use the
        // cell's own neighbor.
        if (dir == Directions.Up)
        {
            foreach (var portal in portalsList)
            {
                var ins = portal.GetIns( cell );
                if (ins == null || ins.Count == 0)
                    continue;

                return RandomHelper.Any( ins ).Cell;
            }
        }

        return cell.Neighbors[dir];
    }

    public bool TryModifyPath( List<Match3.MatchCell> path, Match3.MatchCell receiver, MatchElement element )
    {
        // With fewer than two cells there is no step to test.
        if (path.Count < 2)
            return false;

        Match3.MatchCell cellIn = null;
        Match3.MatchCell cellOut = null;

        foreach (var portal in portalsList)
        {
            // Each consecutive pair (path[i], path[i+1]) is tested as an in-to-out link, and the
            // first pair found in the first matching portal wins; the two-cell case is the same
            // test on its only pair.
            if (path.Count > 2)
            {
                var success = false;
                for( var i = 0; i < path.Count - 1; ++ i)
                {
                    cellIn = path[i];
                    cellOut = path[i + 1];
                    if(portal.IsLinked( cellIn, cellOut ))
                    {
                        success = true;
                        break;
                    }
                }
                if( success )
                    break;
            }
            else
            {
                cellIn = path[0];
                cellOut = path[1];
                if (portal.IsLinked( cellIn, cellOut ))
                    break;
            }
            // Reached only when this portal had no matching pair, so the last pair left from the
            // scan is not taken as a match.
            cellIn = null;
            cellOut = null;
        }

        if (cellIn == null || cellOut == null)
            return false;

        var first = path[0];

        var enumerator = path.GetEnumerator();

        // For path A, B, C, D with link B to C, pathIn is A, B plus a point 0.7 below B, and
        // pathOut is C, D; the same enumerator continues after cellIn, so pathOut starts at
        // cellOut.
        var pathIn = new List<Vector3>();
        while (enumerator.MoveNext())
        {
            pathIn.Add( enumerator.Current.BrickPosition );
            if(enumerator.Current == cellIn)
            {
                // The carried element, when given, is placed on the in cell.
                if (element != null)
                    enumerator.Current.ElementSet( element );
                break;
            }
        }
        pathIn.Add( cellIn.BrickPosition + new Vector3( 0, -0.7f, 0.1f ) );

        var pathOut = new List<Vector3>();
        while (enumerator.MoveNext())
        {
            pathOut.Add( enumerator.Current.BrickPosition );
        }

        // When the first pass ends, the receiver is hidden, placed 0.7 above cellOut, shown again
        // and sent along pathOut; both passes get 0.05.
        first.MoveFirstPass( pathIn.ToArray(), receiver, 0.05f ).OnComplete(() =>
        {
            receiver.SetVisible( false );
            receiver.MoveTo( cellOut.BrickPosition + new Vector3( 0, 0.7f, 0.1f ) );
            receiver.SetVisible( true );
            receiver.MoveSecondPass( pathOut.ToArray(), receiver, 0.05f );
        } );


        // Returns as soon as the animation is started, before either pass completes.
        return true;
    }

    public void FieldCalmDown()
    {}

    public PortalIn GetIn( Match3.MatchCell out_ )
    {
        // Returns the in from the first portal that links this out, or null when none does.
        return portalsList.Select( portal => portal.GetIn( out_ )).FirstOrDefault( in_ => in_ != null );
    }
}
