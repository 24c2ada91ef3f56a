/*
 * These tests cover enemy spawning, walking under capped gravity, climbing, and damage to the
 * base. Each one builds a world with only the components its case needs, steps it with
 * world.Update, and reads components back through Scene's Get extension. Walker and Flat preset a
 * moving enemy and an axis-aligned box, and Enemies collects the spawned Enemy entities.
 */
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Xunit;

public class EnemyTests
{
    /// <summary>
    /// Zero position with identity rotation; a default LocalToWorld would have an all-zero rotation
    /// instead.
    /// </summary>
    static readonly LocalToWorld Origin = new() { Rotation = quaternion.identity };

    /// <summary>
    /// Entities tagged Prefab are left out of queries by default, so the prefab never counts as a
    /// spawned enemy.
    /// </summary>
    static NativeArray<Entity> Enemies(World world) => world.EntityManager.CreateEntityQuery(typeof(Enemy)).ToEntityArray(Allocator.Temp);

    [Fact]
    public void Spawner_SpawnsBatchesUntilAmount_InRange_TargetingNearestPoint()
    {
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        // Two target points at distances 100 and 10 from the origin; every enemy is expected to
        // pick the nearer one.
        em.CreateEntity(new BaseTargetPoint(), new LocalToWorld { Position = new float3(100, 0, 0) });
        var near = em.CreateEntity(new BaseTargetPoint(), new LocalToWorld { Position = new float3(10, 0, 0) });
        var prefab = em.CreateEntity(new Prefab(), new Enemy(), new LocalTransform(), new EntityTracking());
        // Spawns batches of 2 each timing period, up to 3 in total, within 4 units of its origin
        // position.
        em.CreateEntity(new EnemySpawner { Prefab = prefab, amount = 3, saturation = 2, timing = 1, range = 4 }, Origin);
        // No point lies within its maxRange, so it never spawns.
        em.CreateEntity(new EnemySpawner { Prefab = prefab, amount = 3, saturation = 2, timing = 1, range = 4, maxRange = 5 },
            new LocalToWorld { Position = new float3(-50, 0, 0), Rotation = quaternion.identity });

        // Expected counts after each 1 s frame: 2 from the first batch, then 3 because the amount
        // caps the second batch at one, then still 3.
        var counts = Enumerable.Range(0, 3).Select(_ => { world.Update(1f); return Enemies(world).Length; }).ToArray();

        Assert.Equal(new[] { 2, 3, 3 }, counts);
        var enemies = Enemies(world);
        for (int i = 0; i < enemies.Length; i++)
        {
            var enemy = enemies[i];
            // Every spawn lies within range 4 of the spawner at the origin, with a small tolerance
            // for float error.
            Assert.True(math.distancesq(world.Get<LocalTransform>(enemy).Position, default) <= 4 * 4 + 1e-4f);
            Assert.Equal(near, world.Get<EntityTracking>(enemy).target);
            Assert.Equal(new float3(10, 0, 0), world.Get<EntityTracking>(enemy).targetPosition);
        }
    }

    [Fact]
    public void Spawner_WithNegativeAmount_IsEndless()
    {
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        var prefab = em.CreateEntity(new Prefab(), new Enemy(), new LocalTransform());
        // With amount -1 there is no cap, so four 1 s frames at 2 per batch give 8.
        em.CreateEntity(new EnemySpawner { Prefab = prefab, amount = -1, saturation = 2, timing = 1 }, Origin);

        for (int i = 0; i < 4; i++) world.Update(1f);

        Assert.Equal(8, Enemies(world).Length);
    }

    /// <summary>
    /// An enemy with speed 1 and climbSpeed 2 walking toward targetPosition; its target is a fresh
    /// empty entity, so only the position steers it.
    /// </summary>
    static Entity Walker(EntityManager em, float3 position, float3 target) => em.CreateEntity(
        new Enemy(), new Alive(),
        new LocalTransform { Position = position, Rotation = quaternion.identity, Scale = 1 },
        new CombatEntity { rotationSpeed = 1000, bodyRotation = quaternion.identity, stats = new EntityStats { speed = 1, climbSpeed = 2 } },
        new EntityTracking { target = em.CreateEntity(), targetPosition = target });

