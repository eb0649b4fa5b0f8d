using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Brilenor.UnityKit.Dongle;
using HidLibrary;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Brilenor.UnityKit.Tests
{
    [CollectionDefinition("Player")]
    public class PlayerCollection : ICollectionFixture<Kit>
    {
    }

    /// <summary>
    /// The kit started by this domain's player with an adapter plugged in, and the adapter's side of
    /// the wire: the replies it hands in and the messages the kit wrote.
    /// </summary>
    public class Kit : IDisposable
    {
        public readonly HidDevice Adapter;
        public readonly MivaTorTools Tools;
        public readonly List<string> Sent = new List<string>();
        readonly List<JObject> sentJson = new List<JObject>();
        readonly bool isNew;
        readonly StringBuilder partial = new StringBuilder();

        public Kit() : this(0x1A86, 0xE429)
        {
        }

        internal Kit(int vendorId, int productId)
        {
            isNew = vendorId == 0x1A86;
            Adapter = HidDevice.PlugIn(vendorId, productId);
            Player.RunInitializeOnLoadMethods(typeof(MivaTorTools).Assembly);
            Player.Frame();
            Tools = MivaTorTools.GetInstance();
        }

        public void Dispose()
        {
            Player.Quit();
        }

        /// <summary>
        /// Hands the kit a reply in reports of at most 62 bytes, framed as this adapter frames them.
        /// </summary>
        public void Reply(string json)
        {
            var bytes = Encoding.ASCII.GetBytes(json);
            for (int start = 0; start < bytes.Length; start += 62)
            {
                int count = Math.Min(62, bytes.Length - start);
                var report = new byte[64];
                if (isNew)
                {
                    report[1] = (byte)count;
                }
                Array.Copy(bytes, start, report, isNew ? 2 : 1, count);
                Adapter.SendReport(report);
            }
        }

        public void ReplyToyData(string id, string data)
        {
            Reply("{\"type\":\"toy\",\"func\":\"toyData\",\"data\":{\"id\":\"" + id + "\",\"data\":\"" + data + "\"}}");
        }

        /// <summary>
        /// Runs frames, collecting what the kit writes, until the condition holds or the seconds run out.
        /// </summary>
        public bool Until(Func<bool> condition, double seconds = 5)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Player.Frame();
                TakeWritten();
                if (condition())
                {
                    return true;
                }
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
            }
        }

        public void Frames(double seconds)
        {
            Until(() => false, seconds);
        }

        void TakeWritten()
        {
            var report = Adapter.TakeWritten(TimeSpan.FromMilliseconds(5));
            if (report == null)
            {
                return;
            }
            int start = isNew ? 2 : 1;
            int end = isNew ? 2 + report[1] : Array.IndexOf(report, (byte)0, 1);
            if (end < 0)
            {
                end = report.Length;
            }
            partial.Append(Encoding.ASCII.GetString(report, start, end - start));
            if (partial.ToString().EndsWith("\n"))
            {
                Sent.Add(partial.ToString().TrimEnd('\n'));
                sentJson.Add(JObject.Parse(Sent[Sent.Count - 1]));
                partial.Clear();
            }
        }

        /// <summary>
        /// The cmd of each message written for this toy, in order.
        /// </summary>
        public List<string> Cmds(string id)
        {
            return sentJson.Where(m => (string)m["id"] == id && m["cmd"] != null).Select(m => (string)m["cmd"]).ToList();
        }

        /// <summary>
        /// A toy that the search found and that answered with its type as symbol:version:...
        /// </summary>
        public void Connect(string id, string symbol, int version)
        {
            Reply("{\"type\":\"usb\",\"func\":\"search\",\"result\":0,\"data\":{\"id\":\"" + id + "\"}}");
            Assert.True(Until(() => MivaTorTools.allBrilenorToys.Exists(t => t.id == id)));
            ReplyToyData(id, symbol + ":" + version + ":0;");
            // The type reply makes the kit ask the toy twice whether it reports data.
            Assert.True(Until(() => Cmds(id).Count(c => c == "CheckDR;") == 2));
        }
    }
}
