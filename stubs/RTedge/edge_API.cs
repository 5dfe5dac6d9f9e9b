// Stand-in for the edge runtime's API (see README.md). It holds the service's tags, the
// measurements and the disk data that its configuration file declares, and hands the lines
// read on standard input to the service as the runtime's messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace RTedge
{
    public class edge_API
    {
        public delegate int InstanceMessageHandler(string senderName, int messNo, byte[] paramArray);

        public struct EDGECONFIG
        {
            public InstanceMessageHandler mInstMessFunc;
        }

        /// <summary>
        /// One disk's model name and its SMART attributes by id.
        /// </summary>
        public class DiskInfo
        {
            public string Model;
            public Dictionary<int, byte> CurrentValues = new Dictionary<int, byte>();
            public Dictionary<int, byte> Statuses = new Dictionary<int, byte>();
        }

        public struct DiskExecInfo
        {
            public Dictionary<int, DiskInfo> diskInfos;
        }

        private class Tag
        {
            public string Name;
            public EGDEFINE.egTagDataType Type;
            public ushort Size;
            public string Address;
            public IntPtr Entry;
            public object Value;
        }

        private const string SenderName = "EdgeStub";
        private const int NG = 1;
        private static readonly Type[] ClrTypes = { null, typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(string) };
        private static readonly ushort[] DefaultSizes = { 0, 1, 1, 1, 2, 2, 4, 4, 8, 8, 4, 8, 256 };

        private readonly Dictionary<string, Tag> tags = new Dictionary<string, Tag>();
        private readonly Dictionary<IntPtr, Tag> tagsByEntry = new Dictionary<IntPtr, Tag>();
        private readonly Dictionary<string, float> counters = new Dictionary<string, float>();
        private readonly Dictionary<int, DiskInfo> disks = new Dictionary<int, DiskInfo>();
        private InstanceMessageHandler handler;
        private volatile bool finalized;

        public EDGECONFIG EDGE_CONFIG_DEFAULT
        {
            get { return new EDGECONFIG(); }
        }

        public edge_FW EGFW = new edge_FW();

        /// <summary>
        /// Reads the configuration, keeps the message handler and starts taking messages.
        /// </summary>
        /// <returns>0, or nonzero when the configuration can't be read</returns>
        public int EgInit(EDGECONFIG config)
        {
            XElement root = EdgeStubConfig.Load();
            if (root == null)
            {
                return NG;
            }
            EGFW.ServiceRealName = (string)root.Attribute("serviceRealName");
            foreach (XElement e in root.Elements("Tag"))
            {
                EGDEFINE.egTagDataType type = (EGDEFINE.egTagDataType)Enum.Parse(typeof(EGDEFINE.egTagDataType), (string)e.Attribute("type"));
                Tag tag = AddTag((string)e.Attribute("name"), type, (ushort?)(int?)e.Attribute("size") ?? DefaultSizes[(int)type], (string)e.Attribute("address") ?? "");
                if (e.Attribute("value") != null)
                {
                    tag.Value = Convert.ChangeType((string)e.Attribute("value"), ClrTypes[(int)type], CultureInfo.InvariantCulture);
                }
                string refKind = (string)e.Attribute("ref");
                if (refKind == "OUT" || refKind == "TRIGGER")
                {
                    (refKind == "OUT" ? EGFW.tagRef_OUT_List : EGFW.tagTriggerList).Add(new EgHgTagRef { Name = tag.Name, Entry = tag.Entry });
                }
            }
            foreach (XElement e in root.Elements("Counter"))
            {
                counters[(string)e.Attribute("path")] = float.Parse((string)e.Attribute("value"), CultureInfo.InvariantCulture);
            }
            foreach (XElement e in root.Elements("Disk"))
            {
                DiskInfo disk = new DiskInfo { Model = (string)e.Attribute("model") };
                foreach (XElement a in e.Elements("Attribute"))
                {
                    int id = Convert.ToInt32((string)a.Attribute("id"), 16);
                    disk.CurrentValues[id] = (byte)(int)a.Attribute("current");
                    disk.Statuses[id] = (byte)(int)a.Attribute("status");
                }
                disks[Convert.ToInt32((string)e.Attribute("no"), 16)] = disk;
            }
            handler = config.mInstMessFunc;
            new Thread(ReadMessages) { IsBackground = true }.Start();
            return 0;
        }

        public void EgFinalize()
        {
            finalized = true;
        }

        /// <summary>
        /// Each line "&lt;number&gt; [payload as hex bytes]" is one message from the runtime.
        /// </summary>
        private void ReadMessages()
        {
            string line;
            while (!finalized && (line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string hex = string.Concat(words.Skip(1));
                if (finalized || words.Length == 0 || !int.TryParse(words[0], out int messNo) || !Regex.IsMatch(hex, "^([0-9A-Fa-f]{2})*$"))
                {
                    continue;
                }
                byte[] payload = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
                handler?.Invoke(SenderName, messNo, payload);
            }
        }

        private Tag AddTag(string name, EGDEFINE.egTagDataType type, ushort size, string address)
        {
            lock (tags)
            {
                Tag tag = new Tag { Name = name, Type = type, Size = size, Address = address, Entry = new IntPtr(tags.Count + 1) };
                tag.Value = type == EGDEFINE.egTagDataType.S ? "" : Activator.CreateInstance(ClrTypes[(int)type]);
                tags[name] = tag;
                tagsByEntry[tag.Entry] = tag;
                return tag;
            }
        }

        private Tag FindTag(string name)
        {
            lock (tags)
            {
                tags.TryGetValue(name, out Tag tag);
                return tag;
            }
        }

        private int WriteTag(Tag tag, object value)
        {
            if (tag == null)
            {
                return NG;
            }
            try
            {
                tag.Value = Convert.ChangeType(value, ClrTypes[(int)tag.Type], CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return NG;
            }
            Console.WriteLine("{0} = {1}", tag.Name, tag.Value);
            return 0;
        }

        public int EgTagCreate(string name, ushort type, int size, string address, string comment)
        {
            if (FindTag(name) == null)
            {
                AddTag(name, (EGDEFINE.egTagDataType)type, (ushort)size, address);
            }
            return 0;
        }

        public int EgTagWrite(string name, object value)
        {
            return WriteTag(FindTag(name), value);
        }

        public int EgTagWriteByEntry(IntPtr entry, object value)
        {
            Tag tag;
            lock (tags)
            {
                tagsByEntry.TryGetValue(entry, out tag);
            }
            return WriteTag(tag, value);
        }

        public int EgTagWriteString(string name, string value)
        {
            return WriteTag(FindTag(name), value);
        }

        public int EgTagRead(string name, ref object value, bool wait)
        {
            Tag tag = FindTag(name);
            if (tag == null)
            {
                return NG;
            }
            value = tag.Value;
            return 0;
        }

        public int EgTagReadString(string name, ref string value, ushort size)
        {
            Tag tag = FindTag(name);
            if (tag == null)
            {
                return NG;
            }
            string text = Convert.ToString(tag.Value, CultureInfo.InvariantCulture);
            value = text.Length > size ? text.Substring(0, size) : text;
            return 0;
        }

        public int EgTagGetProperty(string name, string property, ref object value)
        {
            Tag tag = FindTag(name);
            if (tag == null)
            {
                return NG;
            }
            switch (property)
            {
                case "Type":
                    value = (ushort)tag.Type;
                    return 0;
                case "Size":
                    value = tag.Size;
                    return 0;
                case "Address":
                    value = tag.Address;
                    return 0;
                case "Entry":
                    value = tag.Entry;
                    return 0;
                default:
                    return NG;
            }
        }

        /// <summary>
        /// Accepts a counter path of the form Object(Instance)\Counter or Object\Counter.
        /// </summary>
        public int EgMDiagExecute_PfmCntAdd(string counterPath)
        {
            return Regex.IsMatch(counterPath, @"^[^\\()]+(\([^\\()]+\))?\\[^\\]+$") ? 0 : NG;
        }

        public int EgMDiagExecute_PfmCntGet(string counterPath, ref float value)
        {
            if (!counters.TryGetValue(counterPath, out float measured))
            {
                return NG;
            }
            value = measured;
            return 0;
        }

        public int EgMDiagExecute_DiskInfo(ref DiskExecInfo info)
        {
            info.diskInfos = new Dictionary<int, DiskInfo>(disks);
            return 0;
        }

        public int EgMDiagGetSMARTDiskName(DiskExecInfo info, int diskNo, ref string model)
        {
            if (info.diskInfos == null || !info.diskInfos.TryGetValue(diskNo, out DiskInfo disk))
            {
                return NG;
            }
            model = disk.Model;
            return 0;
        }

        public int EgMDiagGetSMARTValue(DiskExecInfo info, int diskNo, int attributeId, ref byte current, ref byte status)
        {
            if (info.diskInfos == null || !info.diskInfos.TryGetValue(diskNo, out DiskInfo disk) || !disk.CurrentValues.ContainsKey(attributeId))
            {
                return NG;
            }
            current = disk.CurrentValues[attributeId];
            status = disk.Statuses[attributeId];
            return 0;
        }
    }
}
