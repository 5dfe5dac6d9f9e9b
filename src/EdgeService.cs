/*
 * Runs a diagnostics service on top of the edge tag API. Startup creates the tag wrappers, reads
 * cycle and threshold settings from tags, builds the table of diagnostic entries and starts two
 * timed loops. The out loop, or message 12603 or 250, runs ExecuteDlgOutTagRefOUT. On its first
 * pass it sorts the configured out tags into kinds. On every pass it reads performance counters,
 * access errors, operating time and SMART data, writes the readings to the out tags and writes a
 * threshold verdict to each entry's Status tag. The SMART loop refreshes diskExecInfo, which later
 * out passes read. Work happens only while InitState is 3 and the Run tag is true, and message 102
 * sets Run.
 */
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using RTedge;

/// <summary>
/// EgMDiag の最上位名前空間
/// </summary>
namespace EgMDiag
{
    /// <summary>
    /// Singleton: the only instance lives in the static field service and is built by the private
    /// constructor. GetInstance, the message handler and the nested tag classes all share it, and
    /// the tag classes' setters reach EGAPI through that field. Any wrapper value set before
    /// Startup has created EGAPI therefore fails on a null reference.
    /// </summary>
    public class EdgeService
    {
        // /////////////////////////////////////////////////////////
        // 宣言部分
        // /////////////////////////////////////////////////////////

        /// <summary>
        /// (シングルトン)クラスのインスタンス
        /// </summary>
        static private EdgeService service = new EdgeService();

        /// <summary>
        /// メインウインドウへの参照
        /// </summary>
        private MainWindow _Main;

        /// <summary>
        /// 診断処理クラス
        /// </summary>
        private Diag diag;

        /// <summary>
        /// 閾値判定モード
        /// </summary>
        public const sbyte DIAG_THMODE_NOTDEFINE = -1;
        /// <summary>
        /// Threshold modes, chosen per threshold tag from its Address property by IsTargetBigFlag.
        /// In BIG mode a reading above the threshold is an error; in SMALL mode a reading below it
        /// is. NOTDEFINE makes CheckWriteTagTH skip the check and makes CheckTH return NOTCHECK.
        /// </summary>
        public const sbyte DIAG_THMODE_SMALL = 0;
        public const sbyte DIAG_THMODE_BIG = 1;

        /// <summary>
        /// 閾値判定結果
        /// </summary>
        public const sbyte DIAG_THRESULT_NOTCHECK = -1;
        /// <summary>
        /// Verdicts written to an entry's SB Status tag: ERR 0 and OK 1. NOTCHECK -1 comes back
        /// when the mode is undefined, when the threshold type is not UD, VD or F, or when the
        /// reading's runtime type differs from the threshold's CLR type.
        /// </summary>
        public const sbyte DIAG_THRESULT_ERR = 0;
        public const sbyte DIAG_THRESULT_OK = 1;

        /// <summary>
        /// 診断情報テーブルのKEY名
        /// </summary>
        public enum TAG_TBKEY
        {
            /// <summary>
            /// Kind of each out tag, set once by fnSetTagKind from the tag name and used by
            /// ExecuteDlgOutTagRefOUT to pick a branch. DIAG tags are looked up in DiagDicTb by
            /// name. The three SMART kinds query diskExecInfo with the hex bytes parsed from the
            /// name.
            /// </summary>
            DIAG,
            SMART_NAME,
            SMART_CURRENT,
            SMART_STATUS,
            PCOUNTER_UNIQ
        }

        /// <summary>
        /// TBキー情報クラス
        /// </summary>
        public class TB_DIAG
        {
            /// <summary>
            /// 値検証用のTAGクラス
            /// </summary>
            public TagPropTHCls CheckValue;
            /// <summary>
            /// 診断ステータス
            /// </summary>
            public MntTagCls StatusTag;
            /// <summary>
            /// 判定TAG名
            /// </summary>
            public string TagName = "";
            /// <summary>
            /// 判定タグのエントリ
            /// </summary>
            public IntPtr Entry = IntPtr.Zero;
            /// <summary>
            /// 診断ステータス
            /// </summary>
            public SByte Status = DIAG_THRESULT_NOTCHECK;
            /// <summary>
            /// TBの処理が有効/無効
            /// </summary>
            public bool IsEnabled;
            /// <summary>
            /// PerformanceCounter情報を使用している
            /// </summary>
            public bool UsePCounter;
            /// <summary>
            /// パフォーマンスカウンタ値名
            /// </summary>
            public string PCounterName_All = "";
            /// <summary>
            /// 調整値
            /// </summary>
            public UInt32 Adjust_value = 1;
            /// <summary>
            /// 異常値出力済み
            /// </summary>
            public bool IsErrorOutput;
            /// <summary>
            /// Builds an entry that reads a performance counter: UsePCounter routes it to the
            /// counter branch and PCounterName_All is the full counter path. Readings are divided
            /// by _Adjustvalue when it is not 1. For example, a Working Set of 3221225472 divided
            /// by 1048576 gives 3072.
            /// </summary>
            public TB_DIAG(string _TagName, EdgeService.TagPropTHCls _CheckValue, EdgeService.MntTagCls _StatusTag, bool _UsePCounter, string CounterName_All, UInt32 _Adjustvalue = 1)
            {
                TagName = _TagName;
                CheckValue = _CheckValue;
                StatusTag = _StatusTag;
                UsePCounter = _UsePCounter;
                PCounterName_All = CounterName_All;
                Adjust_value = _Adjustvalue;
            }

            /// <summary>
            /// Builds an entry with no counter: UsePCounter stays false and Adjust_value stays 1.
            /// The pass then picks the reading code by comparing TagName, ignoring case, with the
            /// fixed AccErr and OperatingTime names; any other TagName gets no reading at all.
            /// </summary>
            public TB_DIAG(string _TagName, EdgeService.TagPropTHCls _CheckValue, EdgeService.MntTagCls _StatusTag)
            {
                TagName = _TagName;
                CheckValue = _CheckValue;
                StatusTag = _StatusTag;
            }
        }

        /// <summary>
        /// 診断情報テーブルKEY名
        /// </summary>
        Dictionary<string, EdgeService.TB_DIAG> DiagDicTb = new Dictionary<string, EdgeService.TB_DIAG>();

        /// <summary>
        /// 診断Outタグクラス
        /// </summary>
        public class DiagTag
        {
            /// <summary>
            /// Branch selector for this out tag, read on every pass; see TAG_TBKEY.
            /// </summary>
            public TAG_TBKEY tbKey;
            /// <summary>
            /// For the SMART kinds, the first two-digit hex byte parsed from the tag name. It must
            /// be a boxed byte, because the pass reads it back with an unboxing (byte) cast; it is
            /// null for DIAG tags.
            /// </summary>
            public object key1;
            /// <summary>
            /// Second parsed hex byte for SMART_CURRENT and SMART_STATUS. SMART_NAME stores 0 here
            /// and never reads it.
            /// </summary>
            public object key2;
            /// <summary>
            /// Entry handle copied from the tag reference, used by EgTagWriteByEntry to write the
            /// reading; SMART_NAME tags are written by name instead.
            /// </summary>
            public IntPtr Entry = IntPtr.Zero;

            public DiagTag(IntPtr _Entry, TAG_TBKEY _tbKey)
            {
                Entry = _Entry;
                tbKey = _tbKey;
            }

            public DiagTag(IntPtr _Entry, TAG_TBKEY _tbKey, object _key1, object _key2)
            {
                Entry = _Entry;
                tbKey = _tbKey;
                key1 = _key1;
                key2 = _key2;
            }
        }

        /// <summary>
        /// 診断情報テーブル
        /// </summary>
        Dictionary<string, EdgeService.DiagTag> TagOutTb = new Dictionary<string, EdgeService.DiagTag>();

        /// <summary>
        /// EdgeRAPIクラス
        /// </summary>
        public edge_API EGAPI;

        //--------------------------------------------------------------------------------------
        // EGDEFINE.csから定義を移動して拡張しました
        //--------------------------------------------------------------------------------------

        /// <summary>
        /// 生存監視の定周期処理を実現するためのタイマークラス
        /// </summary>
        public ServiceLiveIndicatorTimer ServiceIndLiveTimer;

        /// <summary>
        /// EdgeService初期化進捗
        /// </summary>
        public byte InitState = 0;   // INIT_START:0   INIT_NOT_DEFINE:1  INIT_RUN:2  INIT_END:3

        //------------------------------------ 一般化・共通化していないので以下のリンクが画面側に作られています
        // 更新して使う共通TAG実装方法
        public MntTagCls ServiceIndRun;                     // サービス状態出力用 ID：SERVICE.#SERVICE_NAME#.Run
        public MntTagCls ServiceIndStatus;                  // サービス状態出力用 ID：SERVICE.#SERVICE_NAME#.Status
        public MntTagCls ServiceIndError;                   // サービス状態出力用 ID：SERVICE.#SERVICE_NAME#.Error
        public MntTagCls ServiceIndLive;                    // サービス状態出力用 ID：SERVICE.#SERVICE_NAME#.Live            

