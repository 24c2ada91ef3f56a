using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

// System to spawn enemies and target them towards target points
[UpdateInGroup(typeof(InitializationSystemGroup))]
public partial struct EnemySpawnSystem : ISystem
{
    // OnUpdate is called on each frame to handle the spawning and initial target setting
    public void OnUpdate(ref SystemState state)
    {
        // Cache time for this frame, EntityCommandBuffer allocator
        double now = state.WorldUnmanaged.Time.ElapsedTime;
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        // Gather target point positions and entities
        var pointPositions = new NativeList<float3>(Allocator.Temp);
        var pointEntities = new NativeList<Entity>(Allocator.Temp);
        foreach (var (ltw, point) in SystemAPI.Query<RefRO<LocalToWorld>>()
                     .WithAll<BaseTargetPoint>().WithEntityAccess())
        {
            pointPositions.Add(ltw.ValueRO.Position);   // copies into the list's array
            pointEntities.Add(point);
        }
        // AsArray gives a view over the list's memory, so pointPositions must stay alive until the
        // loop ends. It is disposed only after playback.
        var points = pointPositions.AsArray();

        // Go through each enemy spawner with their saturation parameters
        foreach ((
            RefRW<EnemySpawner> spawner,
            RefRO<LocalToWorld> ltw) in SystemAPI.Query<
            RefRW<EnemySpawner>,
            RefRO<LocalToWorld>>())
        {
            ref EnemySpawner spawnerData = ref spawner.ValueRW;

            // Spawn until 'amount' 
            bool infinite = spawnerData.amount < 0;
            // A negative amount means no limit; such spawners never increase spawned, so they are
            // never skipped here.
            if (!infinite && (spawnerData.spawned >= spawnerData.amount))
            {
                continue;
            }

            // Skip when outside of max range of a target point
            if (spawnerData.maxRange > 0f && points.Length > 0)
            {
                // Only current position of the spawner is considered
                float3 spawnerPos = ltw.ValueRO.Position;
                // Skip unless at least one point is within range
                if (math.distancesq(spawnerPos, points[NearestIndex(spawnerPos, points)]) > spawnerData.maxRange * spawnerData.maxRange)
                {
                    // Squared distances are compared to avoid a square root. For example, maxRange
                    // 10 is tested against 100. When maxRange is 0 or less, or no target points
                    // exist, this whole check is bypassed and the spawner proceeds.
                    continue;
                }
            }

            // Skip when not time yet for next saturation
            if (now - spawnerData.lastSpawnTime < spawnerData.timing)
            {
                // The timer reset happens only on a spawning pass. A spawner skipped for range
                // keeps its old lastSpawnTime and can fire as soon as a point comes within range.
                continue;
            }

            // Compute batch size
            int remaining = infinite ? spawnerData.saturation : spawnerData.amount - spawnerData.spawned;
            // For example, with amount 10, spawned 8 and saturation 5, the batch is 2 so the quota
            // is not overshot.
            int batch = math.min(spawnerData.saturation, remaining);

            // Get the spawning origin and rotation from the LtW of the spawner
            LocalToWorld spawnLTW = ltw.ValueRO;
            float3 center = spawnLTW.Position;
            // The flat offset is rotated by the spawner's rotation, so the disk lies in the
            // spawner's local xz plane.
            quaternion rot = spawnLTW.Rotation;

            // Spawn the enemies at random positions
            for (int i = 0; i < batch; i++)
            {
                // Pick a random point on the disk (t: angle, rFlat: radius)
                float t = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                float rFlat = UnityEngine.Random.Range(0f, spawnerData.range);

                // Position local offset (flat xz only)
                float3 posOffset = new float3(math.cos(t) * rFlat, 0f, math.sin(t) * rFlat);

                // Final world position
                float3 idealWorldPos = center + math.rotate(rot, posOffset);

                // Instantiation is recorded in the command buffer because structural changes
                // during query iteration are not allowed.
                Entity e = ecb.Instantiate(spawnerData.Prefab);
                ecb.SetComponent(e, new LocalTransform
                {
                    Position = idealWorldPos,
                    Rotation = rot,
                    Scale = UnityEngine.Random.Range(0.9f, 1.1f)
                });

                // The nearest target point becomes the first target; with none, the prefab's is kept.
                if (points.Length > 0)
                {
                    int nearest = NearestIndex(idealWorldPos, points);
                    ecb.SetComponent(e, new EntityTracking { target = pointEntities[nearest], targetPosition = points[nearest] });
                }
            }

            // Count only finite spawners
            if (!infinite)
            {
                spawnerData.spawned += batch;
            }

            spawnerData.lastSpawnTime = now;
        }

        // Playback prefab spawning
        ecb.Playback(state.EntityManager);
        ecb.Dispose();

        // Dispose points array
        pointPositions.Dispose();
        pointEntities.Dispose();
    }

    // Helper function to find the index of the position nearest to a Position
    // in a given array of positions, assuming the array is not empty
    private static int NearestIndex(float3 p,
                                    NativeArray<float3> points)
    {
        // The caller checks that points.Length is greater than 0, so index 0 exists.
        int nearest = 0;
        float minSq = math.distancesq(p, points[0]);
        for (int i = 1; i < points.Length; ++i)
        {
            float d = math.distancesq(p, points[i]);
            if (d < minSq)
            {
                minSq = d;
                nearest = i;
            }
        }
        return nearest;
    }
}
