/*
 * Main takes the level server URL from LEVELS_URL or a local default, builds the scenes, advances
 * one second and then hands each standard-input line to Run until input ends or a line reads
 * "quit". Run turns a line into one host event (time, a key, trigger or collision contacts, a
 * scrollbar value, or a SendMessage) and then runs one frame, except for "wait" and "show". Find
 * resolves slash-separated paths from the root objects by a depth-first search, and Collider,
 * Argument, Show and the commands build on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The start: registers the scenes, loads scene 0 and runs frames, reading typed commands that
    /// play the host's part (UI events, time, keys, physics contacts, the screen).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The level server stand-in on this machine; never the address the game names.
            string url = Environment.GetEnvironmentVariable("LEVELS_URL") ?? "http://127.0.0.1:5170/";
            // Adds the slash only when it is missing, so the URL ends with a slash whichever way
            // it was given.
            LevelFileManager.url = url.EndsWith("/") ? url : url + "/";
            Scenes.Boot();
            Engine.Run(1f);
            string line;
            // End of input (a null line) also stops the loop, and "quit" is compared after
            // trimming.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // A failing command only prints "! " and its message, and the session goes on;
                // that line gets no frame, since Run throws before reaching Engine.Frame.
                try { Run(line); }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
            }
        }

        /// <summary>Runs one typed command, then a frame.</summary>
        public static void Run(string line)
        {
            // Dropping empty entries keeps the word indexes right after repeated spaces; a missing
            // word throws an index exception that Main reports.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            switch (words[0])
            {
                case "wait":
                    // Returns before the closing frame, so "wait 0.5" advances only the half
                    // second given to Engine.Run.
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return;
                case "key":
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    break;
                case "touch":
                    PhysicsHost.TriggerEnter(Collider(words[1]), Collider(words[2]));
                    PhysicsHost.TriggerStay(Collider(words[1]), Collider(words[2]));
                    break;
                case "hit":
                    Collider self = Collider(words[1]);
                    float impulse = float.Parse(words[2], CultureInfo.InvariantCulture);
                    // Without a third word the active ground is the other collider, so "hit
                    // Bike0/Frame 12" is an upward impulse of 12 against it.
                    Collider other = words.Length > 3 ? Collider(words[3]) : Ground();
                    PhysicsHost.CollisionEnter(self, other, Vector3.up * impulse, Vector3.up, self.transform.position);
                    break;
                case "ground":
                    Collider wheel = Collider(words[1]);
                    Collider ground = Ground();
                    if (words[2] == "on") PhysicsHost.Rest(wheel, ground, Vector3.up);
                    else PhysicsHost.Release(wheel, ground);
                    break;
                case "scroll":
                    Find(words[1]).GetComponentInChildren<Scrollbar>().value = float.Parse(words[2], CultureInfo.InvariantCulture);
                    break;
                case "show":
                    // Returns without a frame, so looking at an object never advances the game.
                    Console.WriteLine(Show(Find(words[1])));
                    return;
                default:
                    GameObject target = Find(words[0]);
                    // The words after the method are rejoined with single spaces, so a text
                    // argument may contain spaces; with no such words, SendMessage gets null.
                    object arg = words.Length > 2 ? Argument(string.Join(" ", words.Skip(2))) : null;
                    target.SendMessage(words[1], arg);
                    break;
            }
            Engine.Frame();
        }

        /// <summary>An object by path from a root object, inactive ones included; a segment
        /// `Name#n` names the n-th sibling of that name, counting from 1.</summary>
        public static GameObject Find(string path)
        {
            Transform found = Find(Engine.Objects.Where(o => o.transform.parent == null).Select(o => o.transform), path.Split('/'), 0);
            if (found == null) throw new ArgumentException("no object " + path);
            return found.gameObject;
        }

        /// <summary>
        /// Tries each sibling named like the segment, in order, and returns the first full match,
        /// so if the first "A" lacks the rest of "A/B" a later "A" is searched; returns null when
        /// nothing matches.
        /// </summary>
        static Transform Find(IEnumerable<Transform> siblings, string[] parts, int depth)
        {
            string[] segment = parts[depth].Split('#');
            IEnumerable<Transform> named = siblings.Where(t => t.name == segment[0]);
            // "Star#3" skips two siblings named Star and takes the third.
            if (segment.Length > 1) named = named.Skip(int.Parse(segment[1]) - 1).Take(1);
            foreach (Transform t in named)
            {
                // At the last segment the sibling itself is the answer; otherwise its children are
                // searched at the next depth.
                Transform found = depth == parts.Length - 1 ? t : Find(t.Cast<Transform>(), parts, depth + 1);
                if (found != null) return found;
            }
            return null;
        }

        static Collider Collider(string path) => Find(path).GetComponentInChildren<Collider>();

        /// <summary>The ground of the level's active location, or of whatever has a collider on layer 0.</summary>
        static Collider Ground() =>
            Engine.Objects.Where(o => o.activeInHierarchy && o.name == "Ground").Select(o => o.GetComponent<Collider>()).First(c => c != null);

        static object Argument(string text)
        {
            if (text.StartsWith("@")) return Find(text.Substring(1));
            // Integers are tried before floats, so "2" arrives as an int and "2.5" as a float;
            // booleans come next, and anything else stays a string.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
            if (bool.TryParse(text, out bool b)) return b;
            return text;
        }

        /// <summary>What the screen shows of an object: active state, text, colour, animator states;
        /// where an object that is not UI stands.</summary>
        public static string Show(GameObject go)
        {
            string s = go.name + (go.activeInHierarchy ? " active" : " inactive");
            if (!(go.transform is RectTransform)) s += " at " + go.transform.position + " rot " + go.transform.rotation.eulerAngles;
            if (go.GetComponent<Text>() is Text text) s += " text=\"" + text.text + "\"" + (text.enabled ? "" : " (hidden)");
            if (go.GetComponent<InputField>() is InputField field) s += " input=\"" + field.text + "\"";
            if (go.GetComponent<Image>() is Image image) s += " color=" + image.color + (image.enabled ? "" : " (hidden)");
            // Only animator layers 0 and 1 are read, and a layer whose state name is null is left
            // out.
            if (go.GetComponent<Animator>() is Animator animator)
                for (int layer = 0; layer < 2; layer++)
                    if (animator.CurrentStateName(layer) != null) s += " layer" + layer + "=\"" + animator.CurrentStateName(layer) + "\"";
            return s;
        }
    }
}
