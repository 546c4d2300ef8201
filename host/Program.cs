// The start: plays the Unity player's part. It registers the scenes and prefabs, loads
// ExperimentScene, runs the frame loop in real time until the app quits, and turns each line of
// standard input into input (see Commands).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        /// <summary>Registers the scenes and prefabs, clears the engine and loads ExperimentScene.</summary>
        public static void Boot()
        {
            Engine.Reset();
            Scenes.Register();
            SceneManager.LoadScene("ExperimentScene");
        }

        public static int Main(string[] args)
        {
            Boot();
            // Closing the program (Ctrl+C, the terminal closing, kill): the app gets OnApplicationQuit,
            // as when its window closes.
            var signals = new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM, PosixSignal.SIGHUP }.Select(s =>
                PosixSignalRegistration.Create(s, context =>
                {
                    context.Cancel = true;
                    Engine.Post(Application.Quit);
                })).ToList();
            new Thread(ReadInput) { IsBackground = true }.Start();
            while (!Engine.QuitRequested)
            {
                Engine.Tick();
                Thread.Sleep(10);
            }
            Console.Out.Flush();
            signals.ForEach(r => r.Dispose());
            return 0;
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                var command = line;
                Engine.Post(() => Console.Write(Commands.Execute(command)));
            }
        }
    }
}
