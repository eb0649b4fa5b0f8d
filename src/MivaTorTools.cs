using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using HidLibrary;
using Brilenor.UnityKit.Dongle;
using System.IO;
using System.Threading;
using System.Text;
using UnityEngine.Events;
using Brilenor.UnityKit;
using System.Linq;
using System.Collections.Concurrent;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Brilenor.UnityKit.Dongle
{

    public class MivaTorTools : MonoBehaviour
    {
        const int VendorId = 0x1915;
        const int ProductId = 0x520A;

        const int VendorIdNew = 0x1A86;
        const int ProductIdNew = 0xE429;

        static HidDevice device;
        static MivaTorTools Instance;


        static Thread readThread;
        static Thread writeThread;

        Coroutine continueConnectCoroutine;

        const byte polynomial = 177;

        // usb 适配器的当前状态信息
        int usbState = -1;

        private ConcurrentDictionary<string, string> allToysType = new ConcurrentDictionary<string, string>();
        // 已经发送 扫描指令
        bool scanEnd = false;

        static public Dictionary<string, List<BrilenorCommandType>> BrilenorSupportCommands = new Dictionary<string, List<BrilenorCommandType>>();
        static public List<MivaTorToy> allBrilenorToys = new List<MivaTorToy>();

        // 缓存字符串
        string cacheStr = "";

        object lockObj = new object();


        List<string> hasConnected = new List<string>();
        Dictionary<string, int> connectTimes = new Dictionary<string, int>();
        object timesLock = new object();
        bool dongleIsNew = false;



        // 是否支持当前adapter
        bool isSupport = false;


        /// <summary>
        /// resultCode事件
        /// </summary>
        static public OnResultCodeEvent onResultCodeEvent = new OnResultCodeEvent();
        /// <summary>
        /// 使用OnResultCodeEvent
        /// </summary>
        [System.Serializable]
        public class OnResultCodeEvent : UnityEvent<int> { }

        /// <summary>
        /// 获取到适配器信息( 包括是否支持命令）
        /// </summary>
        static public OnUsbInfoGetEvent onUsbInfoGetEvent = new OnUsbInfoGetEvent();
        public class OnUsbInfoGetEvent : UnityEvent<BrilenorUsbData> { }

        /// <summary>
        /// 扫描到新的玩具
        /// </summary>
        static public OnGetNewToyEvent onGetToyEvent = new OnGetNewToyEvent();
        public class OnGetNewToyEvent : UnityEvent<MivaTorToy> { }


        /// <summary>
        /// 玩具的链接状态改变（连接或者断开连接）
        /// </summary>
        static public OnConnectChangeEvent onConnectChangeEvent = new OnConnectChangeEvent();
        public class OnConnectChangeEvent : UnityEvent<string, bool> { }


        /// <summary>
        /// 获取到类型信息
        /// </summary>
        static public OnGetTypeEvent onGetTypeEvent = new OnGetTypeEvent();
        public class OnGetTypeEvent : UnityEvent<string, string> { }
        /// <summary>
        /// 获取到电量信息
        /// </summary>
        static public OnGetBatteryEvent onGetBatteryEvent = new OnGetBatteryEvent();
        public class OnGetBatteryEvent : UnityEvent<string, string> { }



        /// <summary>
        /// 是否支持数据上报
        /// </summary>
        static public OnGetToyDataReportingEnabled onGetToyDataReportingEnabled = new OnGetToyDataReportingEnabled();
        public class OnGetToyDataReportingEnabled : UnityEvent<string> { }

        /// <summary>
        /// 数据上报事件处理
        /// </summary>
        public class OnToyDataReportingEvent : UnityEvent<string, BrilenorDataReportingEventType, int, int> { }
        Dictionary<string, MivaTorTools.OnToyDataReportingEvent> dataReporting = new Dictionary<string, OnToyDataReportingEvent>();


        // 发送指令的缓存
        class SendStr
        {
            public string id;
            public int index;
            public string str;
            /// <summary>
            /// 是否是发送原始字符串
            /// </summary>
            public bool isSendType;
            public SendStr(string id, int index, string str, bool isSendType = false) { this.id = id; this.index = index; this.str = str; this.isSendType = isSendType; }
        }

        List<SendStr> cacheSendStr = new List<SendStr>();

        Dictionary<string, Coroutine> myCoroutine = new Dictionary<string, Coroutine>();

        /// <summary>
        /// 执行记录表
        /// </summary>
        List<string> operateLog = new List<string>();


        // 数据发送的队列缓存
        List<SendStr> sendStringList = new List<SendStr>();

        object sendObj = new object();


        List<SendStr> sendConnectStr = new List<SendStr>();

        object ConnectLock = new object();

        bool isConnecting = false;
        List<string> connectFlag = new List<string>();

        /// <summary>
        /// 当前玩具的数据上报是否打开
        /// </summary>
        Dictionary<string, bool> reportingModeOpen = new Dictionary<string, bool>();

        public byte[] crcTable = new byte[256];

        /// <summary>
        /// Counts connect attempts per toy. A reset sets the count to 0 and then counts the current
        /// attempt, so ConnectToys leaves it at 1. Retries raise it to 2, 3 and 4, and the next
        /// check sees 4 &gt; 3 and returns false, which allows one initial try plus three retries.
        /// An id seen for the first time is stored as 0 and allowed.
        /// </summary>
        private bool SetConnectTimes(string id, bool reCount = false)
        {
            lock (timesLock)
            {
                if (reCount == true)
                {
                    if (connectTimes.ContainsKey(id))
                    {
                        connectTimes[id] = 0;
                    }
                    else
                    {
                        connectTimes.Add(id, 0);
                    }
                }
                if (connectTimes.ContainsKey(id))
                {
                    if (connectTimes[id] > 3)
                    {
                        return false;
                    }
                    connectTimes[id] = connectTimes[id] + 1;
                    return true;
                }
                else
                {
                    connectTimes.Add(id, 0);
                    return true;
                }
            }
        }


        /// <summary>
        /// AssemblyReloadEvents_beforeAssemblyReload 改变之前释放下资源
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)] // UnityEditor 只能通过这种方式来创建一个事件监听器
        static void SceneAwake()
        {
            // Runs before the first scene loads. It creates one persistent component and registers
            // cleanup of the threads and the device before each script reload, because in the
            // editor a reload would otherwise leave them running. A built player has no reloads.
#if UNITY_EDITOR
            AssemblyReloadEvents.beforeAssemblyReload += AssemblyReloadEvents_beforeAssemblyReload;
#endif

            if (Instance == null)
            {
                var dongle = new GameObject("LovesenDongleTools");
                Instance = dongle.AddComponent<MivaTorTools>();
                DontDestroyOnLoad(dongle.gameObject);
            }
            var currentName = BrilenorForUnity.Current.name;

        }
        /// <summary>
        /// 获取当前类型支持的指令类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<BrilenorCommandType> GetSupportCommandsByType(string type)
        {
            if (BrilenorSupportCommands.ContainsKey(type.ToLower()))
            {
                return BrilenorSupportCommands[type.ToLower()];
            }
            else
            {
                return new List<BrilenorCommandType>();
            }
        }

        static Dictionary<string, string> wordToType = new Dictionary<string, string>();


        /// <summary>
        /// 读取支持的指令集合
        /// </summary>
        private void GetSupport()
        {
            var text = getSupportText();
            if ((!string.IsNullOrEmpty(text)))
            {
                // The config is JSON whose info field is itself a JSON string listing the types,
                // so it is parsed twice.
                var support = BrilenorJsonUtils.ToObject<SupportClasses>(text);
                var supports = BrilenorJsonUtils.ToObject<List<SupportToyType>>(support.info);
                for (int i = 0; i < supports.Count; i++)
                {
                    SupportToyType s = supports[i];
                    List<BrilenorCommandType> supportCommands = new List<BrilenorCommandType>();
                    if (s.func.f == true)
                    {
                        supportCommands.Add(BrilenorCommandType.FINGERING);
                    }
                    if (s.func.v == true)
                    {
                        supportCommands.Add(BrilenorCommandType.VIBTATE);
                    }
                    if (s.func.p == true)
                    {
                        supportCommands.Add(BrilenorCommandType.PUMP);
                    }
                    if (s.func.v1 == true)
                    {
                        supportCommands.Add(BrilenorCommandType.VIBTATE1);
                    }
                    if (s.func.v2 == true)
                    {
                        supportCommands.Add(BrilenorCommandType.VIBTATE2);
                    }
                    if (s.func.v3 == true)
                    {
                        supportCommands.Add(BrilenorCommandType.VIBTATE3);
                    }
                    if (s.func.r == true)
                    {
                        supportCommands.Add(BrilenorCommandType.ROTATE);
                    }
                    if (s.func.d == true)
                    {
                        supportCommands.Add(BrilenorCommandType.DEPTH);
                    }

                    if (s.func.t == true)
                    {
                        supportCommands.Add(BrilenorCommandType.THRUSTRING);
                    }
                    if (s.func.pos == true)
                    {
                        supportCommands.Add(BrilenorCommandType.POSITION);
                    }
                    if (s.func.o == true)
                    {
                        supportCommands.Add(BrilenorCommandType.OSCILLATE);
                    }
                    if (s.func.s == true)
                    {
                        supportCommands.Add(BrilenorCommandType.SUCTION);
                    }
                    // A type and each of its symbol aliases share one command list, and wordToType
                    // maps an alias back to its type. The first entry for a name wins.
                    if (!BrilenorSupportCommands.ContainsKey(s.type.ToLower()))
                    {
                        BrilenorSupportCommands.Add(s.type.ToLower(), supportCommands);
                    }
                    foreach (var m in s.symbol)
                    {
                        if (!BrilenorSupportCommands.ContainsKey(m.ToLower()))
                        {
                            BrilenorSupportCommands.Add(m.ToLower(), supportCommands);
                            wordToType.Add(m.ToLower(), s.type.ToLower());
                        }

                    }



                    if (s.supportMultiply != null && s.supportMultiply.Count > 0)
                    {
                        // Only the first supportMultiply entry of a type is used.
                        if (!supportMultiplyDic.ContainsKey(s.type.ToLower()))
                        {
                            supportMultiplyDic.Add(s.type.ToLower(), s.supportMultiply[0]);
                        }
                    }
                    if (s.motors != null && s.motors.Count > 0)
                    {
                        SupportMotors supportMotors = new SupportMotors();
                        supportMotors.motorsCommand = new List<BrilenorCommandType>();
                        foreach (var motor in s.motors)
                        {
                            if (motor.Count > 0)
                            {
                                // The last element of each motor entry names the command it
                                // drives. The list order fixes the value order in multi-motor
                                // commands.
                                var lastValue = motor[motor.Count - 1];
                                if (lastValue == "v")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.VIBTATE);
                                }
                                else if (lastValue == "v1")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.VIBTATE1);
                                }
                                else if (lastValue == "v2")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.VIBTATE2);
                                }
                                else if (lastValue == "v3")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.VIBTATE3);
                                }
                                else if (lastValue == "p")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.PUMP);
                                }
                                else if (lastValue == "r")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.ROTATE);
                                }

                                else if (lastValue == "s")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.SUCTION);
                                }

                                else if (lastValue == "f")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.FINGERING);
                                }
                                else if (lastValue == "d")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.DEPTH);
                                }
                                else if (lastValue == "t")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.THRUSTRING);
                                }
                                else if (lastValue == "pos")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.POSITION);
                                }
                                else if (lastValue == "o")
                                {
                                    supportMotors.motorsCommand.Add(BrilenorCommandType.OSCILLATE);
                                }

                            }
                        }
                        if (!supportMotorsDic.ContainsKey(s.type.ToLower()))
                        {
                            supportMotorsDic.Add(s.type.ToLower(), supportMotors);
                        }
                    }
                }
            }
        }


        class SupportMotors
        {
            public List<BrilenorCommandType> motorsCommand;
        }
        private static string getSupportText()
        {
            var reader = File.OpenText(Path.Combine(Application.streamingAssetsPath, "BrilenorToySupportConfig.json"));
            var str = reader.ReadToEnd();
            reader.Close();
            return str;
        }

        class SupportClasses
        {
            public string info;
        }


        private static void AssemblyReloadEvents_beforeAssemblyReload()
        {
            // Aborting the threads before disposing the device keeps them from using a closed
            // handle.
            if (readThread != null) { readThread.Abort(); readThread = null; }
            if (writeThread != null) { writeThread.Abort(); writeThread = null; }
            if (device != null) { device.Dispose(); device.CloseDevice(); device = null; }
        }

        public static MivaTorTools GetInstance()
        {
            return Instance;
        }

        private void Start()
        {
            // The last matching adapter found is used. usbState is -1 with no adapter, 0 when one
            // is found but not opened, and 1 when it is open.
            var devices = HidLibrary.HidDevices.Enumerate();
            foreach (var d in devices)
            {
                if (d.Attributes.VendorId == VendorId && d.Attributes.ProductId == ProductId)
                {
                    device = d;
                    usbState = 0;
                }
                else if (d.Attributes.VendorId == VendorIdNew && d.Attributes.ProductId == ProductIdNew)
                {
                    dongleIsNew = true;
                    device = d;
                    usbState = 0;
                }
            }
            if (device != null)
            {
                isSupport = true;
                try
                {
                    device.OpenDevice();
                    usbState = 1;
                }
                catch (Exception)
                {
                    usbState = 0;
                }
                device.Inserted += Device_Inserted;
                device.Removed += Device_Removed;

                readThread = new Thread(ReadThread);
                readThread.Priority = System.Threading.ThreadPriority.Highest;
                readThread.Start();

                writeThread = new Thread(WriteThread);
                writeThread.Priority = System.Threading.ThreadPriority.Highest;
                writeThread.Start();
            }
            else
            {
                isSupport = false;
                if (onResultCodeEvent != null)
                {
                    // Result code 99 is reported when no supported adapter is present, and the
                    // public calls that check isSupport also return it.
                    BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(99); });
                }
            }
        }

        /// <summary>
        /// 是否支持当前设备
        /// </summary>
        /// <returns></returns>
        public bool IsSupportBrilenorAdapter()
        {
            return isSupport;
        }

        /// <summary>
        /// 是否正在扫描
        /// </summary>
        /// <returns></returns>
        public bool isScanning()
        {
            return !scanEnd;
        }
        /// <summary>
        /// 获取 当前usb 设备的状态
        /// </summary>
        /// <returns></returns>
        public int getUsbState()
        {
            return usbState;
        }

        void ReadThread()
        {
            while (true)
            {
                try
                {
                    lock (lockObj)
                    {
                        // The lock serializes reads. Each report is awaited synchronously on this
                        // thread.
                        HidDeviceData rep = device.ReadAsync(0).Result;

                        if (rep.Status == HidDeviceData.ReadStatus.Success)
                        {
                            int i = 0;
                            // The two adapters frame reports differently. On the newer one byte 1
                            // holds the payload length and the payload starts at byte 2. On the
                            // older one the payload starts at byte 1 and ends at the first zero
                            // byte after byte 0.
                            if (dongleIsNew)
                            {
                                i = rep.Data[1];
                            }
                            else
                            {
                                for (int index = 0; index < rep.Data.Length; index++)
                                {
                                    if (rep.Data[index] == 0 && index != 0)
                                    {
                                        i = index;
                                        break;
                                    }
                                }
                            }

                            // On the old adapter the payload length is the index of the
                            // terminating zero minus 1, because the payload starts at byte 1. For
                            // example, a zero at index 40 gives 39 payload bytes.
                            var arr = new byte[i - 1];
                            if (dongleIsNew)
                            {
                                arr = new byte[i];
                            }
                            for (int k = 0; k < arr.Length; k++)
                            {
                                if (dongleIsNew)
                                {
                                    arr[k] = rep.Data[k + 2];
                                }
                                else
                                {
                                    arr[k] = rep.Data[k + 1];
                                }
                            }
                            string s = Encoding.ASCII.GetString(arr);
                            CommonResult result = null;
                            try
                            {
                                // A JSON reply can span several HID reports, so the text is
                                // collected until it parses. A parse failure keeps the buffer and
                                // waits for the next report. A report that starts with '{' starts a
                                // new message and drops text left from one that never parsed.
                                if (cacheStr != "" && !s.StartsWith("{"))
                                {
                                    cacheStr += s;
                                }
                                else
                                {
                                    cacheStr = s;
                                }
                                result = BrilenorJsonUtils.ToObject<CommonResult>(cacheStr);
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            // The outer type and func fields choose the concrete reply class, and
                            // the same buffered text is parsed again into it.
                            if (result != null)
                            {
                                try
                                {
                                    switch (result.type)
                                    {
                                        case "usb":
                                            switch (result.func)
                                            {
                                                case "info":
                                                    var usbResult = BrilenorJsonUtils.ToObject<BrilenorUsbResult>(cacheStr);
                                                    if (usbResult.result == 200)
                                                    {
                                                        BrilenorForUnity.QueueOnMainThread(() =>
                                                        {
                                                            onUsbInfoGetEvent.Invoke(usbResult.data);
                                                        });
                                                    }
                                                    else
                                                    {
                                                        if (onResultCodeEvent != null)
                                                        {
                                                            BrilenorForUnity.QueueOnMainThread(() =>
                                                            {
                                                                onResultCodeEvent.Invoke(usbResult.result);
                                                            });
                                                        }
                                                    }
                                                    break;
                                                case "search":
                                                    var toysCollection = BrilenorJsonUtils.ToObject<BrilenorToyResult>(cacheStr);
                                                    if (toysCollection.result == 0)
                                                    {
                                                        var toy = toysCollection.data;

                                                        // The toy is looked up on the main thread, where the
                                                        // list changes, so two replies add a new toy once.
                                                        BrilenorForUnity.QueueOnMainThread(() =>
                                                        {
                                                            var existsIndex = allBrilenorToys.FindIndex(t => { return t.id == toy.id; });
                                                            if (existsIndex == -1)
                                                            {
                                                                allBrilenorToys.Add(toy);
                                                            }
                                                            else
                                                            {
                                                                allBrilenorToys[existsIndex] = toy;
                                                            }
                                                        });
                                                        BrilenorForUnity.QueueOnMainThread(() => { onGetToyEvent.Invoke(toy); });
                                                    }
                                                    else if (toysCollection.result == 206)
                                                    {
                                                        scanEnd = true;
                                                    }
                                                    else
                                                    {
                                                        BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(toysCollection.result); });
                                                    }
                                                    break;
                                                case "phy_status":
                                                    var phyStatus = BrilenorJsonUtils.ToObject<BrilenorToyPhyStatus>(cacheStr);
                                                    if (phyStatus.data.id != null)
                                                    {
                                                        if (!allToysType.ContainsKey(phyStatus.data.id))
                                                        {
                                                            GetDeviceType(phyStatus.data.id);
                                                        }
                                                    }
                                                    break;
                                                case "stopSearch":
                                                    scanEnd = true;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            break;
                                        case "stopSearch":
                                            scanEnd = true;
                                            break;
                                        case "toy":
                                            switch (result.func)
                                            {
                                                case "status":

                                                    var statusResult = BrilenorJsonUtils.ToObject<BrilenorToyStatusResult>(cacheStr);
                                                    var status = statusResult.data;
                                                    var statusIndex = allBrilenorToys.FindIndex(t => { return t.id == status.id; });
                                                    // Status 400 and 202 mean the toy is connected and
                                                    // 403 means it is disconnected. For a connected toy
                                                    // whose type is already known the pending connect is
                                                    // completed directly; otherwise a type query is sent,
                                                    // through the connect queue while the toy is pending,
                                                    // and the answer completes the connect.
                                                    if (status.status == 400 || status.status == 202)
                                                    {
                                                        if (allToysType.ContainsKey(status.id))
                                                        {
                                                            SetOrGetConnectCompleted(status.id, null, true, false, false);
                                                        }
                                                        else
                                                        {
                                                            GetDeviceType(status.id, SetOrGetConnectCompleted(status.id, null, false, false, true) != null);
                                                        }

                                                        // The toy list is changed on the main thread here
                                                        // because listeners are invoked in the same step.
                                                        // The index was looked up on the reader thread
                                                        // before the callback was queued.
                                                        BrilenorForUnity.QueueOnMainThread(() =>
                                                        {
                                                            if (statusIndex == -1)
                                                            {
                                                                var toy = new MivaTorToy();
                                                                toy.isConnected = true;
                                                                toy.id = status.id;
                                                                toy.name = "";
                                                                if (!hasConnected.Contains(status.id))
                                                                {
                                                                    hasConnected.Add(status.id);
                                                                }

                                                                MivaTorTools.allBrilenorToys.Add(toy);
                                                                MivaTorTools.onGetToyEvent.Invoke(toy);
                                                                MivaTorTools.onConnectChangeEvent.Invoke(status.id, true);


                                                            }
                                                            else
                                                            {
                                                                MivaTorTools.allBrilenorToys[statusIndex].isConnected = true;
                                                                MivaTorTools.onConnectChangeEvent.Invoke(status.id, true);
                                                            }
                                                        });
                                                    }
                                                    else if (status.status == 403)
                                                    {
                                                        if (statusIndex != -1)
                                                        {
                                                            allBrilenorToys[statusIndex].isConnected = false;
                                                        }
                                                        BrilenorForUnity.QueueOnMainThread(() =>
                                                        {
                                                            if (statusIndex == -1)
                                                            {
                                                                var toy = new MivaTorToy();
                                                                toy.isConnected = false;
                                                                toy.id = status.id;
                                                                toy.name = "";

                                                                MivaTorTools.allBrilenorToys.Add(toy);
                                                                MivaTorTools.onGetToyEvent.Invoke(toy);
                                                                MivaTorTools.onConnectChangeEvent.Invoke(status.id, false);
                                                            }
                                                            else
                                                            {
                                                                MivaTorTools.allBrilenorToys[statusIndex].isConnected = false;
                                                                MivaTorTools.onConnectChangeEvent.Invoke(status.id, false);
                                                            }
                                                        });
                                                    }
                                                    break;
                                                case "connect":
                                                    var connectResult = BrilenorJsonUtils.ToObject<ConnectResult>(cacheStr);
                                                    // 201 only echoes that the request arrived and just
                                                    // reads the pending head. 202 is success and is
                                                    // credited to the oldest pending toy, because the
                                                    // reply carries no id; its type query goes through the
                                                    // connect queue, since the ordinary queue waits while
                                                    // the toy is pending. Any other code goes to
                                                    // onResultCodeEvent.
                                                    if (connectResult.result == 201)
                                                    {
                                                        SetOrGetConnectCompleted(null, null, false, true, false);
                                                    }
                                                    else if (connectResult.result == 202)
                                                    {
                                                        var first = SetOrGetConnectCompleted(null, null, false, true, false);
                                                        var index = first == null ? -1 : MivaTorTools.allBrilenorToys.FindIndex(t => { return t.id == first[0].id; });
                                                        if (index != -1)
                                                        {
                                                            MivaTorTools.allBrilenorToys[index].isConnected = true;
                                                        }
                                                        if (first != null)
                                                        {
                                                            if (!allToysType.ContainsKey(first[0].id))
                                                            {
                                                                GetDeviceType(first[0].id);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(connectResult.result); });
                                                    }
                                                    break;
                                                case "toyData":
                                                    var getTypeResult = BrilenorJsonUtils.ToObject<GetTypeResult>(cacheStr);
                                                    var type = getTypeResult.data;
                                                    // toyData replies are told apart by their text.
                                                    // CheckDR marks data-reporting support. Evt lines
                                                    // have the form Evt:type:a:value;. Gser lines have
                                                    // the form Gser:value:flag;. A line with three or
                                                    // more colon parts is a device-type reply, and a
                                                    // single part is a battery level.
                                                    if (getTypeResult.data.data.Contains("CheckDR"))
                                                    {
                                                        var toyIndex = allBrilenorToys.FindIndex(t => { return t.id == getTypeResult.data.id; });
                                                        if (toyIndex != -1)
                                                        {
                                                            allBrilenorToys[toyIndex].isSupportDataReporting = true;
                                                        }
                                                        BrilenorForUnity.QueueOnMainThread(() =>
                                                        {
                                                            onGetToyDataReportingEnabled.Invoke(getTypeResult.data.id);
                                                        });
                                                    }
                                                    else if (getTypeResult.data.data.Contains("Evt"))
                                                    {
                                                        var strArr = getTypeResult.data.data.Split(':');
                                                        if (strArr.Length == 4)
                                                        {
                                                            var eventType = (BrilenorDataReportingEventType)Convert.ToInt32(strArr[1]);
                                                            var intType = Convert.ToInt32(strArr[2]);
                                                            // The last field ends with ';', so only the text
                                                            // before it is parsed. For example, Evt:1:2:30;
                                                            // gives type 1, value 2 and 30.
                                                            var value = Convert.ToInt32(strArr[3].Split(';')[0]);
                                                            BrilenorForUnity.QueueOnMainThread(() =>
                                                            {
                                                                if (dataReporting.ContainsKey(getTypeResult.data.id))
                                                                {
                                                                    dataReporting[getTypeResult.data.id].Invoke(getTypeResult.data.id, eventType, intType, value);
                                                                }
                                                            });
                                                        }
                                                    }
                                                    else if (getTypeResult.data.data.Contains("Gser"))
                                                    {

                                                        var strArr = getTypeResult.data.data.Split(':');

                                                        if (strArr.Length == 3)
                                                        {
                                                            var eventType = BrilenorDataReportingEventType.SHAKE;
                                                            var value = Convert.ToInt32(strArr[1]);
                                                            var value2 = Convert.ToInt32(strArr[2].Split(';')[0]);
                                                            BrilenorForUnity.QueueOnMainThread(() =>
                                                            {
                                                                if (dataReporting.ContainsKey(getTypeResult.data.id))
                                                                {
                                                                    // The shake value is scaled by 5 before it is
                                                                    // reported. For example, Gser:4:1; reports 20 and
                                                                    // then one extra SHAKE_TIMES event, because the flag
                                                                    // is 1.
                                                                    dataReporting[getTypeResult.data.id].Invoke(getTypeResult.data.id, eventType, -1, value * 5);
                                                                    if (value2 == 1)
                                                                    {
                                                                        dataReporting[getTypeResult.data.id].Invoke(getTypeResult.data.id, BrilenorDataReportingEventType.SHAKE_TIMES, 0, 1);
                                                                    }
                                                                }
                                                            });
                                                        }
                                                    }
                                                    else
                                                    {
                                                        var types = type.data.Split(':');

                                                        if (types.Length >= 3)
                                                        {
                                                            // A device-type reply reads name:version:... The
                                                            // name is mapped to a canonical lowercase type
                                                            // through the aliases from the config file, and an
                                                            // unknown name becomes Other. The version is
                                                            // compared later against a type's multi-motor
                                                            // version range.
                                                            var name = types[0];

                                                            var version = Convert.ToInt32(types[1]);
                                                            if (wordToType.ContainsKey(name.ToLower()))
                                                            {
                                                                type.type = wordToType[name.ToLower()];
                                                            }
                                                            else
                                                            {
                                                                type.type = "Other";
                                                            }
                                                            var toyIndex = allBrilenorToys.FindIndex(t => { return t.id == getTypeResult.data.id; });
                                                            if (toyIndex != -1)
                                                            {
                                                                allBrilenorToys[toyIndex].type = type.type;
                                                                allBrilenorToys[toyIndex].isConnected = true;
                                                                allBrilenorToys[toyIndex].version = version;
                                                                BrilenorForUnity.QueueOnMainThread(() => { onConnectChangeEvent.Invoke(type.id, true); });
                                                                if (allBrilenorToys[toyIndex].isSupportDataReporting == false)
                                                                {
                                                                    CheckDataReportingEnable(getTypeResult.data.id);
                                                                }
                                                            }
                                                            allToysType.TryAdd(getTypeResult.data.id, getTypeResult.data.type);
                                                            type.version = Convert.ToInt32(types[1]);
                                                            BrilenorForUnity.QueueOnMainThread(() => { onGetTypeEvent.Invoke(type.id, type.type); });

                                                            // Receiving the type completes the pending connect
                                                            // for this toy, and this lets the write thread move
                                                            // on to the next pending toy.
                                                            SetOrGetConnectCompleted(type.id, null, true, false, false);


                                                            CheckDataReportingEnable(getTypeResult.data.id);

                                                        }
                                                        else if (types.Length == 1)
                                                        {

                                                            var strBattery = types[0].Replace(";", "");
                                                            var toyIndex = allBrilenorToys.FindIndex(t => { return t.id == getTypeResult.data.id; });
                                                            // A battery reply may carry an 's' prefix, which is
                                                            // stripped. For example, s85; gives "85". A value
                                                            // that is not an integer is ignored without raising
                                                            // an event.
                                                            if (strBattery[0] == 's')
                                                            {
                                                                var bi = strBattery.Substring(1);

                                                                try
                                                                {
                                                                    var t = Convert.ToInt32(bi);
                                                                    BrilenorForUnity.QueueOnMainThread(() => { onGetBatteryEvent.Invoke(type.id, bi); });
                                                                    if (toyIndex != -1)
                                                                    {
                                                                        allBrilenorToys[toyIndex].battery = bi;
                                                                    }
                                                                }
                                                                catch (Exception)
                                                                {

                                                                }
                                                            }
                                                            else
                                                            {
                                                                try
                                                                {
                                                                    var t = Convert.ToInt32(strBattery);
                                                                    BrilenorForUnity.QueueOnMainThread(() => { onGetBatteryEvent.Invoke(type.id, strBattery); });
                                                                    if (toyIndex != -1)
                                                                    {
                                                                        allBrilenorToys[toyIndex].battery = strBattery;
                                                                    }
                                                                }
                                                                catch (Exception)
                                                                {

                                                                }
                                                            }
                                                        }


                                                    }
                                                    // toyData replies clear the buffer here as well as
                                                    // after the switch, so the buffer is also empty if a
                                                    // later step throws.
                                                    cacheStr = "";
                                                    break;
                                                case "binary":
                                                    var binaryData = BrilenorJsonUtils.ToObject<BinaryData>(cacheStr);
                                                    if (binaryData.data.data.StartsWith("AA85") || binaryData.data.data.StartsWith("AA86") || binaryData.data.data.StartsWith("AA87"))
                                                    {
                                                        BrilenorForUnity.QueueOnMainThread(() =>
                                                        {
                                                            // Characters 8–9 of the hex reply are the count,
                                                            // a hex byte.
                                                            int count = Convert.ToInt32(binaryData.data.data.Substring(8, 2), 16);
                                                            onPatternV2Event.Invoke(PatternV2ActionType.SETUP, binaryData.data.id, count);
                                                        });
                                                    }
                                                    else if (binaryData.data.data.StartsWith("AA8A"))
                                                    {

                                                        BrilenorForUnity.QueueOnMainThread(() =>
                                                        {
                                                            onPatternV2Event.Invoke(PatternV2ActionType.PLAY_OR_STOP, binaryData.data.id, 0);
                                                        });
                                                    }
                                                    break;
                                                case "error":
                                                    BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(result.result); });
                                                    break;
                                                case "command":
                                                    var commonResult = BrilenorJsonUtils.ToObject<CommonResult>(cacheStr);
                                                    if (commonResult.result != 200)
                                                    {
                                                        BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(commonResult.result); });
                                                    }

                                                    break;
                                                default:
                                                    break;

                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                catch (Exception)
                                {
                                }
                                cacheStr = "";
                            }
                        }
                    }


                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// 检查数据上报
        /// </summary>
        public void CheckDataReportingEnable(string toyId)
        {
            SendData(toyId, "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"CheckDR;\"}");
        }
        /// <summary>
        /// 为了兼容4.1.1版本的adapter的功能加入的continueConnect；
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IEnumerator ContinueConnect(string id)
        {
            // The toy gets 3 real-time seconds to answer before a retry. If the id is no longer
            // pending by then, a reply has already completed it and nothing happens.
            yield return new WaitForSecondsRealtime(3);
            var pending = SetOrGetConnectCompleted(id, null, false, false, true);
            if (pending != null)
            {
                // Attempts are limited by SetConnectTimes. When it refuses, the pending flag is
                // removed so the write queue is not blocked for good.
                if (SetConnectTimes(id, false))
                {
                    ConnectToy(id);
                }
                else
                {
                    SetOrGetConnectCompleted(id, null, true, false, false);
                }
                yield return null;
            }
        }

        /// <summary>
        /// 是否已经连接
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsConnected(string id)
        {
            var toy = allBrilenorToys.Find(t => { return t.id == id; });
            if (toy != null)
            {
                return toy.isConnected;
            }
            return false;
        }
        void Awake()
        {
            // The fallback for toys of unknown type. It is looked up by the exact key Other, not
            // in lowercase.
            BrilenorSupportCommands.Add("Other", new List<BrilenorCommandType>() {
                 BrilenorCommandType.VIBTATE,
                 BrilenorCommandType.VIBTATE1,
                 BrilenorCommandType.VIBTATE2,
                 BrilenorCommandType.VIBTATE3,
                 BrilenorCommandType.ROTATE,
                 BrilenorCommandType.PUMP,
                 BrilenorCommandType.THRUSTRING,
                 BrilenorCommandType.FINGERING,
                 BrilenorCommandType.SUCTION,
                 BrilenorCommandType.DEPTH
            });
            GetSupport();
            CRC8();
        }


        void WriteThread()
        {
            while (true)
            {
                if (device != null)
                {
                    // The connect queue is polled first and always takes priority. Connect traffic
                    // is paced at 200 ms per chunk and ordinary traffic at 100 ms, which spaces
                    // writes to the adapter.
                    var str = SetOrGetConnectCompleted(null, null, false, false, false);
                    if (str != null)
                    {
                        // An empty result means a connect is pending but has nothing left to send,
                        // so the loop spins until the reply completes it or the retry timer gives
                        // up.
                        if (str.Count == 0)
                        { continue; }
                        else
                        {
                            foreach (var s in str)
                            {
                                // Each connect packet that is not a type query starts a retry
                                // timer on the main thread. Only one timer runs at a time, so a
                                // newer connect restarts it.
                                if (s.isSendType == false)
                                {
                                    BrilenorForUnity.QueueOnMainThread(() =>
                                    {
                                        if (continueConnectCoroutine != null)
                                        {
                                            StopCoroutine(continueConnectCoroutine);
                                        }
                                        continueConnectCoroutine = StartCoroutine(ContinueConnect(s.id));
                                    });
                                }
                                device.Write(Encoding.ASCII.GetBytes(s.str));
                                Thread.Sleep(200);
                            }
                        }

                    }
                    else
                    {
                        var lis = GetOrAddString(null);
                        if (lis != null && lis.Count > 0)
                        {
                            foreach (var s in lis)
                            {
                                device.Write(Encoding.ASCII.GetBytes(s.str));
                                Thread.Sleep(100);
                            }
                        }
                    }

                }

            }

        }

        /// <summary>
        /// 手动设置运动时长，runningTime + pauseTime （一定程度上会更流畅）
        /// </summary>
        /// <param name="toyIds"></param>
        /// <param name="commands"></param>
        /// <param name="timeSec"></param>
        /// <param name="runningTime"></param>
        /// <param name="pauseTime"></param>
        public void SendFunctions(List<string> toyIds, List<BrilenorCommand> commands, float timeSec, float runningTime = 0, float pauseTime = 0)
        {
            if (timeSec < 0) { timeSec = 0; }
            // Earlier coroutines for these toys are stopped first so that two loops never write to
            // the same toy.
            StopAll(toyIds);
            if (commands.Count == 0)
            {
                return;
            }
            foreach (var currentId in toyIds)
            {
                if (IsConnected(currentId))
                {
                    var commands2 = new List<BrilenorCommand>(commands);
                    var type = "";
                    var getTypeSuccess = allToysType.TryGetValue(currentId, out type);
                    if (getTypeSuccess && BrilenorSupportCommands.ContainsKey(type.ToLower()))
                    {
                        // Command types the toy's type does not list are dropped, but EMPTY is
                        // kept. The list is copied first so that the caller's list is left
                        // unchanged across toys.
                        for (int i = commands2.Count - 1; i >= 0; i--)
                        {
                            if (!BrilenorSupportCommands[type.ToLower()].Contains(commands2[i].type) && commands2[i].type != BrilenorCommandType.EMPTY)
                            {
                                commands2.RemoveAt(i);
                            }
                        }
                    }
                    if (myCoroutine.ContainsKey(currentId))
                    {
                        myCoroutine[currentId] = StartCoroutine(SendFunctionsIEnumerator(currentId, commands2, timeSec, runningTime, pauseTime));
                    }
                    else
                    {
                        myCoroutine.Add(currentId, StartCoroutine(SendFunctionsIEnumerator(currentId, commands2, timeSec, runningTime, pauseTime)));
                    }

                }
            }


        }

        /// <summary>
        /// 停止设备列表
        /// </summary>
        /// <param name="ids"></param>
        public void StopAll(List<string> ids)
        {
            foreach (var currentId in ids)
            {
                if (myCoroutine.ContainsKey(currentId) && myCoroutine[currentId] != null)
                {
                    StopCoroutine(myCoroutine[currentId]);
                }
                Stop(currentId);
            }
        }





        /// <summary>
        /// 停止某个玩具的运动
        /// </summary>
        /// <param name="id"></param>
        void Stop(string id)
        {
            if (IsConnected(id))
            {
                var isSupportMultiply = isSupportMultiplyCommand(id);
                string type = "";
                bool success = allToysType.TryGetValue(id, out type);
                // Position-capable toys are stopped with speed 0 and a full 0–100 stroke instead
                // of per-motor zeros.
                if (success && GetSupportCommandsByType(type).Contains(BrilenorCommandType.POSITION))
                {
                    var PVStr = 0.ToString("X2");
                    var stroklow = 0.ToString("X2");
                    var stroHeight = 100.ToString("X2");
                    var CommStr = "{\"type\":\"toy\",\"func\":\"binary\",\"id\":\"" + id + "\",\"cmd\":\"464C56533A" + PVStr + stroklow + stroHeight + "3B\"}";
                    SendData(id, CommStr, true);
                }
                else if (success && BrilenorSupportCommands.ContainsKey(type.ToLower()))
                {


                    if (isSupportMultiply)
                    {
                        List<BrilenorCommand> commands = new List<BrilenorCommand>();
                        for (int i = 0; i < BrilenorSupportCommands[type.ToLower()].Count; i++)
                        {
                            BrilenorCommand cmd = new BrilenorCommand();
                            cmd.type = BrilenorSupportCommands[type.ToLower()][i];
                            cmd.value = 0;
                            commands.Add(cmd);
                        }
                        WriteMultiplyCommand(id, commands, true);
                    }
                    else
                    {
                        for (int i = 0; i < BrilenorSupportCommands[type.ToLower()].Count; i++)
                        {
                            BrilenorCommand cmd = new BrilenorCommand();
                            cmd.type = BrilenorSupportCommands[type.ToLower()][i];
                            cmd.value = 0;
                            // Only the first zero command clears the toy's queue; the rest queue
                            // behind it, so all motors stop together.
                            if (i == 0)
                            {
                                SendCommand(id, cmd, true);
                            }
                            else
                            {
                                SendCommand(id, cmd, false);
                            }

                        }
                    }
                }
                else
                {
                    if (isSupportMultiply)
                    {
                        List<BrilenorCommand> commands = new List<BrilenorCommand>();
                        for (int i = 0; i < BrilenorSupportCommands["Other"].Count; i++)
                        {
                            BrilenorCommand cmd = new BrilenorCommand();
                            cmd.type = BrilenorSupportCommands["Other"][i];
                            cmd.value = 0;
                            commands.Add(cmd);
                        }
                        // Unknown types are stopped by zeroing every command in the Other list.
                        WriteMultiplyCommand(id, commands);
                    }
                    else
                    {
                        for (int i = 0; i < BrilenorSupportCommands["Other"].Count; i++)
                        {
                            BrilenorCommand cmd = new BrilenorCommand();
                            cmd.type = BrilenorSupportCommands["Other"][i];
                            cmd.value = 0;
                            if (i == 0)
                            {
                                SendCommand(id, cmd, true);
                            }
                            else
                            {
                                SendCommand(id, cmd, false);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 发送到所有的队列（包含是否需要优先级的队列：addPattern，is 优先 ）
        /// </summary>
        /// <param name="toyId"></param>
        /// <param name="commands"></param>
        /// <param name="timeSec"></param>
        /// <param name="runningTime"></param>
        /// <param name="pauseTime"></param>
        /// <returns></returns>
        IEnumerator SendFunctionsIEnumerator(string toyId, List<BrilenorCommand> commands, float timeSec, float runningTime, float pauseTime)
        {
            string type = "";
            var success = allToysType.TryGetValue(toyId, out type);
            bool isSolacePro = false;
            if (success && GetSupportCommandsByType(type).Contains(BrilenorCommandType.POSITION))
            {
                isSolacePro = true;
            }
            var isSupportMultiply = isSupportMultiplyCommand(toyId);
            // A duration of 0 means run until stopped. The sentinel is large enough that the end
            // time is never reached in practice.
            if (timeSec == 0)
            {
                timeSec = 2147483646;
            }
            var endTime = Time.realtimeSinceStartup + timeSec;

            // With no runningTime the commands are sent once and held. Otherwise the toy
            // alternates between runningTime seconds on and pauseTime seconds stopped until the
            // end time.
            if (runningTime == 0)
            {

                if (isSolacePro)
                {
                    SendToSolacePro(toyId, commands);
                }
                else
                {
                    if (isSupportMultiply)
                    {
                        WriteMultiplyCommand(toyId, commands);
                    }
                    else
                    {
                        foreach (var command in commands)
                        {
                            SendCommand(toyId, command, false);
                        }
                    }
                }
                while (Time.realtimeSinceStartup < endTime)
                {
                    yield return null;
                }
            }
            else
            {
                while (Time.realtimeSinceStartup < endTime)
                {
                    float now;
                    now = Time.realtimeSinceStartup;

                    if (isSolacePro)
                    {
                        SendToSolacePro(toyId, commands);
                    }
                    else
                    {
                        if (isSupportMultiply)
                        {
                            WriteMultiplyCommand(toyId, commands);
                        }
                        else
                        {
                            foreach (var command in commands)
                            {
                                SendCommand(toyId, command, false);
                            }
                        }
                    }

                    while (Time.realtimeSinceStartup - now < runningTime && Time.realtimeSinceStartup < endTime)
                    {
                        yield return null;
                    }
                    if (isSolacePro)
                    {
                        var stopCommand = new BrilenorSolaceProCommand();
                        stopCommand.type = BrilenorCommandType.POSITION;
                        stopCommand.strokeLow = 0;
                        stopCommand.strokeHeight = 100;
                        stopCommand.value = 0;
                        SendToSolacePro(toyId, new List<BrilenorCommand>() { stopCommand });
                    }
                    else
                    {
                        Stop(toyId);
                    }

                    now = Time.realtimeSinceStartup;
                    while (Time.realtimeSinceStartup - now < pauseTime && Time.realtimeSinceStartup < endTime)
                    {
                        yield return null;
                    }
                }

            }
            Stop(toyId);
        }

        /// <summary>
        /// 发送到专门处理的solace pro
        /// </summary>
        /// <param name="toyId"></param>
        /// <param name="commands"></param>
        private void SendToSolacePro(string toyId, List<BrilenorCommand> commands)
        {
            int value = 0;
            // A BrilenorSolaceProCommand in the list selects the stroke command. Its speed comes
            // from THRUSTRING×5, otherwise from VIBTATE×5, otherwise from the command's own value.
            var cmd = (BrilenorSolaceProCommand)commands.Find(t => { return t is BrilenorSolaceProCommand; });
            if (cmd != null)
            {
                var thrustComm = commands.Find(t => { return t.type == BrilenorCommandType.THRUSTRING; });
                if (thrustComm == null)
                {
                    var vibrateComm = commands.Find(t => { return t.type == BrilenorCommandType.VIBTATE; });
                    if (vibrateComm != null)
                    {
                        value = vibrateComm.value * 5;
                    }
                    else
                    {
                        value = cmd.value;
                    }

                }
                else
                {
                    value = thrustComm.value * 5;
                }
                // Speed is clamped to 0–100 and sent as two hex digits. For example, vibrate 20
                // gives 100, which is sent as 64, and vibrate 7 gives 35, which is sent as 23.
                if (value <= 0)
                {
                    value = 0;
                    Debug.Log("warning command. The position command needs to be executed with the vibrate/thrust command, or the BrilenorSolaceProCommand.value > 0");
                }
                else
                {
                    if (value >= 100)
                    {
                        value = 100;
                    }
                }
                var PVStr = value.ToString("X2");
                var stroklow = cmd.strokeLow.ToString("X2");
                var stroHeight = cmd.strokeHeight.ToString("X2");
                var CommStr = "{\"type\":\"toy\",\"func\":\"binary\",\"id\":\"" + toyId + "\",\"cmd\":\"464C56533A" + PVStr + stroklow + stroHeight + "3B\"}";
                SendData(toyId, CommStr);
                return;
            }
            else
            {
                foreach (var command in commands)
                {
                    SendCommand(toyId, command);
                }
            }

        }

        /// <summary>
        /// 设置solace的位置
        /// </summary>
        /// <param name="toyId"></param>
        /// <param name="position"></param>
        public void SetPosition(string toyId, int position)
        {
            if (position < 0)
            {
                position = 0;
            }
            else if (position > 100)
            {
                position = 100;
            }

            // Position is clamped to 0–100 and sent as decimal text.
            var commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"FSetSite:" + position.ToString() + ";\"}";
            SendData(toyId, commandStr);
        }

        /// <summary>
        /// 获取 适配器信息
        /// </summary>
        public void GetHIDInfo()
        {
            SendData("", "{\"type\":\"usb\",\"func\":\"info\"}");
        }
        /// <summary>
        /// Raised from the reader thread, through the main-thread queue, when the toy echoes a
        /// position-pattern setup or a play/stop reply.
        /// </summary>
        public static MivaTorTools.OnPatternV2Event onPatternV2Event = new MivaTorTools.OnPatternV2Event();


        public enum PatternV2ActionType
        {
            /// <summary>
            /// 添加pattern
            /// </summary>
            SETUP = 0,
            PLAY_OR_STOP = 1,
        }
        public class OnPatternV2Event : UnityEvent<PatternV2ActionType, string, int> { }


        public void SearchToys()
        {
            scanEnd = false;
            SendData("", "{\"type\":\"usb\",\"func\":\"search\"}");
        }

        public void StopSearch()
        {
            SendData("", "{\"type\":\"usb\",\"func\":\"stopSearch\"}");
        }

        /// <summary>
        /// 获取已连接的玩具
        /// </summary>
        public void GetConnectedToys()
        {
            // The func is sent as the string statuss.
            SendData("", "{\"type\":\"toy\",\"func\":\"statuss\"}");
        }

        /// <summary>
        /// 连接玩具
        /// </summary>
        /// <param name="ids"></param>
        public void ConnectToys(List<string> ids)
        {
            if (!isSupport)
            {
                BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(99); });
                return;
            }
            isConnecting = true;
            foreach (var id in ids)
            {
                if (!IsConnected(id))
                {
                    // The toy is marked pending before anything is sent, so the write thread holds
                    // back ordinary commands until it connects or gives up.
                    SetOrGetConnectCompleted(id, null);
                    SetConnectTimes(id, true);
                    ConnectToy(id);
                }
            }
        }

        void ConnectToy(string id)
        {
            // This connect packet goes through the connect queue, and no pending flag is set for
            // it here. ConnectToys sets that flag before calling.
            var connectStr = "{\"type\":\"toy\",\"func\":\"connect\",\"id\":\"" + id + "\",\"eager\":1}";
            SendData(id, connectStr, false, true);
        }

        /// <summary>
        /// 获取玩具类型
        /// </summary>
        /// <param name="id"></param>
        public void GetDeviceType(string id, bool isSendConnect = true)
        {
            if (!isSupport)
            {
                BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(99); });
                return;
            }
            var commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + id + "\",\"cmd\":\"DeviceType;\"}";
            // When isSendConnect is true the type query goes through the connect queue, and its
            // reply completes the pending connect.
            SendData(id, commandStr, false, isSendConnect);
        }

        /// <summary>
        /// 获取电量
        /// </summary>
        /// <param name="id"></param>
        public void GetBattery(string id)
        {
            if (!isSupport)
            {
                BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(99); });
                return;
            }
            var commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + id + "\",\"cmd\":\"Battery;\"}";
            SendData(id, commandStr);
        }

        /// <summary>
        /// 断开链接
        /// </summary>
        /// <param name="ids"></param>
        public void DisConnectToys(List<string> ids)
        {
            if (!isSupport)
            {
                BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(99); });
                return;
            }
            foreach (var id in ids)
            {
                if (IsConnected(id))
                    SendData(id, "{\"type\":\"toy\",\"func\":\"disConnect\",\"id\":\"" + id + "\"}");
            }
        }


        public void DisConnectAllToys()
        {
            if (!isSupport)
            {
                BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(99); });
                return;
            }
            SendData("", "{\"type\":\"toy\",\"func\":\"disConnects\"}");
        }




        void OnApplicationQuit()
        {
            if (readThread != null)
            {
                readThread.Abort();
                readThread = null;
            }
            if (writeThread != null)
            {
                writeThread.Abort();
                writeThread = null;
            }
            if (device != null)
            {
                device.Dispose();
                device.CloseDevice();
                device = null;
            }
        }

        /// <summary>
        /// 发送  单个的指令
        /// </summary>
        /// <param name="toyId"></param>
        /// <param name="command"></param>
        private void SendCommand(string toyId, BrilenorCommand command, bool needClear = false)
        {
            string type = "";
            bool success = allToysType.TryGetValue(toyId, out type);
            string commandStr = "";
            // A generic vibrate goes to each numbered vibrate motor the type supports, each with
            // the same value. XMachine turns vibrate into thrusting. Stored types are already
            // lowercase, so these lookups use the type string as it is.
            if (command.type == BrilenorCommandType.VIBTATE)
            {
                if (type == "xmachine")
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Thrusting:" + command.value.ToString() + ";\"}";
                    SendData(toyId, commandStr, needClear);
                }
                else
                {
                    if (success && BrilenorSupportCommands.ContainsKey(type) && BrilenorSupportCommands[type].Contains(BrilenorCommandType.VIBTATE1))
                    {
                        commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Vibrate1:" + command.value.ToString() + ";\"}";
                        SendData(toyId, commandStr, needClear);
                    }
                    if (success && BrilenorSupportCommands.ContainsKey(type) && BrilenorSupportCommands[type].Contains(BrilenorCommandType.VIBTATE2))
                    {
                        commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Vibrate2:" + command.value.ToString() + ";\"}";
                        SendData(toyId, commandStr, needClear);
                    }
                    if (success && BrilenorSupportCommands.ContainsKey(type) && BrilenorSupportCommands[type].Contains(BrilenorCommandType.VIBTATE3))
                    {
                        commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Vibrate3:" + command.value.ToString() + ";\"}";
                        SendData(toyId, commandStr, needClear);
                    }
                    if (success && BrilenorSupportCommands.ContainsKey(type) && BrilenorSupportCommands[type].Contains(BrilenorCommandType.VIBTATE))
                    {
                        commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Vibrate:" + command.value.ToString() + ";\"}";
                        SendData(toyId, commandStr, needClear);
                    }
                }

            }
            else
            {
                if (command.type == BrilenorCommandType.VIBTATE1)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Vibrate1:" + command.value.ToString() + ";\"}";
                }
                if (command.type == BrilenorCommandType.VIBTATE2)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Vibrate2:" + command.value.ToString() + ";\"}";
                }
                if (command.type == BrilenorCommandType.VIBTATE3)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Vibrate3:" + command.value.ToString() + ";\"}";
                }
                if (command.type == BrilenorCommandType.ROTATE)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Rotate:" + command.value.ToString() + ";\"}";
                }
                else if (command.type == BrilenorCommandType.PUMP)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Air:Level:" + command.value.ToString() + ";\"}";
                }
                else if (command.type == BrilenorCommandType.FINGERING)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Finger:" + command.value.ToString() + ";\"}";
                }
                else if (command.type == BrilenorCommandType.THRUSTRING)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Thrusting:" + command.value.ToString() + ";\"}";
                }
                else if (command.type == BrilenorCommandType.SUCTION)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Suction:" + command.value.ToString() + ";\"}";
                }
                else if (command.type == BrilenorCommandType.DEPTH)
                {

                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Depth:" + command.value.ToString() + ";\"}";
                }
                else if (command.type == BrilenorCommandType.OSCILLATE)
                {
                    commandStr = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Slap:" + command.value.ToString() + ";\"}";
                }
                // A type not handled above leaves the command text empty, and it is still queued.
                SendData(toyId, commandStr, needClear);
            }

        }

        private void SendData(string toyId, string strCmd, bool needClear = false, bool isSendConnect = false, bool isSendType = false)
        {
            if (dongleIsNew)
            {
                SendDataNew(toyId, strCmd, needClear, isSendConnect, isSendType);
            }
            else
            {
                // Old-adapter report: 64 bytes, with byte 0 as report id 0 and up to 63 bytes of
                // text after it, padded with zeros. The old adapter finds the end of the text at
                // the first zero, so a trailing newline is added to every command.
                var data = new byte[64];
                data[0] = 0;
                byte[] arr = System.Text.Encoding.UTF8.GetBytes(strCmd + "\n");
                //中间没有换行符，一条数据64长度足够，则直接发送，否则分块发送
                if (arr.Length < 64)
                {

                    for (int i = 0; i < arr.Length; i++)
                    {
                        data[i + 1] = arr[i];
                    }
                    for (int i = arr.Length; i < 63; i++)
                    {
                        data[i + 1] = 0;
                    }
                    data[0] = 0;
                    // Connect-related packets go to the separate connect queue so they are sent
                    // before ordinary commands.
                    if (isSendConnect)
                    {
                        SetOrGetConnectCompleted(toyId, new List<SendStr>() { new SendStr(toyId, 0, System.Text.Encoding.ASCII.GetString(data), isSendType) });
                    }
                    else
                    {
                        GetOrAddString(toyId, true, new List<SendStr>() { new SendStr(toyId, 0, System.Text.Encoding.ASCII.GetString(data)) }, needClear);
                    }

                }
                else
                {
                    // Longer text is split into 63-byte chunks. For example, 100 bytes gives
                    // ceil(100/63) = 2 chunks of 63 and 37 bytes. The first chunk gets index 0,
                    // which marks the start of a message in the queue.
                    int arrSZ = (int)System.Math.Ceiling((float)arr.Length / 63);
                    List<SendStr> lis = new List<SendStr>();
                    for (int bigArrIndex = 0; bigArrIndex < arrSZ; bigArrIndex++)
                    {
                        for (int k = bigArrIndex * 63; k < (bigArrIndex + 1) * 63; k++)
                        {
                            if (k < arr.Length)
                            {
                                data[k - bigArrIndex * 63 + 1] = arr[k];
                            }
                            else
                            {
                                data[k - bigArrIndex * 63 + 1] = 0;
                            }
                        }
                        data[0] = 0;
                        if (bigArrIndex == 0)
                        {
                            lis.Add(new SendStr(toyId, 0, System.Text.Encoding.ASCII.GetString(data), isSendType));
                        }
                        else
                        {
                            lis.Add(new SendStr(toyId, bigArrIndex, System.Text.Encoding.ASCII.GetString(data)));
                        }
                    }
                    if (isSendConnect)
                    {
                        SetOrGetConnectCompleted(toyId, lis);
                    }
                    else
                    {
                        GetOrAddString(toyId, true, lis, needClear);
                    }
                }
            }
        }
        private void SendDataNew(string toyId, string s, bool needClear = false, bool isSendConnect = false, bool isSendType = false)
        {
            var data = new byte[64];
            data[0] = 0;
            byte[] arr = System.Text.Encoding.UTF8.GetBytes(s + "\n");
            //中间没有换行符，一条数据64长度足够，则直接发送，否则分块发送
            if (arr.Length < 63)
            {

                for (int i = 0; i < arr.Length; i++)
                {
                    data[i + 2] = arr[i];
                }
                data[0] = 0;
                data[1] = (byte)arr.Length;
                if (isSendConnect)
                {
                    SetOrGetConnectCompleted(toyId, new List<SendStr>() { new SendStr(toyId, 0, System.Text.Encoding.ASCII.GetString(data), isSendType) });
                }
                else
                {
                    GetOrAddString(toyId, true, new List<SendStr>() { new SendStr(toyId, 0, System.Text.Encoding.ASCII.GetString(data)) }, needClear);
                }

            }
            else
            {
                List<SendStr> lis = new List<SendStr>();
                int arrSZ = (int)System.Math.Ceiling((float)arr.Length / 62);
                for (int bigArrIndex = 0; bigArrIndex < arrSZ; bigArrIndex++)
                {
                    int slicePackSize = 0;
                    for (int k = bigArrIndex * 62; k < (bigArrIndex + 1) * 62; k++)
                    {
                        if (k < arr.Length)
                        {
                            data[k - bigArrIndex * 62 + 2] = arr[k];
                            slicePackSize++;
                        }
                    }
                    data[0] = 0;
                    // The length byte tells the adapter how many bytes of this chunk are payload,
                    // and any bytes after that are not counted.
                    data[1] = (byte)slicePackSize;
                    if (bigArrIndex == 0)
                    {
                        lis.Add(new SendStr(toyId, 0, System.Text.Encoding.ASCII.GetString(data)));
                    }
                    else
                    {
                        lis.Add(new SendStr(toyId, bigArrIndex, System.Text.Encoding.ASCII.GetString(data)));
                    }
                }
                if (isSendConnect)
                {
                    SetOrGetConnectCompleted(toyId, lis);
                }
                else
                {
                    GetOrAddString(toyId, true, lis, needClear);
                }
            }
        }



        void Update()
        {
        }

        /// <summary>
        /// 按强度序列循环发送 pattern
        /// </summary>
        /// <param name="toyIds"></param>
        /// <param name="typeList"></param>
        /// <param name="strengthValues"></param>
        /// <param name="timeSec"></param>
        /// <param name="intervalsMs"></param>
        public void SendPattern(List<string> toyIds, List<BrilenorCommandType> typeList, List<int> strengthValues, float timeSec, int intervalsMs = 150)
        {
            if (timeSec < 0)
            {
                timeSec = 0;
            }
            // Pattern steps are at least 100 ms apart so the write queue, paced at 100 ms per
            // chunk, is not overrun.
            if (intervalsMs < 100)
            {
                intervalsMs = 100;
            }
            if (strengthValues.Count == 0)
            {
                return;
            }
            StopAll(toyIds);
            operateLog.Clear();
            foreach (var currentId in toyIds)
            {
                var types = new List<BrilenorCommandType>(typeList);
                if (IsConnected(currentId))
                {
                    string type = "";
                    bool success = allToysType.TryGetValue(currentId, out type);
                    if (types.Count != 0)
                    {
                        if (success && BrilenorSupportCommands.ContainsKey(type.ToLower()))
                        {
                            for (int i = types.Count - 1; i >= 0; i--)
                            {
                                if (!BrilenorSupportCommands[type.ToLower()].Contains(types[i]))
                                {
                                    types.RemoveAt(i);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no types given, the pattern drives every command of the toy's type,
                        // or the Other list for unknown types. The shared support list is passed
                        // by reference, so it must not be modified.
                        if (success && BrilenorSupportCommands.ContainsKey(type.ToLower()))
                        {
                            types = BrilenorSupportCommands[type.ToLower()];
                        }
                        else
                        {
                            types = BrilenorSupportCommands["Other"];
                        }
                    }
                    if (myCoroutine.ContainsKey(currentId))
                    {
                        myCoroutine[currentId] = StartCoroutine(SendPatternIEnumerator(currentId, types, strengthValues.ToArray(), intervalsMs, timeSec));
                    }
                    else
                    {
                        myCoroutine.Add(currentId, StartCoroutine(SendPatternIEnumerator(currentId, types, strengthValues.ToArray(), intervalsMs, timeSec)));
                    }
                }
            }
        }

        IEnumerator SendPatternIEnumerator(string toyId, List<BrilenorCommandType> typeList, int[] valueList, int timeMs, float timeSec)
        {
            var isSupportMultiply = isSupportMultiplyCommand(toyId);
            if (timeSec == 0)
            {
                timeSec = 2147483646;
            }
            float startTime = 0;
            var endTime = Time.realtimeSinceStartup + timeSec;
            int index = -1;
            if (typeList.Contains(BrilenorCommandType.PUMP))
            {
                var needPump = getPumpValue(valueList, timeSec, timeMs);
                SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.PUMP, value = needPump[0] }, false);
                int curPump = 0;
                float pumpTime = Time.realtimeSinceStartup;
                while (Time.realtimeSinceStartup < endTime)
                {
                    if (Time.realtimeSinceStartup - pumpTime >= 6)
                    {
                        try
                        {
                            // For an endless pattern the group index never advances, so the first
                            // average is resent every 6 s. Otherwise an index past the last group
                            // throws and is ignored.
                            if (timeSec != 2147483646)
                            {
                                curPump++;
                            }
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.PUMP, value = needPump[curPump] }, false);
                            pumpTime = Time.realtimeSinceStartup;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    index++;
                    if (index > valueList.Length - 1)
                    {
                        index = 0;
                    }
                    startTime = Time.realtimeSinceStartup;
                    if (isSupportMultiply)
                    {
                        List<BrilenorCommand> commands = new List<BrilenorCommand>();
                        for (int i = 0; i < typeList.Count; i++)
                        {
                            if (typeList[i] != BrilenorCommandType.PUMP)
                            {
                                BrilenorCommand cmdAdd = new BrilenorCommand();
                                cmdAdd.type = typeList[i];
                                cmdAdd.value = valueList[index];
                                commands.Add(cmdAdd);
                            }
                        }
                        WriteMultiplyCommand(toyId, commands, false, true);
                    }
                    else
                    {
                        if (typeList.Contains(BrilenorCommandType.VIBTATE))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.VIBTATE, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.ROTATE))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.ROTATE, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.THRUSTRING))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.THRUSTRING, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.SUCTION))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.SUCTION, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.DEPTH))
                        {
                            int value = valueList[index];
                            // Depth is reduced to steps: 1–7 gives 1, 8–14 gives 2, 15–20 gives 3,
                            // and everything else, including 0 and values above 20, gives 0.
                            if (value > 0 && value < 8)
                            {
                                value = 1;
                            }
                            else if (value > 7 && value < 15)
                            {
                                value = 2;
                            }
                            else if (value > 14 && value < 21)
                            {
                                value = 3;
                            }
                            else
                            {
                                value = 0;
                            }
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.DEPTH, value = value }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.FINGERING))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.FINGERING, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.OSCILLATE))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.OSCILLATE, value = valueList[index] }, false);
                        }
                    }
                    while (Time.realtimeSinceStartup - startTime < timeMs / 1000f && Time.realtimeSinceStartup < endTime)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                while (Time.realtimeSinceStartup < endTime)
                {
                    index++;
                    if (index > valueList.Length - 1)
                    {
                        index = 0;
                    }
                    startTime = Time.realtimeSinceStartup;
                    if (isSupportMultiply)
                    {
                        List<BrilenorCommand> commands = new List<BrilenorCommand>();
                        for (int i = 0; i < typeList.Count; i++)
                        {
                            if (typeList[i] != BrilenorCommandType.PUMP)
                            {
                                BrilenorCommand cmdAdd = new BrilenorCommand();
                                if (typeList[i] == BrilenorCommandType.DEPTH)
                                {
                                    int value = valueList[index];
                                    // Depth is stepped here, once: 1–7 gives 1, 8–14 gives 2,
                                    // 15–20 gives 3, and anything else gives 0. The command goes
                                    // out without the pattern flag, which would step it again.
                                    if (value > 0 && value < 8)
                                    {
                                        value = 1;
                                    }
                                    else if (value > 7 && value < 15)
                                    {
                                        value = 2;
                                    }
                                    else if (value > 14 && value < 21)
                                    {
                                        value = 3;
                                    }
                                    else
                                    {
                                        value = 0;
                                    }
                                    cmdAdd.value = value;
                                }
                                else
                                {
                                    cmdAdd.value = valueList[index];
                                }
                                cmdAdd.type = typeList[i];
                                commands.Add(cmdAdd);
                            }
                        }
                        WriteMultiplyCommand(toyId, commands, false, false);
                    }
                    else
                    {
                        if (typeList.Contains(BrilenorCommandType.VIBTATE))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.VIBTATE, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.ROTATE))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.ROTATE, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.THRUSTRING))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.THRUSTRING, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.SUCTION))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.SUCTION, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.DEPTH))
                        {
                            int value = valueList[index];
                            if (value > 0 && value < 8)
                            {
                                value = 1;
                            }
                            else if (value > 7 && value < 15)
                            {
                                value = 2;
                            }
                            else if (value > 14 && value < 21)
                            {
                                value = 3;
                            }
                            else
                            {
                                value = 0;
                            }
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.DEPTH, value = value }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.FINGERING))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.FINGERING, value = valueList[index] }, false);
                        }
                        if (typeList.Contains(BrilenorCommandType.OSCILLATE))
                        {
                            SendCommand(toyId, new BrilenorCommand() { type = BrilenorCommandType.OSCILLATE, value = valueList[index] }, false);
                        }
                    }
                    while (Time.realtimeSinceStartup - startTime < timeMs / 1000f)
                    {
                        yield return null;
                    }
                }
            }
            Stop(toyId);
            // After stopping, the coroutine waits 0.4 s before clearing the log.
            yield return new WaitForSeconds(0.4f);
            if (operateLog.Count > 0)
            {
                operateLog.Clear();
            }
        }

        /// <summary>
        /// 发送预设的 pattern
        /// </summary>
        /// <param name="toyIds"></param>
        /// <param name="mode"></param>
        /// <param name="timeSec"></param>
        public void SendPreset(List<string> toyIds, int mode, float timeSec)
        {
            if (timeSec <= 0)
            {
                timeSec = 0;
            }
            StopAll(toyIds);
            foreach (var currentId in toyIds)
            {
                List<BrilenorCommandType> types = new List<BrilenorCommandType>();
                string type = "";
                bool success = allToysType.TryGetValue(currentId, out type);
                if (type != "")
                {
                    if (success && BrilenorSupportCommands.ContainsKey(type.ToLower()))
                    {
                        types = BrilenorSupportCommands[type.ToLower()];
                    }
                    else
                    {
                        types = BrilenorSupportCommands["Other"];
                    }
                }
                else
                {
                    types = BrilenorSupportCommands["Other"];
                }
                // The mode selects one of these strength sequences, each stepped every 500 ms.
                // Mode must be 0–3.
                int[][] presets = new int[][]
                {
                    new int[] { 8, 10, 12, 20, 14, 20, 14, 20, 20, 0 },
                    new int[] { 8, 10, 12, 14, 20, 20, 0 },
                    new int[] { 20, 0 },
                    new int[] { 8, 10, 12, 14, 16, 20, 16, 14, 12, 10, 8 }
                };
                if (myCoroutine.ContainsKey(currentId))
                {
                    myCoroutine[currentId] = StartCoroutine(SendPatternIEnumerator(currentId, types, presets[mode], 500, timeSec));
                }
                else
                {
                    myCoroutine.Add(currentId, StartCoroutine(SendPatternIEnumerator(currentId, types, presets[mode], 500, timeSec)));
                }
            }
        }

        private void Device_Removed()
        {
            // Removal reports code 102 and insertion reports code 101, both on the main thread.
            usbState = -1;
            if (onResultCodeEvent != null)
            {
                BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(102); });
            }
        }

        private void Device_Inserted()
        {
            usbState = 0;
            if (onResultCodeEvent != null)
            {
                BrilenorForUnity.QueueOnMainThread(() => { onResultCodeEvent.Invoke(101); });
            }
        }

        /// <summary>
        /// 计算每 6 秒的 pump 等级
        /// </summary>
        private List<int> getPumpValue(int[] values, float sec, int ms)
        {
            List<int> result = new List<int>();
            // Pump level is set once per 6 s. The strength sequence is cycled into fixed steps and
            // averaged per 6-second group. For example, sec = 12 and ms = 500 gives 2 groups of
            // ceil(6000/500) = 12 steps.
            int groupCount = (int)Mathf.Ceil(sec / 6f);
            // The endless-duration sentinel would give a huge group count, so a single group is
            // used. SendPatternIEnumerator then keeps index 0 for the whole run.
            if (sec == 2147483646)
            {
                groupCount = 1;
            }
            int perGroup = (int)Mathf.Ceil(6000f / ms);
            int[] levels = new int[groupCount * perGroup];
            for (int i = 0; i < levels.Length; i++)
            {
                // Strength maps to pump levels as 0 to 0, 1–6 to 1, 7–13 to 2 and 14 or more to 3.
                // The average uses integer division, so {3,3,2,…} rounds down.
                int value = values[i % values.Length];
                if (value == 0)
                {
                    levels[i] = 0;
                }
                else if (value < 7)
                {
                    levels[i] = 1;
                }
                else if (value < 14)
                {
                    levels[i] = 2;
                }
                else
                {
                    levels[i] = 3;
                }
            }
            for (int group = 0; group < groupCount; group++)
            {
                int sum = 0;
                for (int k = 0; k < perGroup; k++)
                {
                    sum += levels[group * perGroup + k];
                }
                result.Add(sum / perGroup);
            }
            return result;
        }

        /// <summary>
        /// 添加字符串到缓存（或者改动某个字符串）
        /// </summary>
        /// <param name="str"></param>
        List<SendStr> GetOrAddString(string toyId, bool isAdd = false, List<SendStr> str = null, bool needClear = false)
        {
            lock (sendObj)
            {
                if (needClear)
                {
                    for (int i = sendStringList.Count - 1; i >= 0; i--)
                    {
                        if (sendStringList[i].id == toyId)
                        {
                            sendStringList.RemoveAt(i);
                        }
                    }
                    // Clearing drops every chunk still queued for this toy and puts the new
                    // message at the front of the queue. A stop or a new pattern therefore takes
                    // effect without waiting behind older levels for the same toy.
                    sendStringList.InsertRange(0, str);
                    return null;
                }
                if (isAdd)
                {
                    sendStringList.AddRange(str);
                    return null;
                }
                else if (toyId == null)
                {
                    return GetFirstCommand();
                }
                return null;
            }
        }

        /// <summary>
        /// 获取第一条数据(用完)
        /// </summary>
        /// <returns></returns>
        List<SendStr> GetFirstCommand()
        {

            List<SendStr> firstCommand = new List<SendStr>();
            if (sendStringList.Count > 0)
            {
                // Each queued message starts with a chunk whose index is 0, and its follow-up
                // chunks count up from 1. This returns the head message's chunks as far as the
                // next index-0 entry, so a split message is always sent whole and in order. If the
                // head entry has a nonzero index, the scan starts at position 0.
                int i = sendStringList[0].index != 0 ? 0 : 1;
                for (int index = i; index < sendStringList.Count; index++)
                {
                    if (sendStringList[index].index == 0)
                    {
                        firstCommand = sendStringList.GetRange(0, index);
                        sendStringList.RemoveRange(0, index);
                        return firstCommand;
                    }
                }
                firstCommand = new List<SendStr>(sendStringList);
                sendStringList.Clear();

                return firstCommand;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 添加链接次数
        /// </summary>
        /// <param name="toyId"></param>
        /// <param name="sendStrs"></param>
        /// <returns></returns>
        List<SendStr> SetOrGetConnectCompleted(string toyId, List<SendStr> sendStrs = null, bool completeFlag = false, bool getFirstToy = false, bool askConnectCompleted = false)
        {
            lock (ConnectLock)
            {
                // This mode only reports whether the id is still pending: an empty list means yes
                // and null means no. ContinueConnect relies on null meaning the connect already
                // completed.
                if (askConnectCompleted)
                {
                    if (connectFlag.Contains(toyId))
                    {
                        return new List<SendStr>();
                    }
                    else return null;
                }
                // Returns a placeholder entry holding only the oldest pending id. The connect
                // reply carries no id, so it is credited to whichever toy was queued first.
                if (getFirstToy)
                {
                    if (connectFlag.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        return new List<SendStr>() { new SendStr(connectFlag[0], 0, "") };
                    }
                }
                else if (toyId == null)
                {
                    // With no toy id this call dequeues work for the write thread. It returns null
                    // only when no connection is pending. It returns an empty list when a
                    // connection is pending but has no chunks queued, and the write thread then
                    // skips the normal queue, so ordinary commands wait until every pending
                    // connect completes.
                    if (connectFlag.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        var first = connectFlag[0];
                        var find = false;
                        var startIndex = 0;
                        var count = 0;
                        for (int i = 0; i < sendConnectStr.Count; i++)
                        {
                            // A message for the first pending toy is collected as its index-0
                            // chunk plus the following nonzero-index chunks for the same id.
                            // Collection stops at the next index-0 chunk or at another id, so only
                            // one message is taken per call.
                            if (sendConnectStr[i].id == first && find == false && sendConnectStr[i].index == 0)
                            {
                                find = true;
                                startIndex = i;
                                count = 1;
                                continue;
                            }
                            else if (sendConnectStr[i].index != 0 && find == true && sendConnectStr[i].id == first)
                            {
                                count = count + 1;
                                continue;
                            }
                            else if (find == true)
                            {
                                break;
                            }
                        }
                        if (find == true)
                        {
                            var range = sendConnectStr.GetRange(startIndex, count);
                            sendConnectStr.RemoveRange(startIndex, count);
                            return range;
                        }
                        else
                        {
                            return new List<SendStr>();
                        }
                    }


                }
                else
                {
                    // Completing removes the toy from the pending list, and once nothing is
                    // pending the connecting flag is cleared. Calling this for an id that is not
                    // pending is harmless.
                    if (completeFlag)
                    {
                        if (connectFlag.Contains(toyId))
                        {
                            connectFlag.Remove(toyId);
                        }
                        if (connectFlag.Count == 0)
                        {
                            isConnecting = false;
                        }
                        return null;
                    }
                    else
                    {
                        // Adding the same toy twice keeps a single pending flag, but every call
                        // still appends its chunks.
                        if (!connectFlag.Contains(toyId))
                        {
                            connectFlag.Add(toyId);
                        }
                        if (sendStrs != null)
                        {
                            sendConnectStr.AddRange(sendStrs);
                        }
                        return null;
                    }
                }
            }
        }


        /// <summary>
        /// 设置打开数据上报模式
        /// </summary>
        /// <param name="toyId"></param>
        /// <param name="open"></param>
        public void SetDataReportingMode(string toyId, bool open)
        {
            var index = allBrilenorToys.FindIndex(t => { return t.id == toyId; });
            if (index != -1)
            {
                if (open)
                {

                    // Reporting is switched with two commands, Notify and Gser. A toy not in the
                    // known list is ignored.
                    SendData(toyId, "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Notify:On;\"}");
                    SendData(toyId, "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Gser:3;\"}");

                    if (reportingModeOpen.ContainsKey(toyId))
                    {
                        reportingModeOpen[toyId] = true;
                    }
                    else
                    {
                        reportingModeOpen.Add(toyId, true);
                    }
                }
                else
                {
                    SendData(toyId, "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Notify:Off;\"}");
                    SendData(toyId, "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + toyId + "\",\"cmd\":\"Gser:0;\"}");
                    if (reportingModeOpen.ContainsKey(toyId))
                    {
                        reportingModeOpen[toyId] = false;
                    }
                    else
                    {
                        reportingModeOpen.Add(toyId, false);
                    }
                }
            }
        }

        /// <summary>
        /// 添加数据上报监听
        /// </summary>
        public void AddDataReportingListener(string id, UnityAction<string, BrilenorDataReportingEventType, int, int> action)
        {
            if (dataReporting.ContainsKey(id))
            {
                dataReporting[id].AddListener(action);
            }
            else
            {
                dataReporting.Add(id, new OnToyDataReportingEvent());
                dataReporting[id].AddListener(action);
            }
        }

        /// <summary>
        /// 移除数据上报监听
        /// </summary>
        public void RemoveDataReportingListener(string id, UnityAction<string, BrilenorDataReportingEventType, int, int> action)
        {
            if (id != null && dataReporting.ContainsKey(id))
            {
                dataReporting[id].RemoveListener(action);
            }
        }

        Dictionary<string, MivaTorTools.SupportMotors> supportMotorsDic = new Dictionary<string, SupportMotors>();
        Dictionary<string, MivaTorTools.SupportMultiply> supportMultiplyDic = new Dictionary<string, SupportMultiply>();


        private bool isSupportMultiplyCommand(string id)
        {
            // A toy that has not been listed yet is never given multi-motor commands.
            var toy = allBrilenorToys.Find(t => t.id == id);
            if (toy == null)
            {
                return false;
            }
            var type = "";
            var success = allToysType.TryGetValue(id, out type);
            if (success)
            {
                MivaTorTools.SupportMultiply supportMultiply;
                var hasSupportMultiply = supportMultiplyDic.TryGetValue(type, out supportMultiply);
                if (hasSupportMultiply)
                {
                    // Multi-motor commands apply only when the toy's firmware version lies in the
                    // inclusive range from the first supportMultiply entry. For example, minv 2
                    // and maxv 5 accepts versions 2 through 5.
                    if (supportMultiply.minv <= toy.version && toy.version <= supportMultiply.maxv)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            return false;
        }

        class SupportMultiply
        {
            public string order;
            public int minv;
            public int maxv;
        }


        class SupportToyType
        {
            public List<string> symbol;
            public string type;
            public SupportCommand func;
            public List<SupportMultiply> supportMultiply;
            public List<List<string>> motors;
        }

        private SupportMotors GetMultiplyCommandsRank(string type)
        {
            if (supportMotorsDic.ContainsKey(type))
            {
                return supportMotorsDic[type];
            }
            return null;
        }



        private void WriteMultiplyCommand(string id, List<BrilenorCommand> commands, bool needClear = false, bool isPattern = false)
        {
            var type = "";

            var success = allToysType.TryGetValue(id, out type);
            if (success)
            {
                var motors = GetMultiplyCommandsRank(type);
                if (motors != null)
                {
                    MivaTorTools.SupportMultiply supportMultiply;
                    var hasSupportMultiply = supportMultiplyDic.TryGetValue(type, out supportMultiply);
                    if (hasSupportMultiply)
                    {
                        // A plain VIBTATE value is copied to each numbered vibrate motor the type
                        // has that the caller did not set. The caller's list grows as a result.
                        var vibrate = commands.Find(t => t.type == BrilenorCommandType.VIBTATE);

                        if (vibrate != null)
                        {
                            if (motors.motorsCommand.Contains(BrilenorCommandType.VIBTATE1))
                            {
                                var v1 = commands.Find(t => t.type == BrilenorCommandType.VIBTATE1);
                                if (v1 == null)
                                {
                                    v1 = new BrilenorCommand();
                                    v1.type = BrilenorCommandType.VIBTATE1;
                                    v1.value = vibrate.value;
                                    commands.Add(v1);
                                }
                            }
                            if (motors.motorsCommand.Contains(BrilenorCommandType.VIBTATE2))
                            {
                                var v2 = commands.Find(t => t.type == BrilenorCommandType.VIBTATE2);
                                if (v2 == null)
                                {
                                    v2 = new BrilenorCommand();
                                    v2.type = BrilenorCommandType.VIBTATE2;
                                    v2.value = vibrate.value;
                                    commands.Add(v2);
                                }
                            }
                            if (motors.motorsCommand.Contains(BrilenorCommandType.VIBTATE3))
                            {
                                var v3 = commands.Find(t => t.type == BrilenorCommandType.VIBTATE3);
                                if (v3 == null)
                                {
                                    v3 = new BrilenorCommand();
                                    v3.type = BrilenorCommandType.VIBTATE3;
                                    v3.value = vibrate.value;
                                    commands.Add(v3);
                                }
                            }
                        }
                        var depth = commands.Find(t => t.type == BrilenorCommandType.DEPTH);
                        if (depth != null && isPattern == true)
                        {
                            // Pattern strengths for DEPTH are reduced to steps in place, changing
                            // the command object itself: 1–7 gives 1, 8–14 gives 2, 15–20 gives 3,
                            // and anything else gives 0.
                            if (depth.value > 0 && depth.value < 8)
                            {
                                depth.value = 1;
                            }
                            else if (depth.value > 7 && depth.value < 15)
                            {
                                depth.value = 2;
                            }
                            else if (depth.value > 14 && depth.value < 21)
                            {
                                depth.value = 3;
                            }
                            else
                            {
                                depth.value = 0;
                            }
                        }

                        // The multi-motor command is the configured order prefix followed by one
                        // value per motor, in config order, with -1 for motors not in the list.
                        // For example, motors [v, r] with only v = 10 gives prefix + ":10:-1".
                        var order = supportMultiply.order == null ? "" : supportMultiply.order;
                        for (int i = 0; i < motors.motorsCommand.Count; i++)
                        {
                            var motorCommand = commands.Find((t) => t.type == motors.motorsCommand[i]);
                            if (motorCommand != null)
                            {
                                order += ":" + motorCommand.value.ToString();
                            }
                            else
                            {
                                order += ":-1";
                            }
                        }

                        var index = allBrilenorToys.FindIndex(t => t.id == id);
                        if (index >= 0)
                        {
                            var str = "{\"type\":\"toy\",\"func\":\"command\",\"id\":\"" + id + "\",\"cmd\":\"" + order + ";\"}";
                            Debug.LogWarning(">>>>>>>send" + str);
                            SendData(id, str, needClear);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 通过 id 获取 类型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetTypeById(string id)
        {
            if (allToysType.ContainsKey(id))
            {
                return allToysType[id];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 玩具是否支持某个指令
        /// </summary>
        public bool isSupportCommand(string id, BrilenorCommandType type)
        {
            var commands = GetSupportCommandsByType(GetTypeById(id));
            return commands.Contains(type);
        }

        /// <summary>
        /// 添加位置 pattern（每包最多 60 个点）
        /// </summary>
        /// <param name="toyId"></param>
        /// <param name="addPatternList"></param>
        public void PatternV2SetUp(string toyId, List<PositionPatternValue> addPatternList)
        {
            // A position pattern is sent in packs of at most 60 points with 4 bytes per point, so
            // the length byte is at most 240. The first pack uses head 0x86 and later packs use
            // 0x85. For example, 130 points gives 3 packs of 60, 60 and 10.
            int packCount = (int)Mathf.Ceil(addPatternList.Count / 60f);
            for (int pack = 0; pack < packCount; pack++)
            {
                int head = pack == 0 ? 0x86 : 0x85;
                string hexStr = "";
                int count = 0;
                byte[] item = new byte[4];
                List<byte> bytes = new List<byte>();
                for (int k = pack * 60; k < (pack + 1) * 60 && k < addPatternList.Count; k++)
                {
                    count++;
                }
                bytes.Add(0xAA);
                bytes.Add((byte)head);
                bytes.Add((byte)(count * 4));
                for (int k = pack * 60; k < (pack + 1) * 60 && k < addPatternList.Count; k++)
                {
                    int position = addPatternList[k].position;
                    if (position < 0)
                    {
                        position = 0;
                    }
                    else if (position > 100)
                    {
                        position = 100;
                    }
                    // The time is divided by 100 into a local, so the caller's list is left as it
                    // is. The result is stored as 3 little-endian bytes. For example, 2500 becomes
                    // 25, which is sent as 19 00 00.
                    int time = addPatternList[k].time / 100;
                    item[0] = (byte)(time % 256);
                    item[1] = (byte)(time / 256);
                    item[2] = (byte)(time / 65536);
                    item[3] = (byte)position;
                    bytes.Add(item[0]);
                    bytes.Add(item[1]);
                    bytes.Add(item[2]);
                    bytes.Add(item[3]);
                    hexStr += item[0].ToString("X2");
                    hexStr += item[1].ToString("X2");
                    hexStr += item[2].ToString("X2");
                    hexStr += item[3].ToString("X2");
                }
                // The CRC covers the AA byte, the head, the length and all point bytes, and it is
                // appended as the last hex pair.
                int crc = createCrc8(bytes.ToArray());
                var cmd = string.Format("AA{0}{1}{2}{3}", head.ToString("X2"), (count * 4).ToString("X2"), hexStr, crc.ToString("X2"));
                var commandStr = "{\"type\":\"toy\",\"func\":\"binary\",\"id\":\"" + toyId + "\",\"cmd\":\"" + cmd + "\"}";
                // Only the first pack clears this toy's queue, so the later packs queue behind it
                // in order.
                SendData(toyId, commandStr, pack == 0);
            }
        }

        /// <summary>
        /// 停止位置 pattern
        /// </summary>
        public void StopPatternV2(string toyId)
        {
            // The play and stop packets share a header and differ only in the final data byte. The
            // CRC is computed over the same four bytes that are sent.
            var cmd = "AA8A0100";
            byte[] bytes = { 0xAA, 0x8A, 0x01, 0x00 };
            int crc = createCrc8(bytes);
            var commandStr = string.Format("{{\"type\":\"toy\",\"func\":\"binary\",\"id\":\"{0}\",\"cmd\":\"{1}{2}\"}}", toyId, cmd, crc.ToString("X2"));
            SendData(toyId, commandStr);
        }

        /// <summary>
        /// 播放位置 pattern
        /// </summary>
        public void PlayPatternV2(string toyId)
        {
            var cmd = "AA8A0102";
            byte[] bytes = { 0xAA, 0x8A, 0x01, 0x02 };
            int crc = createCrc8(bytes);
            var commandStr = string.Format("{{\"type\":\"toy\",\"func\":\"binary\",\"id\":\"{0}\",\"cmd\":\"{1}{2}\"}}", toyId, cmd, crc.ToString("X2"));
            SendData(toyId, commandStr);
        }

        /// <summary>
        /// Fills crcTable for ComputeChecksum and ComputeChecksumWithRefinRefout. Both read the
        /// table, so they return table-driven values only after this has run.
        /// </summary>
        private void CRC8()
        {
            for (int i = 0; i < 256; i++)
            {
                byte crc = (byte)i;
                for (byte bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = (byte)((crc << 1) ^ polynomial);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                crcTable[i] = crc;
            }
        }

        /// <summary>
        /// A reflected CRC-8 with polynomial 177: input and output bytes are bit-reversed, the
        /// initial value is 0, and the result is XORed with 0x35 at the end.
        /// </summary>
        public int createCrc8(byte[] ByteArray)
        {
            bool refIn = true;
            bool refOut = true;
            int crc = 0;
            for (int i = 0; i < ByteArray.Length; i++)
            {
                int value = ByteArray[i];
                if (refIn)
                {
                    // reverseBits reverses all 32 bits, so for a one-byte value the reversed byte
                    // ends up in the top 8 bits, and the shift by 24 brings it back down.
                    value = (int)((uint)reverseBits(value) >> 24);
                }
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80) != 0 ? (crc << 1) ^ polynomial : crc << 1;
                }
            }
            // The shifts inside the loop let crc grow past 8 bits, and masking here keeps only the
            // low byte.
            crc &= 0xFF;
            if (refOut)
            {
                crc = (int)((uint)reverseBits(crc) >> 24);
            }
            return crc ^ 0x35;
        }

        private int reverseBits(int value)
        {
            int result = value;
            result = (result >> 16) | (result << 16);
            result = (int)(((result & 0xFF00FF00L) >> 8) | ((result & 0x00FF00FF) << 8));
            result = (int)(((result & 0xF0F0F0F0L) >> 4) | ((result & 0x0F0F0F0F) << 4));
            result = (int)(((result & 0xCCCCCCCCL) >> 2) | ((result & 0x33333333) << 2));
            result = (int)(((result & 0xAAAAAAAAL) >> 1) | ((result & 0x55555555) << 1));
            return result;
        }

        private byte ComputeChecksum(byte[] bytes)
        {
            byte crc = 0;
            foreach (byte b in bytes)
            {
                byte index = (byte)(b ^ crc);
                crc = crcTable[index];
            }
            return (byte)(crc ^ 0x35);
        }

        private byte ReverseBits(byte b)
        {
            byte result = 0;
            for (int i = 0; i < 8; i++)
            {
                result = (byte)((result << 1) | (b & 1));
                b >>= 1;
            }
            return result;
        }

        public byte ComputeChecksumWithRefinRefout(params byte[] bytes)
        {
            byte crc = 0;
            foreach (byte b in bytes)
            {
                byte reversed = ReverseBits(b);
                byte index = (byte)(reversed ^ crc);
                crc = crcTable[index];
            }
            return ReverseBits((byte)(crc ^ 0x35));
        }

        class SupportCommand
        {
            public bool r;
            public bool p;
            public bool v;
            public bool v1;
            public bool v2;
            public bool v3;
            public bool t;
            public bool f;
            public bool s;
            public bool d;
            public bool pos;
            public bool o;
        }

        class CommonResult
        {
            [UnityEngine.SerializeField]
            public string type { get; set; }

            [UnityEngine.SerializeField]
            public string func { get; set; }
            public int result { get; set; }
        }

        class ConnectResult
        {
            [UnityEngine.SerializeField]
            public string type { get; set; }

            [UnityEngine.SerializeField]
            public string func { get; set; }
            public int result { get; set; }
        }

        class BrilenorUsbResult
        {
            public string type { get; set; }
            public string func { get; set; }
            public int result { get; set; }
            public BrilenorUsbData data { get; set; }
        }

        class BrilenorToyPhyStatus
        {
            public string type { get; set; }
            public string func { get; set; }
            public PhyData data { get; set; }
        }

        class PhyData
        {
            public string id { get; set; }
            public string phy { get; set; }
        }

        class BrilenorToyResult
        {
            [UnityEngine.SerializeField]
            public string type { get; set; }
            [UnityEngine.SerializeField]
            public string func { get; set; }
            [UnityEngine.SerializeField]
            public int result { get; set; }
            [UnityEngine.SerializeField]
            public MivaTorToy data { get; set; }
        }

        class BrilenorToyStatus
        {
            public string id { get; set; }
            public int status { get; set; }
        }

        class BrilenorToyStatusResult
        {
            [UnityEngine.SerializeField]
            public string type { get; set; }

            [UnityEngine.SerializeField]
            public string func { get; set; }
            [UnityEngine.SerializeField]
            public int result { get; set; }

            [UnityEngine.SerializeField]
            public BrilenorToyStatus data { get; set; }
        }

        class BrilenorToyType
        {
            [UnityEngine.SerializeField]
            public string id { get; set; }
            [UnityEngine.SerializeField]
            public string data { get; set; }
            [UnityEngine.SerializeField]
            public string type { get; set; }
            [UnityEngine.SerializeField]
            public int version { get; set; }
        }

        class GetTypeResult
        {
            [UnityEngine.SerializeField]
            public string type { get; set; }
            [UnityEngine.SerializeField]
            public string func { get; set; }
            [UnityEngine.SerializeField]
            public BrilenorToyType data { get; set; }
        }

        class BinaryData
        {
            [UnityEngine.SerializeField]
            public string type { get; set; }
            [UnityEngine.SerializeField]
            public string func { get; set; }
            [UnityEngine.SerializeField]
            public BinaryToyData data { get; set; }
        }

        class BinaryToyData
        {
            [UnityEngine.SerializeField]
            public string id { get; set; }
            [UnityEngine.SerializeField]
            public string data { get; set; }
        }

    }
}
