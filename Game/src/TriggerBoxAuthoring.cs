/*
 * Turns two reference transforms into a box. In the editor it draws a cyan wire cube from refA to
 * refB in refA's rotated frame. At bake time it writes a Box component with the world centre,
 * refA's rotation and its inverse, the half extents and refA's up axis. Both paths do nothing
 * until refA and refB are assigned.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class TriggerBoxAuthoring : MonoBehaviour
{
    public Transform refA;
    public Transform refB;

    private void OnDrawGizmos()
    {
        if (refA == null || refB == null) return;

        Vector3 posA = refA.position;
        Vector3 posB = refB.position;

        Quaternion rotA = refA.rotation;
        Quaternion invRotA = Quaternion.Inverse(rotA);

        Vector3 worldDiff = posB - posA;
        Vector3 localDiff = invRotA * worldDiff;
        Vector3 localCenter = localDiff * 0.5f;

        Matrix4x4 oldMatrix = Gizmos.matrix;
        // The gizmo matrix puts the origin at A and rotates by A, so the centre and size below are
        // in A's local space; the old matrix is restored afterwards.
        Gizmos.matrix = Matrix4x4.TRS(posA, rotA, Vector3.one);
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(localCenter, localDiff);
        Gizmos.matrix = oldMatrix;
    }



    public class Baker : Baker<TriggerBoxAuthoring>
    {
        public override void Bake(TriggerBoxAuthoring authoring)
        {
            // Declared before the early out, so moving or assigning a reference bakes the box again.
            DependsOn(authoring.refA);
            DependsOn(authoring.refB);
            if (authoring.refA == null || authoring.refB == null) return;

            Entity entity = GetEntity(TransformUsageFlags.None);

            // This is the world midpoint of A and B, the same point as the gizmo's local centre
            // mapped back through A.
            float3 centerWS = (authoring.refA.position + authoring.refB.position) * 0.5f;

            // 1. 计算旋转：使用 A 的旋转
            quaternion rot = authoring.refA.rotation;

            // 2. 计算内点旋转：直接求逆
            quaternion inverseRot = math.inverse(rot);

            // 3. 计算局部半长：将 A→B 向量转到 A 的局部空间
            float3 dir = authoring.refB.position - authoring.refA.position;
            float3 dirLS = math.rotate(inverseRot, dir);

            // 注意xz 轴，是考虑到 h*(2*a/h+1) 的情况（h=0，a=1）
            float3 halfExtents = new float3(math.max(math.abs(dirLS.x), math.abs(dirLS.z)), math.abs(dirLS.y), math.max(math.abs(dirLS.x), math.abs(dirLS.z))) * 0.5f;

            // For example, a local offset of (4, 2, 1) gives half extents (2, 1, 2), since x and z
            // both take the larger of the two.
            Box boxData = new Box
            {
                position = centerWS,
                rotation = rot,
                inverseRotation = inverseRot,
                halfExtents = halfExtents,

                // 视锥体方向 = A 的 Y 轴 (Up)
                direction = authoring.refA.up.normalized
            };

            AddComponent(entity, boxData);
        }
    }


}
