/*
 * These tests run a world from Scene.NewWorld for a few fixed-length frames, capture what the
 * engine prints through Scene.Output, and compare those lines with expected text in order. Each
 * test first creates the entities a system reads. Effect attaches a named VisualEffect where a
 * test needs one. The audio tests call Scene.Audio before building the world, and the sound test
 * also checks afterwards that the request entities are gone.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.VFX;
using Xunit;

public class EffectTests
{
    /// <summary>
    /// Creates a GameObject named name with a VisualEffect and adds it to e as a managed component
    /// object. The name reappears in printed lines as "VisualEffect &lt;name&gt;:", which is how
    /// the assertions tell effects apart.
    /// </summary>
    static VisualEffect Effect(EntityManager em, Entity e, string name)
    {
        var vfx = new GameObject(name).AddComponent<VisualEffect>();
        em.AddComponentObject(e, vfx);
        return vfx;
    }

    [Fact]
    public void WeaponEffects_FollowEachModeAndTheFireInterval()
    {
        Scene.Audio();
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        // A single weapon entity that is firing at 600 shots a minute; each WeaponVFX entity below
        // points to it through Parent.
        var weapon = em.CreateEntity(new EntityWeapon { fireRate = 600, attacking = true });
        // One effect entity for each mode, with its GameObject named after the mode, so one shot
        // produces one line per mode.
        foreach (var mode in new[] { WeaponVFXMode.Continuous, WeaponVFXMode.EventTrigger, WeaponVFXMode.Flame })
            Effect(em, em.CreateEntity(new WeaponVFX { mode = mode, fireSfxType = SfxType.GUNSHOT }, new Parent { Value = weapon }), mode.ToString());

        // 600 shots a minute: one every 0.1 s, so the second 0.06 s frame reaches the first.
        var attacking = Scene.Output(() => { world.Update(0.06f); world.Update(0.06f); });
        // With attacking off, the next frame is expected to print OnStop for Continuous and Flame
        // only; EventTrigger prints nothing when the weapon stops.
        em.SetComponentData(weapon, new EntityWeapon { fireRate = 600, attacking = false });
        var stopped = Scene.Output(() => world.Update(0.06f));

        // Continuous and Flame start at once, while the gunshot and EventTrigger's Firing come
        // only once 0.12 s of frames passes the 0.1 s interval; the shot is logged at the origin
        // with volume 1 and pitch 1.
        Assert.Equal(new[]
        {
            "VisualEffect Continuous: OnPlay FireRate=600",
            "VisualEffect Flame: Flame FireRate=600",
            "AudioSource: shot at (0.00, 0.00, 0.00) volume 1 pitch 1",
            "VisualEffect EventTrigger: Firing FireRate=600"
        }, attacking);
        Assert.Equal(new[] { "VisualEffect Continuous: OnStop FireRate=600", "VisualEffect Flame: OnStop FireRate=600" }, stopped);
    }

    [Fact]
    public void Explosions_PlayOnceEach()
    {
        using var world = Scene.NewWorld();
        // A GlobalExplosionVFX entity carrying a VisualEffect named Explosions receives every
        // explosion event.
        Effect(world.EntityManager, world.EntityManager.CreateEntity(new GlobalExplosionVFX()), "Explosions");
        var list = new NativeList<Explosion>(Allocator.Temp);
        list.Add(new Explosion { position = new float3(1, 2, 3), strength = 2, type = 1 });
        list.Add(new Explosion { position = new float3(4, 5, 6), strength = 3, type = 0 });
        // The list is handed to the system before any update; it holds two explosions with
        // different positions, strengths and types.
        world.GetExistingSystemManaged<ExplosionVFXSystem>().SetExplosions(list);

        // The second frame is expected to print nothing more, so a list handed over once plays
        // each explosion exactly once.
        var lines = Scene.Output(() => { world.Update(0.1f); world.Update(0.1f); });

        Assert.Equal(new[]
        {
            "VisualEffect Explosions: OnExplode Position=(1.00, 2.00, 3.00) Strength=2 Type=1",
            "VisualEffect Explosions: OnExplode Position=(4.00, 5.00, 6.00) Strength=3 Type=0"
        }, lines);
    }

    [Fact]
    public void Explosions_WarnWhenTheEffectIsMissing()
    {
        using var world = Scene.NewWorld();
        // No VisualEffect is attached here, so the system finds the singleton but no effect and is
        // expected to print one warning and nothing else.
        world.EntityManager.CreateEntity(new GlobalExplosionVFX());

        Assert.Equal(new[] { "Warning: Explosion VFX not found." }, Scene.Output(() => world.Update(0.1f)));
    }

    [Fact]
    public void SoundRequests_MergeByTypeAndNearness_PlayOnceAndAreGone()
    {
        Scene.Audio();
        using var world = Scene.NewWorld();
        var em = world.EntityManager;
        // This request and the next are gunshots 2 units apart, so they merge: the expected line
        // has their means, position (0+2)/2=1, volume (0.2+0.6)/2=0.4, pitch (1+2)/2=1.5.
        em.CreateEntity(new SoundRequest { type = SfxType.GUNSHOT, position = new float3(0, 0, 0), volume = 0.2f, pitch = 1f });
        em.CreateEntity(new SoundRequest { type = SfxType.GUNSHOT, position = new float3(2, 0, 0), volume = 0.6f, pitch = 2f });
        // At x=50 this gunshot is too far to merge and plays unchanged.
        em.CreateEntity(new SoundRequest { type = SfxType.GUNSHOT, position = new float3(50, 0, 0), volume = 1f, pitch = 1f });
        // Close to the merged shot at x=1 but of another type, so it stays a separate "boom".
        em.CreateEntity(new SoundRequest { type = SfxType.EXPLOSION, position = new float3(1, 0, 0), volume = 1f, pitch = 1f });

        var lines = Scene.Output(() => { world.Update(0.1f); world.Update(0.1f); });

        Assert.Equal(new[]
        {
            "AudioSource: shot at (1.00, 0.00, 0.00) volume 0.4 pitch 1.5",
            "AudioSource: shot at (50.00, 0.00, 0.00) volume 1 pitch 1",
            "AudioSource: boom at (1.00, 0.00, 0.00) volume 1 pitch 1"
        }, lines);
        // Every request entity is expected to be destroyed once played, so no sound repeats on the
        // second frame.
        Assert.True(em.CreateEntityQuery(typeof(SoundRequest)).IsEmptyIgnoreFilter);
    }
}
