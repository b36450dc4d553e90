// Stand-in for the USB CAN interface and its driver, which these machines lack. The interfaces
// plugged in are the files in the folder named by the environment variable DBW_DEVICES: a file
// named 1-4-7 is one at bus 1, port 4, address 7, and deleting the file unplugs it. Its first line
// is the device's name, its second its firmware version. Each further line is one thing the
// device sends once opened: a CAN message "CHANNEL ID DATA" (ID and DATA in hex) or a bus error
// "err CHANNEL rx|tx|rxtx". An empty file is a device that answers nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UsbCan
{
    public class UsbCanMessage
    {
        public uint Channel;
        public uint Id;
        public byte[] Data;
        public bool Error;
        public bool ErrorRx;
        public bool ErrorTx;
    }

    public class UsbCanDevice
    {
        public readonly byte Bus;
        public readonly byte Port;
        public readonly byte Address;
        private readonly String path_;
        private Queue<String> pending_;

        private UsbCanDevice(String path, byte bus, byte port, byte address)
        {
            path_ = path;
            Bus = bus;
            Port = port;
            Address = address;
        }

        /// <summary>
        /// The interfaces plugged in now.
        /// </summary>
        public static List<UsbCanDevice> List()
        {
            List<UsbCanDevice> devices = new List<UsbCanDevice>();
            String folder = Environment.GetEnvironmentVariable("DBW_DEVICES");
            if (String.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return devices;
            }
            foreach (String path in Directory.GetFiles(folder))
            {
                String[] parts = Path.GetFileName(path).Split('-');
                byte bus, port, address;
                if (parts.Length == 3 && Byte.TryParse(parts[0], out bus) && Byte.TryParse(parts[1], out port) && Byte.TryParse(parts[2], out address))
                {
                    devices.Add(new UsbCanDevice(path, bus, port, address));
                }
            }
            return devices;
        }

        /// <summary>
        /// The lines of the device's file, or null once it is unplugged.
        /// </summary>
        private String[] readLines()
        {
            try
            {
                return File.ReadAllLines(path_);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Asks the device for its name and firmware version. Returns false when it answers nothing.
        /// </summary>
        public bool Query(out String name, out String version)
        {
            String[] lines = readLines();
            name = (lines != null && lines.Length > 0) ? lines[0] : null;
            version = (lines != null && lines.Length > 1) ? lines[1] : "";
            return name != null;
        }

        /// <summary>
        /// Returns false when the device is gone or answers nothing.
        /// </summary>
        public bool Open()
        {
            String[] lines = readLines();
            if (lines == null || lines.Length == 0)
            {
                return false;
            }
            pending_ = new Queue<String>(lines.Skip(2));
            return true;
        }

        /// <summary>
        /// Takes the next thing the device sent; message is null when nothing is pending. Returns
        /// false once the device is unplugged.
        /// </summary>
        public bool Read(out UsbCanMessage message)
        {
            message = null;
            if (!File.Exists(path_))
            {
                return false;
            }
            if (pending_.Count == 0)
            {
                return true;
            }
            String[] words = pending_.Dequeue().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            message = new UsbCanMessage();
            if (words[0] == "err")
            {
                message.Error = true;
                message.Channel = UInt32.Parse(words[1]);
                message.ErrorRx = words[2].Contains("rx");
                message.ErrorTx = words[2].Contains("tx");
            }
            else
            {
                String data = words.Length > 2 ? words[2] : "";
                message.Channel = UInt32.Parse(words[0]);
                message.Id = Convert.ToUInt32(words[1], 16);
                message.Data = Enumerable.Range(0, data.Length / 2).Select(i => Convert.ToByte(data.Substring(2 * i, 2), 16)).ToArray();
            }
            return true;
        }

        public void Close()
        {
            pending_ = null;
        }
    }
}
