// Does the engine's part, and no more: bakes a small scene, loads the scene data no authoring bakes,
// creates the world with every system of the game, runs frames and opens the audio panel once.
// The stand-in's output devices print what the game does.
using System;
using System.Reflection;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.VFX;

// At 0.02 s a frame, the 280 frames cover 5.6 s of game time, and frame 60 ends at 1.2 s, because
// World.Update adds the step before it runs the systems.
const float FrameTime = 0.02f;
var world = new World("Example");
var em = world.EntityManager;

// --- Baked scene: the base's target point with its trigger box, the base collider, a climb box, the
// ground and the gravity settings.
var targetPoint = Box("Base Target Point", new Vector3(-3, 0, -3), new Vector3(3, 4, 3), Quaternion.identity);
var baseCollider = new GameObject("Base Collider").AddComponent<BaseDamageTriggerAuthoring>();
// Only refA carries a rotation (30° about Z); Box leaves refB unrotated.
var climb = Box("Climb Box", new Vector3(8, 0, -2), new Vector3(12, 4, 2), Quaternion.AngleAxis(30, new Vector3(0, 0, 1)));
climb.gameObject.AddComponent<ClimbAuthoring>();
var ground = Box("Ground", new Vector3(-50, -1, -50), new Vector3(50, 0, 50), Quaternion.identity);
var gravity = new GameObject("Gravity").AddComponent<GravitySettingsAuthoring>();
// BakeGameObjects returns one entity per GameObject in argument order, so baked[0] is the target
// point and baked[3] the ground; the indexing below depends on that order.
var baked = BakingUtility.BakeGameObjects(world, targetPoint.gameObject, baseCollider.gameObject, climb.gameObject, ground.gameObject, gravity.gameObject);

// --- Scene data that no authoring bakes.
em.AddComponent<BaseTargetPoint>(baked[0]);
// Gives the target point, tagged on the line above, a pose at the world origin by hand.
em.AddComponentData(baked[0], new LocalToWorld { Position = new float3(0, 0, 0), Rotation = quaternion.identity });
em.AddComponent<Ground>(baked[3]);

var baseEntity = em.CreateEntity(new Base { health = 100 });
// The Prefab tag keeps this template out of every query and is left off each copy Instantiate
// makes, so only spawned copies count as enemies.
var enemyPrefab = em.CreateEntity(new Prefab(), new Enemy(), new Alive(), new LocalTransform(), new EntityTracking(),
    new CombatEntity { rotation = quaternion.identity, bodyRotation = quaternion.identity, headRotation = quaternion.identity, rotationSpeed = 5, stats = new EntityStats { speed = 4, climbSpeed = 2 } },
    new EntityWeapon { damage = new WeaponDamage { explosive = 10 } });
// Going by the field meanings: four enemies in batches of two, a second apart, within 2 units of
// (20, 0, 0), with a 50-unit range check.
em.CreateEntity(new EnemySpawner { Prefab = enemyPrefab, amount = 4, saturation = 2, timing = 1, range = 2, maxRange = 50 },
    new LocalToWorld { Position = new float3(20, 0, 0), Rotation = quaternion.identity });

// The unit carries no EntityWeapon itself; its weapon is a child entity whose Parent points here.
var unit = em.CreateEntity(new Unit(), new Alive(), new LocalTransform { Position = new float3(0, 0, -8), Rotation = quaternion.identity, Scale = 1 },
    new CombatEntity { rotation = quaternion.identity, bodyRotation = quaternion.identity, headRotation = quaternion.identity, rotationSpeed = 5 },
    new EntityTracking());
// The unit is its own body, while the head below is a separate entity pointing back to it.
em.AddComponentData(unit, new EntityBody { Parent = unit });
em.CreateEntity(new EntityHead { Parent = unit }, new LocalTransform { Rotation = quaternion.identity });
var weapon = em.CreateEntity(new EntityWeapon { fireRate = 60, attacking = true }, new Parent { Value = unit });
// The chain of parents runs from muzzle to weapon to unit.
var muzzle = em.CreateEntity(new WeaponVFX { mode = WeaponVFXMode.Continuous, fireSfxType = SfxType.GUNSHOT }, new Parent { Value = weapon });
var rifle = new GameObject("Rifle VFX").AddComponent<VisualEffect>();
// One unit above the unit's position at (0, 0, -8).
rifle.transform.position = new Vector3(0, 1, -8);
// Attached as a managed component object rather than as component data.
em.AddComponentObject(muzzle, rifle);
// A single entity pairs the GlobalExplosionVFX tag with the effect that plays explosions.
em.AddComponentObject(em.CreateEntity(new GlobalExplosionVFX()), new GameObject("Explosions").AddComponent<VisualEffect>());

