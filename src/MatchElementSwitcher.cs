/*
 * Keeps a direction flag for a switcher piece and, when an Elevator is linked, turns it the
 * matching way, showing WonderSprite for counter-clockwise and DefaultSprite for clockwise.
 */
using Match3;
using UnityEngine;

/// <summary>
/// A piece that reverses an Elevator when something breaks beside it.
/// </summary>
public class MatchElementSwitcher : MatchElement
{
    [SerializeField] public bool CounterClockWise;

    public Elevator Elevator { get; set; }

    /// <summary>
    /// Sets counter-clockwise and swaps the sprite without turning the Elevator.
    /// </summary>
    public void SetCCW()
    {
        if (WonderSprite != null)
        {
            var renderer = gameObject.GetComponent<SpriteRenderer>();
            renderer.sprite = WonderSprite;
        }
        CounterClockWise = true;
    }

    public override void OnCrachBeside()
    {
        base.OnCrachBeside();
        // The flag flips even when no Elevator is linked, so later calls keep alternating.
        CounterClockWise = !CounterClockWise;
        if (Elevator != null)
        {
            if (CounterClockWise)
            {
                if (WonderSprite != null)
                {
                    var renderer = gameObject.GetComponent<SpriteRenderer>();
                    renderer.sprite = WonderSprite;
                }
                Elevator.RotateToConterClockWiseAngle();
            }
            else
            {
                if (DefaultSprite != null)
                {
                    var renderer = gameObject.GetComponent<SpriteRenderer>();
                    renderer.sprite = DefaultSprite;
                }
                Elevator.RotateToClocWiseAngle();
            }
        }
    }
}