        public MntTagCls CpuUse_Status;                     // サービス状態出力用 ID：EDGESYSTEM.CpuUse.Status
        public MntTagCls MemUse_Status;                     // サービス状態出力用 ID：EDGESYSTEM.MemUse.Status
        public MntTagCls OperatingTime_Status;              // サービス状態出力用 ID：EDGESYSTEM.OperatingTime.Status
        public MntTagCls AccErr_Status;                     // サービス状態出力用 ID：EDGESYSTEM.AccErr.Status
        public MntTagCls DiskSpace_A_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_A.Status
        public MntTagCls DiskSpace_B_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_B.Status
        public MntTagCls DiskSpace_C_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_C.Status
        public MntTagCls DiskSpace_D_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_D.Status
        public MntTagCls DiskSpace_E_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_E.Status
        public MntTagCls DiskSpace_F_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_F.Status
        public MntTagCls DiskSpace_G_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_G.Status
        public MntTagCls DiskSpace_H_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_H.Status
        public MntTagCls DiskSpace_I_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_I.Status
        public MntTagCls DiskSpace_J_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_J.Status
        public MntTagCls DiskSpace_K_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_K.Status
        public MntTagCls DiskSpace_L_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_L.Status
        public MntTagCls DiskSpace_M_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_M.Status
        public MntTagCls DiskSpace_N_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_N.Status
        public MntTagCls DiskSpace_O_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_O.Status
        public MntTagCls DiskSpace_P_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_P.Status
        public MntTagCls DiskSpace_Q_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_Q.Status
        public MntTagCls DiskSpace_R_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_R.Status
        public MntTagCls DiskSpace_S_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_S.Status
        public MntTagCls DiskSpace_T_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_T.Status
        public MntTagCls DiskSpace_U_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_U.Status
        public MntTagCls DiskSpace_V_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_V.Status
        public MntTagCls DiskSpace_W_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_W.Status
        public MntTagCls DiskSpace_X_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_X.Status
        public MntTagCls DiskSpace_Y_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_Y.Status
        public MntTagCls DiskSpace_Z_Status;                // サービス状態出力用 ID：EDGESYSTEM.DiskSpace_Z.Status

        /// <summary>
        /// Seconds to sleep between out passes, read once by GetProperty. A value of 0, which is
        /// also what remains when the read fails because InitValue starts VD at 0, means Startup
        /// never starts the out loop.
        /// </summary>
        public MntTagCls Cycle;                             // SERVICE.#SERVICE_NAME#.Cycle
        public MntTagCls AutoRun;                           // SERVICE.#SERVICE_NAME#.AutoRun
        public MntTagCls Error;                             // SERVICE.#SERVICE_NAME#.Error
        public MntTagCls ErrorID;                           // SERVICE.#SERVICE_NAME#.ErrorID
        /// <summary>
        /// Counts completed out passes, whether the cycle loop or a message started them.
        /// </summary>
        public MntTagCls ExecuteCnt;                        // SERVICE.#SERVICE_NAME#.ExecuteCnt
        /// <summary>
        /// Both loops write their own counter here, so the tag holds the count of whichever loop
        /// ran last.
        /// </summary>
        public MntTagCls ThreadCnt;                         // SERVICE.#SERVICE_NAME#.ThreadCnt

        /// <summary>
        /// Thresholds read in GetProperty. CPU and memory are F, operating time is VD and access
        /// errors are UD. Each type must match the CLR type of the reading passed to CheckTH, which
        /// is why the AccErr count is cast to UInt32 before the check.
        /// </summary>
        public TagPropTHCls Diag_CpuUseTH;
        public TagPropTHCls Diag_MemUseTH;
        public TagPropTHCls Diag_OpeTimeTH;
        public TagPropTHCls Diag_AccErrTH;

        /// <summary>
        /// Minutes to sleep between SMART refreshes; 0 means Startup never starts the SMART loop.
        /// </summary>
        public MntTagCls Cycle_SMART;

        /// <summary>
        /// Free-space thresholds per drive letter, all of type F, compared with the "% Free Space"
        /// counter of the same drive. Each one's mode comes from its own tag's Address property.
        /// </summary>
        private TagPropTHCls Diag_DiskSpace_A_TH;
        private TagPropTHCls Diag_DiskSpace_B_TH;
        private TagPropTHCls Diag_DiskSpace_C_TH;
        private TagPropTHCls Diag_DiskSpace_D_TH;
        private TagPropTHCls Diag_DiskSpace_E_TH;
        private TagPropTHCls Diag_DiskSpace_F_TH;
        private TagPropTHCls Diag_DiskSpace_G_TH;
        private TagPropTHCls Diag_DiskSpace_H_TH;
        private TagPropTHCls Diag_DiskSpace_I_TH;
        private TagPropTHCls Diag_DiskSpace_J_TH;
        private TagPropTHCls Diag_DiskSpace_K_TH;
        private TagPropTHCls Diag_DiskSpace_L_TH;
        private TagPropTHCls Diag_DiskSpace_M_TH;
        private TagPropTHCls Diag_DiskSpace_N_TH;
        private TagPropTHCls Diag_DiskSpace_O_TH;
        private TagPropTHCls Diag_DiskSpace_P_TH;
        private TagPropTHCls Diag_DiskSpace_Q_TH;
        private TagPropTHCls Diag_DiskSpace_R_TH;
        private TagPropTHCls Diag_DiskSpace_S_TH;
        private TagPropTHCls Diag_DiskSpace_T_TH;
        private TagPropTHCls Diag_DiskSpace_U_TH;
        private TagPropTHCls Diag_DiskSpace_V_TH;
        private TagPropTHCls Diag_DiskSpace_W_TH;
        private TagPropTHCls Diag_DiskSpace_X_TH;
        private TagPropTHCls Diag_DiskSpace_Y_TH;
        private TagPropTHCls Diag_DiskSpace_Z_TH;

        /// <summary>
        /// スレッド制御情報
        /// </summary>
        public class IO_TRDINFO
        {
            /// <summary>
            /// スレッド用セマフォ
            /// </summary>
            public SemaphoreSlim hTrigSem = null;

            /// <summary>
            /// スレッドキャンセルトークン
            /// </summary>
            public CancellationTokenSource threadCTS = null;

            /// <summary>
            /// 実行回数
            /// </summary>
            public UInt32 uiOpeCnt = 0;
        }

        /// <summary>
        /// Out定周期実行スレッド情報
        /// </summary>
        private EdgeService.IO_TRDINFO ThreadOutInfo_Dlg = null;
        /// <summary>
        /// Control data for the SMART loop, with its own semaphore and run counter separate from
        /// the out loop's.
        /// </summary>
        private EdgeService.IO_TRDINFO ThreadSMARTInfo_Dlg = null;

        /// <summary>
        /// 対象サービス名
        /// </summary>
        public string ServiceRealName = "";
        /// <summary>
        /// Name used inside SERVICE tag names when the framework supplies no real service name.
        /// </summary>
        public string DefServiceName = "EgMDiag";

        /// <summary>
        /// Set once the first pass has sorted the out tags. Later passes reuse TagOutTb, so tags
        /// added to tagRef_OUT_List after that are never picked up.
        /// </summary>
        public bool bFirst_SetTagKind_Flag = false;

        /// <summary>
        /// ディスク情報格納領域
        /// </summary>
        private edge_API.DiskExecInfo diskExecInfo;

        // /////////////////////////////////////////////////////////
        // 初期化・終了
        // /////////////////////////////////////////////////////////

        private EdgeService()
        {
        }

        /// <summary>
        /// (シングルトン)インスタンスを取得する
        /// </summary>
        /// <returns>インスタンス</returns>
        public static EdgeService GetInstance()
        {
            // The static field initializer has already created the instance, so this always
            // returns the same object; Startup still has to run before any tag is used.
            return service;
        }

        /// <summary>
        /// サービス用メイン処理
        /// </summary>
        /// <param name="Main">メインウインドウ</param>
        /// <returns>正常に終了ならゼロ</returns>
        public int Startup(EgMDiag.MainWindow Main)
        {
            // The order of steps matters. EgInit registers MsgHandler, so messages can only arrive
            // once InitState is 1. CreateMntTag must come before SetErrorID, CreateIndicater and
            // GetProperty, because they set wrapper values. GetProperty must come before the
            // loops, since Cycle and Cycle_SMART decide whether each loop starts.
            try
            {
                // 開始：初期化中
                SetInitStatus(1);

                // メインウインドウのインスタンス参照
                _Main = Main;

                //--------------------------------------------------------------------------------------
                // EdgeServiceClassの準備完了が前提なので、ここまで処理に進む過程でアプリを停止されないように注意！
                //--------------------------------------------------------------------------------------
                EGAPI = new edge_API();

                // サービス用EdgeAPIを初期設定で初期化します。
                edge_API.EDGECONFIG config = EGAPI.EDGE_CONFIG_DEFAULT;

                // メッセージ処理を登録します。
                config.mInstMessFunc = new edge_API.InstanceMessageHandler(this.MsgHandler);

                // サービス用EdgeAPIを初期化します。
                // サービス用EdgeAPIの初期化失敗でもLogに書き込むため、サービスは停止しないで続行させます。
                int retInit = EGAPI.EgInit(config);
                if (retInit != 0)
                {
                    PrintLog("ERR", "Failed to initialize. Please check the environment.");
                }

                // もし realNameが設定され取得できたなら、設定します
                if (EGAPI.EGFW.ServiceRealName != null)
                {
                    // Read before CreateMntTag so that every SERVICE.<name> tag built afterwards
                    // carries the real name.
                    ServiceRealName = EGAPI.EGFW.ServiceRealName;
                }

                // 新規にインスタンスを作成します。
                diag = new Diag();

                //--------------------------------------------------------------------------------------
                // サービス用をサーチ。
                //--------------------------------------------------------------------------------------
                // サービス自身のTAG名は、SERVICE.[ service name ].任意名 となっているため自分（このｻｰﾋﾞｽ）が
                // 使用参照するTAG名（Service内のプロセス変数名目的のTAG）の形式はこれに従っていないとならない。

                // 以下のような共通TAGを実例として定義
                CreateMntTag();

                // SERVICE.[ service name ].Live を作成します。
                ServiceIndLiveTimer = new ServiceLiveIndicatorTimer(this, 1000d);

                // エラーIDTAG 初期化
                SetErrorID(0);

                // SERVICE.[ service name ].[Run/Status/Error/ErrorID] を作成します。
                CreateIndicater();

                // マスタ設定情報を取得します。
                GetProperty();

                // 診断値判定用テーブルを作成する
                CreateDiagTable();


                // Outスレッドを起動
                this.ThreadOutInfo_Dlg = CreateOutThreadInfo();
                // The loop method is async void: it hands control back to Startup at its first
                // await, so Startup goes on while the loop runs on the thread pool. Cycle is not
                // read again here, so a later change of the tag does not start a loop that was
                // skipped.
                if ((UInt64)Cycle.Value > 0)
                {
                    this.ThreadDlgOutService(this.ThreadOutInfo_Dlg.threadCTS.Token, this.ThreadOutInfo_Dlg);
                }

                // SMART
                this.ThreadSMARTInfo_Dlg = CreateSMARTThreadInfo();
                // Same pattern for the SMART loop, whose cycle is in minutes; the loop is skipped
                // when Cycle_SMART is 0.
                if ((UInt64)Cycle_SMART.Value > 0)
                {
                    this.ThreadDlgSMARTService(this.ThreadSMARTInfo_Dlg.threadCTS.Token, this.ThreadSMARTInfo_Dlg);
                }

                // エッジからのメッセージで初期化が開始されるかも知れないので, 起動完了前に監視用タイマーを開く
                ServiceIndLiveTimer.RefleshStart();

                //----------------------------------------------------------------------
                // サービスの初期化中に、エッジからサービス開始を受け付けた場合。（サービス起動中に初期化が走る状態）
                //----------------------------------------------------------------------
                if (CheckInitRun())
                {
                    // Reached when a 102 message arrived during startup and set InitState to 2.
                    // Startup marks itself done and applies the deferred start by setting Run. The
                    // request would otherwise be lost, because 102 calls StartService only when
                    // InitState is already 3.
                    SetInitStatus(3);

                    // サービス開始
                    StartService();
                    return 0;
                }

                // サービス開始
                SetInitStatus(3);
                // With no earlier 102, Run stays false after InitState becomes 3. Both loops keep
                // waking and sleeping but do no work until message 102 arrives.
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                // After an exception InitState keeps its current value of 1 or 2, so CheckInitEnd
                // stays false and messages 12603 and 250 are ignored.
                return -1;
            }
        }

