using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public partial struct ECSSoundOneshotSystem : ISystem
{
    EntityQuery q;

    public void OnCreate(ref SystemState state)
    {
        q = state.GetEntityQuery(ComponentType.ReadOnly<SoundRequest>());
        // The system only runs while at least one SoundRequest entity exists.
        state.RequireForUpdate(q);
    }

    // 클러스터 계산용 구조체(유니티 버전 의존 X)
    struct Cluster
    {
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

    // 거리 제곱 계산
    static float DistSq(float3 a, float3 b)
    {
        var d = a - b;
        return math.dot(d, d);
    }

    // float3를 Vector3로 변환
    static Vector3 ToVec3(float3 p) => new Vector3(p.x, p.y, p.z);
}
