/*
 * Reads the CPU fan speed and its maximum through a native utility DLL whose full path is looked
 * up under HKLM, and reads speaker volume and mute through a second native DLL.
 * BravafenUtilsWrapper loads its DLL, binds exports to delegates and initialises it from its
 * constructor. Its two getters then send SuCDType request blocks through SuCallDriver and scale
 * bytes of the reply. CPUFan builds a fresh wrapper for each call, reads the values and then calls
 * Uninitialize, which detaches and frees the module. Speaker loads its DLL, calls one export and
 * frees the module, all within a single method call.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace SystemMetadataCollector {
    // BravafenUtils.dllの関数をラップする
    public class BravafenUtilsWrapper {
        // BravafenUtils.dllのファイル名
        private const string SUDLL_NAME              = "BravafenUtils.dll";
        // BravafenUtils.dllの登録場所
        private const string SUDLL_DIR               = @"Software\Sony Corporation\Shared Info\Shared Dlls";
        private const string SUDLL_VERSION           = @"version";
        private const string SUDLL_VERSION_DIR       = @"Software\Sony Corporation\Shared Info\AppDB\Sony Shared Library";

        // BravafenUtils.dll初期化時のパラメータ
        private const int    SU_INIT_SUGETMACHINEID = 1;

        /// <summary>
        /// Sequential layout makes the marshaller pass the fields in declared order (three ushorts,
        /// then three bytes), which is what the native side reads through the ref parameter, so
        /// fields must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SuCDType {
            // 入力バイト数
            private ushort m_usSizeIn;
            // 出力バイト数
            private ushort m_usSizeOut;
            // SNCAPIファンクションナンバー
            private ushort m_usSNCXPiFNum;
            // SNCAPIコマンドパラメータ
            private byte m_ucSNCXPiFCmd;
            // SPICコマンドパラメータ（新方式）
            private byte m_ucSPICCmd;
            // SPICコマンドパラメータの新方式／旧方式
            private byte m_ucIsSPICSet;

            // ノーマル
            public SuCDType(ushort usSizeIn, ushort usSizeOut, ushort usSNCXPiFNum,
                            byte ucSNCXPiFCmd) {
                // A struct constructor must assign every field; this form zeroes both SPIC fields.
                m_usSizeIn      = usSizeIn;
                m_usSizeOut     = usSizeOut;
                m_usSNCXPiFNum  = usSNCXPiFNum;
                m_ucSNCXPiFCmd  = ucSNCXPiFCmd;
                m_ucSPICCmd     = 0;
                m_ucIsSPICSet   = 0;
            }

            // SPICコマンドの新方式設定
            public SuCDType(ushort usSizeIn, ushort usSizeOut, ushort usSNCXPiFNum,
                            byte ucSNCXPiFCmd, byte ucSPICCmd) {
                // This form sets the SPIC command but leaves m_ucIsSPICSet at 0.
                m_usSizeIn      = usSizeIn;
                m_usSizeOut     = usSizeOut;
                m_usSNCXPiFNum  = usSNCXPiFNum;
                m_ucSNCXPiFCmd  = ucSNCXPiFCmd;
                m_ucSPICCmd     = ucSPICCmd;
                m_ucIsSPICSet   = 0;
            }

            // SPICコマンドの新方式／旧方式設定
            public SuCDType(ushort usSizeIn, ushort usSizeOut,
                            ushort usSNCXPiFNum,
                            byte ucSNCXPiFCmd,
                            byte ucSPICCmd, byte ucIsSPICSet) {
                // The getters use this form with ucSPICCmd and ucIsSPICSet both 0, which gives the
                // same block as the first constructor.
                m_usSizeIn      = usSizeIn;
                m_usSizeOut     = usSizeOut;
                m_usSNCXPiFNum  = usSNCXPiFNum;
                m_ucSNCXPiFCmd  = ucSNCXPiFCmd;
                m_ucSPICCmd     = ucSPICCmd;
                m_ucIsSPICSet   = ucIsSPICSet;
            }
        };

        // ファン回転数取得できるモデルのタイプ
        public enum MachineType {
            Unknown    = 0, // 非対応
            NewMachine = 1, // SPICコマンド渡し必須のもの
            OldMachine = 2  // SPICコマンド渡し不要のもの
        };

        /// <summary>
        /// These delegates stay null until Initialize binds them, and they are reset to null on a
        /// failed load and in Uninitialize; the getters test them before calling.
        /// </summary>
        private SuInitialize                 m_SuInitialize = null;
        private SuDetach                     m_SuDetach     = null;
        private SuIsSupportedFunctionHandler m_SuIsSupportedFunction = null;
        private SuCallDriverHandler          m_SuCallDriver = null;
        /// <summary>
        /// This flag becomes true only after SuInitialize has returned; it gates both getters and
        /// the SuDetach call in Uninitialize.
        /// </summary>
        private bool                         m_bIntialed = false;

        // BravafenUtils.dllのハンドル
        private IntPtr          m_DllModule = IntPtr.Zero;

        // コンストラクタ
        public BravafenUtilsWrapper() {
            // The result of Initialize is discarded, so a failed load shows up only as -1 from the
            // getters.
            Initialize();
        }

        // デストラクタ
        ~BravafenUtilsWrapper() {
        }

        /// <summary>
        ///     BravafenUtils.dllのロード及び初期化
        /// </summary>
        /// <returns>
        ///     true:                  BravafenUtils.dllのロード及び初期化の完了
        ///     false:                 BravafenUtils.dllのロードに失敗
        ///     ※現在はSuInitialize関数のエラー検知はしていない
        /// </returns>
        // BravafenUtils.dllのロード及び初期化
        private bool Initialize() {
            // Every early exit jumps to _Ret_ with m_bIntialed still false, and an exception falls
            // through the catch to the same point, so one cleanup path handles all failures.
            try {
                // ---------------------------------------------------------
                // BravafenUtils.dllのフルパスを取得
                // ---------------------------------------------------------
                RegistryKey hOpenKey = Registry.LocalMachine.OpenSubKey( SUDLL_DIR );
                // A missing key means no registered path, and the load is abandoned.
                if ( hOpenKey == null ) {
                    goto _Ret_;
                }
                // The value named after the DLL file holds its full path; a non-string value makes
                // the cast throw, and the catch handles it.
                string strPath = (string)hOpenKey.GetValue(SUDLL_NAME);
                // The key is closed before the path is used, so no registry handle stays open
                // while the library loads.
                hOpenKey.Close();
                if ( strPath == null ) {
                    goto _Ret_;
                }

                // ---------------------------------------------------------
                // BravafenUtils.dllのロード
                // ---------------------------------------------------------
                m_DllModule = LoadLibrary( strPath );
                // LoadLibrary returns zero when the file cannot be found or loaded.
                if ( IntPtr.Zero == m_DllModule ) {
                    goto _Ret_;
                }

                // ---------------------------------------------------------
                // BravafenUtils.dllの関数アドレスの取得
                // ---------------------------------------------------------
                IntPtr pcbSuInitialize      = GetProcAddress(m_DllModule, "SuInitialize");
                IntPtr pcbSuGetLastErrorCode = GetProcAddress(m_DllModule, "SuGetLastErrorCode");
                IntPtr pcbSuGetMachineId = GetProcAddress(m_DllModule, "SuGetMachineIDEx");
                IntPtr pcbSuDetach          = GetProcAddress( m_DllModule, "SuDetach");
                IntPtr pcbSuIsSupportedFunction = GetProcAddress(m_DllModule, "SuIsSupportedFunction");
                IntPtr pcbSuCallDriver          = GetProcAddress(m_DllModule, "SuCallDriver");

                // All five exports listed here must exist or the load is abandoned;
                // SuGetMachineIDEx is required although no delegate is bound to it, while
                // SuGetLastErrorCode is not required.
                if ( pcbSuInitialize       == IntPtr.Zero ||
                     pcbSuGetMachineId     == IntPtr.Zero ||
                     pcbSuIsSupportedFunction == IntPtr.Zero ||
                     pcbSuCallDriver       == IntPtr.Zero ||
                     pcbSuDetach           == IntPtr.Zero ) {
                    goto _Ret_;
                }

                // ---------------------------------------------------------
                // 関数ポインタの取得
                // ---------------------------------------------------------
                m_SuInitialize =
                    Marshal.GetDelegateForFunctionPointer(
                    pcbSuInitialize, typeof(SuInitialize) ) as SuInitialize;
                m_SuDetach =
                    Marshal.GetDelegateForFunctionPointer(
                    pcbSuDetach, typeof(SuDetach)) as SuDetach;
                m_SuIsSupportedFunction =
                    Marshal.GetDelegateForFunctionPointer(
                    pcbSuIsSupportedFunction, typeof(SuIsSupportedFunctionHandler)) as SuIsSupportedFunctionHandler;
                m_SuCallDriver =
                    Marshal.GetDelegateForFunctionPointer(
                    pcbSuCallDriver, typeof(SuCallDriverHandler)) as SuCallDriverHandler;

                // ---------------------------------------------------------
                // 関数ポインタの確認
                // ---------------------------------------------------------
                if ( m_SuInitialize == null ||
                     m_SuIsSupportedFunction      == null ||
                     m_SuCallDriver   == null ||
                     m_SuDetach       == null ) {
                    goto _Ret_;
                }

                // SuInitialize returns void, so no error is visible; the flag is set only if the
                // call does not throw.
                m_SuInitialize( SU_INIT_SUGETMACHINEID );
                m_bIntialed = true;
            }
            catch {
                // 例外終了しても呼び出し元へは返さずfalseを返す。
            }

        // Reached by goto, by normal completion or after the catch; on failure, freeing the module
        // and clearing the delegates leaves the object in the same state as after Uninitialize.
        _Ret_:
            // Initializeに失敗したら解放して終了
            if ( !m_bIntialed ) {
                // ---------------------------------------------------------
                // BravafenUtils.dllの解放
                // ---------------------------------------------------------
                if (IntPtr.Zero != m_DllModule) {
                    FreeLibrary( m_DllModule );
                    m_DllModule = IntPtr.Zero;
                }
                m_SuDetach          = null;
                m_SuInitialize      = null;
                m_SuIsSupportedFunction = null;
                m_SuCallDriver      = null;

            }

            return m_bIntialed;
        }

        /// <summary>
        ///     ファン回転数取得
        /// </summary>
        /// <returns>
        ///     ファン回転数
        /// </returns>
        public int GetCPUFanRPM() {
            // -1 is returned when the wrapper is not initialised, the function is unsupported, a
            // driver call returns false, the existence byte is 0, or an exception occurs.
            int iFanRPM = -1;
            try {
                // Both blocks request 20 output bytes under function number 329 with no SPIC
                // command; command 0 is the existence query and command 3 reads the current speed.
                if ( m_bIntialed && m_SuIsSupportedFunction != null && m_SuCallDriver != null ) {

                    // --------------------------------------------------------
                    //  ファン回転数取得
                    // --------------------------------------------------------
                    // 存在確認
                    SuCDType stExistSuCDType = new SuCDType(0, 20, 329, 0, 0, 0);
                    // 回転数取得
                    SuCDType stRPMSuCDType = new SuCDType(0, 20, 329, 3, 0, 0);

                    // SNCAPIファンクションナンバー0の存在確認
                    if (m_SuIsSupportedFunction(ref stExistSuCDType)) {
                        // The buffer is 20 bytes to match usSizeOut in the request block, and the
                        // driver writes into an unmanaged copy of it.
                        byte[] byExistOuts = new byte[20];
                        // Marshal.SizeOf of a byte is 1, so iExistCnt is 1 × 20 = 20.
                        int iExistCnt = Marshal.SizeOf(byExistOuts[0]) * byExistOuts.Length;
                        IntPtr pExistOut = Marshal.AllocHGlobal(iExistCnt);
                        // Copying the zeroed array in clears the block, because AllocHGlobal does
                        // not zero the memory it returns.
                        Marshal.Copy(byExistOuts, 0, pExistOut, iExistCnt);

                        // The reply is copied back only when the driver call reports success.
                        if (m_SuCallDriver(ref stExistSuCDType, pExistOut)) {
                            Marshal.Copy(pExistOut, byExistOuts, 0, iExistCnt);
                            // A zero in the first reply byte stops the read, and the result stays
                            // -1.
                            if (0 < byExistOuts[0]) {
                                byte[] byRPMOuts = new byte[20];
                                int iRPMCnt = Marshal.SizeOf(byRPMOuts[0]) * byRPMOuts.Length;
                                IntPtr pRpmOut = Marshal.AllocHGlobal(iRPMCnt);
                                Marshal.Copy(byRPMOuts, 0, pRpmOut, iRPMCnt);

                                // SNCAPIファンクションナンバー3で回転数取得
                                if (m_SuCallDriver(ref stRPMSuCDType, pRpmOut)) {
                                    // The reply is copied back, then byte 0 is scaled; for
                                    // example, a byte of 35 gives 3500, so results range from 0 to
                                    // 25500.
                                    Marshal.Copy(pRpmOut, byRPMOuts, 0, iRPMCnt);
                                    // 1バイト目に％データが入っているので100倍する
                                    iFanRPM = 100 * byRPMOuts[0];
                                }

                                // The speed buffer is freed whether or not the second driver call
                                // succeeded.
                                Marshal.FreeHGlobal(pRpmOut);
                            }
                        }

                        // The existence buffer is freed after both driver calls have finished with
                        // it.
                        Marshal.FreeHGlobal(pExistOut);
                    }
                }

            }
            catch (Exception) {
                // Any exception, including one from the delegates or marshalling, reports -1 to
                // the caller.
                iFanRPM = -1;
            }
            return iFanRPM;
        }

        /// <summary>
        ///     ファン最大回転数取得
        /// </summary>
        /// <returns>
        ///     ファン最大回転数
        /// </returns>
        public int GetCPUFanRPMMax() {
            // The existence query is repeated here, and the maximum comes from byte 1 of its reply
            // rather than from a separate command.
            int iFanRPMMax = -1;
            try {
                if ( m_bIntialed && m_SuIsSupportedFunction != null && m_SuCallDriver != null ) {

                    // --------------------------------------------------------
                    //  ファン回転数取得
                    // --------------------------------------------------------
                    // 存在確認
                    SuCDType stExistSuCDType = new SuCDType(0, 20, 329, 0, 0, 0);

                    // SNCAPIファンクションナンバー0の存在確認
                    if (m_SuIsSupportedFunction(ref stExistSuCDType)) {
                        byte[] byExistOuts = new byte[20];
                        int iExistCnt = Marshal.SizeOf(byExistOuts[0]) * byExistOuts.Length;
                        IntPtr pExistOut = Marshal.AllocHGlobal(iExistCnt);
                        Marshal.Copy(byExistOuts, 0, pExistOut, iExistCnt);

                        if (m_SuCallDriver(ref stExistSuCDType, pExistOut)) {
                            Marshal.Copy(pExistOut, byExistOuts, 0, iExistCnt);
                            // Byte 0 must be nonzero before byte 1 is used; for example, a byte 1
                            // of 42 gives a maximum of 4200.
                            if (0 < byExistOuts[0]) {
                                // 2バイト目に％データが入っているので100倍する
                                iFanRPMMax = 100 * byExistOuts[1];
                            }
                        }

                        // The buffer is freed whether or not the driver call succeeded.
                        Marshal.FreeHGlobal(pExistOut);
                    }
                }

            }
            catch (Exception) {
                iFanRPMMax = -1;
            }
            return iFanRPMMax;
        }

        /// <summary>
        ///     終了処理
        /// </summary>
        // 終了処理
        public void Uninitialize() {
            // BravafenUtilsDetach処理
            if (m_bIntialed) {
                // SuDetach is called only when Initialize completed, so it always pairs with a
                // successful SuInitialize.
                if (null != m_SuDetach) {
                    m_SuDetach();
                }
                // ※SuDetach終了についてはエラー処理をしない
                m_bIntialed = false;
            }

            // After the first call the handle is zero and the flag is false, so a second call
            // changes nothing.
            if (IntPtr.Zero != m_DllModule) {
                // ---------------------------------------------------------
                // BravafenUtils.dllの解放
                // ---------------------------------------------------------
                FreeLibrary( m_DllModule );
                m_DllModule = IntPtr.Zero;
            }

            // The delegates are cleared so the getters fall back to -1 once the module is
            // unloaded.
            m_SuDetach              = null;
            m_SuInitialize          = null;
            m_SuIsSupportedFunction = null;
            m_SuCallDriver          = null;
        }

        // --------------------------------------------------------------------

        // 初期化処理
        private delegate void SuInitialize(int iInitType);

        // 対応ファンクション確認
        private delegate bool SuIsSupportedFunctionHandler(ref SuCDType rstSuCDType);

        // SNCドライバ通信
        private delegate bool SuCallDriverHandler(ref SuCDType rstSuCDType, IntPtr pParam);

        // 終了処理
        private delegate void SuDetach();

        // --------------------------------------------------------------------
        // Win API
        [DllImport( "kernel32.dll", CharSet = CharSet.Ansi )]
        static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// FreeLibrary pairs with the LoadLibrary in Initialize and is called from the failure path
        /// or from Uninitialize.
        /// </summary>
        [DllImport ( "kernel32.dll" )]
        static extern bool FreeLibrary (IntPtr hModule);

        [DllImport ( "kernel32.dll" )]
        static extern IntPtr LoadLibrary(string lpFileName);
    };

    /// <summary>
    /// Each method loads, initialises, queries and unloads the native DLL on its own, so no state
    /// carries over between calls.
    /// </summary>
    public class CPUFan {
        /// <summary>
        ///     CPUファン回転数取得
        /// </summary>
        /// <param name="rpmmax">
        ///     最大値
        /// </param>
        /// <returns>
        ///     CPUファン回転数
        /// </returns>
        /// <remarks>
        ///     エラー時は-1が返却される。
        /// </remarks>
        public int GetCPUFanRPM(out int rpmmax) {
            int rpm = -1;
            // The out parameter must be assigned on every path; the wrapper's own -1 results
            // replace these defaults when something fails.
            rpmmax = -1;

            // BravafenUtils.dllのインスタンス生成
            BravafenUtilsWrapper snyu = new BravafenUtilsWrapper();

            // ファン回転数取得
            rpm = snyu.GetCPUFanRPM();
            // This runs a second existence query, independent of the one GetCPUFanRPM made.
            rpmmax = snyu.GetCPUFanRPMMax();

            // 終了
            snyu.Uninitialize();

            // The rpm and the out maximum can fail separately, so either one may be -1 while the
            // other holds a value.
            return rpm;
        }

        /// <summary>
        ///     CPUファン最大回転数取得
        /// </summary>
        /// <returns>
        ///     CPUファン最大回転数
        /// </returns>
        /// <remarks>
        ///     エラー時は-1が返却される。
        /// </remarks>
        public int GetCPUFanRPMMax() {
            int rpmmax = -1;

            // BravafenUtils.dllのインスタンス生成
            BravafenUtilsWrapper snyu = new BravafenUtilsWrapper();
            // Only the existence query runs here, so the current-speed command is never sent.
            rpmmax = snyu.GetCPUFanRPMMax();
            // 終了
            snyu.Uninitialize();

            return rpmmax;
        }
    }

    /// <summary>
    /// Each call loads the speaker DLL, calls its GetSpeakerVolume export and unloads it again.
    /// </summary>
    public class Speaker {
        /// <summary>
        /// The export is invoked with the cdecl convention, so the caller removes the arguments;
        /// the callee fills both ints through their pointers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int
            EPGetSpeakerVolume(ref int volume, ref int mute);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        static extern IntPtr
            GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// LoadLibrary is given a bare file name, so the Windows DLL search order decides which
        /// file is loaded.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string lpFileName);

        public int
            GetSpeakerVolume( ref int volume, ref bool mute ) {
            // The result stays -1 if the DLL or the export cannot be bound; otherwise it is
            // whatever the native function returns.
            int error_code = -1;

            // The DLL is loaded by file name alone, with no registry lookup.
            IntPtr hModule = LoadLibrary( @"EPWrapper.dll" );

            if ( IntPtr.Zero != hModule ) {
                IntPtr pcb = GetProcAddress( hModule, "GetSpeakerVolume" );

                if ( IntPtr.Zero != pcb ) {
                    EPGetSpeakerVolume GetSpeakerVolume =
                        Marshal.GetDelegateForFunctionPointer(
                        pcb, typeof(EPGetSpeakerVolume)
                        ) as EPGetSpeakerVolume;

                    if ( null != GetSpeakerVolume ) {
                        // Local targets keep the caller's volume and mute unchanged unless the
                        // native call returns 0.
                        int target_volume = 0;
                        int target_mute = 0;

                        error_code =
                            GetSpeakerVolume( ref target_volume, ref target_mute );

                        if ( 0 == error_code ) {
                            volume  = target_volume;
                            // Any nonzero mute value, not only 1, maps to true.
                            mute    = ( 0 == target_mute ) ? false : true;
                        }
                    }

                    // The pointer is dropped before FreeLibrary because it becomes invalid once
                    // the module is unloaded.
                    pcb = IntPtr.Zero;
                }

                // The module is freed only after the delegate has been called, and the delegate is
                // not kept past this point.
                FreeLibrary( hModule );
                hModule = IntPtr.Zero;
            }

            // A nonzero value is the native error code, or -1 when binding failed, and in either
            // case the ref arguments keep their input values.
            return error_code;
        }
    };
}
