/*
 * Builds, in code, a venue's race scene, the objects that playback loads by resource path, and the
 * Wheel scene. Build lays out the canvas panels, the side tables, the silks and the bubbles, then
 * the cameras, the rail and the playback controller. Last comes the UIController, whose fields
 * point at everything made before it. Small helpers build the repeated parts: starter and standing
 * rows, data bubbles, two-caption buttons, camera objects and plain child parts. Prefabs registers
 * the horse, segment and start objects under Prefabs/ paths, and Wheel sets up a single wheel
 * object.
 */
using System.Collections.Generic;
using TALVAVEX.CameraSystem;
using TALVAVEX.IXTEZO.UI;
using TALVAVEX.Playback;
using TALVAVEX.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // A venue scene (the same for every venue ConnectionManager loads), the prefabs it loads from
    // Resources, and the Wheel scene.
    static class RaceScene
    {
        public static void Build()
        {
            // The panels first, then the world, then UIController: its Start reads the state
            // that PlaybackController's Start sets, and scripts start in creation order.
            var canvas = Ui.Rect(null, "Canvas", 0, 0, 1280, 720);
            // Bar at y 330 takes the navigation and view buttons; Info just below it, at 290,
            // takes the track and race texts.
            var bar = Ui.Rect(canvas, "Bar", 0, 330, 1280, 60);
            var info = Ui.Rect(canvas, "Info", 0, 290, 1280, 30);
            // A full-canvas image whose rect is later handed to the UIController as its
            // background.
            var background = Ui.Add<Image>(canvas, "Background", 0, 0, 1280, 720);
            var starters = Starters(canvas);
            // Uses the same finish table builder as the menu's replay browser.
            var finish = Menu.Finish(canvas);
            // The left and right areas mirror each other at x -500 and 500, each with a table
            // head, a notification text and a scrolling list.
            var left = Ui.Add<LeftArea>(canvas, "Left", -500, 0, 260, 385);
            var right = Ui.Add<RightArea>(canvas, "Right", 500, 0, 260, 385);
            left.tablehead = Ui.Rect(left.transform, "Table Head", 0, 175, 260);
            // The caption label is also the mode switch: a click calls left.ModeClick, and the
            // right area's label calls right.ModeClick.
            left.displayCaption = Ui.Label(left.tablehead, "Left Mode", 0, 0, ">Speed", left, "ModeClick");
            left.notification = Ui.Text(left.transform, "Notification", 100, 0, "Standings");
            left.scrollRect = Ui.Scroll(left.transform, "Scroll View", 0, -20, 260, 335);
            left.content = left.scrollRect.content;
            // Each area's standing-row template is built inside its own scroll content.
            left.prefab = Standing(left.content);
            right.tablehead = Ui.Rect(right.transform, "Table Head", 0, 175, 260);
            right.displayCaption = Ui.Label(right.tablehead, "Right Mode", -60, 0, ">Intermediate", right, "ModeClick");
            // Only the right area has a Section text, beside its mode label in the table head.
            right.displaySection = Ui.Text(right.tablehead, "Section", 60, 0);
            right.notification = Ui.Text(right.transform, "Notification", -100, 0, "Splits");
            right.scrollRect = Ui.Scroll(right.transform, "Scroll View", 0, -20, 260, 335);
            right.content = right.scrollRect.content;
            right.prefab = Standing(right.content);

            var silks = Ui.Add<SilkList>(canvas, "Silks", -300, -250, 800, 40);
            // EnabledSilks starts as an empty list rather than null.
            silks.EnabledSilks = new List<Silk>();
            var silk = Ui.Add<Silk>(silks.transform, "Silk", 0, 0, 40, 40);
            // A click on a silk calls SilkClick on that same silk.
            silk.gameObject.AddComponent<Button>().onClick.AddPersistentListener(silk, "SilkClick");
            silk.silk = silk.gameObject.AddComponent<RawImage>();
            silk.baseColor = Color.white;
            silk.highlight = Ui.Add<RawImage>(silk.transform, "Highlight", 0, 0, 40, 40);
            silk.highlight2 = Ui.Add<RawImage>(silk.transform, "Highlight 2", 0, 0, 40, 40);
            // A small rank badge with its own text, offset up and right on the silk.
            silk.rankBackground = Ui.Add<RawImage>(silk.transform, "Rank", 12, 12, 15, 15);
            silk.rankText = Ui.Text(silk.rankBackground.transform, "Text", 0, 0);
            silks.prefab = silk;

            var bubbles = Ui.Add<BubbleManager>(canvas, "Bubbles", 0, 100, 1000, 300);
            // The bubble manager uses its own rect as the container, and its bubble template is a
            // child of that rect.
            bubbles.container = (RectTransform)bubbles.transform;
            bubbles.prefab = Bubble(bubbles.transform);
            var dynamic = Ui.Add<DynamicBubbleManager>(canvas, "Dynamic Bubbles", 0, 150, 1000, 200);
            // Four managed bubbles are built up front. Each gets an arrow that points back to its
            // bubble through m_ui, plus a Downward rect of the same size.
            for (int i = 0; i < 4; i++)
            {
                var b = Bubble(dynamic.transform);
                b.arrow = Ui.Add<UIArrow>(dynamic.transform, "Arrow", 0, 0, 3, 50);
                b.arrow.m_ui = b;
                b.arrow.downward = Ui.Rect(b.arrow.transform, "Downward", 0, 0, 3, 50);
                dynamic.managedBubbles.Add(b);
                // The arrows start hidden; the bubbles are already hidden by Bubble.
                Ui.Hide(b.arrow);
            }

            var startBar = Ui.Rect(canvas, "Start Bar", 0, -300, 1280, 60);
            // The start bar and the low bar share one place; the low bar is hidden at the end, so
            // the Start button shows first.
            var lowBar = Ui.Rect(canvas, "Low Bar", 0, -300, 1280, 60);

            // Both cameras follow this target's transform.
            var target = new GameObject("Target").AddComponent<TargetController>();
            var iso = Rig("Iso Camera", target.transform);
            iso.GetComponent<Camera>().orthographic = true;
            // The orthographic camera starts disabled, so the perspective camera is the one active
            // at load.
            iso.GetComponent<Camera>().enabled = false;
            var per = Rig("Perspective Camera", target.transform);
            var resolution = per.gameObject.AddComponent<DynamicResolution>();
            var quality = per.gameObject.AddComponent<AdaptiveQuality>();
            // AdaptiveQuality drives the DynamicResolution on the same camera, and the activator
            // is given both scripts.
            quality.dynamicResolutionTarget = resolution;
            new GameObject("__Debug_Information").AddComponent<GUIText>();
            var activator = per.gameObject.AddComponent<QualitySettingsScriptActivator>();
            activator.scripts = new MonoBehaviour[] { resolution, quality };
            // From level 0 up, so the quality scripts run at every level.
            activator.actionBarrier = 0;

            var rail = new GameObject("Rail").AddComponent<RailCollider>();
            rail.polyCollider = rail.gameObject.AddComponent<PolygonCollider2D>();
            // The rail's collider is a 200 by 100 rectangle with corners at plus or minus 100 and
            // 50.
            rail.polyCollider.points = new[] { new Vector2(-100, -50), new Vector2(100, -50), new Vector2(100, 50), new Vector2(-100, 50) };
            var railing = Part<MeshRenderer>(rail.transform, "Railing");
            rail.railing = railing.gameObject;
            // The railing renderer's shared material is the single entry in the reference list.
            rail.referenceMaterial = new List<Material> { railing.sharedMaterial };

            var pc = new GameObject("PlaybackController").AddComponent<PlaybackController>();
            pc.isoCamera = iso;
            // PlaybackController gets both cameras, which were made before it.
            pc.perCamera = per;

            // The UIController's fields receive each panel and control built above.
            var ui = Ui.Add<UIController>(canvas, "UIController", 0, 0);
            ui.background = (RectTransform)background.transform;
            ui.starterList = starters;
            ui.finishList = finish;
            ui.leftArea = left;
            ui.rightArea = right;
            ui.silkList = silks;
            ui.bubbleManager = bubbles;
            ui.dynamicBubbleManager = dynamic;
            ui.startBar = startBar;
            ui.lowBar = lowBar;

            // Data, Side, Top and Back view are two-caption buttons at x 200, 360, 440 and 520;
            // the plain 2D/3D button sits between them at 280.
            ui.dataButton = Rotating(bar, "Data", 200, ui, "DataClick");
            Ui.Button(bar, "2D/3D", 280, 0, ui, "PerspectiveClick");
            ui.sideButton = Rotating(bar, "Side", 360, ui, "SideViewClick");
            ui.topButton = Rotating(bar, "Top", 440, ui, "TopViewClick");
            ui.followButton = Rotating(bar, "Back view", 520, ui, "BackViewClick");
            Ui.Button(bar, "Prev", -600, 0, ui, "PrevButtonClick");
            Ui.Button(bar, "Home", -520, 0, ui, "HomeButtonClick");
            ui.venue = Ui.Text(bar, "Venue", -330, 0, "", 250);
            ui.clock = Ui.Text(bar, "Clock", -100, 0);
            ui.distance = Ui.Text(bar, "Distance", 0, 0);
            ui.trackinfo = Ui.Text(info, "Track", -250, 0, "", 400);
            ui.raceinfo = Ui.Text(info, "Race", 250, 0, "", 400);

            Ui.Button(startBar, "Start", 0, 0, ui, "StartReplayClick");
            // The play button's first face reads "Pause" and the second "Play".
            ui.playButton = Rotating(lowBar, "Play", -560, ui, "PlayerButtonClick", "Pause", "Play");
            Ui.Button(lowBar, "FFW", -480, 0, ui, "FFWButtonClick");
            ui.scrollBar = Ui.Slider(lowBar, "Timeline", 100, 0, ui, "ScrollValueChange");
            // The Timeline component sits on the slider's own object and uses the slider's rect as
            // its container, with a 2 by 20 start marker inside.
            ui.timeline = ui.scrollBar.gameObject.AddComponent<Timeline>();
            ui.timeline.Container = (RectTransform)ui.scrollBar.transform;
            ui.timeline.START = Ui.Add<Image>(ui.timeline.Container, "Start", 0, 0, 2, 20);

            ui.camSlider = Ui.Slider(canvas, "Zoom", 450, -200, ui, "ChangeZoomValue", 0.5f);
            ui.targetSlider = Ui.Slider(canvas, "Target", 450, -230, ui, "ChangeTargetValue");
            // The step buttons pass fixed amounts to their handlers: plus or minus 0.1 for zoom,
            // plus or minus 1 for target.
            Ui.Button(canvas, "Zoom -", 250, -200, ui, "ChangeZoomStep", -0.1f);
            Ui.Button(canvas, "Zoom +", 330, -200, ui, "ChangeZoomStep", 0.1f);
            Ui.Button(canvas, "Target -", 250, -230, ui, "ChangeTargetStep", -1);
            Ui.Button(canvas, "Target +", 330, -230, ui, "ChangeTargetStep", 1);

            // The notifications, the silk template, the low bar and the timeline start hidden.
            Ui.Hide(left.notification, right.notification, silk, lowBar, ui.scrollBar);
        }

        static StarterList Starters(Transform canvas)
        {
            var s = Ui.Add<StarterList>(canvas, "Starters", 0, 0, 800, 440);
            s.title = Ui.Text(s.transform, "Title", 0, 200, "", 600);
            s.scrollRect = Ui.Scroll(s.transform, "Scroll View", 0, -20, 800, 385);
            s.content = s.scrollRect.content;
            // The starter-row template: a number image, then the horse, barrier, jockey and
            // trainer texts from left to right.
            var row = Ui.Add<HorseContainer>(s.content, "Starter", 0, 0, 800, 25);
            row.number = Ui.Add<RawImage>(row.transform, "Number", -380, 0, 20, 20);
            row.horse = Ui.Text(row.transform, "Horse", -250, 0, "", 200);
            row.barrier = Ui.Text(row.transform, "Barrier", -120, 0, "", 40);
            row.jockey = Ui.Text(row.transform, "Jockey", 0, 0, "", 150);
            row.trainer = Ui.Text(row.transform, "Trainer", 180, 0, "", 150);
            s.prefab = row;
            Ui.Hide(row);
            return s;
        }

        static StandingContainer Standing(Transform content)
        {
            // The standing-row template: a number image, then the position, name and value texts;
            // it is hidden once built.
            var s = Ui.Add<StandingContainer>(content, "Standing", 0, 0, 260, 25);
            s.number = Ui.Add<RawImage>(s.transform, "Number", -120, 0, 20, 20);
            s.position = Ui.Text(s.transform, "Position", -95, 0, "", 30);
            s.name = Ui.Text(s.transform, "Name", -20, 0, "", 120);
            s.value = Ui.Text(s.transform, "Value", 85, 0, "", 80);
            Ui.Hide(s);
            return s;
        }

        static DataBubble Bubble(Transform parent)
        {
            // A 100 by 100 bubble with a caption at the top, then three rows at y 12, -10 and -32;
            // left cells at x -25, right cells at 25.
            var b = Ui.Add<DataBubble>(parent, "Bubble", 0, 0, 100, 100);
            b.background = b.gameObject.AddComponent<Image>();
            b.caption = Ui.Text(b.transform, "Caption", 0, 35);
            b.speedValue = Ui.Text(b.transform, "Speed", -25, 12, "", 50);
            b.behindValue = Ui.Text(b.transform, "Behind", 25, 12, "", 50);
            b.lastCaption = Ui.Text(b.transform, "Last Caption", -25, -10, "", 50);
            b.lastValue = Ui.Text(b.transform, "Last", 25, -10, "", 50);
            b.last2Caption = Ui.Text(b.transform, "Last 2 Caption", -25, -32, "", 50);
            b.last2Value = Ui.Text(b.transform, "Last 2", 25, -32, "", 50);
            Ui.Hide(b);
            return b;
        }

        // A two-faced button: its own turn first, then the UIController handler (which may block
        // further turns).
        static RotatingButton Rotating(Transform bar, string name, float x, UIController ui, string method, string a = null, string b = null)
        {
            var button = Ui.Button(bar, name, x, 0);
            button.gameObject.AddComponent<RawImage>();
            var r = button.gameObject.AddComponent<RotatingButton>();
            r.Button = button;
            // Without captions, both faces show the button's name.
            r.CaptionA = a ?? name;
            r.CaptionB = b ?? name;
            // The label starts with the first caption.
            Ui.Text(button.transform, "Text", 0, 0, r.CaptionA);
            button.onClick.AddPersistentListener(r, "Rotate");
            button.onClick.AddPersistentListener(ui, method);
            return r;
        }

        static MovingCamera Rig(string name, Transform target)
        {
            var go = new GameObject(name);
            go.AddComponent<Camera>();
            // Each camera object carries a Camera and a MovingCamera aimed at the shared target.
            var m = go.AddComponent<MovingCamera>();
            m.Target = target;
            return m;
        }

        static T Part<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps its local placement under the parent
            // instead of its world position.
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        // The prefabs PlaybackController instantiates; registered as assets, so never updated.
        public static void Prefabs()
        {
            // The horse object with its trail, blob, chip and sign parts, registered under
            // "Prefabs/MSHorse9".
            var horse = new GameObject("MSHorse9").AddComponent<Horse>();
            var t = horse.transform;
            horse.trail = Part<TrailRenderer>(t, "Trail");
            horse.blob = Part<MeshRenderer>(t, "Blob").gameObject;
            horse.Chip = Part<MeshRenderer>(t, "Chip").gameObject;
            horse.sign = Part<MeshRenderer>(t, "Sign");
            // A plain object with no component of its own; the skin, rug, jockey and silk parts
            // hang from it.
            horse.horseMesh = new GameObject("Mesh");
            horse.horseMesh.transform.SetParent(t, false);
            var mesh = horse.horseMesh.transform;
            horse.skin = Part<SkinnedMeshRenderer>(mesh, "Skin");
            horse.horseAnimator = horse.skin.gameObject.AddComponent<Animator>();
            horse.horseRug = Part<SkinnedMeshRenderer>(mesh, "Rug");
            // The rug gets two separate materials, each using the Standard shader.
            horse.horseRug.sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
            horse.jockey = Part<SkinnedMeshRenderer>(mesh, "Jockey");
            horse.jockeyAnimator = horse.jockey.gameObject.AddComponent<Animator>();
            horse.silkObject = Part<MeshRenderer>(mesh, "Silk").gameObject.AddComponent<SilkHead>();
            // The blob and the chip are inactive in the registered object.
            horse.blob.SetActive(false);
            horse.Chip.SetActive(false);
            Player.RegisterResource("Prefabs/MSHorse9", horse.gameObject);

            // The segment and start objects have the same shape: a caption text and a line quad.
            var segment = new GameObject("DynamicSegment").AddComponent<DynamicSegment>();
            segment.CaptionElement = Ui.Text(segment.transform, "Caption", 0, 0);
            segment.LineQuad = Part<MeshRenderer>(segment.transform, "Line").gameObject;
            Player.RegisterResource("Prefabs/DynamicSegment", segment.gameObject);
            var start = new GameObject("DynamicStart").AddComponent<DynamicStart>();
            start.CaptionElement = Ui.Text(start.transform, "Caption", 0, 0);
            start.LineQuad = Part<MeshRenderer>(start.transform, "Line").gameObject;
            Player.RegisterResource("Prefabs/DynamicStart", start.gameObject);
        }

        // The post-processing example's wheel: Up and Down arrows spin it.
        public static void Wheel()
        {
            var wheel = new GameObject("Wheel");
            wheel.AddComponent<Rigidbody>();
            // The controller sits on the same object as the Rigidbody and uses that object's
            // MeshRenderer as its motionVectorRenderer; its acceleration is set to 20.
            var c = wheel.AddComponent<ExampleWheelController>();
            c.acceleration = 20;
            c.motionVectorRenderer = wheel.AddComponent<MeshRenderer>();
        }
    }
}