    /// <summary>
    /// An unrotated box given by center and half extents, whose direction is the box's own climb or
    /// up direction.
    /// </summary>
    static Box Flat(float3 position, float3 halfExtents, float3 direction) => new()
    {
        position = position, rotation = quaternion.identity, inverseRotation = quaternion.identity,
        halfExtents = halfExtents, direction = direction
    };

    [Fact]
    public void Enemy_WalksToTarget_FallsCappedAndLandsOnGround()
    {
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        em.CreateEntity(new GravitySettings { acceleration = 10, maxFallSpeed = 5, groundSnap = 0.1f });
        // The ground's top face is at y = -0.5 + 0.5 = 0, which is where the enemy is expected to
        // land.
        em.CreateEntity(new Ground(), Flat(new float3(0, -0.5f, 0), new float3(50, 0.5f, 50), new float3(0, 1, 0)));
        var enemy = Walker(em, new float3(0, 5, 0), new float3(100, 0, 0));
        // A body part whose Parent is the enemy rather than itself, so it is not the root.
        var part = em.CreateEntity(new EntityBody { Parent = enemy }, new LocalTransform());

        // After one second uncapped gravity would give -10.
        for (int i = 0; i < 20; i++) world.Update(0.05f);
        // Twenty 0.05 s frames make one second, and the fall speed stops at maxFallSpeed 5.
        Assert.Equal(-5f, world.Get<CombatEntity>(enemy).velocityY);

        for (int i = 0; i < 20; i++) world.Update(0.05f);
        var position = world.Get<LocalTransform>(enemy).Position;
        // Forty 0.05 s frames at speed 1 move the enemy almost exactly 2 units toward x=100.
        Assert.InRange(position.x, 1.99f, 2f);
        Assert.Equal(0f, position.y);
        Assert.Equal(0f, world.Get<CombatEntity>(enemy).velocityY);
        // An alignment of 1 means the body fully faces the target by now.
        Assert.Equal(1f, world.Get<CombatEntity>(enemy).alignment, 3);
        // A non-root part turns with the enemy, so its local rotation is none.
        Assert.Equal(1f, math.abs(world.Get<LocalTransform>(part).Rotation.value.w), 3);
    }

    [Fact]
    public void Enemy_InClimbBox_ClimbsAlongTheDirectionLatchedOnEntry()
    {
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        // A high fall cap, so a fall would show clearly if gravity applied while climbing.
        em.CreateEntity(new GravitySettings { acceleration = 10, maxFallSpeed = 50, groundSnap = 0.1f });
        var climb = em.CreateEntity(new Climb(), Flat(new float3(0, 0, 0), new float3(5, 5, 5), new float3(0, 0, 1)));
        var enemy = Walker(em, new float3(0, 2, 0), new float3(0, 2, 1000));

        world.Update(0.5f);
        // Turning the box's direction to +x mid-climb must not change the climb, because the
        // direction was latched on the first frame.
        em.SetComponentData(climb, Flat(new float3(0, 0, 0), new float3(5, 5, 5), new float3(1, 0, 0)));
        world.Update(0.5f);

        var entity = world.Get<CombatEntity>(enemy);
        Assert.True(entity.climbing);
        Assert.Equal(new float3(0, 0, 1), entity.climbDirection);
        // Two half-second steps at climbSpeed 2 along z plus 1 toward the target; no gravity while climbing.
        Assert.Equal(new float3(0, 2, 3), world.Get<LocalTransform>(enemy).Position);
    }

    [Fact]
    public void Enemy_InsideBaseTrigger_DamagesBaseAndIsDestroyed()
    {
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        var baseEntity = em.CreateEntity(new Base { health = 100 });
        // The base trigger box spans x from -5 to 5, so a bomber at x=4 is inside and one at x=6
        // is outside.
        em.CreateEntity(new BaseTargetPoint(), Flat(new float3(0, 0, 0), new float3(5, 5, 5), new float3(0, 1, 0)));
        Entity Bomber(float x) => em.CreateEntity(new Alive(), new CombatEntity(),
            new LocalTransform { Position = new float3(x, 0, 0) }, new EntityWeapon { damage = new WeaponDamage { explosive = 30 } });
        var inside = Bomber(4);
        var outside = Bomber(6);

        world.Update(0.1f);

        // Only the inside bomber hits: 100 - 30 explosive = 70, and it is destroyed while the
        // outside one remains.
        Assert.Equal(70, world.Get<Base>(baseEntity).health);
        Assert.False(em.Exists(inside));
        Assert.True(em.Exists(outside));
    }
}
