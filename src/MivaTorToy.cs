using System.Collections.Generic;

namespace Brilenor.UnityKit.Dongle
{
    /// <summary>
    /// A toy as the adapter's search reply carries it.
    /// </summary>
    public class MivaTorToy
    {
        public string id;
        public string name;
        public string type;
        public int version;
        public string battery;
        public bool isConnected;
        public bool isSupportDataReporting;
    }

    /// <summary>
    /// The data object of the adapter's info reply, field by field as the adapter sends it.
    /// </summary>
    public class BrilenorUsbData : Dictionary<string, object>
    {
    }

    public enum BrilenorDataReportingEventType
    {
        SHAKE,
        SHAKE_TIMES,
    }

    /// <summary>
    /// One point of a position pattern: its time in ms and its position, 0 to 100.
    /// </summary>
    public class PositionPatternValue
    {
        public int time;
        public int position;
    }
}
