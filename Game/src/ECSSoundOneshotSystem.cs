using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public partial struct ECSSoundOneshotSystem : ISystem
{
    EntityQuery q;

    // Requests of one type whose positions lie within this distance of a cluster's first request merge.
    const float ClusterRadius = 5f;

    public void OnCreate(ref SystemState state)
    {
        q = state.GetEntityQuery(ComponentType.ReadOnly<SoundRequest>());
        // The system only runs while at least one SoundRequest entity exists.
        state.RequireForUpdate(q);
    }

    // 클러스터 계산용 구조체(유니티 버전 의존 X)
    struct Cluster
    {
        public SfxType type;
        public float3 first;
        public float3 sumPos;
        public float sumVol, sumPitch;
        public int count;
        /// <summary>
        /// Dividing by max(1, count) makes an empty cluster yield zero instead of NaN.
        /// </summary>
        public float3 center => sumPos / math.max(1, count);
        public float avgVolume => sumVol / math.max(1, count);
        public float avgPitch => sumPitch / math.max(1, count);
        public void Add(in SoundRequest r)
        {
            sumPos += r.position;
            // Non-positive volumes and pitches add nothing but still count, so they pull the
            // average down.
            sumVol += r.volume > 0 ? r.volume : 0f;
            sumPitch += r.pitch > 0 ? r.pitch : 0f;
            count++;
        }
    }

    public void OnUpdate(ref SystemState state)
    {
        var requests = q.ToComponentDataArray<SoundRequest>(Allocator.Temp);
        var clusters = new NativeList<Cluster>(Allocator.Temp);

        // Each request joins the first cluster of its type whose first request is near, else starts one.
        for (int i = 0; i < requests.Length; i++)
        {
            var r = requests[i];
            int c = 0;
            while (c < clusters.Length &&
                   (clusters[c].type != r.type || DistSq(clusters[c].first, r.position) > ClusterRadius * ClusterRadius))
                c++;
            if (c == clusters.Length) clusters.Add(new Cluster { type = r.type, first = r.position });

            var cluster = clusters[c];
            cluster.Add(r);
            clusters[c] = cluster;
        }

        var audio = AudioManager3D.Instance;
        if (audio != null && audio.Ready)
        {
            for (int c = 0; c < clusters.Length; c++)
                audio.Play(clusters[c].type, ToVec3(clusters[c].center), clusters[c].avgVolume, clusters[c].avgPitch);
        }

        // Requests are destroyed whether or not they were heard, so none plays twice.
        state.EntityManager.DestroyEntity(q);
        requests.Dispose();
        clusters.Dispose();
    }

    // 거리 제곱 계산
    static float DistSq(float3 a, float3 b)
    {
        var d = a - b;
        return math.dot(d, d);
    }

    // float3를 Vector3로 변환
    static Vector3 ToVec3(float3 p) => new Vector3(p.x, p.y, p.z);
}
