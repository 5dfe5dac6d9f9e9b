/*
 * Turns diagnostic calls into bool results. Performance counter reads go through EGS.EGAPI, and
 * device error enumeration goes through dev. Failures are logged through EGS rather than thrown.
 */
using RTedge.edge_API;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace EgMDiag
{
    public class Diag
    {
        private EdgeService EGS = EdgeService.GetInstance();
        private MDiagDeviceMgr dev = new MDiagDeviceMgr();

        public Diag()
        {
        }

        public bool GetPerformanceCounterOne(string PCounterName_All, ref float refValue)
        {
            try
            {
                // Any nonzero status from the API counts as failure, and refValue keeps whatever
                // the call wrote.
                if (EGS.EGAPI.EgMDiagExecute_PfmCntGet(PCounterName_All, ref refValue) != 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                EGS.PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + exception.Message);
                return false;
            }
        }

        public bool GetAccError(bool erroutputed, ref int errcount)
        {
            bool bret = false;
            try
            {
                List<MDiagDeviceMgr.DevErrST> devErrSTs = new List<MDiagDeviceMgr.DevErrST>();
                bret = dev.GetDiEnumDeviceInfoErr(ref devErrSTs);
                // errcount is written only when errors exist, so with none the caller's value is
                // left as passed in.
                if (devErrSTs.Count > 0)
                {
                    errcount = devErrSTs.Count;
                    foreach (MDiagDeviceMgr.DevErrST devErrST in devErrSTs)
                    {
                        EGS.PrintLog("ERR", "{0}", devErrST.ErrMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                EGS.PrintLog("ERR", "FATAL ERROR : {0}", MethodBase.GetCurrentMethod().Name + " : " + exception.Message);
            }
            // The result comes from the enumeration call alone, not from whether any errors were
            // found.
            return bret;
        }
    }
}
