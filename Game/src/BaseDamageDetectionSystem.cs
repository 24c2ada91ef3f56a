/*
 * Each simulation frame, this checks every entity that has a transform, combat, alive and weapon
 * component against one oriented trigger box. Any entity inside the box subtracts its explosive
 * damage from the health of the single Base entity and is queued for destruction. OnUpdate reads
 * the box and the base entity and passes them to a job that runs in parallel. The system only runs
 * while a box with a target point and a Base both exist.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

[UpdateInGroup(typeof(SimulationSystemGroup))]
public partial struct BaseDamageDetectionSystem : ISystem
{
    ComponentLookup<Base> _baseLookup;

    EntityQuery _triggerBoxQuery;

    public void OnCreate(ref SystemState state)
    {
        _baseLookup = state.GetComponentLookup<Base>();
        _triggerBoxQuery = state.GetEntityQuery(ComponentType.ReadOnly<Box>(), ComponentType.ReadOnly<BaseTargetPoint>());
        // Updates are skipped until the query matches, so the singleton lookups in OnUpdate have
        // an entity to find.
        state.RequireForUpdate(_triggerBoxQuery);
        state.RequireForUpdate<Base>();
    }

    public void OnUpdate(ref SystemState state)
    {
        // The lookup must be refreshed each frame before the job uses it.
        _baseLookup.Update(ref state);

        Entity baseEntity = SystemAPI.GetSingletonEntity<Base>();
        Entity triggerBoxEntity = _triggerBoxQuery.GetSingletonEntity();
        Box triggerBox = state.EntityManager.GetComponentData<Box>(triggerBoxEntity);

        // Destruction is deferred to the end of the simulation group, so each worker thread
        // records commands through the parallel writer.
        var ecb = SystemAPI.GetSingleton<EndSimulationEntityCommandBufferSystem.Singleton>()
                          .CreateCommandBuffer(state.WorldUnmanaged)
                          .AsParallelWriter();

        var job = new BaseDamageJob
        {
            BaseEntity = baseEntity,
            TriggerBox = triggerBox,
            ECB = ecb,
            BaseLookup = _baseLookup
        };

        state.Dependency = job.ScheduleParallel(state.Dependency);
    }

    [BurstCompile]
    partial struct BaseDamageJob : IJobEntity
    {
        public Entity BaseEntity;
        public Box TriggerBox;
        public EntityCommandBuffer.ParallelWriter ECB;

        /// <summary>
        /// All threads write the same Base entity, so the safety restriction is lifted and the
        /// write below is made atomic.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public ComponentLookup<Base> BaseLookup;

        public void Execute([EntityIndexInQuery] int sortKey, Entity entity, in LocalTransform transform, in CombatEntity enemy, in Alive alive, in EntityWeapon wp)
        {
            var position = transform.Position;
            // This moves the point into box space: for a box at (10,0,0) with no rotation, a point
            // at (11,0,0) becomes (1,0,0). Half-extents of 2 put it inside.
            var localPoint = Unity.Mathematics.math.rotate(TriggerBox.inverseRotation, position - TriggerBox.position);

            var extents = TriggerBox.halfExtents;

            bool inside =
                Unity.Mathematics.math.abs(localPoint.x) <= extents.x &&
                Unity.Mathematics.math.abs(localPoint.y) <= extents.y &&
                Unity.Mathematics.math.abs(localPoint.z) <= extents.z;

            if (!inside) return;

            // The atomic add keeps concurrent hits from overwriting each other, so two hits of 5
            // lower health by 10.
            System.Threading.Interlocked.Add(ref BaseLookup.GetRefRW(BaseEntity).ValueRW.health, -wp.damage.explosive);

            ECB.DestroyEntity(sortKey, entity);
        }
    }
}
