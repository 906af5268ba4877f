// Stand-in for the game's script host: not the real one. Run in the game folder, it loads every
// scripts/*.dll, creates each Script subclass once, then takes one command a line on standard input:
// a key name, "type TEXT", "waypoint X Y Z" or "wait S". End of input ends it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;
using GTA.Math;

namespace GTA
{
    internal static class GameHost
    {
        private static readonly List<Script> scripts = new List<Script>();
        private static readonly Dictionary<Script, long> nextTick = new Dictionary<Script, long>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Only these seven keys press a frontend or context control here; the game maps many more
        /// keys to controls, so any other key reaches scripts only as a KeyDown event.
        /// </summary>
        private static readonly Dictionary<Keys, Control> controls = new Dictionary<Keys, Control>
        {
            { Keys.Up, Control.FrontendUp }, { Keys.Down, Control.FrontendDown }, { Keys.Left, Control.FrontendLeft },
            { Keys.Right, Control.FrontendRight }, { Keys.Return, Control.FrontendAccept },
            { Keys.Back, Control.FrontendCancel }, { Keys.E, Control.Context }
        };

        private static void Main()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string path = Path.GetFullPath(Path.Combine("scripts", new AssemblyName(args.Name).Name + ".dll"));
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            foreach (string file in Directory.GetFiles("scripts", "*.dll").OrderBy(f => f))
                foreach (Type type in Assembly.LoadFrom(Path.GetFullPath(file)).GetTypes())
                    if (type.IsSubclassOf(typeof(Script)) && !type.IsAbstract)
                        scripts.Add((Script)Activator.CreateInstance(type));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                if (words[0] == "wait")
                {
                    long end = clock.ElapsedMilliseconds + (long)(double.Parse(words[1], CultureInfo.InvariantCulture) * 1000);
                    while (clock.ElapsedMilliseconds < end)
                    {
                        Frame(false);
                        System.Threading.Thread.Sleep(1);
                    }
                }
                else if (words[0] == "type" && GameState.KeyboardOpen)
                {
                    GameState.KeyboardOpen = false;
                    GameState.KeyboardState = 1;
                    GameState.KeyboardResult = words.Length > 1 ? words[1] : "";
                    Frame(true);
                }
                else if (words[0] == "waypoint")
                {
                    float[] xyz = words[1].Split(' ').Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    GameState.Waypoint = new Vector3(xyz[0], xyz[1], xyz[2]);
                }
                else if (Enum.TryParse(words[0], out Keys key))
                {
                    if (key == Keys.Escape && GameState.KeyboardOpen)
                    {
                        GameState.KeyboardOpen = false;
                        GameState.KeyboardState = 2;
                    }
                    foreach (Script script in scripts) script.RaiseKeyDown(new KeyEventArgs(key));
                    if (controls.TryGetValue(key, out Control control))
                    {
                        GameState.Pressed = control;
                        GameState.PressedFrame = GameState.Frame + 1;
                    }
                    Frame(true);
                }
                else if (line.Trim().Length > 0)
                {
                    Console.Error.WriteLine("unknown command: " + line);
                }
            }
        }

        /// <summary>One game frame: every script whose Interval has passed ticks, or all of them.</summary>
        private static void Frame(bool all)
        {
            // Frames pass only while a command is handled: "wait" ticks the scripts whose Interval
            // is due, and each other command runs one frame in which all scripts tick, whereas the
            // game runs frames without pause.
            GameState.Frame++;
            foreach (Script script in scripts)
            {
                nextTick.TryGetValue(script, out long due);
                if (!all && clock.ElapsedMilliseconds < due) continue;
                nextTick[script] = clock.ElapsedMilliseconds + script.Interval;
                script.RaiseTick();
            }
        }
    }
}
