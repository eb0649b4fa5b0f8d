using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brilenor.UnityKit.Dongle;
using Brilenor.UnityKit.Example;
using UnityEditor;
using Xunit;

namespace Brilenor.UnityKit.Tests
{
    /// <summary>
    /// Scenarios that need a player of their own: each runs in a fresh application domain, whose
    /// statics, kit and adapter are its own, as in a new process.
    /// </summary>
    public class FreshPlayer : MarshalByRefObject
    {
        public static string[] Run(string scenario)
        {
            // The domain stays loaded: under Mono, unloading it can wait for good on the adapter
            // read that the scenario left pending.
            var domain = AppDomain.CreateDomain(scenario, null, AppDomain.CurrentDomain.SetupInformation);
            var player = (FreshPlayer)domain.CreateInstanceAndUnwrap(typeof(FreshPlayer).Assembly.FullName, typeof(FreshPlayer).FullName);
            return (string[])typeof(FreshPlayer).GetMethod(scenario).Invoke(player, null);
        }

        public string[] StartWithoutAdapter()
        {
            var seen = new List<string>();
            MivaTorTools.onResultCodeEvent.AddListener(code => seen.Add("code " + code));
            Console.SetIn(new StringReader("\n"));
            seen.Add("exit " + Program.Main());
            return seen.ToArray();
        }

        public string[] OldAdapter()
        {
            var seen = new List<string>();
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

        public string[] ReloadScripts()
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
            Assert.Equal(new[] { "code 99", "exit 0" }, FreshPlayer.Run("StartWithoutAdapter"));
        }

        [Fact]
        public void OldAdapterFramesRepliesAndCommandsUpToTheirFirstZero()
        {
            Assert.Equal(new[] { "{\"type\":\"usb\",\"func\":\"search\"}", "old-adapter-toy-with-a-long-id", "Battery;", "open False" }, FreshPlayer.Run("OldAdapter"));
        }

        [Fact]
        public void ScriptReloadReleasesTheAdapter()
        {
            Assert.Equal(new[] { "open False" }, FreshPlayer.Run("ReloadScripts"));
        }
    }
}
