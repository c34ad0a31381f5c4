/*
 * Passive protector that writes a tagged log line with its Id, then lets the base MonsterAtak
 * remove matching attacks.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class SkillTrapProtector : Skill
{

    public SkillTrapProtector()
    {
    }

    public override void MonsterAtak(List<MonsterRule.FallbackInfo> infos)
    {
        Debug.Log("[Passive skill IceCreamProtectorProtector] " + Id);
        base.MonsterAtak(infos);
    }

}
