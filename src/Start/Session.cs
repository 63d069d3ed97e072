/*
 * Turns typed lines into play: Session picks a Scene, loads it through Host and maps each line to
 * host input (mouse, keys, screen size, button presses), followed by stepped frames. After each
 * command it prints the scene and the reports gathered since the last print. A Scene keeps named
 * buttons, each tied to the object that must be active in the hierarchy for it to be pressed.
 * Verbs Session does not know fall through to Scene.Command, where a null answer means the verb is
 * unknown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace FruitLink.Start
{
    /// <summary>
    /// A scene built in code as the engine's scene would be: its buttons (each a handler that a
    /// button of the scene would call) and what it shows.
    /// </summary>
    public abstract class Scene
    {
        /// <summary>
        /// Keyed by button name; click lowercases the typed name before the lookup, so a key
        /// holding capitals can never be found. A null object makes the button pressable at any
        /// time.
        /// </summary>
        public readonly Dictionary<string, KeyValuePair<GameObject, Action>> Buttons = new Dictionary<string, KeyValuePair<GameObject, Action>>();

        /// <summary>A button on the object that shows it; it can be pressed while that object is on screen.</summary>
        protected void Button(string name, GameObject shownBy, Action press)
        {
            // Registering the same name again replaces the earlier button.
            Buttons[name] = new KeyValuePair<GameObject, Action>(shownBy, press);
        }

        protected static GameObject Node(string name, Transform parent, bool active = true)
        {
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                // Passing false keeps the child's local position rather than its world position.
                go.transform.SetParent(parent, false);
            }
            go.SetActive(active);
            return go;
        }

        /// <summary>The button the command names, or null with the reason in <paramref name="why"/>.</summary>
        public virtual Action Find(string name, out string why)
        {
            why = null;
            if (!Buttons.TryGetValue(name, out KeyValuePair<GameObject, Action> button))
            {
                why = "no button '" + name + "' (help lists them)";
                return null;
            }
            // activeInHierarchy is false when the object or any parent is inactive, so a button
            // under a hidden panel is refused.
            if (button.Key != null && !button.Key.activeInHierarchy)
            {
                why = "the button '" + name + "' is not on screen";
                return null;
            }
            return button.Value;
        }

        public virtual string Command(string verb, string[] args)
        {
            return null;
        }

        public abstract void Print(StringBuilder screen);
    }

    /// <summary>
    /// The start's session: takes the typed commands of a player, steps the frames and prints the
    /// screen with what happened since the last print.
    /// </summary>
    public class Session
    {
        readonly Scene _scene;

        public Session(string sceneName)
        {
            // Any name other than "effects" gives the game scene.
            _scene = sceneName == "effects" ? (Scene)new EffectsScene() : new GameScene();
            Host.LoadScene();
            // One frame runs right after loading, so the first print shows the started scene.
            Frames(1);
        }

        public bool Ended => Host.QuitRequested;

        public static void Frames(int count)
        {
            // Stops early once quit is requested, so a long wait cannot step past the end.
            for (int i = 0; i < count && !Host.QuitRequested; i++)
            {
                Host.Step();
            }
        }

        public static void Wait(float seconds)
        {
            // For example, with a FrameTime of 1/60, wait 0.5 steps 30 frames; anything under half
            // a frame rounds to zero and steps none.
            Frames((int)Math.Round(seconds / Host.FrameTime));
        }

        /// <summary>Runs one command line and returns what is printed after it.</summary>
        public string Run(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string verb = words[0].ToLowerInvariant();
            string[] args = words.Skip(1).ToArray();
            string note = null;
            try
            {
                // rest rejoins the arguments with single spaces, so key and button names can span
                // several words.
                note = Execute(verb, args, string.Join(" ", args));
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // Missing arguments and unreadable numbers or key names become a printed note
                // instead of ending the session.
                note = "cannot read '" + line + "': " + e.Message;
            }
            // Execute returns "help" as a marker, so help prints the command list alone, without
            // the scene or reports.
            if (note == "help")
            {
                return Help();
            }
            StringBuilder screen = new StringBuilder();
            if (!string.IsNullOrEmpty(note))
            {
                screen.AppendLine("! " + note);
            }
            _scene.Print(screen);
            Happened(screen);
            return screen.ToString();
        }

        string Execute(string verb, string[] args, string rest)
        {
            switch (verb)
            {
                case "help":
                    return "help";
                case "show":
                    return null;
                case "wait":
                    Wait(Number(args[0]));
                    return null;
                case "tap":
                    // Press and release fall in separate frames, so the scene sees one frame with
                    // the button down and one with it up at the same position.
                    Host.MouseMove(Number(args[0]), Number(args[1]));
                    Host.MouseButton(true);
                    Frames(1);
                    Host.MouseButton(false);
                    Frames(1);
                    return null;
                case "mouse":
                    Host.MouseMove(Number(args[0]), Number(args[1]));
                    Frames(1);
                    return null;
                case "key":
                    // The whole rest is one case-insensitive key name; "key escape" gives
                    // KeyCode.Escape.
                    Host.Key(Enum.Parse<KeyCode>(rest, true));
                    Frames(1);
                    return null;
                case "screen":
                    Host.SetScreen((int)Number(args[0]), (int)Number(args[1]));
                    Frames(1);
                    return null;
                case "click":
                    Action press = _scene.Find(rest.ToLowerInvariant(), out string why);
                    if (press == null)
                    {
                        return why;
                    }
                    // The handler runs between frames; the frame after it steps its effects before
                    // the print.
                    press();
                    Frames(1);
                    return null;
                case "quit":
                    Application.Quit();
                    return null;
                default:
                    // The scene gets the verb first; only its null answer is reported as unknown.
                    return _scene.Command(verb, args) ?? "unknown command '" + verb + "' (help lists them)";
            }
        }

        static float Number(string text)
        {
            // The invariant culture reads "0.5" the same whatever the machine's locale.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        string Help()
        {
            StringBuilder help = new StringBuilder();
            help.AppendLine("Commands, one a line:");
            help.AppendLine("  help | show | wait S | tap X Y | mouse X Y | key NAME (Escape, W) | screen W H | click BUTTON | quit");
            if (_scene is GameScene)
            {
                help.AppendLine("  swipe x,y x,y ...   link the board's cells (column x 0-6 from the left, row y 0-6 from the bottom)");
            }
            help.AppendLine("Buttons (click NAME), pressable while shown:");
            foreach (string name in _scene.Buttons.Keys)
            {
                help.AppendLine("  " + name);
            }
            return help.ToString();
        }

        /// <summary>
        /// What was heard, opened or reported since the last print; a run of sounds is folded into
        /// one entry that counts each clip.
        /// </summary>
        static void Happened(StringBuilder screen)
        {
            // For example, the reports "sound: pop", "sound: pop", "sound: ding", "opened x" print
            // as "sound: pop x2, ding" and then "opened x"; GroupBy keeps the order of first
            // appearance.
            List<string> reports = Host.TakeReports();
            for (int i = 0; i < reports.Count; i++)
            {
                List<string> run = new List<string>();
                // This leaves i at the first report that is not a sound, which is printed below
                // before the for loop's i++ moves past it.
                while (i < reports.Count && reports[i].StartsWith("sound: "))
                {
                    run.Add(reports[i++].Substring("sound: ".Length));
                }
                if (run.Count > 0)
                {
                    screen.AppendLine("  > sound: " + string.Join(", ", run.GroupBy(clip => clip).Select(clip =>
                        clip.Key + (clip.Count() > 1 ? " x" + clip.Count() : ""))));
                }
                // The sound run may have reached the end of the list, leaving nothing else to
                // print.
                if (i < reports.Count)
                {
                    screen.AppendLine("  > " + reports[i]);
                }
            }
        }
    }
}
