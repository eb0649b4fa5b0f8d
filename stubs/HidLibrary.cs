// Stand-in for HidLibrary and the USB adapter behind it: HidLibrary is not served by any registry
// here, and it needs Windows' HID stack with the adapter plugged in. The adapter answers nothing by
// itself: a test or a run plugs it in, hands it the raw reports that the kit reads, reads back the
// raw reports that the kit wrote, and unplugs it and plugs it back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace HidLibrary
{
    public static class HidDevices
    {
        internal static readonly List<HidDevice> plugged = new List<HidDevice>();

        public static IEnumerable<HidDevice> Enumerate()
        {
            lock (plugged)
            {
                return plugged.ToArray();
            }
        }
    }

    public delegate void InsertedEventHandler();
    public delegate void RemovedEventHandler();

    public class HidDeviceAttributes
    {
        public int VendorId { get; private set; }
        public int ProductId { get; private set; }

        internal HidDeviceAttributes(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }
    }

    public class HidDeviceData
    {
        public enum ReadStatus
        {
            Success,
        }

        public byte[] Data { get; private set; }
        public ReadStatus Status { get; private set; }

        internal HidDeviceData(byte[] data)
        {
            Data = data;
            Status = ReadStatus.Success;
        }
    }

    public class HidDevice : IDisposable
    {
        readonly BlockingCollection<byte[]> reports = new BlockingCollection<byte[]>();
        readonly BlockingCollection<byte[]> written = new BlockingCollection<byte[]>();

        public HidDeviceAttributes Attributes { get; private set; }
        public bool IsOpen { get; private set; }

        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        HidDevice(int vendorId, int productId)
        {
            Attributes = new HidDeviceAttributes(vendorId, productId);
        }

        public void OpenDevice()
        {
            IsOpen = true;
        }

        public void CloseDevice()
        {
            IsOpen = false;
        }

        public void Dispose()
        {
            IsOpen = false;
        }

        /// <summary>
        /// The next report that the adapter hands in, in order; it waits until one is there.
        /// </summary>
        public Task<HidDeviceData> ReadAsync(int timeout = 0)
        {
            return Task.Run(() => new HidDeviceData(reports.Take()));
        }

        public bool Write(byte[] data)
        {
            if (!IsOpen)
            {
                return false;
            }
            written.Add(data);
            return true;
        }

        // The adapter's side.

        /// <summary>
        /// Plugs in an adapter with these ids, so that HidDevices.Enumerate lists it.
        /// </summary>
        public static HidDevice PlugIn(int vendorId, int productId)
        {
            var device = new HidDevice(vendorId, productId);
            device.PlugBack();
            return device;
        }

        public void Unplug()
        {
            lock (HidDevices.plugged)
            {
                HidDevices.plugged.Remove(this);
            }
            var handler = Removed;
            if (handler != null)
            {
                handler();
            }
        }

        public void PlugBack()
        {
            lock (HidDevices.plugged)
            {
                HidDevices.plugged.Add(this);
            }
            var handler = Inserted;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Hands the kit a raw report, which its next read returns.
        /// </summary>
        public void SendReport(byte[] report)
        {
            reports.Add(report);
        }

        /// <summary>
        /// The oldest raw report that the kit wrote and that was not taken yet, or null when none
        /// comes within the timeout.
        /// </summary>
        public byte[] TakeWritten(TimeSpan timeout)
        {
            byte[] report;
            written.TryTake(out report, timeout);
            return report;
        }
    }
}