        /// <summary>
        /// A non-empty real name wins; otherwise DefServiceName is used. For example, with no real
        /// name, GetServiceTagName("Cycle") gives "SERVICE.EgMDiag.Cycle".
        /// </summary>
        public string GetServiceName()
        {
            string ret = "";

            if (ServiceRealName.Length > 0)   // realNameが指定されていたら範囲指定に使います・・のでこちらを優先
            {
                ret = ServiceRealName;
            }
            else
            {
                ret = DefServiceName;
            }
            return (ret);
        }

        public string GetServiceTagName(string TagTailName)
        {
            // サービスの名前空間を自動ビルドします
            return (string.Format("SERVICE.{0}.{1}", GetServiceName(), TagTailName));
        }

        /// <summary>
        /// System tags do not depend on the service name: GetSystemTagName("CpuUse.Status") gives
        /// "EDGESYSTEM.CpuUse.Status".
        /// </summary>
        public string GetSystemTagName(string TagTailName)
        {
            return (string.Format("EDGESYSTEM.{0}", TagTailName));
        }

        /// <summary>
        /// Only builds wrapper objects; the MntTagCls and TagPropTHCls constructors write nothing
        /// to tags. It also gives diskExecInfo an empty disk dictionary before the SMART loop first
        /// fills it.
        /// </summary>
        public void CreateMntTag()
        {
            diskExecInfo.diskInfos = new Dictionary<int, edge_API.DiskInfo>();

            // サービス状態出力用
            ServiceIndRun = new MntTagCls(GetServiceTagName("Run"), EGDEFINE.egTagDataType.BOOL);
            ServiceIndStatus = new MntTagCls(GetServiceTagName("Status"), EGDEFINE.egTagDataType.UB);
            ServiceIndError = new MntTagCls(GetServiceTagName("Error"), EGDEFINE.egTagDataType.BOOL);
            ServiceIndLive = new MntTagCls(GetServiceTagName("Live"), EGDEFINE.egTagDataType.UD);

            // システム状態出力用
            CpuUse_Status = new MntTagCls(GetSystemTagName("CpuUse.Status"), EGDEFINE.egTagDataType.SB);
            MemUse_Status = new MntTagCls(GetSystemTagName("MemUse.Status"), EGDEFINE.egTagDataType.SB);
            OperatingTime_Status = new MntTagCls(GetSystemTagName("OperatingTime.Status"), EGDEFINE.egTagDataType.SB);
            AccErr_Status = new MntTagCls(GetSystemTagName("AccErr.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_A_Status = new MntTagCls(GetSystemTagName("DiskSpace_A.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_B_Status = new MntTagCls(GetSystemTagName("DiskSpace_B.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_C_Status = new MntTagCls(GetSystemTagName("DiskSpace_C.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_D_Status = new MntTagCls(GetSystemTagName("DiskSpace_D.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_E_Status = new MntTagCls(GetSystemTagName("DiskSpace_E.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_F_Status = new MntTagCls(GetSystemTagName("DiskSpace_F.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_G_Status = new MntTagCls(GetSystemTagName("DiskSpace_G.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_H_Status = new MntTagCls(GetSystemTagName("DiskSpace_H.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_I_Status = new MntTagCls(GetSystemTagName("DiskSpace_I.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_J_Status = new MntTagCls(GetSystemTagName("DiskSpace_J.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_K_Status = new MntTagCls(GetSystemTagName("DiskSpace_K.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_L_Status = new MntTagCls(GetSystemTagName("DiskSpace_L.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_M_Status = new MntTagCls(GetSystemTagName("DiskSpace_M.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_N_Status = new MntTagCls(GetSystemTagName("DiskSpace_N.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_O_Status = new MntTagCls(GetSystemTagName("DiskSpace_O.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_P_Status = new MntTagCls(GetSystemTagName("DiskSpace_P.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_Q_Status = new MntTagCls(GetSystemTagName("DiskSpace_Q.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_R_Status = new MntTagCls(GetSystemTagName("DiskSpace_R.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_S_Status = new MntTagCls(GetSystemTagName("DiskSpace_S.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_T_Status = new MntTagCls(GetSystemTagName("DiskSpace_T.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_U_Status = new MntTagCls(GetSystemTagName("DiskSpace_U.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_V_Status = new MntTagCls(GetSystemTagName("DiskSpace_V.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_W_Status = new MntTagCls(GetSystemTagName("DiskSpace_W.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_X_Status = new MntTagCls(GetSystemTagName("DiskSpace_X.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_Y_Status = new MntTagCls(GetSystemTagName("DiskSpace_Y.Status"), EGDEFINE.egTagDataType.SB);
            DiskSpace_Z_Status = new MntTagCls(GetSystemTagName("DiskSpace_Z.Status"), EGDEFINE.egTagDataType.SB);

            // Service 用
            Cycle = new MntTagCls(GetServiceTagName("Cycle"), EGDEFINE.egTagDataType.VD);
            AutoRun = new MntTagCls(GetServiceTagName("AutoRun"), EGDEFINE.egTagDataType.BOOL);
            Error = new MntTagCls(GetServiceTagName("Error"), EGDEFINE.egTagDataType.BOOL);
            ErrorID = new MntTagCls(GetServiceTagName("ErrorID"), EGDEFINE.egTagDataType.UD);
            ExecuteCnt = new MntTagCls(GetServiceTagName("ExecuteCnt"), EGDEFINE.egTagDataType.UD);
            ThreadCnt = new MntTagCls(GetServiceTagName("ThreadCnt"), EGDEFINE.egTagDataType.UD);

            // マスタプロパティ
            Diag_CpuUseTH = new TagPropTHCls(GetServiceTagName("CpuUseTH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_MemUseTH = new TagPropTHCls(GetServiceTagName("MemUseTH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_OpeTimeTH = new TagPropTHCls(GetServiceTagName("OpeTimeTH"), EGDEFINE.egTagDataType.VD, DIAG_THMODE_NOTDEFINE);
            Diag_AccErrTH = new TagPropTHCls(GetServiceTagName("AccErrTH"), EGDEFINE.egTagDataType.UD, DIAG_THMODE_NOTDEFINE);

            Cycle_SMART = new MntTagCls(GetServiceTagName("Cycle_SMART"), EGDEFINE.egTagDataType.VD);

            Diag_DiskSpace_A_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_A_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_B_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_B_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_C_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_C_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_D_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_D_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_E_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_E_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_F_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_F_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_G_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_G_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_H_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_H_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_I_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_I_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_J_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_J_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_K_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_K_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_L_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_L_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_M_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_M_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_N_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_N_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_O_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_O_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_P_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_P_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_Q_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_Q_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_R_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_R_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_S_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_S_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_T_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_T_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_U_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_U_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_V_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_V_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_W_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_W_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_X_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_X_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_Y_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_Y_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
            Diag_DiskSpace_Z_TH = new TagPropTHCls(GetServiceTagName("DiskSpace_Z_TH"), EGDEFINE.egTagDataType.F, DIAG_THMODE_NOTDEFINE);
        }

        /// <summary>
        /// サービス初期化進捗状態を更新する。初期化中メッセージで呼ばれる場合もあるので、どの処理でも呼ばれても大丈夫。
        /// </summary>
        /// <param name="sts"></param>
        /// <returns></returns>
        public void SetInitStatus(byte sts)
        {
            // Plain field write with no lock, reached both from Startup and from MsgHandler on
            // message 102.
            InitState = sts;
        }

        /// <summary>
        /// サービス初期化完了確認
        /// </summary>
        /// <returns></returns>
        public Boolean CheckInitEnd()
        {
            // 3 is the value Startup sets at the end; both loops and messages 12603 and 250 need
            // it before doing work.
            if (InitState == 3)
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// サービス初期化中確認
        /// </summary>
        /// <returns></returns>
        public Boolean CheckInitRun()
        {
            // 2 is set only by message 102 arriving before startup finishes; Startup tests it to
            // apply the deferred start.
            if (InitState == 2)
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// サービスの監視を開始する。
        /// </summary>
        /// <returns></returns>
        public int StartService()
        {
            // Only sets Run. The loops test Run each time they wake, so the work starts on the
            // next cycle, and ExecuteDlgOutTagRefOUT tests it again under its lock.
            try
            {
                // サービス状態出力用　ServiceIndRun ＝ ON
                ServiceIndRun.Value = true;
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// Error follows ErrorID: 0 clears it and any other ID sets it, with ErrorID written first.
        /// For example, SetErrorID(49) from a loop that finds no out tags leaves ErrorID at 49 and
        /// Error at true.
        /// </summary>
        public void SetErrorID(UInt32 _ErrorID)
        {
            // エラーID更新
            ErrorID.Value = _ErrorID;

            if (_ErrorID == 0)
            {
                // Error OFF
                ServiceIndError.Value = false;
            }
            else
            {
                // Error ON
                ServiceIndError.Value = true;
            }
        }

        // /////////////////////////////////////////////////////////
        // サービス制御
        // /////////////////////////////////////////////////////////

        /// <summary>
        /// サービスの状態、エラーを操作するTAGを作成します。
        /// </summary>
        /// <returns></returns>		
        public int CreateIndicater()
        {
            // The four creation results are OR-ed, so the method returns 0 only when every call
            // returned 0. Codes 0, 2, 0 and 1 give 3, which no longer names a single failing call.
            int ret = 0;

            // サービス監視用TAGを作成する
            ret |= EGAPI.EgTagCreate($"SERVICE.{GetServiceName()}.Status", (ushort)EGDEFINE.egTagDataType.UB, 1, "", "service status");
            // エラー状態を監視カウンタ
            ret |= EGAPI.EgTagCreate($"SERVICE.{GetServiceName()}.Error", (ushort)EGDEFINE.egTagDataType.UB, 1, "", "service status");
            // 最新のエラーID
            ret |= EGAPI.EgTagCreate($"SERVICE.{GetServiceName()}.ErrorID", (ushort)EGDEFINE.egTagDataType.UD, 4, "", "service etc last Error ID");
            // サービス起動指示フラグ
            ret |= EGAPI.EgTagCreate($"SERVICE.{GetServiceName()}.Run", (ushort)EGDEFINE.egTagDataType.BOOL, 1, "", "service runnning");

            // ステータス、エラー、ＩＤ初期化
            ServiceIndError.Value = false;
            // The explicit (UInt32) casts are needed because the UD setter unboxes exactly UInt32;
            // assigning a plain int 0 would throw InvalidCastException.
            ErrorID.Value = (UInt32)0;
            // 試験用の Trigger /Button 用に作成
            ExecuteCnt.Value = (UInt32)0;
            return ret;
        }

        /// <summary>
        /// XMLで定義されたマスタプロパティを取得します。
        /// </summary>
        /// <param></param>	
        public Boolean GetProperty()
        {
            // For bool, &= does not short-circuit, so every property is still read after one
            // fails, and the result is true only when all reads succeed. Each default is boxed as
            // its tag's type: float for F, UInt64 for VD, UInt32 for UD.
            bool bret = true;

            // マスタプロパティ
            bret &= GetTagValueTagCls(ref Cycle, (UInt64)0);
            bret &= GetTagValueTagCls(ref Cycle_SMART, (UInt64)0);
            bret &= GetTagValueTagPropCls(ref Diag_CpuUseTH, 90.0f);
            bret &= GetTagValueTagPropCls(ref Diag_MemUseTH, 3072.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_A_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_B_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_C_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_D_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_E_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_F_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_G_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_H_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_I_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_J_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_K_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_L_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_M_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_N_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_O_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_P_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_Q_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_R_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_S_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_T_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_U_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_V_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_W_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_X_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_Y_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_DiskSpace_Z_TH, 0.0f);
            bret &= GetTagValueTagPropCls(ref Diag_OpeTimeTH, (UInt64)2592000);
            bret &= GetTagValueTagPropCls(ref Diag_AccErrTH, (UInt32)1);
            bret &= GetTagValueTagCls(ref AutoRun, false);

            return bret;
        }

        /// <summary>
        /// 診断値判定用Dictionaryを作成する。
        /// </summary>
        /// <returns></returns>
        private void CreateDiagTable()
        {
            // Keys are matched against out tag names, so an out tag gets these readings only when
            // its name is exactly one of these keys. Counter paths use the Windows
            // Object(Instance)\Counter form. Dictionary.Add throws on a duplicate key, and the
            // catch then ends the method, so later entries are not added.
            try
            {
                DiagDicTb.Add("EDGESYSTEM.CpuUse", new EdgeService.TB_DIAG("EDGESYSTEM.CpuUse", Diag_CpuUseTH, CpuUse_Status, true, "Processor Information(_Total)\\% Processor Utility"));

                DiagDicTb.Add("EDGESYSTEM.MemUse", new EdgeService.TB_DIAG("EDGESYSTEM.MemUse", Diag_MemUseTH, MemUse_Status, true, "Process(_Total)\\Working Set", 1048576));

                DiagDicTb.Add("EDGESYSTEM.OperatingTime", new EdgeService.TB_DIAG("EDGESYSTEM.OperatingTime", Diag_OpeTimeTH, OperatingTime_Status));

                DiagDicTb.Add("EDGESYSTEM.AccErr", new EdgeService.TB_DIAG("EDGESYSTEM.AccErr", Diag_AccErrTH, AccErr_Status));

                DiagDicTb.Add("EDGESYSTEM.DiskSpace_A", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_A", Diag_DiskSpace_A_TH, DiskSpace_A_Status, true, "LogicalDisk(A:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_B", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_B", Diag_DiskSpace_B_TH, DiskSpace_B_Status, true, "LogicalDisk(B:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_C", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_C", Diag_DiskSpace_C_TH, DiskSpace_C_Status, true, "LogicalDisk(C:)\\% Free Space", 1));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_D", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_D", Diag_DiskSpace_D_TH, DiskSpace_D_Status, true, "LogicalDisk(D:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_E", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_E", Diag_DiskSpace_E_TH, DiskSpace_E_Status, true, "LogicalDisk(E:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_F", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_F", Diag_DiskSpace_F_TH, DiskSpace_F_Status, true, "LogicalDisk(F:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_G", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_G", Diag_DiskSpace_G_TH, DiskSpace_G_Status, true, "LogicalDisk(G:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_H", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_H", Diag_DiskSpace_H_TH, DiskSpace_H_Status, true, "LogicalDisk(H:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_I", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_I", Diag_DiskSpace_I_TH, DiskSpace_I_Status, true, "LogicalDisk(I:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_J", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_J", Diag_DiskSpace_J_TH, DiskSpace_J_Status, true, "LogicalDisk(J:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_K", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_K", Diag_DiskSpace_K_TH, DiskSpace_K_Status, true, "LogicalDisk(K:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_L", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_L", Diag_DiskSpace_L_TH, DiskSpace_L_Status, true, "LogicalDisk(L:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_M", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_M", Diag_DiskSpace_M_TH, DiskSpace_M_Status, true, "LogicalDisk(M:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_N", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_N", Diag_DiskSpace_N_TH, DiskSpace_N_Status, true, "LogicalDisk(N:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_O", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_O", Diag_DiskSpace_O_TH, DiskSpace_O_Status, true, "LogicalDisk(O:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_P", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_P", Diag_DiskSpace_P_TH, DiskSpace_P_Status, true, "LogicalDisk(P:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_Q", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_Q", Diag_DiskSpace_Q_TH, DiskSpace_Q_Status, true, "LogicalDisk(Q:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_R", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_R", Diag_DiskSpace_R_TH, DiskSpace_R_Status, true, "LogicalDisk(R:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_S", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_S", Diag_DiskSpace_S_TH, DiskSpace_S_Status, true, "LogicalDisk(S:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_T", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_T", Diag_DiskSpace_T_TH, DiskSpace_T_Status, true, "LogicalDisk(T:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_U", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_U", Diag_DiskSpace_U_TH, DiskSpace_U_Status, true, "LogicalDisk(U:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_V", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_V", Diag_DiskSpace_V_TH, DiskSpace_V_Status, true, "LogicalDisk(V:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_W", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_W", Diag_DiskSpace_W_TH, DiskSpace_W_Status, true, "LogicalDisk(W:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_X", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_X", Diag_DiskSpace_X_TH, DiskSpace_X_Status, true, "LogicalDisk(X:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_Y", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_Y", Diag_DiskSpace_Y_TH, DiskSpace_Y_Status, true, "LogicalDisk(Y:)\\% Free Space"));
                DiagDicTb.Add("EDGESYSTEM.DiskSpace_Z", new EdgeService.TB_DIAG("EDGESYSTEM.DiskSpace_Z", Diag_DiskSpace_Z_TH, DiskSpace_Z_Status, true, "LogicalDisk(Z:)\\% Free Space"));
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return;
            }
        }

        /// <summary>
        /// スレッド制御情報を作成する。
        /// </summary>
        /// <returns></returns>
        public EdgeService.IO_TRDINFO CreateOutThreadInfo()
        {
            // Initial count 1 lets the loop's first WaitAsync pass at once. The loop releases only
            // what it has taken, so the count never goes past the maximum of 1, and a Release at
            // full count would throw SemaphoreFullException.
            return new EdgeService.IO_TRDINFO()
            {
                hTrigSem = new SemaphoreSlim(1, 1),
                threadCTS = new CancellationTokenSource()
            };
        }

        /// <summary>
        /// Editor上で設置された支援Out定義の周期処理スレッド。
        /// 条件に合致したら値のDLGOUTを実行して、対象のIOを出力する。
        /// </summary>
        public async void ThreadDlgOutService(CancellationToken cancelToken, EdgeService.IO_TRDINFO trdInfo)
        {
            // With no configured out tags the loop never starts, and ErrorID 49 (with Error true)
            // records the reason.
            try
            {
                if (EGAPI.EGFW.tagRef_OUT_List.Count < 1)
                {
                    PrintLog("ERR", "Stop OUT Service. Because TagRef(TagRefs_OUT) is NULL.");
                    SetErrorID(49);
                    return;
                }

                await Task.Run(async () =>
                {
                    // Each turn waits for the semaphore, checks for cancellation, runs a pass if
                    // allowed, sleeps Cycle seconds and then releases. With Cycle 10 and a
                    // 2-second pass, passes start about 12 seconds apart. Cancellation is noticed
                    // only after the current sleep ends, and the sleep blocks a pool thread for
                    // its whole length.
                    while (true)
                    {
                        // シグナルをTRUEになるまで待つ
                        await trdInfo.hTrigSem.WaitAsync();

                        // スレッド停止要求チェック
                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // cycle = 0 以下の時は、スレッドは実行しない。
                        if ((UInt64)Cycle.Value > 0)
                        {
                            // A pass needs both InitState 3 and Run true. Otherwise the pass is
                            // skipped but the sleep still happens, so a paused service keeps
                            // polling at the cycle rate.
                            if (CheckInitEnd() && (bool)ServiceIndRun.Value == true)
                            {
                                // メイン処理
                                ExecuteDlgOutTagRefOUT();

                                // スレッド実行回数インクリメント
                                ++trdInfo.uiOpeCnt;
                                ThreadCnt.Value = trdInfo.uiOpeCnt;
                            }


                            // スリープ
                            Thread.Sleep(TimeSpan.FromSeconds((UInt64)Cycle.Value));
                            // セマフォ解放
                            trdInfo.hTrigSem.Release();
                        }
                    }
                });
            }
            catch (Exception e)
            {
                PrintLog("ERR", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Writes a verdict only when the entry has a threshold with a defined mode; otherwise it
        /// logs a warning, but only on the first call. IsErrorOutput becomes true after every call,
        /// so for the AccErr entry GetAccError sees false only until the first checked count.
        /// </summary>
        private void CheckWriteTagTH(ref EdgeService.TB_DIAG Diag, object value)
        {
            SByte res;
            if ((Diag.CheckValue != null) && (Diag.CheckValue.IsTargetIsBig != DIAG_THMODE_NOTDEFINE))
            {
                res = Diag.CheckValue.CheckTH(value);
                Diag.StatusTag.Value = res;
            }
            else
            {
                if (!Diag.IsErrorOutput)
                {
                    PrintLog("WRN", "診断情報 tag[" + Diag.TagName + "] の設定が無い為チェックを行いませんでした。");
                }
            }
            Diag.IsErrorOutput = true;
        }

        /// <summary>
        /// Handles a tag named like "X.Counter" whose Address property holds a counter path. The
        /// tag is accepted when EgMDiagExecute_PfmCntAdd returns 0. Its threshold is read from
        /// "X.Counter_TH" and its verdict goes to "X.Counter.Status". It returns false and adds
        /// nothing when the address is empty, the path is rejected or an exception occurs.
        /// </summary>
        private bool fnSetPCounterTag(EgHgTagRef tagRef, ref Dictionary<string, EdgeService.DiagTag> _TagOutTb)
        {
            try
            {
                string NameOrSpec = GetTagAddress(tagRef.Name);
                if (NameOrSpec.Length == 0)
                {
                    PrintLog("ERR", string.Format("'{0}': Address値が存在しない為診断対象外とします。", tagRef.Name));
                    return false;
                }

                // The threshold's type comes from that tag's own Type property. Counter readings
                // are float, so only an F threshold can give OK or ERR; a UD threshold, for
                // example, makes CheckTH return -1. If reading the type or the value fails, the
                // threshold is null and only the one-time warning appears.
                if (EGAPI.EgMDiagExecute_PfmCntAdd(NameOrSpec) == 0)
                {
                    TagPropTHCls CheckValue = new TagPropTHCls(tagRef.Name + "_TH");
                    if (SetTagTypeTagPropCls(ref CheckValue) == 0)
                    {
                        if (!GetTagValueTagPropCls(ref CheckValue, (int)0))
                        {
                            CheckValue = null;
                        }
                    }
                    else
                    {
                        CheckValue = null;
                    }

                    MntTagCls OutTag = new MntTagCls(tagRef.Name + ".Status", EGDEFINE.egTagDataType.SB);
                    // Both tables use the same tag name as key, which is how the pass finds this
                    // entry when the tag comes up in TagOutTb.
                    DiagDicTb.Add(tagRef.Name, new EdgeService.TB_DIAG(tagRef.Name, CheckValue, OutTag, true, NameOrSpec));
                    _TagOutTb.Add(tagRef.Name, new EdgeService.DiagTag(tagRef.Entry, TAG_TBKEY.DIAG));
                }
                else
                {
                    PrintLog("ERR", string.Format("'{0}': Address値の入力形式が不正の為、診断対象外とします。", tagRef.Name));
                    return false;
                }
                return true;

            }
            catch
            {
                PrintLog("ERR", string.Format("'{0}': Address値の入力形式が不正の為、診断対象外とします。", tagRef.Name));
                return false;
            }
        }

        /// <summary>
        /// Sorts each out tag into a kind by its name and adds it to TagOutTb. Dictionary.Add
        /// throws on a repeated name, so tag names in the list have to be unique.
        /// </summary>
        private void fnSetTagKind(List<EgHgTagRef> TagList)
        {
            EgHgTagRef tagRef;
            int TagIdx;
            MatchCollection MC;

            for (TagIdx = 0; TagIdx < TagList.Count; TagIdx++)
            {
                tagRef = TagList[TagIdx];
                // The hex bytes are matched after the prefix is removed. For example,
                // "EDGESYSTEM.SMART.0A.05.Status" becomes "0A.05.Status", matches "0A" and "05",
                // and gives key1 10 and key2 5. Only uppercase hex fits the patterns; lowercase
                // names fall through to the later branches.
                MC = Regex.Matches(tagRef.Name.Replace("EDGESYSTEM.SMART.", ""), @"[0-9A-F]{2}");

                if (Regex.IsMatch(tagRef.Name, @"^EDGESYSTEM\.SMART\.[0-9A-F]{2}\.[0-9A-F]{2}$"))
                {
                    // テンポラリ、カレント
                    if (MC.Count >= 2)
                    {
                        TagOutTb.Add(tagRef.Name, new EdgeService.DiagTag(tagRef.Entry, EdgeService.TAG_TBKEY.SMART_CURRENT, Convert.ToByte(MC[0].Value, 16), Convert.ToByte(MC[1].Value, 16)));
                    }
                }
                else if (Regex.IsMatch(tagRef.Name, @"^EDGESYSTEM\.SMART\.[0-9A-F]{2}\.[0-9A-F]{2}\.Status$"))
                {
                    // ステータス
                    if (MC.Count >= 2)
                    {
                        TagOutTb.Add(tagRef.Name, new EdgeService.DiagTag(tagRef.Entry, EdgeService.TAG_TBKEY.SMART_STATUS, Convert.ToByte(MC[0].Value, 16), Convert.ToByte(MC[1].Value, 16)));
                    }
                }
                else if (Regex.IsMatch(tagRef.Name, @"^EDGESYSTEM\.SMART\.[0-9A-F]{2}\.Model$"))
                {
                    if (MC.Count >= 1)
                    {
                        TagOutTb.Add(tagRef.Name, new EdgeService.DiagTag(tagRef.Entry, EdgeService.TAG_TBKEY.SMART_NAME, Convert.ToByte(MC[0].Value, 16), 0x00));
                    }
                }
                else if (tagRef.Name.EndsWith(".Counter"))
                {
                    // パフォーマンスカウンター
                    fnSetPCounterTag(tagRef, ref TagOutTb);
                }
                else
                {
                    // Every other name becomes DIAG, including SMART-like names that fit no
                    // pattern. The pass writes such a tag only if DiagDicTb holds the same name.
                    TagOutTb.Add(tagRef.Name, new EdgeService.DiagTag(tagRef.Entry, EdgeService.TAG_TBKEY.DIAG));
                }
            }
        }

        /// <summary>
        /// Editorで登録された監視対象リストの出力動作。TagrefOUTで取得したEgHgTagRef毎の送信実行関数。
        /// </summary>
        private void ExecuteDlgOutTagRefOUT()
        {
            // The cycle loop and messages 12603 and 250 run passes on different threads, so
            // passes run one at a time.
            Monitor.Enter(TagOutTb);
            try
            {
                // Run is tested under the lock, so passes started by messages 12603 and 250 also
                // stop while the service is paused.
                if ((bool)ServiceIndRun.Value == false)
                {
                    return;
                }

                List<EgHgTagRef> TagList = EGAPI.EGFW.tagRef_OUT_List;
                // Sorting runs inside the lock, so it happens only once even when the loop and a
                // message start passes together.
                if (!bFirst_SetTagKind_Flag)
                {
                    // 初回実行時にTAGの種類を確定する
                    fnSetTagKind(TagList);
                    bFirst_SetTagKind_Flag = true;
                }

                foreach (KeyValuePair<string, DiagTag> item in TagOutTb)
                {
                    // Out タグ
                    if (item.Value.tbKey == TAG_TBKEY.DIAG)
                    {
                        if (DiagDicTb.ContainsKey(item.Key))
                        {
                            EdgeService.TB_DIAG Diagbuf = DiagDicTb[item.Key];
                            if (Diagbuf != null)
                            {
                                if (Diagbuf.UsePCounter)
                                {
                                    float data = 0.0f;
                                    // A reading is written and checked only when
                                    // GetPerformanceCounterOne returns true. A zero reading is
                                    // retried once; the retry's return value is not checked and
                                    // data keeps whatever the second call left.
                                    if (diag.GetPerformanceCounterOne(Diagbuf.PCounterName_All, ref data))
                                    {
                                        // もう１回チャレンジしてみる
                                        if (data == 0)
                                        {
                                            diag.GetPerformanceCounterOne(Diagbuf.PCounterName_All, ref data);
                                        }

                                        // Adjust_valueが1以外なら、Adjust_valueで除算する
                                        if (!((data == 0) || (Diagbuf.Adjust_value == 1)))
                                        {
                                            data /= Diagbuf.Adjust_value;
                                        }
                                        EGAPI.EgTagWriteByEntry(item.Value.Entry, data);
                                        this.CheckWriteTagTH(ref Diagbuf, data);
                                    }
                                }
                                else if (string.Compare(Diagbuf.TagName, "EDGESYSTEM.AccErr", true) == 0)
                                {
                                    int data = 0;
                                    // The count is always written, but the threshold is checked
                                    // only when it is above 0, so a zero count leaves the Status
                                    // tag unchanged. For example, a count of 3 against a threshold
                                    // of 1 in BIG mode gives 3 > 1, which is ERR.
                                    if (diag.GetAccError(Diagbuf.IsErrorOutput, ref data))
                                    {
                                        EGAPI.EgTagWriteByEntry(item.Value.Entry, data);
                                        if (data > 0)
                                        {
                                            this.CheckWriteTagTH(ref Diagbuf, (UInt32)data);
                                        }
                                    }
                                }
                                else if (string.Compare(Diagbuf.TagName, "EDGESYSTEM.OperatingTime", true) == 0)
                                {
                                    // Operating time is read back from the existing
                                    // EDGESYSTEM.OperatingTime tag as a boxed UInt64, matching the
                                    // VD threshold; nothing is written to the out tag on this
                                    // path.
                                    object data = (UInt64)(0);
                                    if (GetTagValue("EDGESYSTEM.OperatingTime", EGDEFINE.egTagDataType.VD, 0, ref data))
                                    {
                                        this.CheckWriteTagTH(ref Diagbuf, data);
                                    }
                                }
                            }
                        }
                    } // Out タグ


                    else
                    {
                        // "N/A" is what gets written when the call leaves SMARTName unassigned.
                        // This branch writes by tag name, not by entry.
                        if (item.Value.tbKey == TAG_TBKEY.SMART_NAME)
                        {
                            string SMARTName = "N/A";
                            EGAPI.EgMDiagGetSMARTDiskName(diskExecInfo, (byte)item.Value.key1, ref SMARTName);
                            EGAPI.EgTagWriteString(item.Key, SMARTName);
                        }
                        else if (item.Value.tbKey == TAG_TBKEY.SMART_CURRENT)
                        {
                            // The starting values 0 and 4 are written as they are when the call
                            // does not assign them; this branch writes only the current value.
                            byte SMARTCurrent = 0;
                            byte SMARTStatus = 4;
                            EGAPI.EgMDiagGetSMARTValue(diskExecInfo, (byte)item.Value.key1, (byte)item.Value.key2, ref SMARTCurrent, ref SMARTStatus);
                            EGAPI.EgTagWriteByEntry(item.Value.Entry, SMARTCurrent);
                        }
                        else if (item.Value.tbKey == TAG_TBKEY.SMART_STATUS)
                        {
                            // Same query as the branch above, but this branch writes only the
                            // status value.
                            byte SMARTCurrent = 0;
                            byte SMARTStatus = 4;
                            EGAPI.EgMDiagGetSMARTValue(diskExecInfo, (byte)item.Value.key1, (byte)item.Value.key2, ref SMARTCurrent, ref SMARTStatus);
                            EGAPI.EgTagWriteByEntry(item.Value.Entry, SMARTStatus);
                        }
                    }
                }
                // Counts only passes that finish the loop. The UInt32 addition wraps in the
                // default unchecked context, so 4294967295 + 1 gives 0.
                ExecuteCnt.Value = (UInt32)ExecuteCnt.Value + 1;
            }
            catch (Exception e)
            {
                // An exception ends the pass early without touching ExecuteCnt; the finally block
                // still releases the lock.
                PrintLog("ERR", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return;
            }
            finally
            {
                Monitor.Exit(TagOutTb);
            }
        }

        /// <summary>
        /// Getタイプに合わせて値と型を保管する。
        /// </summary>
        /// <param name="TagName">TAG名</param>
        /// <param name="defvalue"></param>
        /// <param name="target"></param>
        /// <returns>true = 正常  false = 異常</returns>
        public Boolean GetTagValue(string TagName, EGDEFINE.egTagDataType Type, object defvalue, ref object target)
        {
            // target starts as defvalue, so a caller that ignores the return value sees defvalue
            // after a failed read. Convert turns the read value into the exact CLR type for Type,
            // so the wrapper setters can unbox it; a VD read that returns Int32 5 becomes UInt64
            // 5. An out-of-range value, such as -1 for UD, throws OverflowException and gives
            // false. A type with no case keeps defvalue and returns true.
            int retget = 0;
            string strtemp = "";

            try
            {
                target = defvalue;
                object readValue = new object();

                if (Type == EGDEFINE.egTagDataType.S)
                {
                    if (!fnTagReadString(TagName, ref strtemp))
                    {
                        return false;
                    }
                }
                else
                {
                    retget = EGAPI.EgTagRead(TagName, ref readValue, false);
                    if (retget != 0)
                    {
                        return false;
                    }
                }

                switch (Type)
                {
                    case EGDEFINE.egTagDataType.BOOL:
                        target = (retget == 0) ? Convert.ToBoolean(readValue) : (bool)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.SB:
                        target = (retget == 0) ? Convert.ToSByte(readValue) : (SByte)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.UB:
                        target = (retget == 0) ? Convert.ToByte(readValue) : (Byte)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.SW:
                        target = (retget == 0) ? Convert.ToInt16(readValue) : (Int16)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.UW:
                        target = (retget == 0) ? Convert.ToUInt16(readValue) : (UInt16)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.SD:
                        target = (retget == 0) ? Convert.ToInt32(readValue) : (Int32)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.UD:
                        target = (retget == 0) ? Convert.ToUInt32(readValue) : (UInt32)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.SL:
                        target = (retget == 0) ? Convert.ToInt64(readValue) : (Int64)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.VD:
                        target = (retget == 0) ? Convert.ToUInt64(readValue) : (UInt64)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.F:
                        target = (retget == 0) ? Convert.ToSingle(readValue) : (Single)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.DF:
                        target = (retget == 0) ? Convert.ToDouble(readValue) : (Double)defvalue;
                        break;
                    case EGDEFINE.egTagDataType.S:
                        target = (retget == 0) ? strtemp : "";
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// On success the value goes through the wrapper's setter, which also writes it back to the
        /// same tag with EgTagWrite. On failure the wrapper keeps its previous value.
        /// </summary>
        public Boolean GetTagValueTagCls(ref MntTagCls myTag, object defvalue)
        {
            object temp = new object();
            try
            {
                Boolean tmpret = GetTagValue(myTag.TagName, myTag.Type, defvalue, ref temp);
                if (tmpret)
                {
                    myTag.Value = temp;
                }
                return tmpret;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// The mode is set only after the value has been stored. A failed read leaves both the
        /// value and the mode as they were, so a new threshold stays NOTDEFINE.
        /// </summary>
        public Boolean GetTagValueTagPropCls(ref TagPropTHCls myTag, object defvalue)
        {
            object temp = new object();
            try
            {
                if (GetTagValue(myTag.TagName, myTag.Type, defvalue, ref temp))
                {
                    myTag.Value = temp;
                    myTag.IsTargetIsBig = IsTargetBigFlag(myTag.TagName);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Fills the wrapper's Type field in place through ref. It returns 0 on success, the API's
        /// non-zero code when the property read fails, or -1 on an exception.
        /// </summary>
        public int SetTagTypeTagPropCls(ref TagPropTHCls myTag)
        {
            try
            {
                return GetTagType(myTag.TagName, ref myTag.Type);
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// TagのAddress値を取り出す
        /// </summary>
        /// <param name="TagName"></param>
        /// <returns></returns>
        public string GetTagAddress(string TagName)
        {
            // Returns an empty string when the property read fails or throws; both callers treat
            // an empty result as "no address".
            string ret = "";
            try
            {
                object tmpAdr = new object();
                if (EGAPI.EgTagGetProperty(TagName, "Address", ref tmpAdr) == 0)
                {
                    ret = tmpAdr.ToString();
                }
                return ret;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return ret;
            }
        }

        /// <summary>
        /// 指定されたTAGのタイプを取得する。
        /// </summary>
        /// <param name="TagName"></param>
        /// <param name="ref_type"></param>
        /// <returns></returns>
        public int GetTagType(string TagName, ref EGDEFINE.egTagDataType ref_type)
        {
            // Type stays NONE whenever the method returns non-zero. The property is converted
            // through UInt16 before becoming the enum.
            ref_type = EGDEFINE.egTagDataType.NONE;

            try
            {
                object objValue = null;                                             // 動的格納領域
                int ret = EGAPI.EgTagGetProperty(TagName, "Type", ref objValue);

                if (ret != 0)
                {
                    return ret;
                }

                ref_type = (EGDEFINE.egTagDataType)Convert.ToUInt16(objValue);
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        private Boolean GetTagEntry(string TagName, ref IntPtr entry)
        {
            int status;
            try
            {
                object valEntry = new object();

                status = EGAPI.EgTagGetProperty(TagName, "Entry", ref valEntry);
                if (status == 0)
                {
                    entry = (IntPtr)valEntry;
                    return true;
                }
                PrintLog("DBG", string.Format("'{0}': Not Defined XML.", TagName));
                return false;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// The comparison ignores case: "BIG" gives 1, "Small" gives 0, and any other text, such as
        /// "max", or an empty address gives -1.
        /// </summary>
        private SByte IsTargetBigFlag(string TagName)
        {
            string addr = GetTagAddress(TagName);
            if (addr.Length > 0)
            {
                if (string.Compare(addr, "big", true) == 0)
                {
                    return DIAG_THMODE_BIG;   // Big
                }
                else if (string.Compare(addr, "small", true) == 0)
                {
                    return DIAG_THMODE_SMALL;   // small
                }
                else
                {
                    return DIAG_THMODE_NOTDEFINE;   // not define
                }
            }
            return DIAG_THMODE_NOTDEFINE;   // not define
        }

        /// <summary>
        /// Reads the tag's Size property first and passes it as the read length. The (ushort) cast
        /// unboxes, so the property has to come back as a boxed UInt16.
        /// </summary>
        private Boolean fnTagReadString(String TagName, ref string strValue)
        {
            try
            {
                int status = 0;
                object objSize = 0;
                status = EGAPI.EgTagGetProperty(TagName, "Size", ref objSize);
                if (status == 0)
                {
                    status = EGAPI.EgTagReadString(TagName, ref strValue, (ushort)objSize);
                    if (status == 0)
                    {
                        return (true);
                    }
                    else
                    {
                        PrintLog("ERR", string.Format("'{0}': TagReadString Error[{1}].", TagName, status));
                    }
                }
                else
                {
                    PrintLog("DBG", string.Format("'{0}': Not Defined XML.", TagName));
                }
                return (false);
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return false;
            }
        }

        // ///////////////////////////////////////////////////////// TAGトリガー
        /// <summary>
        /// 試験用の ボタン or Trigger ID 処理
        /// </summary>
        public void fnDiagOn()
        {
            // Runs a pass at once on the caller's thread, regardless of Cycle; it waits while the
            // loop holds the TagOutTb lock.
            ExecuteDlgOutTagRefOUT();
        }

        /// <summary>
        /// TagTriggerメッセージ処理
        /// </summary>
        /// <param name="paramArray">TagTrigger情報</param>
        public void fnTagTriggerOn(byte[] paramArray)
        {
            // Layout of paramArray: a UInt16 count in BitConverter byte order, then that many
            // EGTAGTRIGINFO records packed one after another. A count of 0 or above 100 is
            // ignored, and nothing is done when no triggers are configured.
            try
            {
                if (EGAPI.EGFW.tagTriggerList.Count < 1)
                {
                    return;
                }

                UInt16 Len = BitConverter.ToUInt16(paramArray, 0);
                if (Len == 0)
                {
                    return;
                }
                if (Len > 100)
                {
                    //エラーが複数起きる場合は診断の指定自体がおかしい
                    //対策として最大100行とする
                    return;
                }

                Int32 size = Marshal.SizeOf(typeof(EGTAGTRIGINFO));
                EGTAGTRIGINFO[] TriggerTags = new EGTAGTRIGINFO[Len];

                //解析
                for (UInt16 Idx = 0; Idx < Len; Idx++)
                {
                    byte[] tempArray = new byte[size];

                    //変更されたものをtempArrayに切り取る
                    Array.Copy(paramArray, Idx * size + 2, tempArray, 0, size);

                    // Record Idx starts at byte 2 + Idx × size; with size 8, record 0 spans bytes
                    // 2–9 and record 1 bytes 10–17. A short array makes Array.Copy throw, which
                    // the catch logs.
                    TriggerTags[Idx] = ByteArrayToStructure<EGTAGTRIGINFO>(tempArray);

                    // arrNo must index into tagTriggerList. Each matching record with var 1 runs
                    // its own pass, so two such records run two passes.
                    if (EGAPI.EGFW.tagTriggerList.Count > TriggerTags[Idx].arrNo)
                    {
                        if (TriggerTags[Idx].var == 1)
                        {
                            // 試験用の ボタン or Trigger ID 処理
                            this.fnDiagOn();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
            }
        }

        /// <summary>
        /// バイト配列を構造体に変換する
        /// </summary>
        /// <typeparam name="T">構造体の型</typeparam>
        /// <param name="bytes">構造体データのバイト配列</param>
        /// <returns>変換後の構造体</returns>
        public static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            // Pinning keeps the array from moving while PtrToStructure reads it, and finally
            // always unpins. The array must hold at least SizeOf(T) bytes.
            GCHandle gcHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                gcHandle.Free();
            }
        }
        // ///////////////////////////////////////////////////////// TAGトリガー

        // /////////////////////////////////////////////////////////
        // EdgeCoreから受け取るメッセージの制御
        // /////////////////////////////////////////////////////////
        /// <summary>
        /// サーバーアプリからのメッセージ処理を行います。
        /// </summary>
        /// <param name="senderName">送信元のアプリ名</param>
        /// <param name="messNo">メッセージ番号</param>
        /// <param name="paramArray">バイナリデータ</param>
        /// <returns></returns>
        public int MsgHandler(string senderName, int messNo, byte[] paramArray)
        {
            try
            {
                // Returns 0 for handled numbers and -1 for unknown ones or exceptions. Messages
                // 12603 and 250 are ignored until InitState is 3.
                switch (messNo)
                {
                    // During startup the request is stored as InitState 2, and Startup applies it
                    // once it finishes.
                    case 102:                                                       // サーバー起動・再起動
                        if (CheckInitEnd() == true)
                        {
                            StartService();
                        }
                        else
                        {
                            // まだ初期化中なので、Runフラグを予約しておく
                            SetInitStatus(2);
                        }
                        break;

                    // サーバーを終了させるメッセージです
                    case 101:                                                       // サーバー終了
                        // Finalizes the API and closes the window from the message thread; nothing
                        // here waits for a running pass to finish.
                        Cleanup();
                        break;

                    // サーバー監視処理を停止させるメッセージです
                    case 103:                                                       // サーバー一時停止
                        PauseService();
                        break;

                    case 12603:                                                     // DLGOUT TagRefOUT
                        if (CheckInitEnd())
                        {
                            // 試験用の ボタン or Trigger ID 処理
                            fnDiagOn();
                        }
                        break;

                    case 250:                                                       // TagTrigger通知
                        if (CheckInitEnd())
                        {
                            // 試験用の ボタン or Trigger ID 処理
                            fnTagTriggerOn(paramArray);
                        }
                        break;

                    // Accepted and answered with 0, with no action.
                    case 104:
                        break;

                    default:
                        return -1;
                }
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        // /////////////////////////////////////////////////////////
        // サービス制御
        // /////////////////////////////////////////////////////////

        /// <summary>
        /// サービスの監視を一時中断させます
        /// </summary>
        /// <returns></returns>
        public int PauseService()
        {
            try
            {
                // Only clears Run. The loops keep waking on their cycles and skip their work until
                // a 102 message sets Run again.
                ServiceIndRun.Value = false;
                return 0;
            }
            catch (Exception e)
            {
                PrintLog("ERR", "FATAL ERROR : {0}", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return -1;
            }
        }

        /// <summary>
        /// サービスの終了時の処理を行います
        /// </summary>
        public void EdgeFinalize()
        {
            // EdgeServiceLiveTimer用監視タイマーを停止して開放します
            ServiceIndLiveTimer.RefleshStop();

            //--------------------------------------------------------------------------------------
            // Outスレッド用セマフォの開放
            //--------------------------------------------------------------------------------------
            if (ThreadOutInfo_Dlg != null && ThreadOutInfo_Dlg.hTrigSem != null)
            {
                ThreadOutInfo_Dlg.hTrigSem.Dispose();
            }

            // Service系の制御を行っているEdgeAPIの終了処理
            EGAPI.EgFinalize();
        }

        /// <summary>
        /// サービスのメイン処理の終了
        /// </summary>
        /// <returns>0</returns>
        public int Cleanup()
        {
            // サービスを停止してサービス制御を終了
            EdgeFinalize();
            // Asks the process's main window to close after the API is finalized; always returns
            // 0.
            Process.GetCurrentProcess().CloseMainWindow();

            return 0;
        }

        // /////////////////////////////////////////////////////////
        // フォーマット付きログを出力(syslog.txt)
        // /////////////////////////////////////////////////////////
        /// <summary>
        /// ログ出力関数
        /// </summary>
        /// <param name="stMode">出力レベル</param>
        /// <param name="stFormatMess">バッファ</param>
        /// <param name="args">入ってきた引数</param>
        public void PrintLog(string stMode, string stFormatMess, params string[] args)
        {
            //文字列中の%対策。
            string stTemp = stFormatMess.Replace("%", "%%");
            // Only the format message has its % signs doubled, so the args are passed unchanged.
            // Any exception from _PrintSysLog is swallowed, so a logging failure never reaches the
            // caller.
            try
            {
                // 出力を記述
                edge_FW._PrintSysLog(GetServiceName(), stMode, stTemp, args);
            }
            catch
            {
            }
        }

        /// <summary>
        /// スレッド制御情報を作成する。
        /// </summary>
        /// <returns></returns>
        public EdgeService.IO_TRDINFO CreateSMARTThreadInfo()
        {
            return new EdgeService.IO_TRDINFO()
            {
                hTrigSem = new SemaphoreSlim(1, 1),
                threadCTS = new CancellationTokenSource()
            };
        }


        /// <summary>
        /// SMART定周期処理スレッド。
        /// </summary>
        public async void ThreadDlgSMARTService(CancellationToken cancelToken, EdgeService.IO_TRDINFO trdInfo)
        {
            // Also stops with ErrorID 49 when there are no out tags, even though the refresh
            // itself does not use them.
            try
            {
                if (EGAPI.EGFW.tagRef_OUT_List.Count < 1)
                {
                    PrintLog("ERR", "Stop OUT Service. Because TagRef(TagRefs_OUT) is NULL.");
                    SetErrorID(49);
                    return;
                }

                await Task.Run(async () =>
                {
                    while (true)
                    {
                        // シグナルをTRUEになるまで待つ
                        await trdInfo.hTrigSem.WaitAsync();

                        // スレッド停止要求チェック
                        if (cancelToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // cycle = 0 以下の時は、スレッドは実行しない。
                        if ((UInt64)Cycle_SMART.Value > 0)
                        {
                            if (CheckInitEnd() && (bool)ServiceIndRun.Value == true)
                            {
                                // diskExecInfo is passed by ref, so the API fills the service's
                                // own field, which later out passes read for SMART names and
                                // values. A failed refresh is logged with its status in hex (255
                                // shows as "FF") and still counts as a run.
                                int ret = EGAPI.EgMDiagExecute_DiskInfo(ref diskExecInfo);
                                if (ret != 0)
                                {
                                    PrintLog("ERR", "Failed to get Disk Info. Status{0}.", ret.ToString("X"));
                                }

                                // スレッド実行回数インクリメント
                                ++trdInfo.uiOpeCnt;
                                ThreadCnt.Value = trdInfo.uiOpeCnt;
                            }
                            // スリープ
                            Thread.Sleep(TimeSpan.FromMinutes((UInt64)Cycle_SMART.Value));
                            // セマフォ解放
                            trdInfo.hTrigSem.Release();
                        }
                    }
                });
            }
            catch (Exception e)
            {
                PrintLog("ERR", MethodInfo.GetCurrentMethod().Name + " : " + e.Message);
                return;
            }
        }

        // /////////////////////////////////////////////////////////
        // 内容クラス
        // /////////////////////////////////////////////////////////
        /// <summary>
        /// 更新して使うTAGの実装クラス
        /// </summary>
        public class MntTagCls
        {
            // /////////////////////////////////////////////////////////
            // メンバー
            // /////////////////////////////////////////////////////////
            public EGDEFINE.egTagDataType Type;					// 型

            public string TagName = "";					// TAG名


            /// <summary>
            /// Holds a typed zero from InitValue, so getter casts such as (UInt64)Cycle.Value work
            /// even before any read.
            /// </summary>
            private object _Value = new object();

            public object Value
            {
                get { return (_Value); }
                // The setter unboxes according to Type and then writes the tag by name through the
                // singleton's EGAPI. The incoming value has to be boxed as exactly that type: an
                // int assigned to a UD wrapper throws InvalidCastException. A Type with no case
                // changes nothing and writes nothing.
                set
                {
                    switch (Type)
                    {
                        case EGDEFINE.egTagDataType.UD:
                            _Value = (UInt32)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.VD:
                            _Value = (UInt64)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.F:
                            _Value = (Single)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.BOOL:
                            _Value = (Boolean)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SB:
                            _Value = (SByte)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.UB:
                            _Value = (Byte)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SW:
                            _Value = (Int16)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.UW:
                            _Value = (UInt16)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SD:
                            _Value = (Int32)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SL:
                            _Value = (Int64)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.DF:
                            _Value = (Double)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.S:
                            _Value = (string)value;
                            EdgeService.service.EGAPI.EgTagWrite(this.TagName, _Value);
                            break;
                    }
                }
            }

            // /////////////////////////////////////////////////////////
            // メソッド
            // /////////////////////////////////////////////////////////

            public MntTagCls(string _name, EGDEFINE.egTagDataType _Type)
            {
                // Sets the name and type before InitValue, because InitValue picks the zero value
                // from Type; construction writes nothing to the tag.
                this.TagName = _name;				// TAG名：コンストラクト時に設定				
                this.Type = _Type;					// 型：コンストラクト時に設定
                this.InitValue();					// 値：タグ毎のデフォルト値を代入							
            }

            /// <summary>
            /// Only the local copy is set, without writing to the tag. For example, if reading
            /// Cycle later fails, (UInt64)Cycle.Value is still 0 and no loop starts.
            /// </summary>
            private void InitValue() //Tagの型でのValueの初期化
            {
                switch (Type)
                {
                    case EGDEFINE.egTagDataType.UD:
                        _Value = (UInt32)0;
                        break;

                    case EGDEFINE.egTagDataType.VD:
                        _Value = (UInt64)0;
                        break;

                    case EGDEFINE.egTagDataType.F:
                        _Value = (Single)0;
                        break;

                    case EGDEFINE.egTagDataType.BOOL:
                        _Value = false;
                        break;

                    case EGDEFINE.egTagDataType.SB:
                        _Value = (SByte)0;
                        break;

                    case EGDEFINE.egTagDataType.UB:
                        _Value = (Byte)0;
                        break;

                    case EGDEFINE.egTagDataType.SW:
                        _Value = (Int16)0;
                        break;

                    case EGDEFINE.egTagDataType.UW:
                        _Value = (UInt16)0;
                        break;

                    case EGDEFINE.egTagDataType.SD:
                        _Value = (Int32)0;
                        break;

                    case EGDEFINE.egTagDataType.SL:
                        _Value = (Int64)0;
                        break;

                    case EGDEFINE.egTagDataType.DF:
                        _Value = (Double)0;
                        break;

                    case EGDEFINE.egTagDataType.S:
                        _Value = "";
                        break;
                }
            }
        }

        /// <summary>
        /// TagPropTHCls TAG保持クラス
        /// </summary>
        public class TagPropTHCls
        {
            public EGDEFINE.egTagDataType Type;				// 型
            public string TagName = "";             // TAG名
            /// <summary>
            /// Set from the threshold tag's Address property when the value is read successfully.
            /// It stays at the constructor argument (DIAG_THMODE_NOTDEFINE in every call shown) if the
            /// read fails.
            /// </summary>
            public SByte IsTargetIsBig = DIAG_THMODE_NOTDEFINE;         // BIG=1, SMALL=0, UNKNOWN=-1

            /// <summary>
            /// セットされた値
            /// </summary>
            private object _Value = new object();

            /// <summary>
            /// Same unboxing rule as MntTagCls.Value: the value has to be boxed as the exact type
            /// for Type before it is stored and written.
            /// </summary>
            public object Value
            {
                get
                {
                    return (_Value);
                }
                set
                {
                    switch (Type)
                    {
                        case EGDEFINE.egTagDataType.UD:
                            _Value = (UInt32)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.VD:
                            _Value = (UInt64)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.F:
                            _Value = (Single)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.BOOL:
                            _Value = (Boolean)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SB:
                            _Value = (SByte)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.UB:
                            _Value = (Byte)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SW:
                            _Value = (Int16)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.UW:
                            _Value = (UInt16)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SD:
                            _Value = (Int32)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.SL:
                            _Value = (Int64)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.DF:
                            _Value = (Double)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        case EGDEFINE.egTagDataType.S:
                            _Value = (string)value;
                            EdgeService.service.EGAPI.EgTagWrite(TagName, _Value);
                            break;

                        default:
                            break;
                    }
                }
            }

            /// <summary>
            /// Name-only form used for counter thresholds: Type holds the enum's zero value until
            /// SetTagTypeTagPropCls fills it, and the mode is NOTDEFINE.
            /// </summary>
            public TagPropTHCls(string name)
            {
                TagName = name;
            }
            /// <summary>
            /// Form used for the fixed thresholds, with the type and starting mode given up front.
            /// </summary>
            public TagPropTHCls(string name, EGDEFINE.egTagDataType egType, SByte sbValue)
            {
                TagName = name;
                Type = egType;
                IsTargetIsBig = sbValue;

            }



            // /////////////////////////////////////////////////////////
            // メソッド
            // /////////////////////////////////////////////////////////

            /// <summary>
            /// MAXRPM(Big)判定メソッド
            /// </summary>
            /// <param name="TargetValue"></param>
            /// <returns></returns>
            private SByte CheckTH_Big(object TargetValue)
            {
                // The check runs only for UD, VD or F when the reading's runtime type matches
                // exactly; anything else returns NOTCHECK. A reading equal to the threshold is OK.
                // For example, with F threshold 90.0, 90.0 is OK and 90.5 is ERR.
                SByte ret = DIAG_THRESULT_NOTCHECK;

                switch (Type)
                {
                    case EGDEFINE.egTagDataType.UD:
                        if (typeof(UInt32) == TargetValue.GetType())
                        {
                            if ((UInt32)TargetValue > (UInt32)Value)
                            {
                                ret = DIAG_THRESULT_ERR;
                            }
                            else
                            {
                                ret = DIAG_THRESULT_OK;
                            }
                        }
                        break;

                    case EGDEFINE.egTagDataType.VD:
                        if (typeof(UInt64) == TargetValue.GetType())
                        {
                            if ((UInt64)TargetValue > (UInt64)Value)
                            {
                                ret = DIAG_THRESULT_ERR;
                            }
                            else
                            {
                                ret = DIAG_THRESULT_OK;
                            }
                        }
                        break;

                    case EGDEFINE.egTagDataType.F:
                        if (typeof(Single) == TargetValue.GetType())
                        {

                            if ((Single)TargetValue > (Single)Value)
                            {
                                ret = DIAG_THRESULT_ERR;
                            }
                            else
                            {
                                ret = DIAG_THRESULT_OK;
                            }
                        }
                        break;

                    default:
                        break;
                }
                return ret;
            }

            /// <summary>
            /// CPU,MEM(Small)判定メソッド
            /// </summary>
            /// <param name="TargetValue"></param>
            /// <returns></returns>
            private SByte CheckTH_Small(object TargetValue)
            {
                // Mirror of CheckTH_Big: a reading below the threshold is ERR and an equal one is
                // OK. For example, with F threshold 10.0, 9.5 is ERR and 10.0 is OK.
                SByte ret = DIAG_THRESULT_NOTCHECK;

                switch (Type)
                {
                    case EGDEFINE.egTagDataType.UD:
                        if (typeof(UInt32) == TargetValue.GetType())
                        {
                            if ((UInt32)TargetValue < (UInt32)Value)
                            {
                                ret = DIAG_THRESULT_ERR;
                            }
                            else
                            {
                                ret = DIAG_THRESULT_OK;
                            }
                        }
                        break;

                    case EGDEFINE.egTagDataType.VD:
                        if (typeof(UInt64) == TargetValue.GetType())
                        {
                            if ((UInt64)TargetValue < (UInt64)Value)
                            {
                                ret = DIAG_THRESULT_ERR;
                            }
                            else
                            {
                                ret = DIAG_THRESULT_OK;
                            }
                        }
                        break;

                    case EGDEFINE.egTagDataType.F:
                        if (typeof(Single) == TargetValue.GetType())
                        {
                            if ((Single)TargetValue < (Single)Value)
                            {
                                ret = DIAG_THRESULT_ERR;
                            }
                            else
                            {
                                ret = DIAG_THRESULT_OK;
                            }
                        }
                        break;

                    default:
                        break;
                }
                return ret;
            }

            /// <summary>
            /// 判定メソッド
            /// </summary>
            /// <param name="TargetValue"></param>
            /// <returns></returns>
            public SByte CheckTH(object TargetValue)
            {
                // Dispatches on the mode set from the Address property; NOTDEFINE or any other
                // value gives NOTCHECK without comparing.
                if (IsTargetIsBig == DIAG_THMODE_BIG)
                {
                    return CheckTH_Big(TargetValue);
                }
                else if (IsTargetIsBig == DIAG_THMODE_SMALL)
                {
                    return CheckTH_Small(TargetValue);
                }
                else
                {
                    return DIAG_THRESULT_NOTCHECK;
                }
            }
        }
    }
}
