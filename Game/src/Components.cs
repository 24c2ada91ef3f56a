/*
 * Defines the ECS component data that the game's systems share and that the bakers and the example
 * scene fill in. Empty tag structs only mark entities so that queries can select them. The data
 * structs hold the base's health, oriented zone boxes, a combat entity's pose and aim, its tracked
 * target, weapons, gravity, enemy spawning and one-off sound requests. EntityStats, WeaponDamage
 * and Explosion are not IComponentData and travel nested in a component or in a list. The two
 * enums choose how a weapon effect plays and which clip a sound uses.
 */
using Unity.Entities;
using Unity.Mathematics;

// Tags
public struct BaseTargetPoint : IComponentData { }
public struct BaseDamageTrigger : IComponentData { }
public struct Climb : IComponentData { }
public struct Ground : IComponentData { }
public struct Alive : IComponentData { }
public struct Unit : IComponentData { }
public struct Enemy : IComponentData { }
public struct GlobalExplosionVFX : IComponentData { }

public struct Base : IComponentData
{
    public int health;
}

/// <summary>
/// Oriented box of a trigger, climb or ground zone, baked by TriggerBoxAuthoring.
/// </summary>
public struct Box : IComponentData
{
    public float3 position;
    public quaternion rotation;
    public quaternion inverseRotation;
    public float3 halfExtents;
    public float3 direction;
}

public struct EntityStats
{
    public float speed;
    public float climbSpeed;
}

public struct CombatEntity : IComponentData
{
    public float3 position;
    public quaternion rotation;
    public quaternion bodyRotation;
    public quaternion headRotation;
    public float rotationSpeed;
    public float alignment;     // 0..1, 1 = facing the target
    public bool climbing;
    public float3 climbDirection;
    public float velocityY;
    public EntityStats stats;
}

public struct EntityTracking : IComponentData
{
    public Entity target;
    public float3 targetPosition;
}

public struct WeaponDamage
{
    public int explosive;
}

public struct EntityWeapon : IComponentData
{
    /// <summary>
    /// At 60, the value the example scene's rifle uses, this is one shot a second.
    /// </summary>
    public float fireRate;      // shots per minute
    public bool attacking;
    public WeaponDamage damage;
}

public struct EntityHead : IComponentData
{
    public Entity Parent;
}

public struct EntityBody : IComponentData
{
    public Entity Parent;
}

public struct GravitySettings : IComponentData
{
    public float acceleration;
    public float maxFallSpeed;
    public float groundSnap;
    public float footOffset;
}

public struct EnemySpawner : IComponentData
{
    public Entity Prefab;
    public int amount;          // negative: endless
    public int spawned;
    public int saturation;      // enemies per batch
    /// <summary>
    /// At 1 with the example's 0.02 s frames, a batch comes every 50 frames.
    /// </summary>
    public float timing;        // seconds between batches
    public double lastSpawnTime;
    public float range;         // radius of the spawn disk
    public float maxRange;      // 0: no range check
}

public struct SoundRequest : IComponentData
{
    public SfxType type;
    public float3 position;
    public float volume;
    public float pitch;
}

public struct Explosion
{
    public float3 position;
    public float strength;
    public int type;
}

public struct WeaponVFX : IComponentData
{
    public WeaponVFXMode mode;
    public bool isPlaying;
    public float cooldown;
    public SfxType fireSfxType;
}

public enum WeaponVFXMode
{
    Continuous,
    EventTrigger,
    Flame
}

public enum SfxType
{
    /// <summary>
    /// AudioManager3D.Play returns at once for NONE, so it stands for no sound.
    /// </summary>
    NONE,
    GUNSHOT,
    EXPLOSION
}
