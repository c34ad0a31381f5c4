/*
 * Presses one board cell picked at random and plays a particle effect on it. ActivateBooster
 * collects the current level's cells that pass CheckApplyBlockers, picks one with Random.Range,
 * and passes it to CellPress and then to PlayEffect.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;

namespace Assets.Scripts.skills
{
    public class BoosterBomb : PowerUpBomb
    {
        public override void ActivateBooster()
        {
            // Gets only the cells for which CheckApplyBlockers(cell, false) returns false.
            List<MatchCell> movable = new List<MatchCell>();

            foreach (MatchCell cell in SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.CellsArray)
            {
                if (!CheckApplyBlockers(cell, false))
                {
                    movable.Add(cell);
                }
            }

            // The int Random.Range excludes its upper bound, so id runs from 0 to Count - 1. At
            // least one cell must pass the check, because movable[id] is read next.
            int id = Random.Range(0, movable.Count);

            CellPress(movable[id]);
            PlayEffect(movable[id]);
        }

        public void PlayEffect(MatchCell cell)
        {
            var obj = UnityEngine.Object.Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.SkillUnlock);
            // The effect is parented before it is scaled, so the 0.2 scale is relative to the
            // cell.
            obj.transform.SetParent(cell.transform);
            obj.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            obj.transform.position = cell.transform.position;
            obj.GetComponent<ParticleSystem>().Play(true);
        }
    }
}
