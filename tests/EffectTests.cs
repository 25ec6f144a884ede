/*
 * Drives four components that have no screen of their own through Player steps and checks what
 * they leave behind: a rail material's alpha while a runner stands inside the rail's polygon,
 * cached post-processing materials and their disposal, quality-driven toggling of scripts, and a
 * two-finger spread read as a pinch. Each test builds its own GameObjects on a player that the
 * constructor resets, so no state carries over from one test to the next.
 */
using System;
using System.Collections.Generic;
using Cymevik.Utility;
using TALVAVEX.Utility;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

// Scripts with no screen of their own: the rail fade, the post-processing materials, the quality
// script activator and the touch controller.
public class EffectTests
{
    public EffectTests()
    {
        // xUnit makes a new instance for each test, so this reset runs before every test.
        Player.Reset();
    }

    [Fact]
    public void RailFadesOutWhileARunnerIsInsideAndBackThreeSecondsAfter()
    {
        var rail = new GameObject("Rail").AddComponent<RailCollider>();
        rail.polyCollider = rail.gameObject.AddComponent<PolygonCollider2D>();
        // A 20 by 10 square centred on the origin; moving the runner's z from 3 to 6 is the only
        // change that ends the fade, so z is the coordinate tested against the -5..5 span.
        rail.polyCollider.points = new[] { new Vector2(-10, -5), new Vector2(10, -5), new Vector2(10, 5), new Vector2(-10, 5) };
        var material = new Material(Shader.Find("Standard")) { color = Color.white };
        rail.referenceMaterial = new List<Material> { material };
        var runner = new GameObject("Runner");
        runner.transform.position = new Vector3(0, 0, 3);
        Player.Step(0.02f);
        RailCollider.Add(runner);

        // StepUntil keeps stepping 0.02 s frames until the alpha reaches 0, and fails the test
        // once its 20 second wall-clock limit passes.
        ReplayTests.StepUntil(() => material.GetColor("_Color").a == 0);
        runner.transform.position = new Vector3(0, 0, 6);
        var left = DateTime.Now;
        ReplayTests.StepUntil(() => material.GetColor("_Color").a == 1);
        // The fade back must take at least 3 seconds of real time; the 8 second ceiling leaves
        // room for the time spent stepping.
        Assert.InRange((DateTime.Now - left).TotalSeconds, 3, 8);
    }

    [Fact]
    public void MaterialFactoryMakesOneMaterialAShaderAndDisposesThem()
    {
        var factory = new MaterialFactory();
        var bloom = factory.Get("Hidden/Post FX/Bloom");
        var blur = factory.Get("Hidden/Post FX/Motion Blur");

        // A second Get with the same shader name returns the cached material, not a new one; the
        // names keep only the part after the last slash.
        Assert.Same(bloom, factory.Get("Hidden/Post FX/Bloom"));
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Equal("PostFX - Motion Blur", blur.name);
        Assert.Equal(HideFlags.DontSave, bloom.hideFlags);
        Assert.Throws<ArgumentException>(() => factory.Get(""));

        factory.Dispose();
        // Unity destroys objects at the end of a frame, so one step is needed before the destroyed
        // materials compare equal to null.
        Player.Step(0.02f);
        Assert.True(bloom == null && blur == null);
    }

    [Fact]
    public void QualityActivatorTurnsItsScriptsOnFromItsBarrierUp()
    {
        var camera = new GameObject("Camera").AddComponent<Camera>();
        var resolution = camera.gameObject.AddComponent<DynamicResolution>();
        var activator = camera.gameObject.AddComponent<QualitySettingsScriptActivator>();
        activator.scripts = new MonoBehaviour[] { resolution };
        QualitySettings.SetQualityLevel(2);
        Player.Step(0.02f);
        Assert.True(resolution.enabled);
        QualitySettings.SetQualityLevel(0);
        Player.Step(0.02f);
        Assert.False(resolution.enabled);
        // With activate off, the scripts come back on even at level 0.
        activator.activate = false;
        Player.Step(0.02f);
        Assert.True(resolution.enabled);
    }

    [Fact]
    public void PinchReportsOpenOnceAfterTheFingersLift()
    {
        new GameObject("TouchController").AddComponent<TouchController>();
        Touch Finger(int id, float x, TouchPhase phase) => new Touch { fingerId = id, position = new Vector2(x, 360), phase = phase };
        // The fingers start 80 pixels apart and spread to 680 apart on the same row.
        Input.SetTouches(new[] { Finger(0, 600, TouchPhase.Began), Finger(1, 680, TouchPhase.Began) });
        Player.Step(0.02f);
        Input.SetTouches(new[] { Finger(0, 300, TouchPhase.Moved), Finger(1, 980, TouchPhase.Moved) });
        Player.Step(0.02f);
        Input.SetTouches(null);
        Player.Step(0.02f);
        Assert.True(TouchController.open);
        Player.Step(0.02f);
        // The flag lasts one frame: the next step clears open, and the spread is never reported as
        // a swipe.
        Assert.False(TouchController.open || TouchController.swipe);
    }
}
