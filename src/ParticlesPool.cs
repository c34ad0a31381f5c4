/*
 * Gives one object whose public GameObject fields each hold a particle prefab; Initialize fills
 * them all by reflection, so a new public field is loaded with no other code change.
 */
using UnityEngine;

/// <summary>
/// The particle effect prefabs of the game, each loaded from Resources/particles/ under its field's
/// name. A prefab missing there stays null.
/// </summary>
public class ParticlesPool
{
    public GameObject SkillUnlock;
    public GameObject ParticleOutOfMoves;
    public GameObject ParticleSplusch;
    public GameObject ParticleTargetFireBall;
    public GameObject ParticleSoftDamage;
    public GameObject ParticleModeOff3Destroy;
    public GameObject ParticleSeedIdle;
    public GameObject ParticleAfterSwap;
    public GameObject ParticleShufle;
    public GameObject ParticleHorizontaleEffect;
    public GameObject ParticleVerticalEffect;
    public GameObject ParticleHorizontal3Effect;
    public GameObject ParticleVertical3Effect;
    public GameObject ParticleAroundEffect;
    public GameObject ParticleFireBall;
    public GameObject ParticleM4Init;
    public GameObject Portal;
    public GameObject ErrorSkill;
    public GameObject skillPassiveAttack;

    public static ParticlesPool Initialize()
    {
        var pool = new ParticlesPool();
        // GetFields with no flags returns every public field, and the field's name is the whole
        // lookup name, so renaming ParticleShufle to ParticleShuffle would load
        // particles/ParticleShuffle and leave the field null unless the prefab is renamed too.
        foreach (var field in typeof(ParticlesPool).GetFields())
            field.SetValue(pool, Resources.Load<GameObject>("particles/" + field.Name));
        return pool;
    }
}
