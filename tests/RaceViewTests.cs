/*
 * Drives the race scene, opened from the menu, and the wheel scene through the host's commands; as
 * the second part of HostTests it shares the Start, Click, Shows and WaitFor helpers and the data
 * folder. OpenRace writes a race 4 replay and opens it from the menu, and PauseInTheRace then
 * starts it and pauses it mid-race. The tests read the top bar as text and reach the playback,
 * target and camera objects through their static instances. A few tests build objects by hand or
 * write a venue config file into the Config folder first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Host;
using TALVAVEX.CameraSystem;
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The race scene and the wheel scene, driven through the host's commands.
public partial class HostTests
{
    void OpenRace(string venue = "Warwick")
    {
        TestReplay.Write(dir, venue, 4, DateTime.Today);
        Start();
        Click("Replays Local", "Month", "Date", "Replay");
        // The bar is expected to show 21/03/2026 whatever date Write is given, while today's date
        // only decides where the file appears in the calendar.
        WaitFor(() => SceneManager.GetActiveScene().name == venue && Screen().Contains("[Start]") && Screen().Contains("21/03/2026 " + venue));
    }

    // Starts the replay and pauses it while the runners race, once the standings are in.
    void PauseInTheRace()
    {
        OpenRace();
        Click("Start");
        Commands.Wait(0.3f);
        // Play toggles, so this press pauses the running replay.
        Click("Play");
        Commands.Wait(0.6f);
    }

    // The top bar as shown: [Prev] | [Home] | venue | clock | distance to go | ...
    static string[] Bar()
    {
        // Splits the first screen line into fields; index 3 is the clock and index 4 the distance
        // to go.
        return Screen().Split('\n')[0].Split(" | ");
    }

    [Fact]
    public void PlaybackControlsPauseResumeSeekAndLeaveTheRace()
    {
        PauseInTheRace();
        var paused = Bar();
        Commands.Wait(0.6f);
        // While paused, the whole bar stays the same over 0.6 s.
        Assert.Equal(paused, Bar());
        Click("Play");
        Commands.Wait(0.6f);
        Assert.NotEqual(paused[3], Bar()[3]);

        Click("Play");
        Commands.Wait(0.6f);
        var before = Bar();
        // Sliding the timeline to 0.9 seeks, so the clock and the distance both move even while
        // paused.
        Assert.Null(Commands.Run("slide Timeline 0.9"));
        Commands.Wait(0.6f);
        Assert.NotEqual(before[3], Bar()[3]);
        Assert.NotEqual(before[4], Bar()[4]);

        Click("Prev");
        // Prev leaves the race for the menu, which comes back on that race's own row with its
        // Replay button.
        WaitFor(() => SceneManager.GetActiveScene().name == "Welcome2");
        Shows("Race 4 - Maiden Plate | [Replay] Replay");
        Click("Replay");
        WaitFor(() => Screen().Contains("[Start]"));
        Click("Home");
        WaitFor(() => Screen().Contains("[Replays Global] | [Replays Local]"));
        // Home lands on the main menu, not on the race list.
        Assert.DoesNotContain("[Replay]", Screen());
    }

    [Fact]
    public void CameraButtonsSwipesAndSilksSteerTheCameras()
    {
        PauseInTheRace();
        var pc = PlaybackController.INSTANCE;
        var per = pc.perCamera;
        Camera perCamera = per.GetComponent<Camera>(), isoCamera = pc.isoCamera.GetComponent<Camera>();
        Click("Side");
        Assert.Equal(MovingCamera.PositionMode.ParallelToPosition, per.Mode);
        Click("Top");
        Assert.Equal(MovingCamera.PositionMode.AbovePosition, per.Mode);
        Click("Back view");
        Assert.Equal(MovingCamera.PositionMode.FollowPosition, per.Mode);

        // The first press shows the orthographic view with every horse as a chip; the second press
        // returns to perspective with no chip left.
        Click("2D/3D");
        Assert.True(isoCamera.enabled);
        Assert.False(perCamera.enabled);
        Assert.All(pc.horses, h => Assert.True(h.chipMode));
        Click("2D/3D");
        Assert.True(perCamera.enabled);
        Assert.False(isoCamera.enabled);
        Assert.All(pc.horses, h => Assert.False(h.chipMode));

        float distance = per.DistanceFactor, size = isoCamera.orthographicSize;
        Click("Zoom +");
        // Zooming in shortens the perspective distance factor and shrinks the orthographic size
        // together.
        Assert.True(per.DistanceFactor < distance);
        Assert.True(isoCamera.orthographicSize < size);

        var target = TargetController.INSTANCE;
        Click("Target +");
        Assert.Equal(1, target.targetIndex);
        // Swipes step the target index: left goes back one, right goes forward one.
        Assert.Null(Commands.Run("swipe left"));
        Assert.Equal(0, target.targetIndex);
        Assert.Null(Commands.Run("swipe right"));
        Assert.Equal(1, target.targetIndex);

        // The second silk button makes one horse show its silk, and that horse becomes the
        // perspective camera's own target.
        Click("Silk(Clone) 2");
        var horse = Assert.Single(pc.horses, h => h.showSilk);
        Assert.Same(horse.transform, per.CustomTarget);

        PlaybackController.SetCameraMode(MovingCamera.PositionMode.AbovePosition);
        Assert.True(perCamera.enabled);
    }

    [Fact]
    public void CameraTargetWaitsForARunnerWithSamples()
    {
        var pc = new GameObject("Playback").AddComponent<PlaybackController>();
        // The controller and the horse are disabled so that their own updates do not run, and only
        // the target's calls below act on them.
        pc.enabled = false;
        PlaybackController.INSTANCE = pc;
        var horse = new GameObject("Horse").AddComponent<Horse>();
        horse.enabled = false;
        // An ACK horse with no position samples yet.
        horse.dataHorse = new HRHorse(new HorseInfo { state = "ACK" });
        pc.horses.Add(horse);
        var target = new GameObject("Target").AddComponent<TargetController>();
        Player.Step(0.02f);

        // Update is private, so it is invoked by reflection; with no samples to follow, neither
        // call moves the target off the origin or throws.
        typeof(TargetController).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
        target.HardUpdate();
        Assert.Equal(Vector3.zero, target.transform.position);
    }

    [Fact]
    public void StandingsPanelsChangeModeAndSlideOut()
    {
        PauseInTheRace();
        Click("Left Mode", "Right Mode");
        Commands.Wait(0.3f);
        // One press each sets the left panel to To Go and the right panel to Section, and neither
        // then shows a speed.
        Shows("[Left Mode] >To Go", "[Right Mode] >Section");
        Assert.DoesNotContain("km/h", Screen());
        Assert.DoesNotContain("Standings", Screen());

        // A tap near the left edge slides the panels out; after 1.5 s the standings title shows
        // and the mode buttons are gone.
        Assert.Null(Commands.Run("tap 20 360"));
        Commands.Wait(1.5f);
        Shows("Standings");
        Assert.DoesNotContain("[Left Mode]", Screen());
    }

    [Fact]
    public void VenueConfigPlacesThePlaybackController()
    {
        Directory.CreateDirectory(Path.Combine(dir, "Config"));
        // The config is looked up as Config/<venue>.xml under the data path and gives the
        // controller's position, scale and y rotation.
        File.WriteAllText(Path.Combine(dir, "Config", "Warwick.xml"),
            "<venue><position x=\"10\" y=\"0\" z=\"-5\"/><scale x=\"2\" y=\"1\" z=\"2\"/><rotation y=\"90\"/></venue>");
        OpenRace();
        var placed = PlaybackController.INSTANCE.transform;
        Assert.Equal(new Vector3(10, 0, -5), placed.position);
        Assert.Equal(new Vector3(2, 1, 2), placed.localScale);
        Assert.Equal(90, placed.eulerAngles.y, 3);

        string partial = Path.Combine(dir, "Config", "Partial.xml");
        File.WriteAllText(partial, "<venue><position x=\"10\" y=\"0\" z=\"-5\"/></venue>");
        var config = new VenueConfig(partial);
        // A file that holds only a position gives the defaults for all three values, the position
        // included.
        Assert.Equal(Vector3.zero, config.offset);
        Assert.Equal(Vector3.one, config.scale);
        Assert.Equal(0, config.rotation);

        // A device whose locale writes a decimal comma still reads the file's decimal points.
        File.WriteAllText(partial, "<venue><position x=\"1.5\" y=\"0\" z=\"-2.5\"/><scale x=\"1\" y=\"1\" z=\"1\"/><rotation y=\"22.5\"/></venue>");
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(new Vector3(1.5f, 0, -2.5f), new VenueConfig(partial).offset);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void RaceSceneKeepsTheQualityScriptsOnAndRaisesTheLevel()
    {
        OpenRace();
        var camera = GameObject.Find("Perspective Camera");
        // Two seconds let the adaptive scripts act before the level is read.
        Commands.Wait(2);
        Assert.True(QualitySettings.GetQualityLevel() > 0);
        Assert.True(camera.GetComponent<AdaptiveQuality>().enabled);
        Assert.True(camera.GetComponent<DynamicResolution>().enabled);
    }

    [Fact]
    public void DataBubbleStaysAboveItsHorseBesideHiddenBubbles()
    {
        PauseInTheRace();
        Click("Top", "Silk(Clone) 2");
        Commands.Wait(0.2f);
        var horse = Assert.Single(PlaybackController.INSTANCE.horses, h => h.showSilk);
        var bubbles = GameObject.Find("Dynamic Bubbles").GetComponent<TALVAVEX.IXTEZO.UI.DynamicBubbleManager>();
        var bubble = Assert.Single(bubbles.managedBubbles, b => b.gameObject.activeSelf);
        float x = PlaybackController.INSTANCE.perCamera.GetComponent<Camera>().WorldToViewportPoint(horse.transform.position).x;
        // The bubble's x on the canvas is the canvas width times the horse's viewport x, within
        // one unit.
        Assert.Equal(((RectTransform)bubbles.transform).rect.width * x, ((RectTransform)bubble.transform).anchoredPosition.x, 1.0);
    }

    [Fact]
    public void WheelSpinsWithTheArrowKeys()
    {
        Start(scene: "Wheel");
        var wheel = GameObject.Find("Wheel");
        var body = wheel.GetComponent<Rigidbody>();
        var material = wheel.GetComponent<MeshRenderer>().material;

        Assert.Null(Commands.Run("key UpArrow 1"));
        // After UpArrow the angular velocity on x is -19.6 and the motion amount 0.196, one
        // hundredth of its size with the sign turned.
        Assert.Equal(-19.6f, body.angularVelocity.x, 1);
        Assert.Equal(0.196f, material.GetFloat("_MotionAmount"), 3);
        Assert.Null(Commands.Run("key DownArrow 3"));
        Assert.True(body.angularVelocity.x > 25);
        // After DownArrow the spin is past 25 the other way, yet the motion amount rests at -0.25
        // instead of scaling with it.
        Assert.Equal(-0.25f, material.GetFloat("_MotionAmount"));
    }
}
