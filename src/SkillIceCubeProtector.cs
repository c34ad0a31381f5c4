/*
 * Passive protector that logs its Id with a tag, then defers to the base MonsterAtak to remove
 * matching monster attacks.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class SkillIceCubeProtector : Skill
{

    public SkillIceCubeProtector()
    {
    }

    public override void MonsterAtak(List<MonsterRule.FallbackInfo> infos)
    {
        Debug.Log("[Passive skill SkillIceCubeProtector] " + Id);
        base.MonsterAtak(infos);
    }
}
