/*
 * One test checks that a unit with a live target turns its body and head toward that target, and
 * that parts linked by EntityHead or EntityBody copy those rotations into their LocalTransform. It
 * also checks that a unit whose target lacks Alive, or a parent with all-zero rotations, is left
 * unchanged. Near compares rotations through the absolute quaternion dot product.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Xunit;

public class UnitTests
{
    // Same rotation (q and -q included).
    static void Near(quaternion expected, quaternion actual)
    {
        // An absolute dot product near 1 means the two unit quaternions describe the same
        // rotation, whichever sign each has.
        float4 e = expected.value, a = actual.value;
        Assert.True(math.abs(e.x * a.x + e.y * a.y + e.z * a.z + e.w * a.w) > 0.9999f, $"{expected} != {actual}");
    }

    [Fact]
    public void Unit_AimsBodyAndHeadAtLiveTarget_AndPartsFollow()
    {
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        em.CreateEntity(new GravitySettings());
        var alive = em.CreateEntity(new Alive());
        // Every unit aims at (10,10,0) from the origin, and its rotations start at identity.
        Entity NewUnit(Entity target) => em.CreateEntity(new Unit(), new Alive(),
            new LocalTransform { Rotation = quaternion.identity, Scale = 1 },
            new CombatEntity { rotationSpeed = 1000, rotation = quaternion.identity, bodyRotation = quaternion.identity, headRotation = quaternion.identity },
            new EntityTracking { target = target, targetPosition = new float3(10, 10, 0) });
        var unit = NewUnit(alive);
        // The unit is its own body parent, so its LocalTransform rotation is expected to equal
        // bodyRotation.
        em.AddComponentData(unit, new EntityBody { Parent = unit });
        var head = em.CreateEntity(new EntityHead { Parent = unit }, new LocalTransform());
        var body = em.CreateEntity(new EntityBody { Parent = unit }, new LocalTransform());
        // The target entity lacks Alive, so this unit is expected to keep alignment 0 and an
        // identity body.
        var idle = NewUnit(em.CreateEntity());
        // A parent whose rotations are not set (zero) leaves its part as it is.
        var broken = em.CreateEntity(new CombatEntity());
        var brokenPart = em.CreateEntity(new EntityBody { Parent = broken }, new LocalTransform { Rotation = quaternion.identity });

        world.Update(0.1f);

        var aimed = world.Get<CombatEntity>(unit);
        // The target lies along +x at 45 degrees up (10 up over 10 across), giving yaw pi/2 about
        // Y and pitch -pi/4 about X.
        Near(quaternion.RotateY(MathF.PI / 2), aimed.bodyRotation);
        Near(quaternion.RotateX(-MathF.PI / 4), aimed.headRotation);
        Assert.Equal(1f, aimed.alignment, 3);
        Near(aimed.headRotation, world.Get<LocalTransform>(head).Rotation);
        Near(aimed.bodyRotation, world.Get<LocalTransform>(unit).Rotation);
        // A body part other than the unit gets bodyRotation relative to the unit's overall
        // rotation.
        Near(math.mul(math.inverse(aimed.rotation), aimed.bodyRotation), world.Get<LocalTransform>(body).Rotation);

        Assert.Equal(0f, world.Get<CombatEntity>(idle).alignment);
        Near(quaternion.identity, world.Get<CombatEntity>(idle).bodyRotation);
        Near(quaternion.identity, world.Get<LocalTransform>(brokenPart).Rotation);
    }
}
