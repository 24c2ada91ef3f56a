/*
 * Drives weapon effects and fire sounds from the state of the weapon each effect belongs to. Each
 * entity with WeaponVFX and a VisualEffect finds its weapon up the Parent chain and pushes the
 * weapon's fire rate into the effect. It then acts by mode: Continuous and Flame send start and
 * stop events when attacking changes, and EventTrigger fires on an interval. Per-effect timing
 * lives in WeaponVFX's cooldown and isPlaying.
 */
using Unity.Burst;
using Unity.Entities;
using UnityEngine;
using UnityEngine.VFX;
using Unity.Mathematics;
using Unity.Transforms;

[UpdateInGroup(typeof(PresentationSystemGroup))]
public partial class WeaponEffectPlaybackSystem : SystemBase
{
    protected override void OnUpdate()
    {
        var em = EntityManager;
        var dt = CheckedStateRef.WorldUnmanaged.Time.DeltaTime;

        var audio = AudioManager3D.Instance;
        // Audio readiness is checked once per update. While it is false, Continuous mode neither
        // plays sounds nor advances its sound cooldown.
        bool audioReady = audio != null && audio.Ready;

        foreach (var (fx, e) in
                 SystemAPI.Query<RefRW<WeaponVFX>>().WithEntityAccess())
        {
            // VFX 자식 붙어 있나
            if (!em.HasComponent<VisualEffect>(e))
                continue;

            if (!EntityManagerExtensions.TryGetComponentObjectSafe(em, e, out VisualEffect vfx))
            {
                continue;
            }
            
            // --------------------------------------------------------------------
            // WeaponVFX가 붙은 엔티티에서 상위로 올라가며 EntityWeapon을 찾는다 (자식에도 붙일 수 있게)
            // --------------------------------------------------------------------
            var cur = e;
            var weaponEntity = Entity.Null;

            // The climb starts at the parent, so an EntityWeapon on the effect entity itself is
            // not found. It stops at the first ancestor that has one, or at the root.
            while (em.HasComponent<Parent>(cur))
            {
                cur = em.GetComponentData<Parent>(cur).Value;
                if (em.HasComponent<EntityWeapon>(cur))
                {
                    weaponEntity = cur;
                    break;
                }
            }

            if (weaponEntity == Entity.Null)
            {
                // 부모가 무기 엔티티가 아니거나 아직 구성 전이면 스킵
                continue;
            }

            var w = em.GetComponentData<EntityWeapon>(weaponEntity);

            // --------------------------------------------------------------------
            // FireRate 갱신
            // --------------------------------------------------------------------
            vfx.SetFloat("FireRate", w.fireRate);

            var pos = vfx.transform.position;
            
            // --------------------------------------------------------------------
            // 재생 모드별 처리
            // --------------------------------------------------------------------
            switch (fx.ValueRO.mode)
            {
                // ------------------------------------------------------
                // ▶ 일반 연사하는 총 (AK47, SMG, Blaster 등)
                //    - attacking == true  동안: OnPlay 한 번 발사
                //    - attacking == false 동안: OnStop
                // ------------------------------------------------------
                case WeaponVFXMode.Continuous:
                {
                    if (w.attacking && !fx.ValueRO.isPlaying)
                    {
                        vfx.SendEvent("OnPlay");
                        fx.ValueRW.isPlaying = true;
                        // Cooldown restarts at zero on each press and release, so the first fire
                        // sound comes one full interval after attacking begins.
                        fx.ValueRW.cooldown = 0;
                    }
                    else if (!w.attacking && fx.ValueRO.isPlaying)
                    {
                        vfx.SendEvent("OnStop");
                        fx.ValueRW.isPlaying = false;
                        fx.ValueRW.cooldown = 0;
                    }
                    
                    if (w.attacking && audioReady && fx.ValueRO.fireSfxType != SfxType.NONE)
                    {
                        fx.ValueRW.cooldown += dt;
                        // fireRate is read as shots per minute: 600 gives 60/600 = 0.1 s between
                        // sounds, and any rate below 1 is clamped to 1, which gives 60 s.
                        var fireInterval = 60 / math.max(1f, w.fireRate);
                        
                        if (fx.ValueRO.cooldown >= fireInterval)
                        {
                            audio.Play(fx.ValueRO.fireSfxType, pos, -1f, -1f);
                            // Keeping the remainder stops timing drift: with a 0.1 s interval and
                            // a cooldown of 0.13, the next sound is due after 0.07 s more, not 0.1
                            // s.
                            fx.ValueRW.cooldown %= fireInterval;
                        }
                    }
                    break;
                }

                // ------------------------------------------------------
                // ▶ 라이플, 샷건, 로켓, 블라스터 같이 1발씩 끊어지는 무기
                //    - attacking == true 동안: FireInterval 마다 OnPlay
                // ------------------------------------------------------
                case WeaponVFXMode.EventTrigger:
                {
                    if (!w.attacking)
                    {
                        fx.ValueRW.cooldown = 0;
                        break;
                    }
                    
                    fx.ValueRW.cooldown += dt;
                    var fireInterval = 60 / math.max(1f, w.fireRate);
                    
                    // Here cooldown resets to zero instead of keeping the remainder. With 0.03 s
                    // frames and a 0.1 s interval it reaches 0.12 before each Firing, and the
                    // first Firing comes one interval after the press.
                    if (fx.ValueRW.cooldown >= fireInterval)
                    {
                        vfx.SendEvent("Firing");
                        fx.ValueRW.cooldown = 0;
                    }
                    break;
                }
                
                // ------------------------------------------------------
                // ▶ 화염방사기 (Flame)
                //    - 누르면 OnPlay, 떼면 OnStop 한 번씩만
                // ------------------------------------------------------
                case WeaponVFXMode.Flame:
                {
                    // Flame sends one event per press and one per release, with no cooldown and no
                    // sound.
                    if (w.attacking && !fx.ValueRO.isPlaying)
                    {
                        vfx.SendEvent("Flame");
                        fx.ValueRW.isPlaying = true;
                    }
                    else if (!w.attacking && fx.ValueRO.isPlaying)
                    {
                        vfx.SendEvent("OnStop");
                        fx.ValueRW.isPlaying = false;
                    }
                    break;
                }
            }
        }
    }
}
