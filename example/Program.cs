using System;
using System.Threading.Tasks;
using Brilenor.UnityKit.Dongle;
using UnityEngine;

namespace Brilenor.UnityKit.Example
{
    /// <summary>
    /// Plays the Unity player's part around the kit: starts it, runs frames until a line or the
    /// end of standard input arrives, then quits.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Player.RunInitializeOnLoadMethods(typeof(MivaTorTools).Assembly);
            Console.WriteLine("Running; press Enter to quit.");
            var line = Task.Run(() => Console.ReadLine());
            do
            {
                Player.Frame();
            }
            while (!line.Wait(16));
            Player.Quit();
            return 0;
        }
    }
}
