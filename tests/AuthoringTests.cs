using System;
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class AuthoringTests
{
    /// <summary>
    /// Builds a bare Transform at a given pose, used as refA or refB of a TriggerBoxAuthoring.
    /// </summary>
    static Transform At(Vector3 position, Quaternion rotation)
    {
        var t = new GameObject("Ref").transform;
        t.position = position;
        t.rotation = rotation;
        return t;
    }

    [Fact]
    public void Baking_AddsEachAuthoringsComponents()
    {
        using var world = new World("Bake");
        var box = new GameObject("Box").AddComponent<TriggerBoxAuthoring>();
        box.refA = At(new Vector3(0, 0, 0), Quaternion.identity);
        box.refB = At(new Vector3(2, 4, 0), Quaternion.identity);
        box.gameObject.AddComponent<ClimbAuthoring>();
        // SceneLoader sets markAsClimb to false before the component wakes, so this object is
        // expected to bake without Climb.
        var plain = SceneLoader.Load<ClimbAuthoring>("NotClimbable", ("markAsClimb", false));
        plain.gameObject.AddComponent<BaseDamageTriggerAuthoring>();
        var gravity = new GameObject("Gravity").AddComponent<GravitySettingsAuthoring>();
        // Has neither refA nor refB assigned, and is expected below to bake no Box.
        var unassigned = new GameObject("Unassigned").AddComponent<TriggerBoxAuthoring>();

        // The returned entities follow the order of the GameObjects passed, so e[0] is the box and
        // e[3] the unassigned one.
        var e = BakingUtility.BakeGameObjects(world, box.gameObject, plain.gameObject, gravity.gameObject, unassigned.gameObject);

        var baked = world.Get<Box>(e[0]);
        // The expected position (1, 2, 0) is the midpoint of refA (0, 0, 0) and refB (2, 4, 0);
        // the x and y half extents of 1 and 2 are half their difference.
        Assert.Equal(new float3(1, 2, 0), baked.position);
        Assert.Equal(new float3(1, 2, 1), baked.halfExtents);
        Assert.Equal(new float3(0, 1, 0), baked.direction);
        Assert.True(world.EntityManager.HasComponent<Climb>(e[0]));
        Assert.False(world.EntityManager.HasComponent<LocalTransform>(e[0]));
        Assert.False(world.EntityManager.HasComponent<Climb>(e[1]));
        Assert.True(world.EntityManager.HasComponent<BaseDamageTrigger>(e[1]));
        var g = world.Get<GravitySettings>(e[2]);
        // A GravitySettingsAuthoring with no fields set is expected to give these values.
        Assert.Equal((9.81f, 60f, 0.01f, 0f), (g.acceleration, g.maxFallSpeed, g.groundSnap, g.footOffset));
        Assert.False(world.EntityManager.HasComponent<Box>(e[3]));
    }

    [Fact]
    public void TriggerBoxGizmo_IsACyanWireCubeInRefAsFrame()
    {
        var box = new GameObject("Box").AddComponent<TriggerBoxAuthoring>();
        // refA is turned 90 degrees about y, so the box's local frame is rotated and shifted by
        // (1, 0, 0).
        box.refA = At(new Vector3(1, 0, 0), Quaternion.AngleAxis(90, new Vector3(0, 1, 0)));
        box.refB = At(new Vector3(1, 4, -2), Quaternion.identity);

        var lines = Scene.Output(() => typeof(TriggerBoxAuthoring).GetMethod("OnDrawGizmos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(box, null));

        // The local center (1, 2, 0) turned 90 degrees about y becomes (0, 2, -1); adding refA's
        // position (1, 0, 0) gives the expected world center (1, 2, -1).
        Assert.Equal(new[] { "Gizmos.DrawWireCube: center (1.00, 2.00, 0.00) size (2.00, 4.00, 0.00) color RGBA(0.000, 1.000, 1.000, 1.000), world center (1.00, 2.00, -1.00)" }, lines);
        // Gizmos.matrix maps (3, 0, 0) to itself, so it is expected to be back to identity after
        // drawing.
        Assert.Equal(new Vector3(3, 0, 0).ToString(), Gizmos.matrix.MultiplyPoint(new Vector3(3, 0, 0)).ToString());
    }

    [Fact]
    public void AudioPanel_ShowsSavedVolumes_AppliesSliders_SavesOnClose()
    {
        string[] names = { "Master", "SFX", "UI", "Background", "Music" };
        // Saves 0.1 to 0.5 under keys such as "MasterVolume" before anything reads them.
        for (int i = 0; i < names.Length; i++) PlayerPrefs.SetFloat(names[i] + "Volume", 0.1f * (i + 1));
        var manager = new GameObject("Audio").AddComponent<AudioManager>();
        var main = new GameObject("Main").AddComponent<UIDocument>();
        // Reads Resources/MainUI.uxml beside the program; the panel is expected to add its view
        // into this tree's "Container".
        main.visualTreeAsset = Resources.Load<VisualTreeAsset>("MainUI");
        var audio = new GameObject("AudioSettings").AddComponent<UIDocument>();
        audio.visualTreeAsset = Resources.Load<VisualTreeAsset>("AudioSettings");
        var container = main.rootVisualElement.Q<VisualElement>("Container");

        // The two documents are set as serialized fields before the panel wakes, as a scene load
        // would set them.
        var panel = SceneLoader.Load<UIAudioControl>("Panel", ("parentDocument", main), ("audioDocument", audio));

        Assert.Equal(1, container.childCount);
        // The comparer allows 1e-6 because products such as 0.1f * 3 need not equal 0.3f exactly.
        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f }, names.Select(n => audio.rootVisualElement.Q<Slider>(n).value).ToArray(), (a, b) => Math.Abs(a - b) < 1e-6f);
        audio.rootVisualElement.Q<Slider>("Master").value = 0.8f;
        // Moving the slider changes the live volume only; the saved value stays 0.1 until the
        // panel closes.
        Assert.Equal(0.1f, manager.GetSavedMasterVolume());
        Assert.Equal(0.8f, manager.MasterVolume);

        // Disabling the panel is expected to save the volumes and remove its view from the
        // container.
        panel.enabled = false;

        Assert.Equal(0.8f, manager.GetSavedMasterVolume());
        Assert.Equal(0, container.childCount);
    }
}
