/*
 * Passive protector that logs its Id with a tag, then defers to the base MonsterAtak to drop
 * matching monster attacks.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class SkillZombieProtector : Skill
{

    public SkillZombieProtector()
    {
    }

    public override void MonsterAtak(List<MonsterRule.FallbackInfo> infos)
    {
        Debug.Log("[Passive skill SkillZombieProtector] " + Id);
        base.MonsterAtak(infos);
    }
}
