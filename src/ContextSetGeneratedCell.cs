using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;

/// <summary>
/// Picks the element generated into a cell from the pool that MatchLevel has already filtered. The
/// balance state set by FindStateGenerate decides which of the level's HoldGeneratedElements are
/// held back; the level's ProbabilityElementsLevel weighs the pick when _set_probability_element is
/// on. As in the plain pick, up to Hardness tries look for an id that no cross neighbour holds.
/// </summary>
public class ContextSetGeneratedCell
{
    private MarkAdjustment _state = MarkAdjustment.Normal;

    public void FindStateGenerate(MarkAdjustment state)
    {
        _state = state;
    }

    /// <summary>
    /// Returns -1 when the pool is empty.
    /// </summary>
    public int GetIdGenerarateElemenet(MatchCell cell, MatchLevel level, List<MatchElement> pool)
    {
        var candidates = pool.ToList();
        // Held elements are left out only while others remain, so the cell still gets a piece.
        var held = candidates.Where(elm => level.HoldGeneratedElements.Any(hold => hold.Mark == _state && hold.IdElement == elm.InternalId)).ToList();
        if (held.Count < candidates.Count)
            candidates.RemoveAll(held.Contains);

        if (candidates.Count == 0)
            return -1;

        var weights = candidates.Select(elm => GetWeight(level, elm.InternalId)).ToList();

        int result;
        int generateProtectionCounter = level.Hardness;
        do
        {
            result = candidates[PickIndex(weights)].InternalId;
            generateProtectionCounter--;
        } while (!cell.IsUnique(result) && generateProtectionCounter > 0);

        return result;
    }

    private static float GetWeight(MatchLevel level, int elementId)
    {
        if (!level._set_probability_element)
            return 1f;

        var probability = level.ProbabilityElementsLevel.FirstOrDefault(item => item.IdElement == elementId);
        return probability != null ? probability.Probability : 1f;
    }

    private static int PickIndex(List<float> weights)
    {
        var value = Random.Range(0f, weights.Sum());
        for (var i = 0; i < weights.Count; i++)
        {
            value -= weights[i];
            if (value < 0f)
                return i;
        }

        // Reached only when rounding leaves a remainder at the end.
        return weights.Count - 1;
    }
}
