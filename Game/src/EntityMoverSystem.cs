/*
 * Turns and moves combat entities every simulation frame using four parallel jobs that run one
 * after another. Unit-tagged entities only aim: the body yaws toward the tracked target, the head
 * pitches in body space, and an alignment score is stored. Enemies move with simple physics: climb
 * boxes set a climb direction, gravity pulls them down otherwise, and ground boxes snap their feet
 * onto box tops. The last two jobs copy each CombatEntity's head and body rotations onto the
 * entities that point to it through EntityHead or EntityBody, so they must run after both movers.
 * Box data is copied from queries into temporary arrays each frame and freed once the job chain
 * has finished.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Burst;
using Unity.Entities.LowLevel.Unsafe;
using System;
using Random = Unity.Mathematics.Random;

[UpdateInGroup(typeof(SimulationSystemGroup))]
public partial struct EntityMoverSystem : ISystem
{
    /// <summary>
    /// Cached in OnCreate and refreshed in OnUpdate before jobs are scheduled. _combatLookup is
    /// created writable but is only read, by the two copy jobs.
    /// </summary>
    ComponentLookup<CombatEntity> _combatLookup;
    ComponentLookup<Alive> _aliveLookup;
    
    /// <summary>
    /// These select Box entities tagged Ground or Climb. Their Box data is copied every frame for
    /// EnemyMoveJob's point-in-box tests.
    /// </summary>
    EntityQuery _groundQuery;
    EntityQuery _climbQuery;

    [BurstCompile]
    [WithAll(typeof(Unit))]     // 아군 유닛들(암살자/근거리/지원)
    [WithAll(typeof(Alive))]
    partial struct UnitRotationJob : IJobEntity
    {
        [ReadOnly]
        public float DeltaTime;
        [ReadOnly]
        public ComponentLookup<Alive> AliveLookup;
        
        public void Execute(
            ref LocalTransform transform,
            ref CombatEntity entity,
            in EntityTracking tracking)
        {
            // A unit with no target, or whose target lacks Alive, keeps last frame's rotations and
            // alignment.
            if (tracking.target == Entity.Null || !AliveLookup.HasComponent(tracking.target))
                return;
            
            float3 dir = tracking.targetPosition - transform.Position;

            // CombatEntity에 현재상태 기록
            entity.position = transform.Position;
            entity.rotation = transform.Rotation;

            // targetWorld -> local 변환 (inverseRotation = rotation의 inverse)
            float3 targetLocalPos = math.rotate(math.inverse(entity.bodyRotation), dir);

            // targetLocalPos was computed with the old bodyRotation, before this update. The head
            // pitch is therefore measured in the body frame as it stood at the start of the frame.
            entity.bodyRotation = RotationMath.SmoothHorizontalRotateTo
            (entity.bodyRotation, dir, DeltaTime, entity.rotationSpeed);

            entity.headRotation = RotationMath.SmoothVerticalRotateTo
            (entity.headRotation, targetLocalPos, DeltaTime, entity.rotationSpeed);

            // ---- alignment compute (bodyRotation + headRotation 합성) ----
            float3 currentFwd = math.forward(math.mul(entity.bodyRotation, entity.headRotation));      // world
            float3 desiredFwd = math.normalizesafe(dir);                // world forward
            float dot = math.dot(currentFwd, desiredFwd);                             // -1..1
            // Maps the cosine to 0..1. Facing the target (dot 1) gives 1, perpendicular gives 0.5,
            // facing away (dot -1) gives 0. The body and head are combined, so vertical aim
            // affects the score.
            entity.alignment = math.clamp((dot + 1f) * 0.5f, 0f, 1f);
            // -------------------------------------------------------------
        }
    }

    // Job 2: 필드, 컨테이너 지정
    
    // [WithAll(typeof(Enemy))] 구조체의 인스턴스 자체가 타입 태그 역할을 하기 때문에
    // BurstCompile시 컴파일러는 구조체의 실제 데이터 필드 유무를 보고 판단해서 차이가 생김
    // 적 종류별 + 공통
    [BurstCompile]
    [WithAll(typeof(Enemy))]
    [WithAll(typeof(Alive))]
    partial struct EnemyMoveJob : IJobEntity
    {
        [ReadOnly]
        public float DeltaTime;
        
        /// <summary>
        /// Every parallel worker shares these arrays read-only. The attribute lets each entity read
        /// any index.
        /// </summary>
        [ReadOnly, NativeDisableParallelForRestriction]
        public NativeArray<Box> GroundBoxes;
        [ReadOnly, NativeDisableParallelForRestriction]
        public NativeArray<Box> ClimbBoxes;

        [ReadOnly]
        public float Acceleration;
        [ReadOnly]
        public float MaxFallSpeed;
        [ReadOnly]
        public float GroundSnap;
        [ReadOnly]
        public float FootOffset;
        
        public void Execute(
            ref LocalTransform transform,
            ref CombatEntity entity,
            in EntityTracking tracking,
            in Alive aliveTag)
        {
            // Enemies without a target skip movement entirely, so velocityY, climbing and
            // alignment keep their old values.
            if (tracking.target == Entity.Null)
                return;

            float3 currentPosition = transform.Position;
            // normalizesafe returns zero when the enemy stands exactly on the target position.
            // That zeroes the ground velocity.
            float3 directionToTarget = math.normalizesafe(tracking.targetPosition - currentPosition);

            bool isAlreadyClimbing = entity.climbing;
            bool foundClimbBox = false;

            // climb box 체크
            for (int i = 0; i < ClimbBoxes.Length; i++)
            {
                // The enemy's centre is tested in box-local space. The first box that contains it
                // wins. climbDirection is latched only when a climb starts, so moving into another
                // climb box mid-climb does not change direction.
                Box box = ClimbBoxes[i];
                float3 localPoint = math.rotate(box.inverseRotation, currentPosition - box.position);

                bool withinHalf =
                    math.abs(localPoint.x) <= box.halfExtents.x &&
                    math.abs(localPoint.y) <= box.halfExtents.y &&
                    math.abs(localPoint.z) <= box.halfExtents.z;

                if (withinHalf)
                {
                    foundClimbBox = true;
                    if (!isAlreadyClimbing) entity.climbDirection = box.direction;
                    break;
                }
            }

            // climbing 상태 갱신 (불필요한 write 방지)
            if (foundClimbBox != isAlreadyClimbing) entity.climbing = foundClimbBox;

            // horizontal velocity
            float3 horizontalVelocity;

            if (entity.climbing)
            {
                // Y is dropped from the sum of the box direction times climbSpeed and a unit pull
                // toward the target. Vertical velocity is also zero while climbing, so height
                // changes only through ground snapping below.
                float3 climbBoxMovement = entity.climbDirection * entity.stats.climbSpeed;

                float3 climbFollowMovement = directionToTarget * 1f; // 필요하면 entity.stats.climbSpeed로 바꿔도 됨
                horizontalVelocity = new float3
                (
                    climbBoxMovement.x + climbFollowMovement.x,
                    0f,
                    climbBoxMovement.z + climbFollowMovement.z
                );
            }
            else
            {
                float speed = entity.stats.speed;
                
                // ground: directionToTarget 을 수평으로 투영
                horizontalVelocity = new float3
                (
                    directionToTarget.x * speed,
                    0f,
                    directionToTarget.z * speed
                );
            }

            // vertical velocity (Y)
            float verticalVelocity =
                entity.climbing
                    ? 0f
                    : entity.velocityY - Acceleration * DeltaTime;

            // clamp fall speed
            verticalVelocity = math.max(
                verticalVelocity,
                -math.abs(MaxFallSpeed)
            );

            // predicted position
            float3 nextPosition = currentPosition + horizontalVelocity * DeltaTime;
            // Gravity integrates as velocityY minus Acceleration times dt, with a floor of
            // -|MaxFallSpeed|. A MaxFallSpeed of 20 or -20 both cap the fall at 20. Example: -19.8
            // - 9.8*0.1 = -20.78, which is clamped to -20.
            nextPosition.y += verticalVelocity * DeltaTime;

            // ----- ground snapping -----

            float nextFootY = nextPosition.y - FootOffset;
            // Holds the highest qualifying top among all ground boxes, so stacked or overlapping
            // boxes resolve to the upper surface.
            float bestGroundTop = float.NegativeInfinity;
            bool foundGround = false;

            for (int i = 0; i < GroundBoxes.Length; i++)
            {
                Box box = GroundBoxes[i];

                // point->box-local (inverseRotation), center at foot position
                float3 localPoint = math.rotate(
                    box.inverseRotation,
                    new float3(nextPosition.x, nextFootY, nextPosition.z) - box.position
                );

                // Only X and Z are tested here, in box-local space. The vertical relation is
                // judged against the top height below.
                bool withinXZ =
                    math.abs(localPoint.x) <= box.halfExtents.x &&
                    math.abs(localPoint.z) <= box.halfExtents.z;

                if (!withinXZ)
                    continue;

                float halfY = box.halfExtents.y;

                quaternion rotation = math.inverse(box.inverseRotation);

                float3 clampedLocal = new float3(
                    math.clamp(localPoint.x, -box.halfExtents.x, box.halfExtents.x),
                    halfY,
                    math.clamp(localPoint.z, -box.halfExtents.z, box.halfExtents.z)
                );

                // This is the point on the box's local top face under the foot, converted back to
                // world space. For an unrotated box its Y is position.y + halfExtents.y.
                float3 worldTop =
                    math.rotate(rotation, clampedLocal) + box.position;

                // Example with GroundSnap 0.1 and a top at 2.0: a foot between 1.9 and 2.1 snaps.
                // A foot at 1.7 is 0.3 below, within 0.4, so it is lifted onto the step. A foot at
                // 1.5 is too deep, and the box is ignored.
                float targetTopY = worldTop.y;

                // 기존 그대로: snap / rise / fall+extraSnap
                if (nextFootY <= targetTopY + GroundSnap &&
                    nextFootY >= targetTopY - GroundSnap)
                {
                    if (targetTopY > bestGroundTop)
                    {
                        bestGroundTop = targetTopY;
                        foundGround = true;
                    }
                }
                else if (nextFootY < targetTopY &&
                         (targetTopY - nextFootY) <= (GroundSnap * 4f))
                {
                    if (targetTopY > bestGroundTop)
                    {
                        bestGroundTop = targetTopY;
                        foundGround = true;
                    }
                }
            }

            // Snapping is skipped while moving upward. Climbers have zero vertical velocity, so
            // they always snap when a ground box qualifies.
            if (foundGround && verticalVelocity <= 0f)
            {
                // The feet land exactly on the top, and falling speed is cleared.
                nextPosition.y = bestGroundTop + FootOffset;
                verticalVelocity = 0f;
            }

            // 최종 상태 write
            transform.Position = nextPosition;
            entity.velocityY = verticalVelocity;
            
            // Climbers turn toward the latched climb direction with the full-rotation helper.
            // Walkers turn toward the target with the horizontal helper.
            float3 rotationDir = entity.climbing ? entity.climbDirection : directionToTarget;
            transform.Rotation = entity.climbing ?
                RotationMath.SmoothFullRotateTo(transform.Rotation, rotationDir, DeltaTime, entity.rotationSpeed) :
                RotationMath.SmoothHorizontalRotateTo(transform.Rotation, rotationDir, DeltaTime, entity.rotationSpeed);
            
            // bodyRotation, position and rotation all mirror the final transform for this frame.
            // EntityBodyRotationJob later reads them.
            entity.bodyRotation = transform.Rotation;
            
            // 리셋(같이 꺾이는 현상 방지)
            entity.position = transform.Position;
            entity.rotation = transform.Rotation;

            // ---- alignment compute ----
            float3 currentFwd =  math.forward(entity.bodyRotation); // world
            // Both vectors are flattened to XZ, so pitch does not lower the score. A zero target
            // direction normalizes to zero, giving dot 0 and alignment 0.5.
            float3 currentFwdPlanar = math.normalizesafe(new float3(currentFwd.x, 0, currentFwd.z));
            float3 desiredPlanar = math.normalizesafe(new float3(directionToTarget.x, 0, directionToTarget.z));
            
            float dot = math.dot(currentFwdPlanar, desiredPlanar);     // -1..1
            entity.alignment = math.clamp((dot + 1f) * 0.5f, 0f, 1f);  // 0..1
            // ---------------------------
        }
    }

    
    // 유닛 관련 (머리 회전)
    [BurstCompile]
    partial struct EntityHeadRotationJob : IJobEntity
    {
        [ReadOnly]
        public ComponentLookup<CombatEntity> CombatLookup;
        
        public void Execute(
            ref LocalTransform transform,
            in EntityHead head)
        {
            // Heads whose parent has no CombatEntity are left untouched. Otherwise the head's
            // local rotation is overwritten with headRotation every frame.
            if (!CombatLookup.HasComponent(head.Parent))
                return;
            
            var combat = CombatLookup[head.Parent];
            transform.Rotation = combat.headRotation;
        }
    }

    // 패밀리 관련 (몸체)
    [BurstCompile]
    partial struct EntityBodyRotationJob : IJobEntity
    {
        [ReadOnly]
        public ComponentLookup<CombatEntity> CombatLookup;
        
        public void Execute(
            ref LocalTransform transform,
            in EntityBody body,
            in Entity entity)
        {
            if (!CombatLookup.HasComponent(body.Parent))
                return;

            var combat = CombatLookup[body.Parent];

            // 원본 값이 NaN/Inf 이면 아무 것도 하지 않음
            var parent = math.normalize(combat.rotation);
            var child = math.normalize(combat.bodyRotation);
            // Normalizing a zero-length quaternion yields non-finite values. That case also leaves
            // the transform unchanged.
            if (!math.all(math.isfinite(parent.value)) ||
                !math.all(math.isfinite(child.value)))
                return;

            // If the EntityBody sits on the combat entity itself, bodyRotation is written
            // directly. Otherwise the local rotation is inverse(parent)*child, so composing it
            // with combat.rotation gives bodyRotation.
            bool isRoot = entity == body.Parent;

            if (isRoot)
            {
                transform.Rotation = child;
            }
            else
            {
                transform.Rotation = math.mul(math.inverse(parent), child);
            }
        }
    }

    public void OnCreate(ref SystemState state)
    {
        // false makes this lookup writable, and true makes the Alive lookup read-only.
        _combatLookup = state.GetComponentLookup<CombatEntity>(false);
        _aliveLookup = state.GetComponentLookup<Alive>(true);
        _groundQuery = state.GetEntityQuery(
            ComponentType.ReadOnly<Box>(),
            ComponentType.ReadOnly<Ground>()
        );
        _climbQuery = state.GetEntityQuery(
            ComponentType.ReadOnly<Box>(),
            ComponentType.ReadOnly<Climb>()
        );
        // The system does not update until a GravitySettings singleton exists, so GetSingleton in
        // OnUpdate has data to read.
        state.RequireForUpdate<GravitySettings>();
    }
    
    public void OnUpdate(ref SystemState state)
    {
        float dt = state.WorldUnmanaged.Time.DeltaTime;
        
        // combatLookup 갱신
        _combatLookup.Update(ref state);
        // Lookups cached in OnCreate must be updated each frame before they are passed to jobs.
        _aliveLookup.Update(ref state);

        // Box 배열 준비
        var groundBoxes = _groundQuery.ToComponentDataArray<Box>(Allocator.TempJob);
        // TempJob copies snapshot the box data at this point. Box changes made later in the frame
        // are not seen by EnemyMoveJob.
        var climbBoxes = _climbQuery.ToComponentDataArray<Box>(Allocator.TempJob);
        
        GravitySettings g = SystemAPI.GetSingleton<GravitySettings>();

        var unitRotationJob = new UnitRotationJob {
            DeltaTime = dt,
            AliveLookup = _aliveLookup
        };
        JobHandle unitRotationHandle = unitRotationJob.ScheduleParallel(state.Dependency);

        var enemyMoveJob = new EnemyMoveJob
        {
            DeltaTime = dt,
            GroundBoxes = groundBoxes,
            ClimbBoxes = climbBoxes,
            
            Acceleration   = g.acceleration,
            MaxFallSpeed   = g.maxFallSpeed,
            GroundSnap     = g.groundSnap,
            FootOffset     = g.footOffset
        };
        // Each job is scheduled on the previous handle, so unit rotation, enemy movement, head
        // copy and body copy run strictly in that order. The copy jobs read CombatEntity values
        // written by the movers and write LocalTransform, which the movers also write.
        JobHandle enemyMoveHandle = enemyMoveJob.ScheduleParallel(unitRotationHandle);

        var enemyHeadRotJob = new EntityHeadRotationJob
        {
            CombatLookup = _combatLookup
        };
        JobHandle enemyHeadRotHandle = enemyHeadRotJob.ScheduleParallel(enemyMoveHandle);

        var enemyBodyRotJob = new EntityBodyRotationJob
        {
            CombatLookup = _combatLookup
        };
        JobHandle enemyBodyRotHandle = enemyBodyRotJob.ScheduleParallel(enemyHeadRotHandle);
        
        state.Dependency = enemyBodyRotHandle;

        // 배열 정리
        groundBoxes.Dispose(state.Dependency);
        // Like the ground array above, this disposal waits on the final handle. The memory is
        // freed only after EnemyMoveJob, which reads both arrays, has completed.
        climbBoxes.Dispose(state.Dependency);
    }
}
