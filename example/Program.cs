/*
 * Runs the first scene as a console program. A background thread queues trimmed input lines. Each
 * player-loop tick clicks buttons by those labels on the main thread, then reprints the screen
 * only if its text changed. Text.onTextChanged is also set to the same draw action.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Starts the scene and runs the player loop until the game quits. Whenever the screen
    /// changes it is printed; a typed line equal to a visible button's label clicks it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Patching stays on unless --no-patch is among the arguments.
            bool is_patch_on = Array.IndexOf(args, "--no-patch") < 0;
            Screen.width = 1280;
            Screen.height = 720;
            Scene scene = Scene.build(is_patch_on);

            // The reader thread enqueues and the loop dequeues, each without a lock.
            var typed = new ConcurrentQueue<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    typed.Enqueue(line.Trim());
                }
            });
            // A background thread, so its blocked ReadLine doesn't keep the process alive.
            reader.IsBackground = true;
            reader.Start();

            // Holds the last printed screen; draw compares against it, so an unchanged screen
            // prints nothing.
            string shown = null;
            Action draw = () =>
            {
                string screen = scene.screen();
                if (screen != shown)
                {
                    Console.WriteLine(screen);
                    shown = screen;
                }
            };
            UnityEngine.UI.Text.onTextChanged = draw;
            PlayerLoop.Run(() =>
            {
                string line;
                while (typed.TryDequeue(out line))
                {
                    if (!scene.click(line))
                    {
                        Console.WriteLine("(no visible button '{0}')", line);
                    }
                }
                draw();
            });
            Environment.Exit(0);
            return 0;
        }
    }
}
