/*
 * Turns explosion points handed in from outside into events on one shared Visual Effect Graph.
 * SetExplosions replaces the pending list. OnUpdate runs in the presentation group once an entity
 * with GlobalExplosionVFX exists: it fetches and caches that entity's VisualEffect, sends one
 * OnExplode event per point and empties the list.
 */
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.VFX;

[UpdateInGroup(typeof(PresentationSystemGroup))]
public class ExplosionVFXSystem : SystemBase
{
    // ECS 쿼리
    private EntityQuery _explosionVFXQuery;

    private VisualEffect _vfx;
    
    // 폭발점 리스트
    private NativeList<Explosion> _explosions;

    // ========================================================================
    // 기본 메서드 --------------------------------------------------------
    // ========================================================================
    #region 기본 메서드

    protected override void OnCreate()
    {
        // Persistent, so pending points survive between frames until OnUpdate consumes them;
        // OnDestroy frees the list.
        _explosions = new NativeList<Explosion>(Allocator.Persistent);
        _explosionVFXQuery = GetEntityQuery(ComponentType.ReadOnly<GlobalExplosionVFX>());
        RequireForUpdate(_explosionVFXQuery);
    }

    protected override void OnDestroy()
    {
        if (_explosions.IsCreated) _explosions.Dispose();
    }

    public void SetExplosions(NativeList<Explosion> list)
    {
        // Replaces rather than appends: if this is called twice before an update, only the second
        // list's points are played.
        if (_explosions.IsCreated) _explosions.Clear();
        _explosions.AddRange(list.AsArray());
    }

    protected override void OnUpdate()
    {
        if (_explosionVFXQuery.IsEmptyIgnoreFilter) return;

        if (_vfx == null)
        {
            var entity = _explosionVFXQuery.GetSingletonEntity();
            _vfx = EntityManager.GetComponentObject<VisualEffect>(entity);
            if (_vfx == null)
            {
                Debug.LogWarning("Explosion VFX not found.");
                // Returning here leaves the pending points in place, so they play on a later
                // update once the effect is found, unless SetExplosions replaces them first.
                return;
            }
        }

        // Events play at the effect's next update, so each OnExplode carries its own Position,
        // Strength and Type as event attributes. SendEvent copies them, so one attribute serves all.
        var attribute = _vfx.CreateVFXEventAttribute();
        for (int i = 0; i < _explosions.Length; i++)
        {
            var explosion = _explosions[i];
            attribute.SetVector3("Position", explosion.position);
            attribute.SetFloat("Strength", explosion.strength);
            attribute.SetInt("Type", explosion.type);
            _vfx.SendEvent("OnExplode", attribute);
        }
        
        _explosions.Clear();
    }

    #endregion
}
