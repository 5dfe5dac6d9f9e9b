// Stand-in for the machine's device manager (see README.md). It is compiled into the program:
// a namespace of the same full name as the class RTedge.edge_API is accepted only there.
// The devices that report a problem come from the edge runtime stand-in's configuration file.
using System.Collections.Generic;
using System.Xml.Linq;

namespace RTedge.edge_API
{
    public class MDiagDeviceMgr
    {
        public struct DevErrST
        {
            public string ErrMessage;
        }

        /// <summary>
        /// Adds one entry for each device that reports a problem.
        /// </summary>
        /// <returns>false when the configuration can't be read</returns>
        public bool GetDiEnumDeviceInfoErr(ref List<DevErrST> devErrSTs)
        {
            XElement root = EdgeStubConfig.Load();
            if (root == null)
            {
                return false;
            }
            foreach (XElement device in root.Elements("Device"))
            {
                devErrSTs.Add(new DevErrST { ErrMessage = string.Format("Device '{0}': {1}", (string)device.Attribute("name"), (string)device.Attribute("problem")) });
            }
            return true;
        }
    }
}
