/*
 * Exercises the kit through the one Kit fixture that the Player collection shares, so found toys,
 * listeners and the adapter's state carry over from test to test; each test uses toy ids of its
 * own, and each that adds a listener removes it at its end. A test calls the kit, runs frames
 * through Kit.Until until the written messages or listener calls it waits for appear, then
 * compares them with expected strings. Replies go in as JSON through Kit.Reply, and Kit.Connect
 * brings a toy to the point where its type is known, leaving two CheckDR; commands that several
 * tests skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brilenor.UnityKit.Dongle;
using UnityEngine.Events;
using Xunit;

namespace Brilenor.UnityKit.Tests
{
    [Collection("Player")]
    public class MivaTorToolsTests
    {
        readonly Kit kit;

        public MivaTorToolsTests(Kit kit)
        {
            this.kit = kit;
        }

        /// <summary>
        /// One command of each given type, all with the same value: Commands(4, VIBTATE, ROTATE)
        /// gives two commands of value 4.
        /// </summary>
        static List<BrilenorCommand> Commands(int value, params BrilenorCommandType[] types)
        {
            return types.Select(t => new BrilenorCommand() { type = t, value = value }).ToList();
        }

        /// <summary>
        /// Ordinal order lets a batch be compared as a set, since the test does not pin the order
        /// in which the kit writes one batch's commands.
        /// </summary>
        static List<string> Sorted(IEnumerable<string> cmds)
        {
            return cmds.OrderBy(c => c, StringComparer.Ordinal).ToList();
        }

        [Fact]
        public void SearchListsAToySpreadOverReportsOnTheMainThreadAndEndsOnItsReply()
        {
            var found = new List<MivaTorToy>();
            var threads = new List<int>();
            // The listener records its thread so the test can check that the event is raised on
            // the thread that runs the frames, which here is the test's own.
            UnityAction<MivaTorToy> listener = t => { found.Add(t); threads.Add(Thread.CurrentThread.ManagedThreadId); };
            MivaTorTools.onGetToyEvent.AddListener(listener);
            kit.Tools.SearchToys();
            Assert.True(kit.Until(() => kit.Sent.Contains("{\"type\":\"usb\",\"func\":\"search\"}")));
            // The kit counts as scanning once the search message is out, until a reply ends it.
            Assert.True(kit.Tools.isScanning());

            // A report cut short does not hold up the replies after it.
            kit.Reply("{\"type\":\"usb\",\"func\":\"sea");
            // This reply is longer than 62 bytes, so Kit.Reply hands it in over two reports, which
            // the kit must join into one message.
            kit.Reply("{\"type\":\"usb\",\"func\":\"search\",\"result\":0,\"data\":{\"id\":\"search-1\",\"name\":\"Toy one\",\"battery\":\"80\",\"version\":2}}");
            Assert.True(kit.Until(() => found.Count == 1));
            Assert.Equal(new[] { "search-1", "Toy one", "80" }, new[] { found[0].id, found[0].name, found[0].battery });
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, threads[0]);
            Assert.Contains(MivaTorTools.allBrilenorToys, t => t.id == "search-1");

            // A search reply with result 206 ends the scan.
            kit.Reply("{\"type\":\"usb\",\"func\":\"search\",\"result\":206}");
            Assert.True(kit.Until(() => !kit.Tools.isScanning()));
            // StopSearch still writes its message after the scan has ended.
            kit.Tools.StopSearch();
            Assert.True(kit.Until(() => kit.Sent.Contains("{\"type\":\"usb\",\"func\":\"stopSearch\"}")));
            MivaTorTools.onGetToyEvent.RemoveListener(listener);
        }

        [Fact]
        public void AdapterInfoReachesItsListenersWhole()
        {
            BrilenorUsbData info = null;
            UnityAction<BrilenorUsbData> listener = d => info = d;
            MivaTorTools.onUsbInfoGetEvent.AddListener(listener);
            kit.Tools.GetHIDInfo();
            Assert.True(kit.Until(() => kit.Sent.Contains("{\"type\":\"usb\",\"func\":\"info\"}")));
            kit.Reply("{\"type\":\"usb\",\"func\":\"info\",\"result\":200,\"data\":{\"version\":\"2.1\"}}");
            Assert.True(kit.Until(() => info != null));
            // The data object arrives as a dictionary holding the values as the JSON gave them:
            // the version stays the string 2.1.
            Assert.Equal("2.1", info["version"]);
            MivaTorTools.onUsbInfoGetEvent.RemoveListener(listener);
        }

        [Theory]
        [InlineData("{\"type\":\"usb\",\"func\":\"info\",\"result\":500}", 500)]
        [InlineData("{\"type\":\"usb\",\"func\":\"search\",\"result\":501}", 501)]
        [InlineData("{\"type\":\"toy\",\"func\":\"error\",\"result\":502}", 502)]
        [InlineData("{\"type\":\"toy\",\"func\":\"command\",\"result\":503}", 503)]
        [InlineData("{\"type\":\"toy\",\"func\":\"connect\",\"result\":504}", 504)]
        public void FailedRepliesReportTheirResultCode(string reply, int code)
        {
            var codes = new List<int>();
            UnityAction<int> listener = c => codes.Add(c);
            MivaTorTools.onResultCodeEvent.AddListener(listener);
            kit.Reply(reply);
            // Each failed reply, whatever its type and func, raises onResultCodeEvent with its
            // result; Contains, not equality, so other codes raised meanwhile do not fail the
            // test.
            Assert.True(kit.Until(() => codes.Contains(code)));
            MivaTorTools.onResultCodeEvent.RemoveListener(listener);
        }

        [Fact]
        public void ConnectRetriesUntilTheToyAnswersWithItsType()
        {
            var changes = new List<string>();
            var types = new List<string>();
            UnityAction<string, bool> onChange = (id, connected) => changes.Add(id + connected);
            UnityAction<string, string> onType = (id, type) => types.Add(id + ":" + type);
            MivaTorTools.onConnectChangeEvent.AddListener(onChange);
            MivaTorTools.onGetTypeEvent.AddListener(onType);
            kit.Reply("{\"type\":\"usb\",\"func\":\"search\",\"result\":0,\"data\":{\"id\":\"connect-1\"}}");
            Assert.True(kit.Until(() => MivaTorTools.allBrilenorToys.Exists(t => t.id == "connect-1")));

            kit.Tools.ConnectToys(new List<string>() { "connect-1" });
            // The connect message carries eager 1; counting exactly this string tracks the
            // retries.
            var connect = "{\"type\":\"toy\",\"func\":\"connect\",\"id\":\"connect-1\",\"eager\":1}";
            Assert.True(kit.Until(() => kit.Sent.Count(m => m == connect) == 1));
            // No answer within 3 s: the kit asks again.
            Assert.True(kit.Until(() => kit.Sent.Count(m => m == connect) == 2, 5));
            // The toy takes the connect: its type is asked for before the next retry.
            kit.Reply("{\"type\":\"toy\",\"func\":\"connect\",\"result\":202}");
            Assert.True(kit.Until(() => kit.Cmds("connect-1").Contains("DeviceType;"), 2));

            // A type reply is symbol:version:...; symbol V is read as vibrator, after which the
            // toy counts as connected and GetTypeById answers with that type.
            kit.ReplyToyData("connect-1", "V:3:0;");
            Assert.True(kit.Until(() => changes.Contains("connect-1True") && types.Contains("connect-1:vibrator")));
            Assert.True(kit.Tools.IsConnected("connect-1"));
            Assert.Equal("vibrator", kit.Tools.GetTypeById("connect-1"));
            MivaTorTools.onConnectChangeEvent.RemoveListener(onChange);
            MivaTorTools.onGetTypeEvent.RemoveListener(onType);
        }

        [Fact]
        public void StatusRepliesAddConnectAndDisconnectToys()
        {
            var changes = new List<string>();
            UnityAction<string, bool> onChange = (id, connected) => changes.Add(id + connected);
            MivaTorTools.onConnectChangeEvent.AddListener(onChange);
            kit.Tools.GetConnectedToys();
            // GetConnectedToys writes func statuss with no id.
            Assert.True(kit.Until(() => kit.Sent.Contains("{\"type\":\"toy\",\"func\":\"statuss\"}")));

            // A connected toy that the kit does not know yet is listed and asked for its type.
            kit.Reply("{\"type\":\"toy\",\"func\":\"status\",\"data\":{\"id\":\"status-1\",\"status\":202}}");
            Assert.True(kit.Until(() => changes.Contains("status-1True") && kit.Cmds("status-1").Contains("DeviceType;")));
            Assert.True(kit.Tools.IsConnected("status-1"));
            // A toy still connecting is asked for its type before the connect's next retry.
            kit.Tools.ConnectToys(new List<string>() { "status-2" });
            Assert.True(kit.Until(() => kit.Sent.Contains("{\"type\":\"toy\",\"func\":\"connect\",\"id\":\"status-2\",\"eager\":1}")));
            kit.Reply("{\"type\":\"toy\",\"func\":\"status\",\"data\":{\"id\":\"status-2\",\"status\":202}}");
            Assert.True(kit.Until(() => kit.Cmds("status-2").Contains("DeviceType;"), 2));
            kit.ReplyToyData("status-2", "V:3:0;");
            Assert.True(kit.Until(() => kit.Tools.GetTypeById("status-2") == "vibrator"));

            kit.Tools.DisConnectToys(new List<string>() { "status-1" });
            Assert.True(kit.Until(() => kit.Sent.Contains("{\"type\":\"toy\",\"func\":\"disConnect\",\"id\":\"status-1\"}")));
            // Status 403 marks a toy disconnected, as 202 marked it connected, and
            // onConnectChangeEvent reports it with false.
            kit.Reply("{\"type\":\"toy\",\"func\":\"status\",\"data\":{\"id\":\"status-1\",\"status\":403}}");
            Assert.True(kit.Until(() => changes.Contains("status-1False")));
            Assert.False(kit.Tools.IsConnected("status-1"));

            kit.Tools.DisConnectAllToys();
            // DisConnectAllToys writes one disConnects message with no id.
            Assert.True(kit.Until(() => kit.Sent.Contains("{\"type\":\"toy\",\"func\":\"disConnects\"}")));
            MivaTorTools.onConnectChangeEvent.RemoveListener(onChange);
        }

        [Fact]
        public void DataReportingIsCheckedSwitchedAndReachesTheToysListeners()
        {
            var enabled = new List<string>();
            var events = new List<string>();
            UnityAction<string> onEnabled = id => enabled.Add(id);
            UnityAction<string, BrilenorDataReportingEventType, int, int> onData = (id, type, a, value) => events.Add(id + " " + type + " " + a + " " + value);
            MivaTorTools.onGetToyDataReportingEnabled.AddListener(onEnabled);
            // Connect leaves two CheckDR; commands for the toy, which the Skip calls below step
            // over.
            kit.Connect("report-1", "V", 3);

            // CheckDR:1; tells the kit the toy reports data, which sets isSupportDataReporting and
            // raises onGetToyDataReportingEnabled.
            kit.ReplyToyData("report-1", "CheckDR:1;");
            Assert.True(kit.Until(() => enabled.Contains("report-1")));
            Assert.True(MivaTorTools.allBrilenorToys.Find(t => t.id == "report-1").isSupportDataReporting);

            kit.Tools.SetDataReportingMode("report-1", true);
            kit.Tools.AddDataReportingListener("report-1", onData);
            // Switching reporting on writes Notify:On; then Gser:3;, in that order.
            Assert.True(kit.Until(() => kit.Cmds("report-1").Skip(2).SequenceEqual(new[] { "Notify:On;", "Gser:3;" })));
            kit.ReplyToyData("report-1", "Evt:1:2:30;");
            kit.ReplyToyData("report-1", "Gser:4:1;");
            // Evt:1:2:30; gives one SHAKE_TIMES event with 2 and 30; Gser:4:1; gives two, SHAKE
            // with -1 and 20, then SHAKE_TIMES with 0 and 1, so three in all.
            Assert.True(kit.Until(() => events.Count == 3));
            Assert.Equal(new[] { "report-1 SHAKE_TIMES 2 30", "report-1 SHAKE -1 20", "report-1 SHAKE_TIMES 0 1" }, events);

            kit.Tools.RemoveDataReportingListener("report-1", onData);
            // With the listener removed, this event reaches nobody, so the count stays at 3.
            kit.ReplyToyData("report-1", "Evt:0:1:5;");
            kit.Tools.SetDataReportingMode("report-1", false);
            // Skip(4) steps over the two CheckDR; and the two switch-on commands; switching off
            // writes Notify:Off; then Gser:0;.
            Assert.True(kit.Until(() => kit.Cmds("report-1").Skip(4).SequenceEqual(new[] { "Notify:Off;", "Gser:0;" })));
            Assert.Equal(3, events.Count);
            MivaTorTools.onGetToyDataReportingEnabled.RemoveListener(onEnabled);
        }

        [Fact]
        public void BatteryRepliesReachListenersWithOrWithoutTheirPrefix()
        {
            var levels = new List<string>();
            UnityAction<string, string> listener = (id, level) => levels.Add(id + ":" + level);
            MivaTorTools.onGetBatteryEvent.AddListener(listener);
            kit.Connect("battery-1", "V", 3);
            kit.Tools.GetBattery("battery-1");
            Assert.True(kit.Until(() => kit.Cmds("battery-1").Contains("Battery;")));

            // s85; is taken without its leading s, bad; is not a level and raises nothing, and 72;
            // is taken as it is; the toy keeps the last level.
            kit.ReplyToyData("battery-1", "s85;");
            kit.ReplyToyData("battery-1", "bad;");
            kit.ReplyToyData("battery-1", "72;");
            Assert.True(kit.Until(() => levels.Count == 2));
            Assert.Equal(new[] { "battery-1:85", "battery-1:72" }, levels);
            Assert.Equal("72", MivaTorTools.allBrilenorToys.Find(t => t.id == "battery-1").battery);
            MivaTorTools.onGetBatteryEvent.RemoveListener(listener);
        }

        static object[] Row(string symbol, int version, string[] functions, string[] pattern = null)
        {
            // The pattern's expected commands default to those of SendFunctions when a row gives
            // none.
            return new object[] { symbol, version, functions, pattern ?? functions };
        }

        // What SendFunctions, and a pattern step, send at strength 4 for a toy of each configured type.
        public static IEnumerable<object[]> ConfiguredTypes()
        {
            yield return Row("V", 1, new[] { "Vibrate:4;" });
            yield return Row("R", 1, new[] { "Vibrate:4;", "Rotate:4;" });
            // A pattern sets the pump level that its strengths average to: 4 gives 1.
            yield return Row("P", 1, new[] { "Vibrate:4;", "Air:Level:4;" }, new[] { "Vibrate:4;", "Air:Level:1;" });
            yield return Row("F", 1, new[] { "Finger:4;", "Suction:4;" });
            yield return Row("O", 1, new[] { "Slap:4;" });
            // An XMachine thrusts for vibrate.
            yield return Row("X", 1, new[] { "Thrusting:4;", "Thrusting:4;" });
            // Inside the version range of the multi-motor command, one command drives every motor.
            yield return Row("T3", 3, new[] { "Multiply:4:4:4;" });
            // A pattern steps depth: 4 gives 1.
            yield return Row("TH", 3, new[] { "Multiply:4:4:4;" }, new[] { "Air:Level:1;", "Multiply:4:1:-1;" });
            yield return Row("TH", 9, new[] { "Air:Level:4;", "Thrusting:4;", "Depth:4;" }, new[] { "Air:Level:1;", "Thrusting:4;", "Depth:1;" });
        }

        [Theory]
        [MemberData(nameof(ConfiguredTypes))]
        public void EachConfiguredTypeIsSentStoppedAndPatternedWithTheCommandsItsListAllows(string symbol, int version, string[] expected, string[] pattern)
        {
            var id = "config-" + symbol + version;
            var ids = new List<string>() { id };
            kit.Connect(id, symbol, version);
            // Every command type but POSITION and EMPTY, each at 4; the toy's type picks which of
            // them go out and in what form.
            var all = Commands(4, BrilenorCommandType.VIBTATE, BrilenorCommandType.VIBTATE1, BrilenorCommandType.VIBTATE2, BrilenorCommandType.VIBTATE3,
                BrilenorCommandType.ROTATE, BrilenorCommandType.PUMP, BrilenorCommandType.THRUSTRING, BrilenorCommandType.FINGERING,
                BrilenorCommandType.SUCTION, BrilenorCommandType.DEPTH, BrilenorCommandType.OSCILLATE);
            // A stop sends each of the row's commands at 0: Air:Level:4; becomes Air:Level:0; and
            // Multiply:4:4:4; becomes Multiply:0:0:0;.
            var zeros = Sorted(expected.Select(c => c.Replace(":4", ":0")));
            var before = kit.Cmds(id).Count;

            // SendFunctions and SendPattern stop the toy first, then send.
            kit.Tools.SendFunctions(ids, all, 0);
            // SendFunctions writes a stop batch, then the send batch, so an R toy with two
            // expected commands adds four.
            Assert.True(kit.Until(() => kit.Cmds(id).Count == before + 2 * expected.Length));
            kit.Tools.StopAll(ids);
            Assert.True(kit.Until(() => kit.Cmds(id).Count == before + 3 * expected.Length));
            // An empty type list, one strength of 4 and a duration of 0 make an endless pattern;
            // before it starts, one more stop batch is written.
            kit.Tools.SendPattern(ids, new List<BrilenorCommandType>(), new List<int>() { 4 }, 0, 100);
            // The endless pattern keeps writing, so the count is a lower bound, and StopAll halts
            // it; the checks below read only the first five blocks.
            Assert.True(kit.Until(() => kit.Cmds(id).Count >= before + 4 * expected.Length + pattern.Length));
            kit.Tools.StopAll(ids);
            // Blocks in order: the stop and the send of SendFunctions, the StopAll, the stop of
            // SendPattern, then the pattern's first step.
            var cmds = kit.Cmds(id).Skip(before).ToList();
            Assert.Equal(zeros, Sorted(cmds.Take(expected.Length)));
            Assert.Equal(Sorted(expected), Sorted(cmds.Skip(expected.Length).Take(expected.Length)));
            Assert.Equal(zeros, Sorted(cmds.Skip(2 * expected.Length).Take(expected.Length)));
            Assert.Equal(zeros, Sorted(cmds.Skip(3 * expected.Length).Take(expected.Length)));
            Assert.Equal(Sorted(pattern), Sorted(cmds.Skip(4 * expected.Length).Take(pattern.Length)));
        }

        [Fact]
        public void RunningAndPauseTimesAlternateTheCommandsWithStops()
        {
            kit.Connect("running-1", "V", 1);
            // Over 2.2 s of frames with these times, the test expects the command to go out at
            // least twice, with a stop between any two sends and a stop last; Skip(2) drops the
            // CheckDR; pair.
            kit.Tools.SendFunctions(new List<string>() { "running-1" }, Commands(5, BrilenorCommandType.VIBTATE), 1.5f, 0.5f, 0.3f);
            kit.Frames(2.2);
            var cmds = kit.Cmds("running-1").Skip(2).ToList();
            Assert.True(cmds.Count(c => c == "Vibrate:5;") >= 2);
            Assert.Equal("Vibrate:0;", cmds.Last());
            for (int i = 1; i < cmds.Count; i++)
            {
                Assert.False(cmds[i] == "Vibrate:5;" && cmds[i - 1] == "Vibrate:5;");
            }
        }

        [Fact]
        public void PositionToyTakesStrokeCommandsStopsToTheFullStrokeAndTakesPositions()
        {
            kit.Connect("stroke-1", "S", 1);
            var stroke = new BrilenorSolaceProCommand() { type = BrilenorCommandType.POSITION, strokeLow = 10, strokeHeight = 90 };
            var commands = new List<BrilenorCommand>() { stroke, new BrilenorCommand() { type = BrilenorCommandType.THRUSTRING, value = 7 } };
            kit.Tools.SendFunctions(new List<string>() { "stroke-1" }, commands, 0);
            // Four counts the two CheckDR; commands, the stop and the stroke send.
            Assert.True(kit.Until(() => kit.Cmds("stroke-1").Count == 4));
            // The stop writes the same frame with speed 0 and strokes 0x00 to 0x64, 0 to 100,
            // whatever stroke was sent before.
            kit.Tools.StopAll(new List<string>() { "stroke-1" });
            Assert.True(kit.Until(() => kit.Cmds("stroke-1").Count == 5));
            kit.Tools.SetPosition("stroke-1", 150);
            // Position 150 goes out as 100, the top of the range.
            Assert.True(kit.Until(() => kit.Cmds("stroke-1").Count == 6));
            // Speed is thrust 7 times 5, 0x23, between strokes 0x0A and 0x5A.
            Assert.Equal(new[] { "463E895453D13FD625", "464C56533A230A5A3B", "463E895453D13FD625", "FSetSite:100;" }, kit.Cmds("stroke-1").Skip(2));
        }

        [Fact]
        public void PatternStepsThroughItsStrengthsForTheTypesTheToyHasThenStops()
        {
            kit.Connect("pattern-1", "V", 1);
            var types = new List<BrilenorCommandType>() { BrilenorCommandType.VIBTATE, BrilenorCommandType.ROTATE };
            // A V toy drops the ROTATE type; strengths 5 and 10 are sent in turn, and a stop ends
            // the pattern without a StopAll from the test.
            kit.Tools.SendPattern(new List<string>() { "pattern-1" }, types, new List<int>() { 5, 10 }, 1f, 300);
            kit.Frames(1.6);
            var cmds = kit.Cmds("pattern-1").Skip(2).ToList();
            Assert.Equal(new[] { "Vibrate:0;", "Vibrate:5;", "Vibrate:10;", "Vibrate:5;" }, cmds.Take(4));
            Assert.Equal("Vibrate:0;", cmds.Last());
            Assert.DoesNotContain(cmds, c => c.StartsWith("Rotate"));
        }

        [Fact]
        public void PresetPlaysItsModesStrengthsEveryHalfSecond()
        {
            kit.Connect("preset-1", "V", 1);
            // Mode 2 at 0.8 over 1.3 s of frames: the test expects a stop, Vibrate:20;, Vibrate:0;
            // and a closing stop.
            kit.Tools.SendPreset(new List<string>() { "preset-1" }, 2, 0.8f);
            kit.Frames(1.3);
            Assert.Equal(new[] { "Vibrate:0;", "Vibrate:20;", "Vibrate:0;", "Vibrate:0;" }, kit.Cmds("preset-1").Skip(2));
        }

        [Theory]
        [InlineData(3, false)]
        [InlineData(3, true)]
        [InlineData(9, false)]
        [InlineData(9, true)]
        public void PatternDepthIsSteppedOnceFromItsStrength(int version, bool withPump)
        {
            var id = "depth-" + version + withPump;
            kit.Connect(id, "TH", version);
            var types = new List<BrilenorCommandType>() { BrilenorCommandType.DEPTH };
            if (withPump)
            {
                types.Add(BrilenorCommandType.PUMP);
            }
            // An endless pattern, stopped once three steps are out.
            kit.Tools.SendPattern(new List<string>() { id }, types, new List<int>() { 5, 10, 18 }, 0, 100);
            // Version 3 takes the multi-motor command, whose motors are thrust, depth and pump.
            Func<IEnumerable<string>> depths = () => kit.Cmds(id).Where(c => c.StartsWith("Depth:") || c.StartsWith("Multiply:-1:"))
                .Select(c => c.Split(':', ';')[version == 3 ? 2 : 1]).Where(d => d != "0");
            // For Multiply:-1:2:-1; Split gives Multiply, -1, 2, -1 and an empty end, so index 2
            // is the depth; for Depth:2; index 1 is. Zeros, which come from stops, are left out.
            Assert.True(kit.Until(() => depths().Count() >= 3));
            kit.Tools.StopAll(new List<string>() { id });
            // Strengths 5, 10 and 18 step depth to 1, 2 and 3, one command each.
            Assert.Equal(new[] { "1", "2", "3" }, depths().Take(3));
            // Strengths 5, 10 and 18 give pump levels 1, 2 and 3, whose average is sent.
            Assert.Equal(withPump, kit.Cmds(id).Contains("Air:Level:2;"));
        }

        [Fact]
        public void PositionPatternIsSentInPacksOfSixtyPointsAndItsEchoesReachListeners()
        {
            var events = new List<string>();
            UnityAction<MivaTorTools.PatternV2ActionType, string, int> listener = (action, id, count) => events.Add(action + " " + id + " " + count);
            MivaTorTools.onPatternV2Event.AddListener(listener);
            // 61 points, each with time 2500; the first position, 150, lies above the 0 to 100
            // range.
            var points = Enumerable.Range(0, 61).Select(i => new PositionPatternValue() { time = 2500, position = i == 0 ? 150 : 50 }).ToList();
            // F0 is 240, the bytes of 60 four-byte points, and 04 is those of the one point left
            // over; position 150 goes out as 64, which is 100, and 50 as 32.
            var first = "AA86F0" + "19000064" + string.Concat(Enumerable.Repeat("19000032", 59)) + "99";
            var second = "AA8504" + "19000032" + "E1";

            kit.Tools.PatternV2SetUp("v2-1", points);
            Assert.True(kit.Until(() => kit.Cmds("v2-1").Count == 2));
            // The same list set up again gives the same packs.
            kit.Tools.PatternV2SetUp("v2-1", points);
            Assert.True(kit.Until(() => kit.Cmds("v2-1").Count == 4));
            kit.Tools.PlayPatternV2("v2-1");
            kit.Tools.StopPatternV2("v2-1");
            Assert.True(kit.Until(() => kit.Cmds("v2-1").Count == 6));
            Assert.Equal(new[] { first, second, first, second, "AA8A010222", "AA8A0100A1" }, kit.Cmds("v2-1"));
            // Setting up leaves the caller's list unchanged.
            Assert.Equal(2500, points[0].time);

            // The setup echo gives the count as a hex byte: 3D is 61.
            kit.Reply("{\"type\":\"toy\",\"func\":\"binary\",\"data\":{\"id\":\"v2-1\",\"data\":\"AA8602003D\"}}");
            kit.Reply("{\"type\":\"toy\",\"func\":\"binary\",\"data\":{\"id\":\"v2-1\",\"data\":\"AA8A0102\"}}");
            Assert.True(kit.Until(() => events.Count == 2));
            Assert.Equal(new[] { "SETUP v2-1 61", "PLAY_OR_STOP v2-1 0" }, events);
            MivaTorTools.onPatternV2Event.RemoveListener(listener);
        }

        [Fact]
        public void TableChecksumDependsOnTheBytes()
        {
            // Only the last byte differs, and the checksum changes with it.
            Assert.Equal(0x38, kit.Tools.ComputeChecksumWithRefinRefout(0xAA, 0x8A, 0x01, 0x00));
            Assert.Equal(0xBB, kit.Tools.ComputeChecksumWithRefinRefout(0xAA, 0x8A, 0x01, 0x02));
        }

        [Fact]
        public void UnplugAndPlugBackReportTheirCodes()
        {
            var codes = new List<int>();
            UnityAction<int> listener = c => codes.Add(c);
            MivaTorTools.onResultCodeEvent.AddListener(listener);
            // Unplugging raises code 102 and sets the USB state to -1; plugging back raises 101
            // and sets it to 0, leaving the adapter plugged in for the tests that follow.
            kit.Adapter.Unplug();
            Assert.True(kit.Until(() => codes.Contains(102)));
            Assert.Equal(-1, kit.Tools.getUsbState());
            kit.Adapter.PlugBack();
            Assert.True(kit.Until(() => codes.Contains(101)));
            Assert.Equal(0, kit.Tools.getUsbState());
            MivaTorTools.onResultCodeEvent.RemoveListener(listener);
        }
    }
}
