/*
 * Adds five moves to the current level, then plays the skill particle effect on the object named
 * "InfoPanel" if the scene has one.
 */
using UnityEngine;

public class Booster5Moves : Skill
{
    public override void ActivateBooster()
    {
        SingletonBehaviour<GameGlobals>.Instance.CurrentLevel.MovesCount += 5;
        GameObject InfoPanel = GameObject.Find("InfoPanel");
        // The moves are granted even when no InfoPanel exists; only the effect is skipped.
        if (InfoPanel != null)
        {
            this.PlayEffect(InfoPanel.transform);
        }
    }

   public void PlayEffect(Transform transform)
    {
        var obj = UnityEngine.Object.Instantiate(SingletonBehaviour<GameGlobals>.Instance.ParticlesPool.SkillUnlock);
        obj.transform.SetParent(transform);
        obj.transform.localScale = new Vector3(0.2f,0.2f,0.2f);
        obj.transform.position = transform.position;
        obj.GetComponent<ParticleSystem>().Play(true);
    }
}
