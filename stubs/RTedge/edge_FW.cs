// Stand-in for the edge runtime (see README.md): the service's framework data, its tag
// types, the trigger record and the one rule that finds the stand-in's configuration file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace RTedge
{
    /// <summary>
    /// Tag data types. The numbers are the stand-in's own.
    /// </summary>
    public static class EGDEFINE
    {
        public enum egTagDataType : ushort
        {
            NONE, BOOL, SB, UB, SW, UW, SD, UD, SL, VD, F, DF, S
        }
    }

    /// <summary>
    /// A tag that the service refers to.
    /// </summary>
    public class EgHgTagRef
    {
        public string Name;
        public IntPtr Entry;
    }

    /// <summary>
    /// One record of message 250's payload, after its 2-byte count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EGTAGTRIGINFO
    {
        public UInt16 arrNo;
        public UInt16 var;
    }

    /// <summary>
    /// What the runtime knows of the service.
    /// </summary>
    public class edge_FW
    {
        private static readonly object LogLock = new object();

        public string ServiceRealName;
        public List<EgHgTagRef> tagRef_OUT_List = new List<EgHgTagRef>();
        public List<EgHgTagRef> tagTriggerList = new List<EgHgTagRef>();

        /// <summary>
        /// Appends one time-stamped line to syslog.txt in the current directory. The service
        /// doubles '%' before the call, as the runtime's formatter takes "%%" for '%'.
        /// </summary>
        public static void _PrintSysLog(string service, string mode, string format, params string[] args)
        {
            string text = (args.Length > 0 ? string.Format(format, args) : format).Replace("%%", "%");
            lock (LogLock)
            {
                File.AppendAllText("syslog.txt", $"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} [{service}] {mode} {text}{Environment.NewLine}");
            }
        }
    }

    /// <summary>
    /// The stand-in's configuration: the file named by EDGE_STUB_CONFIG, else edge_stub.xml in
    /// the current directory.
    /// </summary>
    public static class EdgeStubConfig
    {
        /// <returns>The root element, or null when the file can't be read.</returns>
        public static XElement Load()
        {
            try
            {
                return XDocument.Load(Environment.GetEnvironmentVariable("EDGE_STUB_CONFIG") ?? "edge_stub.xml").Root;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
