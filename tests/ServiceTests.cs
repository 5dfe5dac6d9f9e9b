extern alias rtedge;
using System;
using System.Linq;
using System.Threading;
using rtedge::RTedge;
using Xunit;

namespace EgMDiag.Tests
{
    /// <summary>
    /// One test for each job, named after its number, then the rules it rests on. The service
    /// is a singleton: these tests share it and run one at a time, in the order of their names.
    /// </summary>
    [TestCaseOrderer("EgMDiag.Tests.ByName", "EgMDiag.Tests")]
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fx;
        private readonly EdgeService svc;

        public ServiceTests(ServiceFixture fixture)
        {
            fx = fixture;
            svc = fixture.Service;
        }

        /// <summary>
        /// Builds a message 250 payload: the count as a 2-byte ushort, then the values 2 bytes
        /// each, taken in pairs as arrNo then var. For example, Triggers(2, 0, 1, 1, 1) gives 10
        /// bytes holding the records (0,1) and (1,1). The count is written as given, so it can
        /// disagree with the records.
        /// </summary>
        private static byte[] Triggers(int count, params ushort[] records)
        {
            return BitConverter.GetBytes((ushort)count).Concat(records.SelectMany(BitConverter.GetBytes)).ToArray();
        }

        /// <summary>
        /// 102 first turns Run back on in case an earlier test paused it; 12603 then asks for one
        /// pass.
        /// </summary>
        private void Pass()
        {
            Assert.Equal(0, fx.Send(102));
            Assert.Equal(0, fx.Send(12603));
        }

        [Fact]
        public void Job01_StartTakesRealNameReadsPropertiesAndHonoursEarlyStart()
        {
            // Run is on although message 102 came before start-up ended, and all the properties
            // come from edge_test.xml.
            Assert.True(svc.CheckInitEnd());
            Assert.Equal("SERVICE.DiagTest.Run", svc.ServiceIndRun.TagName);
            Assert.Equal(true, fx.Tag("SERVICE.DiagTest.Run"));
            Assert.Equal(0u, fx.Tag("SERVICE.DiagTest.ErrorID"));
            object type = null;
            Assert.Equal(0, svc.EGAPI.EgTagGetProperty("SERVICE.DiagTest.Status", "Type", ref type));
            Assert.Equal((ushort)EGDEFINE.egTagDataType.UB, type);
            Assert.Equal(1ul, svc.Cycle.Value);
            Assert.Equal(1ul, svc.Cycle_SMART.Value);
            Assert.Equal(true, svc.AutoRun.Value);
            Assert.Equal(90f, svc.Diag_CpuUseTH.Value);
            Assert.Equal(EdgeService.DIAG_THMODE_BIG, svc.Diag_CpuUseTH.IsTargetIsBig);
            Assert.Equal(1u, svc.Diag_AccErrTH.Value);
        }

