/*
 * Passive protector that logs its Id with a tag, then hands the attack list to the base
 * MonsterAtak for removal of matches.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class SkillMushroomProtector : Skill
{

    public SkillMushroomProtector()
    {
    }

    public override void MonsterAtak(List<MonsterRule.FallbackInfo> infos)
    {
        Debug.Log("[Passive skill SkillMushroomProtector] " + Id);
        base.MonsterAtak(infos);
    }
}
