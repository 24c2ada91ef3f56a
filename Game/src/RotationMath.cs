using Unity.Mathematics;

/// <summary>
/// Each method turns a rotation toward a direction by the fraction rotationSpeed * dt of the way, and keeps
/// it as it is when the direction is zero.
/// </summary>
public static class RotationMath
{
    // Turns about Y only, so the forward stays level.
    public static quaternion SmoothHorizontalRotateTo(quaternion current, float3 direction, float dt, float rotationSpeed)
    {
        if (direction.x == 0f && direction.z == 0f) return current;
        return Step(current, quaternion.RotateY(math.atan2(direction.x, direction.z)), dt, rotationSpeed);
    }

    // Pitches about X toward a direction given in the parent's local space.
    public static quaternion SmoothVerticalRotateTo(quaternion current, float3 localDirection, float dt, float rotationSpeed)
    {
        float level = math.sqrt(localDirection.x * localDirection.x + localDirection.z * localDirection.z);
        if (level == 0f && localDirection.y == 0f) return current;
        return Step(current, quaternion.RotateX(math.atan2(-localDirection.y, level)), dt, rotationSpeed);
    }

    // Turns the forward straight onto the direction, pitch included, by the shortest arc.
    public static quaternion SmoothFullRotateTo(quaternion current, float3 direction, float dt, float rotationSpeed)
    {
        float3 to = math.normalizesafe(direction);
        if (math.dot(to, to) == 0f) return current;

        float3 from = math.forward(current);
        float3 axis = math.cross(from, to);
        float w = 1f + math.dot(from, to);
        // Facing away, the arc is half a turn about the current up axis.
        float3 up = math.rotate(current, new float3(0f, 1f, 0f));
        quaternion turn = w < 1e-5f
            ? new quaternion(up.x, up.y, up.z, 0f)
            : math.normalize(new quaternion(axis.x, axis.y, axis.z, w));
        return Step(current, math.mul(turn, current), dt, rotationSpeed);
    }

    static quaternion Step(quaternion current, quaternion target, float dt, float rotationSpeed) =>
        math.slerp(current, target, math.clamp(rotationSpeed * dt, 0f, 1f));
}