        [Fact]
        public void Job02_LiveCountsUpEverySecond()
        {
            uint before = (uint)fx.Tag("SERVICE.DiagTest.Live");
            DateTime start = DateTime.Now;
            // Ticks are 1000 ms apart, so two more ticks (for example from 5 to 7) must take
            // longer than a second.
            Assert.True(ServiceFixture.WaitFor(() => (uint)fx.Tag("SERVICE.DiagTest.Live") >= before + 2, 5000));
            Assert.True(DateTime.Now - start > TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void Job03_MessagesPauseStartAcknowledgeAndRefuse()
        {
            Assert.Equal(0, fx.Send(103));
            Assert.Equal(false, fx.Tag("SERVICE.DiagTest.Run"));
            Assert.Equal(0, fx.Send(102));
            Assert.Equal(true, fx.Tag("SERVICE.DiagTest.Run"));
            Assert.Equal(0, fx.Send(104));
            // A message number the service doesn't handle gets -1.
            Assert.Equal(-1, fx.Send(9999));
        }

        [Fact]
        public void Job04_LoopPassesEveryCycleOnlyWhileRunIsOn()
        {
            fx.Send(102);
            uint loops = fx.OutInfo.uiOpeCnt;
            uint executed = (uint)fx.Tag("SERVICE.DiagTest.ExecuteCnt");
            // uiOpeCnt counts the OUT loop's passes; ExecuteCnt counts them too.
            Assert.True(ServiceFixture.WaitFor(() => fx.OutInfo.uiOpeCnt >= loops + 2, 5000));
            Assert.True((uint)fx.Tag("SERVICE.DiagTest.ExecuteCnt") >= executed + 2);
            Assert.True((uint)fx.Tag("SERVICE.DiagTest.ThreadCnt") > 0);

            fx.Send(103);
            // The 1200 ms wait lets a pass under way finish. After that, no pass may come in the
            // next 2200 ms while Run is off.
            Thread.Sleep(1200);
            loops = fx.OutInfo.uiOpeCnt;
            Thread.Sleep(2200);
            Assert.Equal(loops, fx.OutInfo.uiOpeCnt);
            fx.Send(102);
        }

        [Fact]
        public void Job04_NoOutRefsStopsTheLoopWithError49()
        {
            var saved = svc.EGAPI.EGFW.tagRef_OUT_List;
            // An empty OUT list stops the loop with ErrorID 49 before it makes any pass. The list
            // is put back at once for later tests.
            svc.EGAPI.EGFW.tagRef_OUT_List = new System.Collections.Generic.List<EgHgTagRef>();
            EdgeService.IO_TRDINFO info = svc.CreateOutThreadInfo();
            svc.ThreadDlgOutService(info.threadCTS.Token, info);
            svc.EGAPI.EGFW.tagRef_OUT_List = saved;

            Assert.Equal(49u, fx.Tag("SERVICE.DiagTest.ErrorID"));
            Assert.Contains("Stop OUT Service.", fx.Log());
            Assert.Equal(0u, info.uiOpeCnt);
            svc.SetErrorID(0);
        }

        [Fact]
        public void Job05_CpuMemoryAndDiskAreWrittenAndJudged()
        {
            Pass();
            // CpuUse 95.5 lies above the BIG threshold of 90, and its status is 0.
            Assert.Equal(95.5f, fx.Tag("EDGESYSTEM.CpuUse"));
            Assert.Equal((sbyte)0, fx.Tag("EDGESYSTEM.CpuUse.Status"));
            Assert.Equal(2048f, fx.Tag("EDGESYSTEM.MemUse"));
            Assert.Equal((sbyte)1, fx.Tag("EDGESYSTEM.MemUse.Status"));
            Assert.Equal(5f, fx.Tag("EDGESYSTEM.DiskSpace_C"));
            Assert.Equal((sbyte)0, fx.Tag("EDGESYSTEM.DiskSpace_C.Status"));
        }

        [Fact]
        public void Job05_ThresholdModeNotDefinedLeavesStatusAndWarnsOnce()
        {
            Pass();
            Pass();
            Assert.Equal(50f, fx.Tag("EDGESYSTEM.DiskSpace_D"));
            Assert.Equal((sbyte)-1, fx.Tag("EDGESYSTEM.DiskSpace_D.Status"));
            // Two passes give one log line: with no threshold mode, the status keeps -1 and the
            // warning comes only once.
            Assert.Single(fx.Log().Split('\n'), line => line.Contains("tag[EDGESYSTEM.DiskSpace_D]"));
        }

        [Fact]
        public void Job05_ThresholdRules()
        {
            var th = new EdgeService.TagPropTHCls("TH.Probe", EGDEFINE.egTagDataType.F, EdgeService.DIAG_THMODE_BIG) { Value = 90f };
            // In BIG mode, only a value strictly above the threshold fails; 90 against 90 passes.
            Assert.Equal(EdgeService.DIAG_THRESULT_ERR, th.CheckTH(90.5f));
            Assert.Equal(EdgeService.DIAG_THRESULT_OK, th.CheckTH(90f));
            // 95.0 is a double, not the float that the F tag holds, so no comparison is made. In
            // the same way, int 2 against the UD tag's uint is not compared.
            Assert.Equal(EdgeService.DIAG_THRESULT_NOTCHECK, th.CheckTH(95.0));
            th.IsTargetIsBig = EdgeService.DIAG_THMODE_SMALL;
            // In SMALL mode, only a value strictly below the threshold fails.
            Assert.Equal(EdgeService.DIAG_THRESULT_ERR, th.CheckTH(89.5f));
            Assert.Equal(EdgeService.DIAG_THRESULT_OK, th.CheckTH(90f));
            th.IsTargetIsBig = EdgeService.DIAG_THMODE_NOTDEFINE;
            Assert.Equal(EdgeService.DIAG_THRESULT_NOTCHECK, th.CheckTH(95f));

            var count = new EdgeService.TagPropTHCls("TH.Probe", EGDEFINE.egTagDataType.UD, EdgeService.DIAG_THMODE_BIG) { Value = 1u };
            Assert.Equal(EdgeService.DIAG_THRESULT_ERR, count.CheckTH(2u));
            Assert.Equal(EdgeService.DIAG_THRESULT_NOTCHECK, count.CheckTH(2));
            var time = new EdgeService.TagPropTHCls("TH.Probe", EGDEFINE.egTagDataType.VD, EdgeService.DIAG_THMODE_SMALL) { Value = 10ul };
            Assert.Equal(EdgeService.DIAG_THRESULT_ERR, time.CheckTH(9ul));
            Assert.Equal(EdgeService.DIAG_THRESULT_OK, time.CheckTH(10ul));
        }

        [Fact]
        public void Job06_UserCounterIsJudgedAndMalformedAddressRefused()
        {
            Pass();
            Assert.Equal(2500f, fx.Tag("EDGESYSTEM.Fan.Counter"));
            Assert.Equal((sbyte)1, fx.Tag("EDGESYSTEM.Fan.Counter.Status"));
            // The malformed counter address fails the path check, so its tag keeps 0.
            Assert.Equal(0f, fx.Tag("EDGESYSTEM.Bad.Counter"));
            Assert.Contains("'EDGESYSTEM.Bad.Counter': Address値の入力形式が不正", fx.Log());
        }

        [Fact]
        public void Job07_DeviceErrorsAreCountedLoggedAndJudged()
        {
            Pass();
            // Each device that reports a problem counts once: two devices give 2, which is above
            // the threshold of 1.
            Assert.Equal(2u, fx.Tag("EDGESYSTEM.AccErr"));
            Assert.Equal((sbyte)0, fx.Tag("EDGESYSTEM.AccErr.Status"));
            string log = fx.Log();
            Assert.Contains("Device 'Port A': not started", log);
            Assert.Contains("Device 'Port B': driver missing", log);
        }

        [Fact]
        public void Job08_OperatingTimeIsJudged()
        {
            Pass();
            Assert.Equal((sbyte)0, fx.Tag("EDGESYSTEM.OperatingTime.Status"));
        }

        [Fact]
        public void Job09_SmartModelValueAndStatusReachTheirTags()
        {
            fx.Send(102);
            // Waits up to 75 s for the SMART loop to write the model of disk 00.
            Assert.True(ServiceFixture.WaitFor(() => "TEST DISK".Equals(fx.Tag("EDGESYSTEM.SMART.00.Model")), 75000));
            Pass();
            // Tag names carry the disk number and then the attribute id as hex; C2 is attribute
            // 194.
            Assert.Equal((byte)38, fx.Tag("EDGESYSTEM.SMART.00.C2"));
            Assert.Equal((byte)1, fx.Tag("EDGESYSTEM.SMART.00.C2.Status"));
            Assert.Equal((byte)2, fx.Tag("EDGESYSTEM.SMART.0A.05.Status"));
            Assert.Equal("N/A", fx.Tag("EDGESYSTEM.SMART.02.Model"));
        }

        [Fact]
        public void Job10_OnDemandPassRunsOnceStartUpHasEnded()
        {
            fx.Send(102);
            // Status 1 marks start-up as not yet ended, so 12603 runs no pass. MessagePasses
            // leaves out the OUT loop's passes.
            svc.SetInitStatus(1);
            uint passes = fx.MessagePasses();
            fx.Send(12603);
            Assert.Equal(passes, fx.MessagePasses());

            svc.SetInitStatus(3);
            fx.Send(12603);
            Assert.Equal(passes + 1, fx.MessagePasses());
        }

        [Fact]
        public void Job11_TriggerRecordsRunPasses()
        {
            fx.Send(102);
            uint passes = fx.MessagePasses();
            // Each of the two records runs one pass.
            Assert.Equal(0, fx.Send(250, Triggers(2, 0, 1, 1, 1)));
            Assert.Equal(passes + 2, fx.MessagePasses());
        }

        [Fact]
        public void Job11_TriggerPayloadRules()
        {
            fx.Send(102);
            uint passes = fx.MessagePasses();
            // None of these payloads runs a pass: a count of 0, 101 records, arrNo 2, or var
            // values of 0 and 2.
            fx.Send(250, Triggers(0, 0, 1));
            fx.Send(250, Triggers(101, Enumerable.Repeat((ushort)1, 202).ToArray()));
            fx.Send(250, Triggers(1, 2, 1));
            fx.Send(250, Triggers(2, 0, 0, 1, 2));
            Assert.Equal(passes, fx.MessagePasses());
        }

        [Fact]
        public void Job12_ErrorIdSetsAndClearsError()
        {
            svc.SetErrorID(7);
            Assert.Equal(7u, fx.Tag("SERVICE.DiagTest.ErrorID"));
            Assert.Equal(true, fx.Tag("SERVICE.DiagTest.Error"));
            svc.SetErrorID(0);
            Assert.Equal(false, fx.Tag("SERVICE.DiagTest.Error"));
        }

        [Fact]
        public void Job13_LogLinesReachSyslog()
        {
            // The '%' that the service doubles comes back as a single '%'.
            svc.PrintLog("INF", "probe {0} at 100%", "line");
            Assert.Contains("[DiagTest] INF probe line at 100%", fx.Log());
        }

        [Fact]
        public void Job14_ShutdownStopsLiveAndReleasesTheLoop()
        {
            // The 1100 ms wait lets a tick under way land; after that, Live must hold still. The
            // disposed semaphore throws on Release.
            Assert.Equal(0, fx.Send(101));
            Thread.Sleep(1100);
            object live = fx.Tag("SERVICE.DiagTest.Live");
            Thread.Sleep(1500);
            Assert.Equal(live, fx.Tag("SERVICE.DiagTest.Live"));
            Assert.Throws<ObjectDisposedException>(() => fx.OutInfo.hTrigSem.Release());
        }
    }
}
