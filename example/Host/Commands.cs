/*
 * Runs typed text commands against the live scene and steps frames at a fixed rate paced to real
 * time. Run splits a line into words and dispatches on the first one. Pointer and key commands set
 * state through Input, then call Frame or Wait so the scene sees press and release in different
 * frames. Button and slider lookups walk the object tree from its roots in screen order through
 * Visible and Ordered, and match by object name. The static clock and the next deadline are shared
 * by every Frame call, so pacing carries on across commands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The typed commands and the frames they run, paced in real time.
    public static class Commands
    {
        /// <summary>
        /// Starts when the class loads; next is a deadline on this clock's scale, in seconds.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double next;

        // One frame at Application.targetFrameRate (50 when unset); returns its length.
        public static float Frame()
        {
            float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 50);
            Player.Step(dt);
            next += dt;
            double now = clock.Elapsed.TotalSeconds;
            // The deadline moves forward by dt each frame. If it trails the clock by more than
            // 0.25 s, for example after a long command, it jumps to now rather than running
            // unslept frames to catch up. If it is ahead, the thread sleeps until it.
            if (next < now - 0.25)
                next = now;
            else if (next > now)
                Thread.Sleep(TimeSpan.FromSeconds(next - now));
            return dt;
        }

        public static void Wait(float seconds)
        {
            // Sums frame lengths until within 1e-4 s of the target, so float rounding adds no
            // extra frame: 0.1 s at 50 fps is 5 frames. Zero or negative seconds run none.
            for (float t = 0; t < seconds - 1e-4f;)
                t += Frame();
        }

        // Runs one command line; returns what it prints (the screen or an error), else null.
        public static string Run(string line)
        {
            // Splits on single spaces and drops empty entries, so a run of spaces acts as one;
            // tabs stay inside words.
            var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return null;
            int last = w.Length - 1;
            // all holds every argument; head drops the last word, for commands that end in a
            // number. With a single word, head is empty.
            string all = string.Join(" ", w.Skip(1)), head = string.Join(" ", w.Skip(1).Take(last - 1));
            try
            {
                switch (w[0])
                {
                    case "click":
                        int n = 1;
                        // A trailing integer after at least one name word picks the nth match:
                        // "click Replays Global 2" gives n 2 and name "Replays Global". A failed
                        // parse sets n to 0, and a lone "click 2" is taken as a name.
                        if (w.Length > 2 && int.TryParse(w[last], out n))
                            all = head;
                        // Math.Max turns an n of 0 or less into 1, the first match in screen
                        // order.
                        var button = Visible<Button>(all).Skip(Math.Max(n, 1) - 1).FirstOrDefault();
                        if (button == null)
                            return "error: no visible button " + string.Join(" ", w.Skip(1));
                        button.onClick.Invoke();
                        return null;
                    case "slide":
                        // Every word but the last names the control, and the last word is the
                        // value; the first visible Slider or Scrollbar with that name wins.
                        var control = Visible<Selectable>(head).FirstOrDefault(c => c is Slider || c is Scrollbar);
                        if (control == null || !Number(w[last], out var value))
                            break;
                        if (control is Slider slider)
                            slider.value = value;
                        else
                            ((Scrollbar)control).value = value;
                        return null;
                    case "tap":
                        if (w.Length != 3 || !Number(w[1], out var x) || !Number(w[2], out var y))
                            break;
                        // The press and the release each get a frame of their own, so the scene
                        // sees the pointer down before it sees it up.
                        Input.SetMouse(new Vector2(x, y), true);
                        Frame();
                        Input.SetMouse(new Vector2(x, y), false);
                        Frame();
                        return null;
                    case "swipe":
                        if (all != "left" && all != "right")
                            break;
                        // TouchController sees a swipe in a press and release over 5 % of the
                        // screen width apart: here half the width, over a few frames.
                        float from = all == "left" ? 960 : 320, to = 1280 - from;
                        // Five pressed steps at y 360; for left they are 960, 800, 640, 480 and
                        // 320, and the release lands on the last point.
                        for (int i = 0; i <= 4; i++)
                        {
                            Input.SetMouse(new Vector2(from + (to - from) * i / 4, 360), true);
                            Frame();
                        }
                        Input.SetMouse(new Vector2(to, 360), false);
                        Frame();
                        return null;
                    case "key":
                        // The key name is parsed against KeyCode ignoring case; the second number
                        // is a hold time in seconds, run as frames between down and up.
                        if (w.Length != 3 || !Enum.TryParse<KeyCode>(w[1], true, out var key) || !Number(w[2], out var held))
                            break;
                        Input.SetKey(key, true);
                        Wait(held);
                        Input.SetKey(key, false);
                        return null;
                    case "wait":
                        if (w.Length != 2 || !Number(w[1], out var seconds))
                            break;
                        Wait(seconds);
                        return null;
                    case "screen":
                        return Player.TextScreen();
                    case "quit":
                        Player.Quit();
                        Environment.Exit(0);
                        return null;
                    default:
                        return "error: unknown command " + w[0] + " (click, slide, tap, swipe, key, wait, screen, quit)";
                }
            }
            catch (Exception e)
            {
                // An exception in an event handler is logged, as the engine logs it.
                UnityEngine.Debug.LogError(e);
                // Nothing is printed after the logged exception, as for a command that succeeded.
                return null;
            }
            // Reached only through a break, when a command's arguments did not parse or matched no
            // control.
            return "error: bad arguments: " + line;
        }

        static bool Number(string s, out float f)
        {
            // Uses the invariant culture, so "0.5" reads the same in any locale;
            // NumberStyles.Float also allows a sign and an exponent.
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
        }

        // Active, enabled and interactable controls named name, with or without a clone's "(Clone)",
        // in the text screen's order: siblings by position, y down, then x.
        static IEnumerable<T> Visible<T>(string name) where T : Selectable
        {
            // Starts from the root transforms among Player.AllObjects, orders the whole tree, then
            // matches names. Replace strips every "(Clone)", so "Row(Clone)" matches "Row".
            return Ordered(Player.AllObjects().Select(g => g.transform).Where(t => t.parent == null))
                .Where(t => t.name == name || t.name.Replace("(Clone)", "") == name)
                .Select(t => t.GetComponent<T>())
                .Where(c => c != null && c.interactable && c.isActiveAndEnabled);
        }

        static IEnumerable<Transform> Ordered(IEnumerable<Transform> siblings)
        {
            // An inactive object drops out with its whole subtree. Siblings sort by anchored y,
            // highest first, then by x; OrderBy is stable, so ties keep their input order. Each
            // parent comes before its children, depth first.
            return siblings.Where(t => t.gameObject.activeSelf)
                .OrderByDescending(t => Position(t).y).ThenBy(t => Position(t).x)
                .SelectMany(t => Ordered(t.Cast<Transform>()).Prepend(t));
        }

        static Vector2 Position(Transform t)
        {
            // A transform without a RectTransform sorts as if it sat at the origin.
            return t is RectTransform r ? r.anchoredPosition : Vector2.zero;
        }
    }
}
