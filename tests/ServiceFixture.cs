extern alias rtedge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using rtedge::RTedge;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace EgMDiag.Tests
{
    /// <summary>
    /// Starts the service once for all tests, with tests/edge_test.xml as the runtime's
    /// configuration. EdgeService.Startup(MainWindow) can't be compiled under .NET here, as it
    /// needs WPF's Window, so this does what Startup does after "_Main = Main", in the same
    /// order and through the same members; the private ones are reached by reflection. The
    /// runtime's start message 102 comes while the service is still starting.
    /// </summary>
    public class ServiceFixture
    {
        public readonly EdgeService Service = EdgeService.GetInstance();
        public readonly Func<string, int, byte[], int> Handler;
        public readonly EdgeService.IO_TRDINFO OutInfo;

        public ServiceFixture()
        {
            Environment.SetEnvironmentVariable("EDGE_STUB_CONFIG", Path.Combine(AppContext.BaseDirectory, "edge_test.xml"));
            File.Delete("syslog.txt");
            EdgeService svc = Service;

            svc.SetInitStatus(1);
            svc.EGAPI = new edge_API();
            edge_API.EDGECONFIG config = svc.EGAPI.EDGE_CONFIG_DEFAULT;
            config.mInstMessFunc = new edge_API.InstanceMessageHandler(svc.MsgHandler);
            if (svc.EGAPI.EgInit(config) != 0)
            {
                svc.PrintLog("ERR", "Failed to initialize. Please check the environment.");
            }
            Handler = config.mInstMessFunc.Invoke;
            Handler("EdgeStub", 102, new byte[0]);
            if (svc.EGAPI.EGFW.ServiceRealName != null)
            {
                svc.ServiceRealName = svc.EGAPI.EGFW.ServiceRealName;
            }
            SetField("diag", new Diag());
            svc.CreateMntTag();
            svc.ServiceIndLiveTimer = new ServiceLiveIndicatorTimer(svc, 1000d);
            svc.SetErrorID(0);
            svc.CreateIndicater();
            svc.GetProperty();
            typeof(EdgeService).GetMethod("CreateDiagTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(svc, null);

            OutInfo = svc.CreateOutThreadInfo();
            SetField("ThreadOutInfo_Dlg", OutInfo);
            if ((UInt64)svc.Cycle.Value > 0)
            {
                svc.ThreadDlgOutService(OutInfo.threadCTS.Token, OutInfo);
            }
            EdgeService.IO_TRDINFO smartInfo = svc.CreateSMARTThreadInfo();
            SetField("ThreadSMARTInfo_Dlg", smartInfo);
            if ((UInt64)svc.Cycle_SMART.Value > 0)
            {
                svc.ThreadDlgSMARTService(smartInfo.threadCTS.Token, smartInfo);
            }
            svc.ServiceIndLiveTimer.RefleshStart();
            if (svc.CheckInitRun())
            {
                svc.SetInitStatus(3);
                svc.StartService();
                return;
            }
            svc.SetInitStatus(3);
        }

        private void SetField(string name, object value)
        {
            typeof(EdgeService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Service, value);
        }

        public int Send(int messNo, byte[] payload = null)
        {
            return Handler("EdgeStub", messNo, payload ?? new byte[0]);
        }

        public object Tag(string name)
        {
            object value = null;
            return Service.EGAPI.EgTagRead(name, ref value, false) == 0 ? value : null;
        }

        /// <summary>
        /// Passes run by messages: all passes less those of the OUT loop.
        /// </summary>
        public uint MessagePasses()
        {
            return (uint)Tag("SERVICE.DiagTest.ExecuteCnt") - OutInfo.uiOpeCnt;
        }

        public string Log()
        {
            using (var reader = new StreamReader(new FileStream("syslog.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }

    /// <summary>
    /// Runs the tests of a class in the order of their names: shutdown comes last.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
