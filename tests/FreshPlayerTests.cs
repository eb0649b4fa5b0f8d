/*
 * Runs each kit scenario in a child process of this same assembly and turns what it printed into a
 * list for the tests to compare. Run starts the assembly with the scenario's name, directly or
 * under mono when the tests themselves run on Mono, waits up to a minute, and keeps only the lines
 * that Main printed with the "seen: " prefix, adding the exit code last. Main finds the scenario
 * by name and prints each string it returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brilenor.UnityKit.Dongle;
using Brilenor.UnityKit.Example;
using UnityEditor;
using Xunit;

namespace Brilenor.UnityKit.Tests
{
    /// <summary>
    /// Scenarios that need a player of their own: each runs in a new process of this program, as
    /// the kit runs in a game's process. (Mono can crash when threads that the kit aborts on quit
    /// run in an application domain other than the process's first.)
    /// </summary>
    public static class FreshPlayer
    {
        public static int Main(string[] args)
        {
            // The first argument must name a public static method of FreshPlayer that takes
            // nothing and returns string[]; any other name leaves GetMethod null and the call
            // throws.
            foreach (var line in (string[])typeof(FreshPlayer).GetMethod(args[0]).Invoke(null, null))
            {
                Console.WriteLine("seen: " + line);
            }
            return 0;
        }

        public static string[] Run(string scenario)
        {
            var self = typeof(FreshPlayer).Assembly.Location;
            var start = Type.GetType("Mono.Runtime") == null ? new ProcessStartInfo(self, scenario) : new ProcessStartInfo("mono", "\"" + self + "\" " + scenario);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (var process = Process.Start(start))
            {
                // A kit whose threads outlive the quit keeps its process running.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    return new[] { "still running" };
                }
                // Cutting the six characters of the prefix leaves the scenario's own strings;
                // anything else the process prints, such as the kit's log lines, is dropped.
                var seen = process.StandardOutput.ReadToEnd().Split('\n').Where(l => l.StartsWith("seen: ")).Select(l => l.Substring(6));
                return seen.Concat(new[] { "process exit " + process.ExitCode }).ToArray();
            }
        }

        public static string[] StartWithoutAdapter()
        {
            var seen = new List<string>();
            MivaTorTools.onResultCodeEvent.AddListener(code => seen.Add("code " + code));
            // A single newline lets Program.Main's ReadLine return at once, so its frame loop ends
            // soon after it starts.
            Console.SetIn(new StringReader("\n"));
            seen.Add("exit " + Program.Main());
            return seen.ToArray();
        }

        public static string[] OldAdapter()
        {
            var seen = new List<string>();
            // A vendor id other than 0x1A86 makes Kit frame replies the old way, from byte 1 to
            // the first zero, and this reply is too long for one 62-byte report.
            var kit = new Kit(0x1915, 0x520A);
            MivaTorTools.onGetToyEvent.AddListener(toy => seen.Add(toy.id));
            kit.Tools.SearchToys();
            kit.Until(() => kit.Sent.Count == 1);
            seen.AddRange(kit.Sent);
            var id = "old-adapter-toy-with-a-long-id";
            kit.Reply("{\"type\":\"usb\",\"func\":\"search\",\"result\":0,\"data\":{\"id\":\"" + id + "\",\"name\":\"Old\"}}");
            kit.Until(() => seen.Contains(id));
            kit.Tools.GetBattery(id);
            kit.Until(() => kit.Cmds(id).Count == 1);
            seen.AddRange(kit.Cmds(id));
            kit.Dispose();
            seen.Add("open " + kit.Adapter.IsOpen);
            return seen.ToArray();
        }

        public static string[] ReloadScripts()
        {
            var kit = new Kit();
            AssemblyReloadEvents.RaiseBeforeAssemblyReload();
            return new[] { "open " + kit.Adapter.IsOpen };
        }
    }

    [Collection("Player")]
    public class FreshPlayerTests
    {
        [Fact]
        public void StartWithoutAnAdapterReports99AndEndsOnALine()
        {
            Assert.Equal(new[] { "code 99", "exit 0", "process exit 0" }, FreshPlayer.Run("StartWithoutAdapter"));
        }

        [Fact]
        public void OldAdapterFramesRepliesAndCommandsUpToTheirFirstZero()
        {
            Assert.Equal(new[] { "{\"type\":\"usb\",\"func\":\"search\"}", "old-adapter-toy-with-a-long-id", "Battery;", "open False", "process exit 0" }, FreshPlayer.Run("OldAdapter"));
        }

        [Fact]
        public void ScriptReloadReleasesTheAdapter()
        {
            Assert.Equal(new[] { "open False", "process exit 0" }, FreshPlayer.Run("ReloadScripts"));
        }
    }
}