// --- Audio, with blank placeholder clips.
new GameObject("Audio").AddComponent<AudioManager>();
// AudioManager3D builds its clip table only once, in Awake, so the clips field must hold this
// array by then. The placeholder clips last 4410 / 44100 = 0.1 s and 22050 / 44100 = 0.5 s.
SceneLoader.Load<AudioManager3D>("Audio 3D", ("clips", new[]
{
    new AudioManager3D.SfxClip { type = SfxType.GUNSHOT, clip = AudioClip.Create("gunshot", 4410, 1, 44100, false) },
    new AudioManager3D.SfxClip { type = SfxType.EXPLOSION, clip = AudioClip.Create("explosion", 22050, 1, 44100, false) }
}));

// --- Frames.
world.CreateSystems(typeof(EnemySpawnSystem).Assembly);
for (int frame = 1; frame <= 280; frame++)
{
    // The update runs before the frame-60 block, so whatever that block creates is first seen by
    // frame 61's update.
    world.Update(FrameTime);
    // By 1.2 s the spawner must have made at least one enemy; with none, indexing the empty entity
    // array throws.
    if (frame == 60)
    {
        // The unit is pointed at the first enemy, and two explosions and two sounds go off by the base.
        var first = em.CreateEntityQuery(typeof(Enemy)).ToEntityArray(Allocator.Temp)[0];
        // targetPosition is a snapshot of where the enemy stands at this moment and does not
        // follow it.
        em.SetComponentData(unit, new EntityTracking { target = first, targetPosition = em.GetComponentData<LocalTransform>(first).Position });
        var explosions = new NativeList<Explosion>(Allocator.Temp);
        explosions.Add(new Explosion { position = new float3(2, 0, 1), strength = 1, type = 0 });
        explosions.Add(new Explosion { position = new float3(-1, 0, 2), strength = 2, type = 1 });
        world.GetExistingSystemManaged<ExplosionVFXSystem>().SetExplosions(explosions);
        em.CreateEntity(new SoundRequest { type = SfxType.EXPLOSION, position = new float3(2, 0, 1), volume = 1, pitch = 1 });
        em.CreateEntity(new SoundRequest { type = SfxType.EXPLOSION, position = new float3(-1, 0, 2), volume = 0.5f, pitch = 1 });
    }
}

// --- The audio panel, opened and closed once with the master slider moved.
var mainDocument = new GameObject("Main UI").AddComponent<UIDocument>();
mainDocument.visualTreeAsset = Resources.Load<VisualTreeAsset>("MainUI");
var audioDocument = new GameObject("Audio Settings").AddComponent<UIDocument>();
audioDocument.visualTreeAsset = Resources.Load<VisualTreeAsset>("AudioSettings");
var panel = SceneLoader.Load<UIAudioControl>("Audio Panel", ("parentDocument", mainDocument), ("audioDocument", audioDocument));
// Q finds the slider by element name, so the AudioSettings tree must contain one called Master.
audioDocument.rootVisualElement.Q<Slider>("Master").value = 0.5f;
panel.enabled = false;

// --- The scene view draws the base's trigger box.
typeof(TriggerBoxAuthoring).GetMethod("OnDrawGizmos", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(targetPoint, null);

var enemies = em.CreateEntityQuery(typeof(Enemy)).ToEntityArray(Allocator.Temp);
// GetSingletonEntity throws unless exactly one spawner exists. spawned is the spawner's own count,
// while the query counts only the enemy entities that still exist, the prefab excluded.
Console.WriteLine($"Enemies spawned: {em.GetComponentData<EnemySpawner>(em.CreateEntityQuery(typeof(EnemySpawner)).GetSingletonEntity()).spawned}, left: {enemies.Length}");
for (int i = 0; i < enemies.Length; i++)
    Console.WriteLine($"  enemy at {(Vector3)em.GetComponentData<LocalTransform>(enemies[i]).Position}, climbing: {em.GetComponentData<CombatEntity>(enemies[i]).climbing}");
Console.WriteLine($"Base health: {em.GetComponentData<Base>(baseEntity).health}");
Console.WriteLine($"Unit alignment: {em.GetComponentData<CombatEntity>(unit).alignment:0.00}");
// GetSavedMasterVolume reads PlayerPrefs, which change only in SaveAudioSettings. So this shows
// 0.5 only if a save happened after the slider moved; otherwise it shows the earlier saved value
// or 1.
Console.WriteLine($"Saved master volume: {AudioManager.Instance.GetSavedMasterVolume()}");
world.Dispose();

// Builds a trigger box from two corner Transforms, A and B, where only A takes a rotation.
TriggerBoxAuthoring Box(string name, Vector3 a, Vector3 b, Quaternion rotationA)
{
    var box = new GameObject(name).AddComponent<TriggerBoxAuthoring>();
    box.refA = new GameObject(name + " A").transform;
    box.refA.position = a;
    box.refA.rotation = rotationA;
    box.refB = new GameObject(name + " B").transform;
    box.refB.position = b;
    return box;
}
