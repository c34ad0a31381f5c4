using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Match3;
using UnityEngine;

/// <summary>
/// A closed ring of cells placed under the level. After every move, once the field has settled, it
/// carries the gameplay pieces on it one node along: clockwise in the order of Nodes, or back
/// against that order when CounterClockWise is set. Its switcher piece reverses it.
/// </summary>
public class Elevator : MonoBehaviour
{
    private const float MoveTime = 0.3f;

    /// <summary>
    /// The ring in clockwise order; the last node leads back to the first.
    /// </summary>
    [SerializeField] public List<ElevatorNode> Nodes = new List<ElevatorNode>();
    [SerializeField] public MatchCell SwitcherCell;
    [SerializeField] public bool CounterClockWise;
    [SerializeField] public Sprite NodeSprite;

    public MatchLevel Level { get; set; }

    public ElevatorNode GetNode(MatchCell cell)
    {
        return Nodes.FirstOrDefault(node => node.Cell == cell);
    }

    public void CreateSprites()
    {
        foreach (var node in Nodes)
        {
            var arrow = new GameObject("ElevatorNode");
            arrow.transform.SetParent(transform, false);
            arrow.transform.position = node.Cell.BrickPosition;
            var renderer = arrow.AddComponent<SpriteRenderer>();
            renderer.sprite = NodeSprite;
            renderer.sortingOrder = (int)FieldLayersType.UnderGround;
            node.Arrow = arrow.transform;
            node.Arrow.rotation = Quaternion.Euler(0f, 0f, GetArrowAngle(node));
        }
    }

    /// <summary>
    /// Puts the switcher piece in SwitcherCell and ties it to this elevator.
    /// </summary>
    public void CreateSwitcher()
    {
        if (SwitcherCell == null)
            return;

        var switcher = (MatchElementSwitcher)SwitcherCell.CreateElementImmediately(Elevators.SwitcherID);
        switcher.Elevator = this;
        if (CounterClockWise)
            switcher.SetCCW();
    }

    public void RotateToConterClockWiseAngle()
    {
        CounterClockWise = true;
        TurnArrows();
    }

    public void RotateToClocWiseAngle()
    {
        CounterClockWise = false;
        TurnArrows();
    }

    /// <summary>
    /// Moves the gameplay pieces on the ring that move on the elevator to the next node not held by
    /// one that does not. A ring holding an element that blocks the elevator stays where it is this turn.
    /// </summary>
    public void FieldCalmDown()
    {
        if (Nodes.Any(node => node.Cell.Elements.Any(elm => elm.BlockElevator)))
            return;

        var nodes = Nodes.Where(node => node.Cell.Element(FieldLayersType.Gameplay) == null || node.Cell.Element(FieldLayersType.Gameplay).MoveOnElevator).ToList();
        var pieces = nodes.Select(node => node.Cell.Element(FieldLayersType.Gameplay)).ToList();
        for (var i = 0; i < nodes.Count; i++)
        {
            if (pieces[i] != null)
                nodes[i].Cell.RemoveElement(pieces[i]);
        }

        var step = CounterClockWise ? nodes.Count - 1 : 1;
        for (var i = 0; i < nodes.Count; i++)
        {
            var piece = pieces[i];
            if (piece == null)
                continue;

            var target = nodes[(i + step) % nodes.Count].Cell;
            target.ElementSet(piece);
            // The level waits for the pieces as for falling ones, and settles when they land.
            Level.FallBricks.Add(piece);
            piece.transform.DOMove(target.BrickPosition, MoveTime).SetEase(Ease.InOutQuad)
                .OnComplete(() => MatchCell.MoveComplete(piece)).Play();
        }
    }

    private void TurnArrows()
    {
        foreach (var node in Nodes.Where(node => node.Arrow != null))
            node.Arrow.DORotate(new Vector3(0f, 0f, GetArrowAngle(node)), MoveTime).Play();
    }

    /// <summary>
    /// The angle from the node's cell toward the cell its piece moves to next.
    /// </summary>
    private float GetArrowAngle(ElevatorNode node)
    {
        var step = CounterClockWise ? Nodes.Count - 1 : 1;
        var next = Nodes[(Nodes.IndexOf(node) + step) % Nodes.Count];
        var direction = next.Cell.BrickPosition - node.Cell.BrickPosition;
        return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }
}
