#define PXAJANUS_PATCH_ACTIVEBACKWALL
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;

using ActiveMenu;
using Calib.SystemLibNet;
using ActiveTaskManager;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;
using System.IO;


namespace ActiveBackWall
{
    /// <summary>
    /// Holds two kinds of data: settings read once in the constructor, and running state that
    /// WndProc, the timers and the event handler change on the UI thread. That running state is the
    /// typed hotkey digits, the low-battery counter, the resume kind and the force-end tap count.
    /// </summary>
    public class MainForm : Form
    {
        // メッセージとの紐付け
        public class MsgWindow : MessageWindow
        {
            /// <summary>
            /// Must be set before any message reaches this window, because WndProc hands each
            /// message to it before the base processing; the constructor assigns it right after
            /// creating the window.
            /// </summary>
            public MainForm Owner;

            // コンテナから呼ばれます。
            protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
            {
                // メインフォームにデータを引き渡します。
                Owner.RespondToMessage(ref m);
                // 本来のメッセージ処理
                base.WndProc(ref m);
            }
        };

        /// <summary>
        /// Native window procedure signature used for the subclass hook; the delegate instance is
        /// kept in a field so the function pointer obtained from it stays callable for the form's
        /// lifetime.
        /// </summary>
        private delegate int WndProcDelegate(IntPtr hwnd, uint msg, uint wParam, int lParam);

        /// <summary>
        /// Called only from RespondToMessage when NativeWindowClass.GetEnableSecurity() is true;
        /// the return value is not checked.
        /// </summary>
        [DllImport("aygshell.dll", EntryPoint = "SHDeviceLockAndPrompt")]  // STARTエントリ取得
        internal extern static int SHDeviceLockAndPrompt();

		/// <summary>
		/// ID under which MainForm_Load registers the menu key; WndProc compares the WM_HOTKEY
		/// wParam against it.
		/// </summary>
		private const int HOTKEY_MENUID = 45312;				//ホットキーID
		/// <summary>
		/// The nine digit IDs are consecutive, 45057 to 45065, and the loop in WndProc depends on
		/// that when it unregisters them by counting from HOTKEY_1ID up to HOTKEY_9ID; renumbering
		/// one would leave a hotkey registered.
		/// </summary>
		private const int HOTKEY_1ID = 45057;					//ホットキーID
		private const int HOTKEY_2ID = 45058;					//ホットキーID
		private const int HOTKEY_3ID = 45059;					//ホットキーID
		private const int HOTKEY_4ID = 45060;					//ホットキーID
		private const int HOTKEY_5ID = 45061;					//ホットキーID
		private const int HOTKEY_6ID = 45062;					//ホットキーID
		private const int HOTKEY_7ID = 45063;					//ホットキーID
		private const int HOTKEY_8ID = 45064;					//ホットキーID
		private const int HOTKEY_9ID = 45065;					//ホットキーID

		/// <summary>
		/// Used in two roles: it is added into the Fn disable mask for the right multi key (bit
		/// 0x1000), and it is compared with lParam when power event 11 arrives.
		/// </summary>
		private const int Mode_KeyUP = 0x1000;					//ホットキー変更設定
		/// <summary>
		/// Callback reads the extended style with this index and tests WS_EX_TOOLWINDOW, so tool
		/// windows are left out of the collected window list.
		/// </summary>
		private const int GWL_EXSTYLE = -20;
		private const uint WS_EX_TOOLWINDOW = 0x80;

		// コンポーネントへ

        private System.ComponentModel.IContainer components;

        // このフォームのメイン追加コンポーネント
        private System.Windows.Forms.Timer timerStatus;
        /// <summary>
        /// Runs only while the digit hotkeys are registered; its interval becomes nKeyInterval in
        /// the constructor, and each digit press restarts it, so the menu opens one full interval
        /// after the last key.
        /// </summary>
        private System.Windows.Forms.Timer timerHotkey;
        /// <summary>
        /// Toggles m_strActionDisplay; the constructor enables it only when an action string exists
        /// and its interval is non-zero.
        /// </summary>
        private System.Windows.Forms.Timer timerBlink;
        /// <summary>
        /// Window procedure in place before the hook was installed; WndProc ends by passing each
        /// message to it with CallWindowProc, so it must never hold wndProcPtr itself.
        /// </summary>
        private IntPtr oldWndProc = new IntPtr();
        /// <summary>
        /// Keeps the delegate referenced; native code holds only the raw pointer in wndProcPtr, so
        /// without this field the garbage collector could free the delegate while the window still
        /// calls it.
        /// </summary>
        private WndProcDelegate wndProc;
        /// <summary>
        /// MainForm_Load compares this value with the one SetWindowLong returns, to tell whether
        /// the hook is still the current procedure.
        /// </summary>
        private IntPtr wndProcPtr;
        /// <summary>
        /// Hidden message window that hands everything it receives to RespondToMessage, which acts
        /// on messages 1536 and 1537.
        /// </summary>
        private MsgWindow msgWindow;
        /// <summary>
        /// Created with the form; most start-up and power steps are driven by posting numbered
        /// messages to its handle and by reacting to the RaiseCoverFormEvent events it raises.
        /// </summary>
        private CoverForm coverForm = new CoverForm();				// カバーフォーム
        private IntPtr hCursor = IntPtr.Zero;						// ダミーカーソル
        /// <summary>
        /// Settings source; loaded in the constructor, and WndProc reads ONEDAYRESET from it again
        /// on each resume of kind 1.
        /// </summary>
        private IniFileAccessClass OptionIni = new IniFileAccessClass();

        /// <summary>
        /// Counts consecutive taps in the bottom-left corner zone; any tap outside the zone sets it
        /// back to 0, and the tenth corner tap in a row closes the menu, the task manager and this
        /// form.
        /// </summary>
        private int nForceEndCounter = 0;							// 強制終了カウンター
        private string m_strvDisplayDateFont = "Tahoma";				// 表示日付フォント
        private string m_strvDisplayTimeFont = "Tahoma";				// 表示時刻フォント
        private string m_strvDisplayUseNameFont = "Tahoma";				// 表示ユーザーフォント
        /// <summary>
        /// Set when ONEDAYRESET has any non-empty value; the value itself, an HH:mm time such as
        /// 08:30, is parsed only on resume.
        /// </summary>
        private bool m_bOneDayResetEnable = false;						// 翌日リセット(ユーザーの決まりで必要らしい・・・).
        /// <summary>
        /// When true, a tap outside the corner zone opens the menu with ShowMenu(0).
        /// </summary>
        private bool m_bTouchToMenu = false;							// タッチでメニューを起動.
        private string m_strvActionStringFont = "Tahoma";				// 表示メッセージフォント
        private int m_nvActionStringSize = 12;					// 表示メッセージ文字サイズ
        private int m_nvActionStringY = 250;						// 表示メッセージ位置
        private string m_strhDisplayDateFont = "Tahoma";				// 表示日付フォント
        private string m_strhDisplayTimeFont = "Tahoma";				// 表示時刻フォント
        private string m_strhDisplayUseNameFont = "Tahoma";				// 表示ユーザーフォント
        private string m_strhActionStringFont = "Tahoma";				// 表示メッセージフォント
        private int m_nhActionStringSize = 12;					// 表示メッセージ文字サイズ
        private int m_nhActionStringY = 250;						// 表示メッセージ位置
        /// <summary>
        /// Decides two things: which message the SYSTEM INITEND event posts (1281 versus 1282), and
        /// whether a second menu key press in an empty digit window goes to the task manager.
        /// </summary>
        private bool m_bTaskManagerEnable = false;						// Task Managerが有効か.
        /// <summary>
        /// Checked in the MENU event: it opens the menu at the end of start-up for INITEND and for
        /// each EXISTED.
        /// </summary>
        private bool m_bLaunchMenu = false;								// 電源ボタンのみ起動時メニューを表示する.
        /// <summary>
        /// Selects the FAKEOFF branches: hardware virtual-off mode is reset to on in several
        /// places, auto power-off is disabled, and a power event 4 with non-zero auto power-off
        /// starts virtual off instead of nothing.
        /// </summary>
        private bool m_bFakeOffModeEnable = false;						// FakeOffMode有効

        /* V */
        private bool m_bvDisplayDate = false;							// 表示日付設定
        /// <summary>
        /// Portrait display switches; each becomes true when its option text is anything except
        /// exactly "0", an empty value included, and all stay false when the option file is
        /// disabled.
        /// </summary>
        private bool m_bvDisplayTime = false;							// 表示時刻設定
        private bool m_bvDisplayUserName = false;						// 表示ユーザー設定
        private int m_nvDisplayTimeSize = 24;						// 表示時刻文字サイズ
        private int m_nvDisplayDateSize = 12;						// 表示日付文字サイズ
        private int m_nvDisplayUseNameSize = 10;					// 表示ユーザー文字サイズ
        /// <summary>
        /// Y offsets in pixels give the top of the text rectangle inside the back buffer; X is not
        /// configurable, because the text is centred across the full client width.
        /// </summary>
        private int m_nvDisplayDateY = 0;							// 表示日付位置
        private int m_nvDisplayTimeY = 0;							// 表示時刻位置
        private int m_nvDisplayUserNameY = 0;						// 表示ユーザー位置

        /* H */
        private bool m_bhDisplayDate = false;							// 表示日付設定
        /// <summary>
        /// Landscape counterparts, chosen when NativeWindowClass.IsHorizon() is true at the moment
        /// CreateSkin draws.
        /// </summary>
        private bool m_bhDisplayTime = false;							// 表示時刻設定
        private bool m_bhDisplayUserName = false;						// 表示ユーザー設定
        private int m_nhDisplayTimeSize = 24;						// 表示時刻文字サイズ
        private int m_nhDisplayDateSize = 12;						// 表示日付文字サイズ
        private int m_nhDisplayUseNameSize = 10;					// 表示ユーザー文字サイズ
        private int m_nhDisplayDateY = 0;							// 表示日付位置
        private int m_nhDisplayTimeY = 0;							// 表示時刻位置
        private int m_nhDisplayUserNameY = 0;						// 表示ユーザー位置
        /// <summary>
        /// Read from WAITLANCONNECTTIME and passed on to coverForm in the constructor.
        /// </summary>
        private int m_nWaitNetworkTime = 0;							// ネットワークの接続待ち時間.
        /// <summary>
        /// Counts low-battery notifications since the last reset, which happens on a resume of kind
        /// 1 and on the 0x0900 event with wParam 1. A sound plays when the counter is a multiple of
        /// the interval, so with interval 3 it plays on counts 0, 3 and 6.
        /// </summary>
        private int m_nLowBatteryCounter = 0;						// 低電圧でなった回数.
        /// <summary>
        /// Interval used while virtual off is running; 0 turns the sound off, and the non-zero test
        /// comes first so the modulo never divides by zero.
        /// </summary>
        private int m_nVirtualLowBatteryAnnounce = 0;				// 仮想電源OFF低電圧INTERVAL時間.
        /// <summary>
        /// Interval used outside virtual off; 0 likewise turns the sound off and guards the modulo.
        /// </summary>
        private int m_nLowBatteryAnnounce = 0;						// 低電圧アナウンス INTERVAL 時間.

        /// <summary>
        /// Message text from the option file. CreateSkin draws m_strActionDisplay, which holds
        /// either this text or "".
        /// </summary>
        private string m_strActionString = "";						// 動作メッセージ
        private string m_strActionDisplay = "";						// 動作メッセージ表示

        /// <summary>
        /// Null when no portrait image is configured or loading failed; OnPaint and
        /// OnPaintBackground then fall back to default painting on the black BackColor.
        /// </summary>
        private Image m_bmpvBackImage;
        /// <summary>
        /// Ends up holding the path actually tried: the configured path if the file exists, else a
        /// culture-specific or plain PNG under strbmpPath.
        /// </summary>
        private string m_vBackImagePath = "";
        private Image m_bmphBackImage;
        private string m_hBackImagePath = "";
        /// <summary>
        /// Fonts and colours are created only inside the option block of the constructor.
        /// CreateSkin reaches them only behind display flags and a non-empty action text, and all
        /// of these stay off when the option file is disabled.
        /// </summary>
        private Font m_vDateFont;								// 表示日付フォント
        private Color m_vDateFontColor;								// 表示日付色
        private Font m_vTimeFont;								// 表示時刻フォント
        private Color m_vTimeFontColor;								// 表示時刻色
        private Font m_vUserNameFont;							// 表示ユーザーフォント
        private Color m_vUserNameFontColor;							// 表示ユーザー色
        private Font m_vActionStringFont;						// 動作メッセージフォント
        private Color m_vActionStringColor;

        private Font m_hDateFont;								// 表示日付フォント
        private Color m_hDateFontColor;								// 表示日付色
        private Font m_hTimeFont;								// 表示時刻フォント
        private Color m_hTimeFontColor;								// 表示時刻色
        private Font m_hUserNameFont;							// 表示ユーザーフォント
        private Color m_hUserNameFontColor;							// 表示ユーザー色
        private Font m_hActionStringFont;						// 動作メッセージフォント
        private Color m_hActionStringColor;
        /// <summary>
        /// Size the back buffer was last built for; it starts at 0,0, so the first OnResize always
        /// rebuilds the buffer.
        /// </summary>
        private Point wndSize = Point.Empty;
        /// <summary>
        /// Digits typed during the hotkey window; pressing 1 then 2 gives "12", which
        /// timerHotkey_Tick hands to SetMenuCommand before requesting menu 2.
        /// </summary>
        private System.Text.StringBuilder strBldMenuCommand = new System.Text.StringBuilder();		// メニューコマンド
        /// <summary>
        /// Milliseconds; becomes timerHotkey.Interval and replaces the designer's 500, so it sets
        /// how long the digit window waits for the next key.
        /// </summary>
        private int	nKeyInterval = 1000;                        // 各キー入力間隔
        /// <summary>
        /// Back buffer that CreateSkin draws into and OnPaint copies; the 100x100 starting size is
        /// replaced by a bitmap of the form's size in OnResize.
        /// </summary>
        private Image DoubleBuffImage = new Bitmap(100,100);


        /// <summary>
        /// Either "[ name ]" or empty; refreshed from the registry on every CreateSkin call.
        /// </summary>
        private string m_strUserName = "";
        private string m_strDate = "";
        /// <summary>
        /// Last time text drawn; CreateSkin compares the new text against it on each 250 ms tick
        /// and redraws only when it differs.
        /// </summary>
        private string m_strTime = "";
        /// <summary>
        /// Directory of the running executable; the option file, the bitmap folder and the sibling
        /// executables ActiveMenu.exe and ActiveTaskManager.exe are located relative to it.
        /// </summary>
        private string strCurrentDir = "";
        private string strbmpPath = "";

        /// <summary>
        /// Set on each resume: 2 when GetResumeStatus returns 240, otherwise 1. Only kind 1 runs
        /// the one-day-reset check and then posts 1282 with wParam 1.
        /// </summary>
        private int m_nResumePowerKind = 0;
        //*****************************************************************
        // 画面ウィンドウ検索用
        //*****************************************************************
        private static Dictionary<string, IntPtr>  visibleWindows = new Dictionary<string, IntPtr>();		// ウィンドウ情報
        private ArrayList hTargetWndArray = new ArrayList();											// 対象ウィンドウハンドル
        /// <summary>
        /// Scratch values for the static Callback; they are overwritten for each enumerated window,
        /// and IsExistAnotherWindow reuses visible afterwards.
        /// </summary>
        private static bool visible;
        private static bool hasOwner;
        private static bool isToolWindow;


        /// <summary>
        /// Supplies the exclusion test that IsExistAnotherWindow applies to each collected window's
        /// title and class.
        /// </summary>
        private ActiveTaskManager.WithoutTaskClass withoutTask = new WithoutTaskClass();
        /// <summary>
        /// EnumWindows continues while the callback returns non-zero; Callback returns 1, so
        /// enumeration visits all top-level windows.
        /// </summary>
        private delegate int WNDENUMPROC(IntPtr hwnd, uint lParam);									// コールバック関数
        [DllImport("coredll.dll")]
        private extern static int EnumWindows(WNDENUMPROC lpEnumWindow, uint lParam);
        /// <summary>
        /// 1024-character buffers shared across calls; each is cleared before GetWindowText or
        /// GetClassName fills it, so text from a previous window cannot carry over.
        /// </summary>
        private static StringBuilder lpTitleString = new StringBuilder(1024);							// タイトル情報
        private static StringBuilder lpClassString = new StringBuilder(1024);


        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer container is released here, and only when called from Dispose
            // rather than a finalizer.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>

        private void InitializeComponent()
        {
            this.timerStatus = new System.Windows.Forms.Timer();
            this.timerHotkey = new System.Windows.Forms.Timer();
            this.timerBlink = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            //
            // timerStatus
            //
            this.timerStatus.Enabled = true;
            this.timerStatus.Interval = 250;
            this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
            //
            // timerHotkey
            //
            this.timerHotkey.Interval = 500;
            this.timerHotkey.Tick += new System.EventHandler(this.timerHotkey_Tick);
            //
            // timerBlink
            //
            this.timerBlink.Interval = 700;
            this.timerBlink.Tick += new System.EventHandler(this.timerBlink_Tick);
            //
            // MainForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.ControlBox = false;
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
            this.Closed += new System.EventHandler(this.MainForm_Closed);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.GotFocus += new System.EventHandler(this.MainForm_GotFocus);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The order matters: user-defined keys are cleared and the window is subclassed first, the
        /// bitmap folder is chosen before InitializeComponent, and settings apply only when
        /// Option.ini reports version 1.00. Whatever the version, the power button is blocked, the
        /// key input flag is cleared and, outside Windows Mobile, the form is made borderless and
        /// maximised.
        /// </summary>
        public MainForm()
        {
            //==================================================================================================
            //
            // ユーザー定義キーを全てクリアする.
            //
            try
            {
                // Any exception is ignored so that construction carries on.
                NativeWindowClass.AllClearUserDefineKeys();
            }
            catch
            {
            }

            // The delegate goes into a field before its pointer is taken; with only a local
            // reference it could be collected while the window still calls the pointer.
            wndProc = new WndProcDelegate(this.WndProc);
            wndProcPtr = Marshal.GetFunctionPointerForDelegate(wndProc);
            // SetWindowLong returns the procedure being replaced, which WndProc then forwards to;
            // MainForm_Load repeats this step.
            oldWndProc = NativeWindowClass.SetWindowLong(this.Handle, NativeWindowClass.GWL_WNDPROC, wndProcPtr);

            // Owner is assigned right after creation, before any message can reach the window's
            // WndProc.
            msgWindow = new MsgWindow();
            msgWindow.Owner = this;

			//--------------------------------------------------------------------------
			// ここから下の部分はActiveMenuが起動中でないと起動できないコードになります。
			// ActiveMenu起動後に、Enableをチェックして、EnableがTrueならActiveMenuを起動する形
			// になるため、明示的に立ち上げ完了状態を設定しておく.

			SetActiveMenuStatus(1);

			// 起動中カーソルを表示しません。
			Cursor.Current = Cursors.Default;

			// Location is the full path of this executable, so GetDirectoryName leaves its folder.
			strCurrentDir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Background images not found at their configured path are looked up under env\bmp,
			// then in the VGA or QVGA subfolder depending on the screen.
			strbmpPath = System.IO.Path.Combine(strCurrentDir, "env", "bmp");
			if (NativeWindowClass.IsVGA())
			{
				strbmpPath = System.IO.Path.Combine(strbmpPath, "VGA");
			}
			else
			{
				strbmpPath = System.IO.Path.Combine(strbmpPath, "QVGA");
			}

			//---------------------------------------------
			// フォーム初期化.
			//-
			InitializeComponent();

			//---------------------------------------------
			// メニュー起動キー有効.
			//-
            NativeWindowClass.EnableMenuKey(true);


            //---------------------------------------------
            // ファイルアクセス.
            //-
            string strOption = System.IO.Path.Combine(strCurrentDir, "ENV\\INI\\Option.ini");
            // The file is loaded here, before any GetString or GetInt call below.
            OptionIni.Filename = strOption;
            OptionIni.Read();

            //---------------------------------------------
            // バージョンチェック.
            //-
			string strVersion = OptionIni.GetString("Version", "VER");
			// Any other version text, an empty one included, disables the settings block below,
			// and the form keeps its field defaults: no clock, date, name or message is drawn.
			if (strVersion != "1.00")
			{
				OptionIni.Enable = false;
			}

			//---------------------------------------------
			// 電源関連.
			//--
			EnablePowerButton(false);									// 初期化時には電源ＯＦＦは効かないように設定する.

            //---------------------------------------------
            // ここから下は必要な情報が揃っている場合だけ実行する.
            //-
            if (OptionIni.Enable)
            {
				// Announce intervals counted in low-battery notifications; 0 means never announce.
				m_nLowBatteryAnnounce		= OptionIni.GetInt("OPTION", "LowBatteryAnnounce", 0);			// 低電圧時のアナウンス発生回数.
				m_nVirtualLowBatteryAnnounce = OptionIni.GetInt("OPTION", "VirtualLowBatteryAnnounce", 0);	// 仮想モードの低電圧のアナウンス発生回数.
				if (OptionIni.GetInt("OPTION", "FAKEOFFMODE", 0) == 1)										// フェイクモード設定
					m_bFakeOffModeEnable = true;
				// Only the presence of a value matters here; it is parsed later, on resume.
				if (OptionIni.GetString("OPTION", "ONEDAYRESET") != "")										// オンデイリセットモード設定
					m_bOneDayResetEnable = true;
				if (OptionIni.GetInt("OPTION", "TASKMANAGER", 0) != 0)										// タスクマネージャー
					m_bTaskManagerEnable = true;
				if (OptionIni.GetInt("OPTION", "LaunchMenu", 0) != 0)										// 電源ボタン起動時のメニュー表示するかどうか.
					m_bLaunchMenu = true;

				//---------------------------------------------
				// ファンクション関連.
				//-
				int	nMenuCombination = Mode_KeyUP;	// Fn+RightMulti用の値.
                // Bit mask of Fn combinations to disable. Fn+0 is 0x0001 and Fn+1 to Fn+9 are
                // 0x0002 to 0x0200; the menu, left multi and right multi keys add 0x0400, 0x0800
                // and 0x1000. For example, DisableFN_0 and DisableFN_1 set gives 0x0003.
                int nFnKeyEnable = 0;               // Fnキーコントロール無効未設定
				if (OptionIni.GetInt("OPTION", "DisableFN_1", 0) != 0)			nFnKeyEnable += 0x0002;			// Fn+1
				if (OptionIni.GetInt("OPTION", "DisableFN_2", 0) != 0)			nFnKeyEnable += 0x0004;			// Fn+2
				if (OptionIni.GetInt("OPTION", "DisableFN_3", 0) != 0)			nFnKeyEnable += 0x0008;			// Fn+3
				if (OptionIni.GetInt("OPTION", "DisableFN_4", 0) != 0)			nFnKeyEnable += 0x0010;			// Fn+4
				if (OptionIni.GetInt("OPTION", "DisableFN_5", 0) != 0)			nFnKeyEnable += 0x0020;			// Fn+5
				if (OptionIni.GetInt("OPTION", "DisableFN_6", 0) != 0)			nFnKeyEnable += 0x0040;			// Fn+6
				if (OptionIni.GetInt("OPTION", "DisableFN_7", 0) != 0)			nFnKeyEnable += 0x0080;			// Fn+7
				if (OptionIni.GetInt("OPTION", "DisableFN_8", 0) != 0)			nFnKeyEnable += 0x0100;			// Fn+8
				if (OptionIni.GetInt("OPTION", "DisableFN_9", 0) != 0)			nFnKeyEnable += 0x0200;			// Fn+9
				if (OptionIni.GetInt("OPTION", "DisableFN_0", 0) != 0)			nFnKeyEnable += 0x0001;			// Fn+0
				if (OptionIni.GetInt("OPTION", "DisableFN_MENU", 0) != 0)		nFnKeyEnable += 0x0400;		//　Fn+Menu(アプリ)
				if (OptionIni.GetInt("OPTION", "DisableFN_LMULTI", 0) != 0)		nFnKeyEnable += 0x0800;	//　Fn+LeftMulti(カレンダー)
				if (OptionIni.GetInt("OPTION", "DisableFN_RMULTI", 0) != 0)		nFnKeyEnable += nMenuCombination;		//　Fn+RightMulti(会社)
				// Sent even when no option is set, in which case the mask is 0.
				Api.SysSetFnKeyOperation(nFnKeyEnable);

				//---------------------------------------------
				// ディレイ時間.
				//-
				m_nWaitNetworkTime = OptionIni.GetInt("OPTION", "WAITLANCONNECTTIME", 0);
				// The cover form keeps its own copy of the wait time.
				coverForm.WaitNetworkTime = m_nWaitNetworkTime;

                //---------------------------------------------
                // フォームに張り込む画像.
                //-
				m_vBackImagePath = OptionIni.GetString("OPTION", "vBackImage");
				// An empty path means no portrait image. Otherwise the configured path is used if
				// the file exists; if not, only its base name is kept and looked up under
				// strbmpPath.
				if (m_vBackImagePath.Length != 0)
				{
					if (File.Exists(m_vBackImagePath))
					{
						try
						{
							m_bmpvBackImage = new Bitmap(m_vBackImagePath);
						}
						catch
						{
						}
					}
					else
					{
						// Example: "\Storage\wall.bmp" with culture ja-JP is tried as
						// strbmpPath\wall.ja-JP.png if that file exists, and as
						// strbmpPath\wall.png otherwise.
						string strFileName = System.IO.Path.GetFileNameWithoutExtension(m_vBackImagePath);
						string strPath = System.IO.Path.Combine(strbmpPath, strFileName + "." + System.Globalization.CultureInfo.CurrentCulture.Name + ".png");
						if (File.Exists(strPath))
						{
							m_vBackImagePath = System.IO.Path.Combine(strbmpPath, strFileName + "." + System.Globalization.CultureInfo.CurrentCulture.Name + ".png");
						}
						else
						{
							m_vBackImagePath = System.IO.Path.Combine(strbmpPath, strFileName + ".png");
						}
						// Whether the file is missing or unreadable, m_bmpvBackImage stays null,
						// and the plain black background is painted instead.
						try
						{
							m_bmpvBackImage = new Bitmap(m_vBackImagePath);
						}
						catch
						{
						}
					}
				}

				// Same lookup for the landscape image, with the same fallback to the
				// culture-specific and then the plain PNG.
				m_hBackImagePath = OptionIni.GetString("OPTION", "hBackImage");
				if (m_hBackImagePath.Length != 0)
				{
					if (File.Exists(m_hBackImagePath))
					{
						try
						{
							m_bmphBackImage = new Bitmap(m_hBackImagePath);
						}
						catch
						{
						}
					}
					else
					{
						string strFileName = System.IO.Path.GetFileNameWithoutExtension(m_hBackImagePath);
						string strPath = System.IO.Path.Combine(strbmpPath, strFileName + "." + System.Globalization.CultureInfo.CurrentCulture.Name + ".png");
						if (File.Exists(strPath))
						{
							m_hBackImagePath = System.IO.Path.Combine(strbmpPath, strFileName + "." + System.Globalization.CultureInfo.CurrentCulture.Name + ".png");
						}
						else
						{
							m_hBackImagePath = System.IO.Path.Combine(strbmpPath, strFileName + ".png");
						}
						try
						{
							m_bmphBackImage = new Bitmap(m_hBackImagePath);
						}
						catch
						{
						}
					}
				}


                //---------------------------------------------
                // ウィンドウ表示項目.
                //-
                if (OptionIni.GetString("OPTION", "vDisplayTime") != "0")
					m_bvDisplayTime = true;
				// Each display switch compares the raw option text with "0", so a value of "1",
				// any other text or an empty value all switch the item on.
				if (OptionIni.GetString("OPTION", "hDisplayTime") != "0")
					m_bhDisplayTime = true;

				if (OptionIni.GetString("OPTION", "vDisplayDate") != "0")
					m_bvDisplayDate = true;
				if (OptionIni.GetString("OPTION", "hDisplayDate") != "0")
					m_bhDisplayDate = true;

				if (OptionIni.GetString("OPTION", "vDisplayUseName") != "0")
					m_bvDisplayUserName = true;
				if (OptionIni.GetString("OPTION", "hDisplayUseName") != "0")
					m_bhDisplayUserName = true;

                // Read with GetInt rather than compared as text, so here only a non-zero number
                // enables touch-to-menu.
                if (OptionIni.GetInt("OPTION", "TouchToMenu", 0) != 0)
                    m_bTouchToMenu = true;

                //---------------------------------------------
                // 文字列情報.
                //-
                m_strActionString = OptionIni.GetString("OPTION", "ActionString");					// アクションメッセージ.

                //---------------------------------------------
                // 文字サイズ.
                //-
                try { m_nvDisplayTimeSize = Convert.ToInt32(OptionIni.GetString("OPTION", "vDisplayTimeSize")); }					// 時刻表示文字サイズ
                catch { m_nvDisplayTimeSize = 24; }

                // Convert.ToInt32 throws on empty or non-numeric text, and the catch then restores
                // 24; the same pattern follows for each size below.
                try { m_nhDisplayTimeSize = Convert.ToInt32(OptionIni.GetString("OPTION", "hDisplayTimeSize")); }
                catch { m_nhDisplayTimeSize = 24; }

                try { m_nvDisplayDateSize = Convert.ToInt32(OptionIni.GetString("OPTION", "vDisplayDateSize")); }					// 日付表示文字サイズ
                catch { m_nvDisplayDateSize = 12; }

                try { m_nhDisplayDateSize = Convert.ToInt32(OptionIni.GetString("OPTION", "hDisplayDateSize")); }
                catch { m_nhDisplayDateSize = 12; }

                try { m_nvDisplayUseNameSize = Convert.ToInt32(OptionIni.GetString("OPTION", "vDisplayUseNameSize")); }				// 使用者表示文字サイズ
                catch { m_nvDisplayUseNameSize = 10; }

                try { m_nhDisplayUseNameSize = Convert.ToInt32(OptionIni.GetString("OPTION", "hDisplayUseNameSize")); }
                catch { m_nhDisplayUseNameSize = 10; }

                // A value that fails to parse falls back to 10 here.
                try { m_nvActionStringSize = Convert.ToInt32(OptionIni.GetString("OPTION", "vActionStringSize")); }				// 動作メッセージ文字サイズ
                catch { m_nvActionStringSize = 10; }

                try { m_nhActionStringSize = Convert.ToInt32(OptionIni.GetString("OPTION", "hActionStringSize")); }
                catch { m_nhActionStringSize = 10; }


                //---------------------------------------------
                // 文字フォント情報.
                //-
                try { m_strvDisplayTimeFont = OptionIni.GetString("OPTION", "vDisplayTimeFont"); }				// 時刻表示フォント
                catch { m_strvDisplayTimeFont = "Tahoma"; }

                // Font names are used as read, with no check that the device has such a font.
                try { m_strhDisplayTimeFont = OptionIni.GetString("OPTION", "hDisplayTimeFont"); }
                catch { m_strhDisplayTimeFont = "Tahoma"; }

                try { m_strvDisplayDateFont = OptionIni.GetString("OPTION", "vDisplayDateFont"); }					// 日付表示フォント
                catch { m_strvDisplayDateFont = "Tahoma"; }

                try { m_strhDisplayDateFont = OptionIni.GetString("OPTION", "hDisplayDateFont"); }
                catch { m_strhDisplayDateFont = "Tahoma"; }

                try { m_strvDisplayUseNameFont = OptionIni.GetString("OPTION", "vDisplayUseNameFont"); }				// 使用者表示フォント
                catch { m_strvDisplayUseNameFont = "Tahoma"; }

                try { m_strhDisplayUseNameFont = OptionIni.GetString("OPTION", "hDisplayUseNameFont"); }
                catch { m_strhDisplayUseNameFont = "Tahoma"; }

                try { m_strvActionStringFont = OptionIni.GetString("OPTION", "vActionStringFont"); }				// 動作メッセージフォント
                catch { m_strvActionStringFont = "Tahoma"; }

                try { m_strhActionStringFont = OptionIni.GetString("OPTION", "hActionStringFont"); }
                catch { m_strhActionStringFont = "Tahoma"; }


                // フォント(V)+時刻
                m_vTimeFont = new Font(m_strvDisplayTimeFont, m_nvDisplayTimeSize, FontStyle.Regular);
                // The colour is six hex digits RRGGBB; "FF8000" gives red 255, green 128 and blue
                // 0. Text shorter than six characters, or text that is not hex, throws in
                // Substring or Convert and falls back to white.
                string strvTimeColor = OptionIni.GetString("OPTION", "vDisplayTimeColor");

				// An empty value means white without any parsing attempt.
				if (strvTimeColor.Length == 0)
				{
					m_vTimeFontColor = Color.White;
				}
				else
				{
					try
					{
						m_vTimeFontColor = Color.FromArgb(Convert.ToInt32(strvTimeColor.Substring(0, 2), 16), Convert.ToInt32(strvTimeColor.Substring(2, 2), 16), Convert.ToInt32(strvTimeColor.Substring(4, 2), 16));
					}
					catch
					{
						m_vTimeFontColor = Color.White;
					}
				}

                // フォント(H)+時刻
                m_hTimeFont = new Font(m_strhDisplayTimeFont, m_nhDisplayTimeSize, FontStyle.Regular);
                string strhTimeColor = OptionIni.GetString("OPTION", "hDisplayTimeColor");

				if (strhTimeColor.Length == 0)
				{
					m_hTimeFontColor = Color.White;
				}
				else
				{
					try
					{
						m_hTimeFontColor = Color.FromArgb(Convert.ToInt32(strhTimeColor.Substring(0, 2), 16), Convert.ToInt32(strhTimeColor.Substring(2, 2), 16), Convert.ToInt32(strhTimeColor.Substring(4, 2), 16));
					}
					catch
					{
						m_hTimeFontColor = Color.White;
					}
				}

                // フォント(V)+日付
                m_vDateFont = new Font(m_strvDisplayDateFont, m_nvDisplayDateSize, FontStyle.Regular);
                // Same RRGGBB parsing and fallback to white as for the time colour; each colour
                // below repeats it.
                string strvDateColor = OptionIni.GetString("OPTION", "vDisplayDateColor");

				if (strvDateColor.Length == 0)
				{
					m_vDateFontColor = Color.White;
				}
				else
				{
					try
					{
						m_vDateFontColor = Color.FromArgb(Convert.ToInt32(strvDateColor.Substring(0, 2), 16), Convert.ToInt32(strvDateColor.Substring(2, 2), 16), Convert.ToInt32(strvDateColor.Substring(4, 2), 16));
					}
					catch
					{
						m_vDateFontColor = Color.White;
					}
				}

				// フォント(H)+日付
				m_hDateFont = new Font(m_strhDisplayDateFont, m_nhDisplayDateSize, FontStyle.Regular);
				string strhDateColor = OptionIni.GetString("OPTION", "hDisplayDateColor");

				if (strhDateColor.Length == 0)
				{
					m_hDateFontColor = Color.White;
				}
				else
				{
					try
					{
						m_hDateFontColor = Color.FromArgb(Convert.ToInt32(strhDateColor.Substring(0, 2), 16), Convert.ToInt32(strhDateColor.Substring(2, 2), 16), Convert.ToInt32(strhDateColor.Substring(4, 2), 16));
					}
					catch
					{
						m_hDateFontColor = Color.White;
					}
				}

                // フォント(V)+ユーザー名
                m_vUserNameFont = new Font(m_strvDisplayUseNameFont, m_nvDisplayUseNameSize, FontStyle.Regular);
                string strvUsernameColor = OptionIni.GetString("OPTION", "vDisplayUseNameColor");

                if (strvUsernameColor.Length == 0)
                {
                    m_vUserNameFontColor = Color.White;
                }
                else
                {
                    try
                    {
                        m_vUserNameFontColor = Color.FromArgb(Convert.ToInt32(strvUsernameColor.Substring(0, 2), 16), Convert.ToInt32(strvUsernameColor.Substring(2, 2), 16), Convert.ToInt32(strvUsernameColor.Substring(4, 2), 16));
                    }
                    catch
                    {
                        m_vUserNameFontColor = Color.White;
                    }
                }

				// フォント(H)+ユーザー名
				m_hUserNameFont = new Font(m_strhDisplayUseNameFont, m_nhDisplayUseNameSize, FontStyle.Regular);
				string strhUsernameColor = OptionIni.GetString("OPTION", "hDisplayUseNameColor");

				if (strhUsernameColor.Length == 0)
				{
					m_hUserNameFontColor = Color.White;
				}
				else
				{
					try
					{
						m_hUserNameFontColor = Color.FromArgb(Convert.ToInt32(strhUsernameColor.Substring(0, 2), 16), Convert.ToInt32(strhUsernameColor.Substring(2, 2), 16), Convert.ToInt32(strhUsernameColor.Substring(4, 2), 16));
					}
					catch
					{
						m_hUserNameFontColor = Color.White;
					}
				}


                // フォント(V)+アクションメッセージ
                m_vActionStringFont = new Font(m_strvActionStringFont, m_nvActionStringSize, FontStyle.Regular);
                string strvActionStringColor = OptionIni.GetString("OPTION", "vActionStringColor");

				if (strvActionStringColor.Length == 0)
				{
					m_vActionStringColor = Color.White;
				}
				else
				{
					try
					{
						m_vActionStringColor = Color.FromArgb(Convert.ToInt32(strvActionStringColor.Substring(0, 2), 16), Convert.ToInt32(strvActionStringColor.Substring(2, 2), 16), Convert.ToInt32(strvActionStringColor.Substring(4, 2), 16));
					}
					catch
					{
						m_vActionStringColor = Color.White;
					}
				}

				// フォント(H)+アクションメッセージ
				m_hActionStringFont = new Font(m_strhActionStringFont, m_nhActionStringSize, FontStyle.Regular);
				string strhActionStringColor = OptionIni.GetString("OPTION", "hActionStringColor");

				if (strhActionStringColor.Length == 0)
				{
					m_hActionStringColor = Color.White;
				}
				else
				{
					try
					{
						m_hActionStringColor = Color.FromArgb(Convert.ToInt32(strhActionStringColor.Substring(0, 2), 16), Convert.ToInt32(strhActionStringColor.Substring(2, 2), 16), Convert.ToInt32(strhActionStringColor.Substring(4, 2), 16));
					}
					catch
					{
						m_hActionStringColor = Color.White;
					}
				}

                //---------------------------------------------
                // 表示位置情報 Y方向 V.
                //-
                try { m_nvDisplayTimeY = Convert.ToInt32(OptionIni.GetString("OPTION", "vDisplayTimeY")); }		// 表示時刻位置
                catch { m_nvDisplayTimeY = 0; }

				// A Y value that fails to parse puts the item at the top, 0.
				try { m_nhDisplayTimeY = Convert.ToInt32(OptionIni.GetString("OPTION", "hDisplayTimeY")); }
				catch { m_nhDisplayTimeY = 0; }

                try { m_nvDisplayDateY = Convert.ToInt32(OptionIni.GetString("OPTION", "vDisplayDateY")); }			// 表示日付位置
                catch { m_nvDisplayDateY = 0; }

				try { m_nhDisplayDateY = Convert.ToInt32(OptionIni.GetString("OPTION", "hDisplayDateY")); }
				catch { m_nhDisplayDateY = 0; }

                try { m_nvDisplayUserNameY = Convert.ToInt32(OptionIni.GetString("OPTION", "vDisplayUseNameY")); }		// 表示ユーザー位置
                catch { m_nvDisplayUserNameY = 0; }

				try { m_nhDisplayUserNameY = Convert.ToInt32(OptionIni.GetString("OPTION", "hDisplayUseNameY")); }
				catch { m_nhDisplayUserNameY = 0; }


                try { m_nvActionStringY = Convert.ToInt32(OptionIni.GetString("OPTION", "vActionStringY")); }			//  アクションメッセージ位置
                catch { m_nvActionStringY = 0; }

                try { m_nhActionStringY = Convert.ToInt32(OptionIni.GetString("OPTION", "hActionStringY")); }
                catch { m_nhActionStringY = 0; }



                // An unparsable value keeps the blink interval at 700 ms.
                try { timerBlink.Interval = Convert.ToInt32(OptionIni.GetString("OPTION", "ActionStringBlink")); }		// 動作メッセージの点滅
                catch { timerBlink.Interval = 700; }


				// KEYINTERVAL in milliseconds; it also becomes the length of the digit-entry
				// window further down.
				try { nKeyInterval = Convert.ToInt32(OptionIni.GetString("OPTION", "KEYINTERVAL")); }					// キープレス待ち時間
				catch { nKeyInterval = 1000; }

                // Blinking needs both text and a non-zero interval. Otherwise the text is shown
                // steadily by copying it straight into m_strActionDisplay, and timerBlink never
                // runs.
                if (m_strActionString.Length != 0 && timerBlink.Interval != 0)
                    timerBlink.Enabled = true;
                else
					m_strActionDisplay = m_strActionString;

				// 左キー、右キーの間隔をもたせない場合は Alt + Tabと認識され
				// てしまい、このソフトが止まる.
				timerHotkey.Interval = nKeyInterval;
            }


            //---------------------------------------------
            // ここから下の処理はGAUSSが有効化されていないと効果がない.
            //-
            // ActiveMenuの力を借りずにキー入力を受け付けられるようにする.
			NativeWindowClass.SetKeyInputFlag(false);								// ホットキー初期化.

            // WM6の場合はタスクメニューに戻ってしまうため、やむを得ず最前面表示は外す.
			if (NativeWindowClass.IsWindowsMobile() == false)
			{
				// Outside Windows Mobile the form covers the screen with no border, caption
				// buttons or menu; on Windows Mobile the designer's size and style remain.
				WindowState = FormWindowState.Maximized;
				FormBorderStyle = FormBorderStyle.None;
				ControlBox = false;
				Menu = null;
			}

        }

        //******************************************
        // フォーム初期化.
        //-
        private void MainForm_Load(object sender, EventArgs e)
        {
            // CoreendとWindowsMobileのメニューボタンの剥奪対策.
            NativeWindowClass.SetWindowPos(Handle, (IntPtr)NativeWindowClass.HWND_TOPMOST, 0, 0, 0, 0, NativeWindowClass.SWP_NOSIZE | NativeWindowClass.SWP_NOMOVE);

            //------------------------------------------
            // ちょっと情けないけどここに再度処理をいれてみる.
			// The constructor's hook is installed again. Where it is still in place, the procedure
			// returned is the hook itself, and the one before it is kept.
			IntPtr prevWndProc = NativeWindowClass.SetWindowLong(this.Handle, NativeWindowClass.GWL_WNDPROC, wndProcPtr);
			// Keeping wndProcPtr as oldWndProc would make the CallWindowProc at the end of WndProc
			// call WndProc again without end, so only a different value is stored.
			if (prevWndProc != wndProcPtr)
			{
				oldWndProc = prevWndProc;
			}

			// The menu hotkey is registered without modifiers; the virtual key code differs
			// between Windows Mobile and other builds.
			if (NativeWindowClass.IsWindowsMobile())
			{
				NativeWindowClass.RegisterHotKey(Handle, HOTKEY_MENUID, 0x0000, 0xEC);
			}
			else
			{
	            NativeWindowClass.RegisterHotKey(Handle, HOTKEY_MENUID, 0x0000, 0x5E);
			}



            //------------------------------------------
            // タスクマネージャー.
            coverForm.RaiseCoverFormEvent += new EventHandler<CoverForm.CoverFormEventArgs>(coverForm_RaiseCoverFormEvent);

            //------------------------------------------
            // フォーム初期化.
            NativeWindowClass.PostMessage(coverForm.Handle, 1280, 0, 0);
            // The event handler is attached before message 1280 is posted and the cover form is
            // shown, so no event raised in response can be missed.
            coverForm.Show();
        }


        //*******************************************************************
        // シェルの抑制.
        //-
        private void ShowDesktop(bool bShow)
        {
			// On Windows Mobile the desktop window is shown or hidden and LockStartBar is called
			// either way; elsewhere the task bar window is toggled. If the window is not found,
			// nothing changes.
			if (NativeWindowClass.IsWindowsMobile())
			{
				//--------------------------------------
				// Desktop Window取得.
				IntPtr hDesktopWnd = NativeWindowClass.FindWindowCE("DesktopExplorerWindow", null);

				//--------------------------------------
				// 取得成功ならDesktopWindow表示.
				if (hDesktopWnd != IntPtr.Zero)
				{
					if (bShow)
					{
						NativeWindowClass.ShowWindow(hDesktopWnd, NativeWindowClass.SW_SHOW);
						StartLockClass.LockStartBar();
					}
					else
					{
						NativeWindowClass.ShowWindow(hDesktopWnd, NativeWindowClass.SW_HIDE);
						StartLockClass.LockStartBar();
					}
				}
			}
			else
			{
				//--------------------------------------
				// Desktop Window取得.
				IntPtr hDesktopWnd = NativeWindowClass.FindWindowCE("HHTaskBar", null);

				//--------------------------------------
				// 取得成功ならDesktopWindow表示.
				if (hDesktopWnd != IntPtr.Zero)
				{
					if (bShow)
					{
						NativeWindowClass.ShowWindow(hDesktopWnd, NativeWindowClass.SW_SHOW);
					}
					else
					{
						NativeWindowClass.ShowWindow(hDesktopWnd, NativeWindowClass.SW_HIDE);
					}
				}
			}
        }

        //*******************************************************************
        // カバーウィンドウからのイベントを処理する.
        //-
        private void coverForm_RaiseCoverFormEvent(object sender, CoverForm.CoverFormEventArgs e)
        {
            // Dispatches on the text of e.Action and then of e.Option; an unknown action does
            // nothing, and within a known action an unknown option still reaches the trailing
            // Focus or status steps.
            switch(e.Action.ToString())
            {
            case "SYSTEM":
                //---------------------------------
                // カバーフォームが初期化されて表示された.
                switch(e.Option.ToString())
                {
                // The system stage finished: the desktop is hidden, then the cover form is asked
                // either to show the task manager (1281) or to hide itself (1282), depending on
                // m_bTaskManagerEnable.
                case "INITEND":
                    ShowDesktop(false);
                    if (m_bTaskManagerEnable)
                    {
                        //---------------------------------
                        // Task Managerを表示する.
                        NativeWindowClass.PostMessage(coverForm.Handle, 1281, 0, 0);
                    }
                    else
                    {
                        //---------------------------------
                        // カバーフォームを隠す.
                        NativeWindowClass.PostMessage(coverForm.Handle, 1282, 0, 0);
                    }
                    break;
                }
                coverForm.Focus();
                break;

            case "TASKMANAGER":
                //---------------------------------
                // カバーフォームが初期化されて表示された.
                switch(e.Option.ToString())
                {
                // The task manager stage finished, and the cover form is told 1282, the same
                // request as when the task manager is off.
                case "INITEND":
                    //---------------------------------
                    // カバーを消して終了.
                    NativeWindowClass.PostMessage(coverForm.Handle, 1282, 0, 0);
                    break;
                }
                coverForm.Focus();
				if (NativeWindowClass.IsWindowsMobile())
				{
					StartLockClass.LockStartBar();
				}
                break;

            // The branch follows the registry status rather than the event option alone. Status 1
            // maps CONNECTED or DONTNEED to 1283 and WAITTIMEOUT or CANCEL to 1284, status 2 posts
            // 1286, and status 3 resets the power modes and hides the cover form. Any other status
            // does nothing.
            case "NETWORK":
                //---------------------------------
                // ネットワークの接続結果を知らせてくる.
                switch(GetActiveMenuStatus())
                {
                case 1:
                    // 起動中.
                    switch(e.Option.ToString())
                    {
                    case "CONNECTED":
                    case "DONTNEED":
						NativeWindowClass.PostMessage(coverForm.Handle, 1283, 0, 0);
                        coverForm.Focus();
                        break;
                    case "WAITTIMEOUT":
                    case "CANCEL":
                        NativeWindowClass.PostMessage(coverForm.Handle, 1284, 0, 0);
                        coverForm.Focus();
                        break;
                    }
                    break;
                case 2:
                    // アップデート確認中.
					NativeWindowClass.PostMessage(coverForm.Handle, 1286, 0, 0);
                    coverForm.Focus();
                    break;
                case 3:
                    // この際、損するのは低電圧確認だけの気がする.
                    if (m_bFakeOffModeEnable)
                    {
                        // In status 3, the FAKEOFF branch sets hardware virtual-off mode false and
                        // then true and disables auto power-off; the other branch leaves hardware
                        // mode false and turns virtual-off mode off.
                        coverForm.GotoWorkAPO();
                        NativeWindowClass.EnableMenuKey(true);
                        // Setting false before true re-applies the mode starting from the off
                        // state.
                        coverForm.SetHardwareVirtualOffMode(false);
                        coverForm.SetHardwareVirtualOffMode(true);
                        Api.SysDisableAPO();
                    }
                    else
                    {
                        coverForm.GotoWorkAPO();
                        NativeWindowClass.EnableMenuKey(true);
                        coverForm.SetHardwareVirtualOffMode(false);
                        coverForm.GotoVirtualOffMode(false);
                    }


					NativeWindowClass.EnableMenuKey(true);
                    coverForm.Hide();
                    break;
                }
                break;

            case "MOUPDATE":
                //---------------------------------
                // アップデート可能性の有無.
                switch(e.Option.ToString())
                {
                case "DONTNEED":
                case "END":
					NativeWindowClass.PostMessage(coverForm.Handle, 1284, 0, 0);
                    break;
                }
				coverForm.Focus();
                break;

            case "APPLAUNCH":
                //---------------------------------
                // アップデート待機.
                switch(e.Option.ToString())
                {
                case "END":
                    // アップデートはしないことになった.
                    // アクティブセキュリティを起動する.
					NativeWindowClass.PostMessage(coverForm.Handle, 1286, 0, 0);
                    break;
                }
				coverForm.Focus();

                // Status 2 is written after any APPLAUNCH event, whatever its option.
                SetActiveMenuStatus(2);
                break;

            case "ACTIVESECURITY":
                //---------------------------------
                // パスワード入力.
                switch(e.Option.ToString())
                {
                case "END":
                    NativeWindowClass.PostMessage(coverForm.Handle, 1285, 0, 0);
                    break;
                }
				coverForm.Focus();
                break;

            case "MENU":
                //---------------------------------
                // セキュリティの認証解除終了.
                // 上下窓を非表示にとりあえずする.
                ShowDesktop(false);

                // タスクマネージャーが終わったのでここいらで最前面表示を戻しておく.
                NativeWindowClass.SetWindowPos(Handle, (IntPtr)NativeWindowClass.HWND_BOTTOM, 0, 0, 0, 0, NativeWindowClass.SWP_NOSIZE | NativeWindowClass.SWP_NOMOVE);

				coverForm.GotoHide();
				Application.DoEvents();
                switch(e.Option.ToString())
                {
                // EXISTED sets status 3 and, when m_bLaunchMenu is on, opens the menu on each such
                // event.
                case "EXISTED":
                    // メニューを立ち上げた後に、このソフトが再度メニューコマンドを要求してきた.
                    SetActiveMenuStatus(3);
                    if (m_bLaunchMenu)
                        ShowMenu(0);
                    break;

                case "INITEND":
                    // カバーフォーム初期化終了→このソフトが起動する最後.
                    // メニューを表示させる+フラグ成立.
                    if (m_bLaunchMenu && GetActiveMenuStatus() != 3)
                        ShowMenu(0);
                    SetActiveMenuStatus(3);
                    break;

                // WAITTIMEOUT only records status 3; no menu is requested.
                case "WAITTIMEOUT":
                    // ちょっと指定時間待ってみたけど、良く分からないの
                    // でこの段階でGAUSSでメニュー起動させることにした.
                    SetActiveMenuStatus(3);
                    break;
                }

                // Unlike status 3 in the NETWORK case, this FAKEOFF branch also turns virtual-off
                // mode off after re-applying the hardware mode.
                if (m_bFakeOffModeEnable)
                {
                    coverForm.GotoWorkAPO();
                    NativeWindowClass.EnableMenuKey(true);					// 手動スリープでスタートメニューを開けるようにする.
                    coverForm.SetHardwareVirtualOffMode(false);
                    coverForm.SetHardwareVirtualOffMode(true);
                    coverForm.GotoVirtualOffMode(false);
                    Api.SysDisableAPO();
                }
                else
                {
                    coverForm.GotoWorkAPO();
                    NativeWindowClass.EnableMenuKey(true);										// 手動スリープでスタートメニューを開けるようにする.
                    coverForm.SetHardwareVirtualOffMode(false);
                    coverForm.GotoVirtualOffMode(false);
                }
				NativeWindowClass.EnableMenuKey(true);
                break;

            // Closing runs MainForm_Closing and MainForm_Closed, which clear virtual-off mode and
            // show the desktop again.
            case "CLOSE":
                // 起動処理完了で自動停止の場合.
                this.Close();
                break;
            }
        }


        //******************************************
        // ActiveMenu起動中フラグ保存.
        //-
        private void SetActiveMenuStatus(int nStatus)
        {
            // ActiveMenuReady is written as an integer under HKLM. Errors are ignored, so a failed
            // write leaves the previous value. Writers here use 1 at construction, 2 after
            // APPLAUNCH and before power-off or security, and 3 once the menu stage is reached.
            try
            {
                RegistryKey omenukey = Registry.LocalMachine.CreateSubKey(@"Comm\Security\LASSD\LAP");
                omenukey.SetValue("ActiveMenuReady", nStatus);
                omenukey.Close();
            }
            catch
            {
            }
        }

        //******************************************
        // ActiveMenu起動中フラグ取得.
        //-
        private int GetActiveMenuStatus()
        {
            // Returns 0 when the key or value is missing or not an integer. OpenSubKey returns
            // null for a missing key, so GetValue throws; a non-integer value fails the cast. Both
            // are caught.
            int nStatus = 0;
            try
            {
                RegistryKey omenukey = Registry.LocalMachine.OpenSubKey(@"Comm\Security\LASSD\LAP");
                nStatus = (int)omenukey.GetValue("ActiveMenuReady", 0);
                omenukey.Close();
            }
            catch
            {
            }
            return nStatus;
        }


        //******************************************
        // 低電圧アナウンス.
        //-
        private void AnnaunceLowBattery()
        {
            // Blocks the UI thread while it runs: one vibration call, then three buzzer calls,
            // each followed by a 100 ms sleep, so at least 300 ms pass.
            Api.SysPlayVibrator(4, 3, 60, 50);
            Api.SysPlayBuzzer(4, 600, 75);
            Thread.Sleep(100);
            Api.SysPlayBuzzer(4, 600, 75);
            Thread.Sleep(100);
            Api.SysPlayBuzzer(4, 600, 75);
            Thread.Sleep(100);
        }

        // メッセージの受信(共通・データの作成")
        public void RespondToMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            // Only 1536 and 1537 are acted on; MsgWindow still passes every message to its base
            // processing afterwards.
            switch(m.Msg)
            {
            case 1536:
                //---------------------------
                // 電源ＯＦＦ.
                SetActiveMenuStatus(2);
                // SendMessage waits until the cover form has handled 1296; pending messages are
                // then pumped and the thread sleeps 300 ms before SysPowerOff.
                NativeWindowClass.SendMessage(coverForm.Handle, 1296, 0, 0);
                Application.DoEvents();
                Thread.Sleep(300);
                Api.SysPowerOff();
                break;
            case 1537:
                //---------------------------
                // セキュリティ表示.
                SetActiveMenuStatus(2);
                // With security enabled the system lock prompt runs; otherwise the cover form
                // receives 1286. Both paths first record status 2.
                if (NativeWindowClass.GetEnableSecurity())
                    SHDeviceLockAndPrompt();
                else
                    NativeWindowClass.PostMessage(coverForm.Handle, 1286, 0, 0);
                break;
			default:
				break;
            }
        }


        /// <summary>
        /// Runs for each message to the form before the previous procedure. Cases only add work,
        /// and every message still reaches oldWndProc at the end, except on the one-day-reset path,
        /// which returns 0 early.
        /// </summary>
        protected virtual int WndProc(IntPtr hwnd, uint msg, uint wParam, int lParam)
        {
            switch(msg)
            {
            // For this message the form is repainted at once.
            case 0x001A:
                {
                    this.Refresh();
                    base.Update();
                }
                break;

            case NativeWindowClass.WM_HOTKEY:			// ホットキー
                {
                    switch(wParam)
                    {
                    // If the menu key is disabled, nothing happens. With a digit window open, no
                    // digits typed and the task manager on, a second press closes the window and
                    // signals the task manager; otherwise it clears the digits and restarts the
                    // window. With no window open, one is opened.
                    case HOTKEY_MENUID:
                        if (NativeWindowClass.IsMenuKeyEnable())
                        {
                            //----------------------------------------------------------------
                            // ホットキータイマーが起動中ならホットキー対応メニュー起動、
                            // そうでなければ画面メニュー。
                            //-
                            if (timerHotkey.Enabled)
                            {
                                //-----------------------------------
                                // タスクマネージャー起動.
                                if (strBldMenuCommand.Length == 0 && m_bTaskManagerEnable)
                                {
                                    // Same cleanup as timerHotkey_Tick, but no menu request
                                    // follows.
                                    timerHotkey.Enabled = false;
                                    NativeWindowClass.SetKeyInputFlag(false);
                                    // The digits go back to the applications, as at the timer's end.
                                    for (int nHotKeyId = HOTKEY_1ID; nHotKeyId <= HOTKEY_9ID; nHotKeyId++)
                                    {
                                        NativeWindowClass.UnregisterHotKey(Handle, nHotKeyId);
                                    }

                                    // タスクマネージャーに起動を知らせる.
                                    string WndName = String.Format(@"#NETCF_AGL_PARK_" + System.IO.Path.Combine(strCurrentDir, "ActiveTaskManager.exe"));
                                    // Looks up the task manager's message window by a name made of
                                    // the fixed prefix and its full path; if the window is not
                                    // found, nothing is posted.
                                    IntPtr hMessageWndCE = NativeWindowClass.FindWindowMessageWnd(WndName);
                                    if (hMessageWndCE != IntPtr.Zero)
                                    {
                                        NativeWindowClass.PostMessage(hMessageWndCE, 1024, 0, 0);
                                    }
                                }
                                else
                                {
                                    // Typed digits are dropped, and toggling Enabled off and on
                                    // restarts the countdown from the full interval.
                                    strBldMenuCommand.Length = 0;
                                    timerHotkey.Enabled = false;
                                    timerHotkey.Enabled = true;
                                }
                            }
                            else
                            {
                                //----------------------------------
                                // ホットキータイマー未起動！

                                // テンキー設定.
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_1ID, 0x0000, 0x0031);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_2ID, 0x0000, 0x0032);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_3ID, 0x0000, 0x0033);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_4ID, 0x0000, 0x0034);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_5ID, 0x0000, 0x0035);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_6ID, 0x0000, 0x0036);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_7ID, 0x0000, 0x0037);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_8ID, 0x0000, 0x0038);
                                NativeWindowClass.RegisterHotKey(Handle, HOTKEY_9ID, 0x0000, 0x0039);

                                // ホットキーメニュー.
                                strBldMenuCommand.Length = 0;
                                // Digit keys 1 to 9 stay registered as hotkeys and the key input
                                // flag stays set only for the length of the window;
                                // timerHotkey_Tick undoes both.
                                NativeWindowClass.SetKeyInputFlag(true);
                                timerHotkey.Enabled = true;
                            }
                        }
                        break;
                    case HOTKEY_1ID:
                        // Append returns the same builder; restarting the timer gives a full
                        // interval for the next digit, so 1 then 2 within the interval collects
                        // "12".
                        strBldMenuCommand = strBldMenuCommand.Append("1");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_2ID:
                        strBldMenuCommand = strBldMenuCommand.Append("2");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_3ID:
                        strBldMenuCommand = strBldMenuCommand.Append("3");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_4ID:
                        strBldMenuCommand = strBldMenuCommand.Append("4");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_5ID:
                        strBldMenuCommand = strBldMenuCommand.Append("5");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_6ID:
                        strBldMenuCommand = strBldMenuCommand.Append("6");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_7ID:
                        strBldMenuCommand = strBldMenuCommand.Append("7");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_8ID:
                        strBldMenuCommand = strBldMenuCommand.Append("8");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    case HOTKEY_9ID:
                        strBldMenuCommand = strBldMenuCommand.Append("9");
                        timerHotkey.Enabled = false;
                        timerHotkey.Enabled = true;
                        break;
                    }
                }
                break;

            case 0x0900:
                // Acts only when wParam is 1 and virtual off is running. The counter is reset, the
                // power button is allowed and then blocked, virtual-off mode is left, and the
                // hardware mode is re-applied.
                if( wParam == 1 ) 
                {
                    //--------------------------
                    // ＶＯＦＦ以外の電源を失ったらスリープを解除にする.
                    if (NativeWindowClass.GetVOffExecute())
                    {
                        m_nLowBatteryCounter = 0;
                        // EnablePowerButton(true) keeps enabling power-off while the flag reads 1;
                        // EnablePowerButton(false) then blocks it if the flag reads 0.
                        EnablePowerButton(true);
                        EnablePowerButton(false);
                        coverForm.GotoVirtualOffMode(false);
                        coverForm.SetHardwareVirtualOffMode(false);
                        coverForm.SetHardwareVirtualOffMode(true);
                    }
                }
                break;

            case 0x0218:
                switch (wParam)
                {
                // During virtual off, the first notification (counter 0) also leaves virtual-off
                // mode. Example with interval 2: notifications at counts 0, 1, 2 and 3 sound on 0
                // and 2, and the counter ends at 4.
                case 9:
                    // 低電圧アナウンス.
                    if (NativeWindowClass.GetVOffExecute())
                    {
                        // 最初の１回目はスリープ解除する.
                        if (m_nLowBatteryCounter == 0)
                        {
                            EnablePowerButton(true);
                            EnablePowerButton(false);
                            coverForm.GotoVirtualOffMode(false);
                            coverForm.SetHardwareVirtualOffMode(false);
                            coverForm.SetHardwareVirtualOffMode(true);
                        }

                        // 仮想電源ＯＦＦ中.
                        if (m_nVirtualLowBatteryAnnounce != 0 && m_nLowBatteryCounter % m_nVirtualLowBatteryAnnounce == 0)
                        {
                            AnnaunceLowBattery();
                        }
                        m_nLowBatteryCounter++;
                    }
                    else
                    {
                        // スリープアナウンス.
                        if (m_nLowBatteryAnnounce != 0 && m_nLowBatteryCounter % m_nLowBatteryAnnounce == 0)
                        {
                            AnnaunceLowBattery();
                        }
                        m_nLowBatteryCounter++;
                    }
                    break;
                
                case 7:
                    // レジューム.
                    coverForm.GotoVirtualOffMode(false);
                    // Kind 2, from status 240, skips the counter reset, the power button step and
                    // the reset check; any other status gives kind 1.
                    if (NativeWindowClass.GetResumeStatus() == 240)
                    {
                        m_nResumePowerKind = 2;
                    }
                    else
                    {
                        m_nResumePowerKind = 1;
                        m_nLowBatteryCounter = 0;
                        EnablePowerButton(false);
                    }

                    // With FAKEOFF, hardware virtual-off mode is set false and then true after
                    // every resume, whatever the kind.
                    if (m_bFakeOffModeEnable)
                    {
                        coverForm.SetHardwareVirtualOffMode(false);
                        coverForm.SetHardwareVirtualOffMode(true);
                    }

                    if (m_nResumePowerKind == 1)
                    {
                        //------------------------------------------------------
                        // 翌日リセットの時刻を過ぎていればリセットする.
                        if (m_bOneDayResetEnable)
                        {
                            try
                            {
                                RegistryKey omenukey = Registry.LocalMachine.OpenSubKey(@"Comm\Security\LASSD\LAP");
                                string strReg = (string)omenukey.GetValue("boottime");
                                omenukey.Close();

                                // An empty boottime skips the check. A missing value leaves strReg
                                // null, so Length throws and the catch skips the check as well.
                                if (strReg.Length != 0)
                                {
                                    //------------------------------------------
                                    // スリープ解除時刻文字列作成
                                    // (ex:2009/11/30 12:34 -> 200911301234)
                                    strReg = strReg.Replace(":", "");
                                    strReg = strReg.Replace("/", "");
                                    strReg = strReg.Replace(" ", "");

                                    // Without seconds it is filled to yyyyMMddHHmmss, the length of
                                    // the values it is compared with.
                                    long lRegTime = Convert.ToInt64(strReg.PadRight(14, '0'));

                                    //-----------------------------------------
                                    // 現在時刻文字列作成
                                    DateTime dateTime = DateTime.Now;
                                    // Uses the same DateTime as the checks below, so all values
                                    // share one instant; 2009/11/30 12:34:56 gives 20091130123456.
                                    string strNowTime = dateTime.ToLocalTime().Year.ToString("D4") + dateTime.ToLocalTime().Month.ToString("D2") + dateTime.ToLocalTime().Day.ToString("D2") + dateTime.ToLocalTime().Hour.ToString("D2") + dateTime.ToLocalTime().Minute.ToString("D2") + dateTime.ToLocalTime().Second.ToString("D2");
                                    long lNowTime = Convert.ToInt64(strNowTime);


                                    //------------------------------------------
                                    // 判別用時刻作成
                                    string strTime = OptionIni.GetString("OPTION", "ONEDAYRESET").Replace(":", "");
                                    // Today's reset moment: the date, then HHmm from the option,
                                    // then "00" seconds. ONEDAYRESET 08:30 on 2009/11/30 gives
                                    // 20091130083000.
                                    string strCheckNowTime = dateTime.ToLocalTime().Year.ToString("D4") + dateTime.ToLocalTime().Month.ToString("D2") + dateTime.ToLocalTime().Day.ToString("D2") + strTime + "00";
                                    long lCheckNowTime = Convert.ToInt64(strCheckNowTime);

                                    dateTime = dateTime.AddDays(-1.0);
                                    // Yesterday's reset moment, so a boot before yesterday's reset
                                    // followed by a resume before today's reset is still caught.
                                    string strCheckYesTime = dateTime.ToLocalTime().Year.ToString("D4") + dateTime.ToLocalTime().Month.ToString("D2") + dateTime.ToLocalTime().Day.ToString("D2") + strTime + "00";
                                    long lCheckYesTime = Convert.ToInt64(strCheckYesTime);


                                    //--------------------------------------------
                                    bool bFlag = false;
                                    // A reset is due when a reset moment lies strictly between
                                    // boot time and now. Example: boot 20091129200000, reset
                                    // 08:30, now 20091130090000; today's 20091130083000 lies
                                    // between them, so bFlag becomes true.
                                    if (lRegTime < lCheckNowTime && lCheckNowTime < lNowTime)		// 今日の時間と前回起動時間の比較.
                                    {
                                        bFlag = true;
                                    }
                                    if (lRegTime < lCheckYesTime && lCheckYesTime < lNowTime)		// 昨日の時間と前回起動時間の比較.
                                    {
                                        bFlag = true;
                                    }



                                    if (bFlag)
                                    {
                                        NativeWindowClass.PostMessage(coverForm.Handle, 1289, 0, 0);
                                        coverForm.Show();
                                        coverForm.Focus();
                                        // Returning here skips both the 1282 post below and the
                                        // CallWindowProc at the end.
                                        return 0;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }

                        // Normal resume without a reset: the cover form gets 1282 with wParam 1.
                        NativeWindowClass.PostMessage(coverForm.Handle, 1282, 1, 0);
                    }
                    break;

                case 11:
                    // lParam is compared with Mode_KeyUP, 0x1000; any other value leaves this
                    // event without effect.
                    if (lParam == Mode_KeyUP)
                    {
                        //--------------------------
                        // ＰＯＷＥＲキーによるＲＥＢＯＯＴ.
                        coverForm.GotoVirtualOffMode(true);
                    }
                    break;

                case 4:
                    // With auto power-off at 0 and security off, the device powers down once the
                    // cover form has handled 1296. With auto power-off non-zero and FAKEOFF on,
                    // virtual off starts instead. With auto power-off 0 and security on, nothing
                    // happens here.
                    if (Api.SysGetAPO() == 0 && wParam == 4)
                    {
                        //--------------------------
                        // 電源ボタンによるＲＥＢＯＯＴ
                        if (NativeWindowClass.GetEnableSecurity() == false)
                        {
                            NativeWindowClass.SendMessage(coverForm.Handle, 1296, 0, 0);
                            Application.DoEvents();
                            Thread.Sleep(300);
                            coverForm.GotoVirtualOffMode(false);
                            Api.SysPowerOff();
                        }
                    }
                    else if (m_bFakeOffModeEnable && wParam == 4)
                    {
                        //--------------------------
                        // 電源ボタンによるＦＡＫＥ状態
                        coverForm.GotoVirtualOffMode(true);
                    }
                    break;
                }
                break;
            }
            // Handled or not, the message reaches the previous procedure, so default processing
            // still takes place.
            return NativeWindowClass.CallWindowProc(oldWndProc, hwnd, msg, wParam, lParam);
        }



        //******************************************
        // 電源ボタンをロックするかどうか.
        //-
        private void EnablePowerButton(bool bflag)
        {
            // true: keeps calling SysEnablePowerOff every 50 ms while the flag reads 1, then calls
            // it once more. false: disables power-off only when the flag reads 0, so any other
            // value is left as is.
            if (bflag)
            {
				//---------------------------------------------
				// ＯＦＦフラグ回復用.
				//-
                while(Api.SysGetPowerOff() == 1) 
                {
                    Api.SysEnablePowerOff();						// 許可する.
                    Thread.Sleep(50);
                }
                Api.SysEnablePowerOff();							// 許可する.
            }
            else
            {
                if (Api.SysGetPowerOff() == 0)			// デフォルト状態だったら殺す
                {
                    Api.SysDisablePowerOff();						// 禁止にする.
                }
            }
        }

        //******************************************
        // フォームのタイマー.
        //-
        private void timerStatus_Tick(object sender, EventArgs e)
        {
            //---------------------------------------
            // 画像作成.
            CreateSkin(false);
        }

        //******************************************
        // 左下動作タッチ.
        //-
        private void MainForm_MouseUp(object sender, MouseEventArgs e)
        {
			// Corner zone bounds: x below nW and y above nH. Windows Mobile uses 50 and 550 (395
			// in landscape); other builds use 25 and 275 (195 in landscape). On a non-Windows
			// Mobile portrait screen, a tap at (10,280) counts and one at (10,270) resets.
			int nW = 0;
			int nH = 0;
			if (NativeWindowClass.IsWindowsMobile())
			{
				nW = 50;
				nH = 550;

				if (NativeWindowClass.IsHorizon())
				{
					nH = 395;
				}
			}
			else
			{
				nW = 25;
				nH = 275;

				if (NativeWindowClass.IsHorizon())
				{
					nH = 195;
				}
			}

            if (e.X < nW && e.Y > nH)
            {
                nForceEndCounter++;
            }
            else
            {
                nForceEndCounter = 0;

                // Only a tap outside the corner opens the menu with TouchToMenu on; corner taps
                // never do.
                if (m_bTouchToMenu)
                    ShowMenu(0);
            }

            // Reached on the tenth corner tap in a row; because the form then closes, the counter
            // does not need resetting.
            if (nForceEndCounter >= 10)
            {
                // ActiveMenuとタスクマネージャーを終了させる.
				string WndName = String.Format(@"#NETCF_AGL_PARK_" + System.IO.Path.Combine(strCurrentDir, "ActiveMenu.exe"));
                // Uses FindWindowBaseWnd and WM_CLOSE rather than the message-window lookup in
                // ShowMenu; a process whose window is not found is skipped.
                IntPtr hMessageWnd = NativeWindowClass.FindWindowBaseWnd(WndName);
                if (hMessageWnd != IntPtr.Zero)
                {
                    NativeWindowClass.PostMessage(hMessageWnd, NativeWindowClass.WM_CLOSE, 0, 0);
                }

				string WndName2 = String.Format(@"#NETCF_AGL_PARK_" + System.IO.Path.Combine(strCurrentDir, "ActiveTaskManager.exe"));
                IntPtr hMessageWnd2 = NativeWindowClass.FindWindowBaseWnd(WndName2);
                if (hMessageWnd2 != IntPtr.Zero)
                {
                    NativeWindowClass.PostMessage(hMessageWnd2, NativeWindowClass.WM_CLOSE, 0, 0);
                }

                this.Close();
            }
        }


        //******************************************
        // メインフォーム終了.
        //-
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before the form closes; the close is never cancelled here.
            Api.SysSetVirtualOffMode(0);

        }


        //******************************************
        // メニュー起動.
        //-
        private void ShowMenu(int nMenu)
        {
            // nMenu 0, 1, 2 and -1 post 1281, 1280, 1282 and 1283; any other value sends nothing.
            // If the menu's message window is not found, ActiveMenu.exe is started and nMenu is
            // not passed on. Exceptions are ignored.
            try
            {
                // ActiveMenuにメニュー起動を知らせる.
				string WndName = String.Format(@"#NETCF_AGL_PARK_" + System.IO.Path.Combine(strCurrentDir, "ActiveMenu.exe"));
                IntPtr hMessageWnd = NativeWindowClass.FindWindowMessageWnd(WndName);
                if (hMessageWnd != IntPtr.Zero)
                {
                    switch (nMenu)
                    {
                    case 0:
                        NativeWindowClass.PostMessage(hMessageWnd, 1281, 0, 0);
                        break;

                    case 1:
                        NativeWindowClass.PostMessage(hMessageWnd, 1280, 0, 0);
                        break;

                    case 2:
                        NativeWindowClass.PostMessage(hMessageWnd, 1282, 0, 0);
                        break;

                    case -1:
                        NativeWindowClass.PostMessage(hMessageWnd, 1283, 0, 0);
                        break;

                    default:
                        break;
                    }
                }
                else
                {
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(strCurrentDir, "ActiveMenu.exe"), null);
                }
            }
            catch
            {
            }
        }


        //******************************************
        // ホットキータイマー.
        //-
        private void timerHotkey_Tick(object sender, EventArgs e)
        {
            // Stopped first, so each digit window ends in exactly one tick.
            timerHotkey.Enabled = false;

            NativeWindowClass.SetKeyInputFlag(false);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_1ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_2ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_3ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_4ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_5ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_6ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_7ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_8ID);
            NativeWindowClass.UnregisterHotKey(Handle, HOTKEY_9ID);

            //-----------------------------------
            // 画面標準メニュー起動.
            if (strBldMenuCommand.Length == 0)
            {
                // No digits typed, so the normal screen menu opens.
                ShowMenu(0);
            }
            else
            {
                //-----------------------------------
                // ホットキーメニュー起動.
                NativeWindowClass.SetMenuCommand(strBldMenuCommand.ToString());
                // The digits are stored with SetMenuCommand before menu 2 is requested, and
                // cleared afterwards so the next window starts empty.
                ShowMenu(2);
                strBldMenuCommand.Length = 0;

            }
        }

        //******************************************
        // 終了直前.
        //-
        private void MainForm_Closed(object sender, EventArgs e)
        {
            // Shows again the desktop or task bar that start-up hid.
            ShowDesktop(true);
        }

        //******************************************
        // ソフト起動直後に何故かフォーカスが消される対策.
        //-
        private void MainForm_Activated(object sender, EventArgs e)
        {
            // Hides the SIP icon whenever the form is activated or gains focus.
            NativeWindowClass.HideSipIcon();
        }

        //******************************************
        // ソフト起動直後に何故かフォーカスが消される対策.
        //-
        private void MainForm_GotFocus(object sender, EventArgs e)
        {
            NativeWindowClass.HideSipIcon();
        }


        //******************************************
        // 利用しないウィンドウ情報を抜き出す.
        //-
        static int Callback(IntPtr hwnd, uint lParam)
        {
            // Keeps top-level windows that have no parent, are visible, lack the tool-window
            // style, have a non-empty title and are not of the OLE hidden class. With a duplicated
            // title, only the first window enumerated is kept.
            hasOwner = NativeWindowClass.GetParent(hwnd) != IntPtr.Zero;
            visible = NativeWindowClass.IsWindowVisible(hwnd);
            isToolWindow = (NativeWindowClass.GetWindowLong(hwnd, GWL_EXSTYLE) & WS_EX_TOOLWINDOW) != 0;

			lpClassString.Remove(0, lpClassString.Length);
			NativeWindowClass.GetClassName(hwnd, lpClassString, 1024);
			if (lpClassString.ToString() != "OleMainThreadWndClass")		// OLE用ウィンドウは表示しないので利用しない.
			{
				lpTitleString.Remove(0, lpTitleString.Length);
				NativeWindowClass.GetWindowText(hwnd, lpTitleString, 1024);
                string strTitle = lpTitleString.ToString();
                
				if (hasOwner == false && visible && isToolWindow == false && string.IsNullOrEmpty(strTitle) == false)
				{
					if (visibleWindows.ContainsKey(strTitle) == false)
					{
						visibleWindows.Add(strTitle, hwnd);
					}
				}
			}

            // Returning 1 keeps EnumWindows going until all windows are visited.
            return 1;
        }


        //******************************************
        // このアプリケーション以外のアプリケーション
        // が起動中かどうかの確認をする.
        //-
        private bool IsExistAnotherWindow(bool bAnotherWindowShow)
        {
            // ウィンドウ情報の初期化.
            visibleWindows.Clear();
            // Shared state is reset before enumeration, and fresh buffers replace the old ones.
            hTargetWndArray.Clear();
            lpTitleString = new StringBuilder(1024);
            lpClassString = new StringBuilder(1024);

            // EnumWindows calls Callback for each window before returning, so visibleWindows is
            // complete on the next line.
            EnumWindows(Callback, 0);

            // 対象ウィンドウが残っていればtrue
            foreach(string key in visibleWindows.Keys)
            {
                IntPtr hWnd = visibleWindows[key];

                //--------------------------------------------
                // ウィンドウ情報.
                visible = NativeWindowClass.IsWindowVisible(hWnd);
				lpTitleString.Remove(0, lpTitleString.Length);
				lpClassString.Remove(0, lpClassString.Length);
				NativeWindowClass.GetWindowText(hWnd, lpTitleString, 1024);
				NativeWindowClass.GetClassName(hWnd, lpClassString, 1024);

				//--------------------------------------------
				// 除外プロセス指定リストにひっかかったら除外対象.
				if (withoutTask.IsWithoutWindow(lpTitleString.ToString(), lpClassString.ToString()) == false)
				{
					//--------------------------------------------
					// 画面に存在するウィンドウか.
					if (visible)
					{
						// The first visible window that is not excluded ends the search; with
						// bAnotherWindowShow it is first raised to the top and shown. Windows
						// after it are not checked.
						if (bAnotherWindowShow)
						{
							NativeWindowClass.SetWindowPos(hWnd, (System.IntPtr)NativeWindowClass.HWND_TOP, 0, 0, 0, 0, NativeWindowClass.SWP_NOSIZE | NativeWindowClass.SWP_NOMOVE | NativeWindowClass.SWP_SHOWWINDOW);
						}
						return true;
					}
				}
            }
            // Reached when every collected window is excluded or no longer visible, or when none
            // was collected.
            return false;
        }

        //******************************************
        // 背景色画像処理.
        //-
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
			// With an image for the current orientation the background erase is skipped, because
			// OnPaint draws the buffer over the area; otherwise the black BackColor is painted.
			if ((NativeWindowClass.IsHorizon() == true && m_bmphBackImage != null) ||
                (NativeWindowClass.IsHorizon() == false && m_bmpvBackImage != null))
			{
			}
			else
			{
				base.OnPaintBackground(pevent);
			}
        }

        //******************************************
        // 背景画像描画処理.
        //-
        protected override void OnPaint(PaintEventArgs e)
        {
			if ((NativeWindowClass.IsHorizon() == true && m_bmphBackImage != null) ||
                (NativeWindowClass.IsHorizon() == false && m_bmpvBackImage != null))
			{
                // The buffer, and the text drawn into it, appears only when an image exists for
                // the current orientation; otherwise base.OnPaint runs and the buffer is not
                // shown.
                e.Graphics.DrawImage(DoubleBuffImage, 0, 0);
            }
            else
            {
                base.OnPaint(e);
            }
        }

        //******************************************
        // システム選択 / 解除によるリサイズ時のスキン作成
        //-
        protected override void OnResize(EventArgs e)
        {
            //------------------------------------------
            // スキン作り直し.
            if (wndSize.X != base.Width || wndSize.Y != base.Height)
            {
                // 作り直す.
                try
                {
                    // The buffer is rebuilt at the form's size and redrawn at once. A failure is
                    // ignored, yet the size is still recorded below, so no retry happens until the
                    // size changes again.
                    DoubleBuffImage.Dispose();
                    DoubleBuffImage = null;
                    DoubleBuffImage = new Bitmap(base.Width, base.Height);
                    CreateSkin(true);
                }
                catch
                {
                }
                wndSize.X = base.Width;
                wndSize.Y = base.Height;
            }
            base.OnResize(e);
        }

        //******************************************
		// 表示されているウィンドウのスキン作成
        //-
        public void CreateSkin(bool bFoce)
        {
            // Called every 250 ms from timerStatus, on resize and on each blink. The user name is
            // read from the registry on every call, but drawing happens only when forced or when
            // the time or date text changed.
            if (DoubleBuffImage != null)
            {
                //--------------------------------------------
                // User name read.
                try
                {
                    // A missing key or value makes GetValue or the read fail; the catch then
                    // leaves the name empty.
                    RegistryKey omenukey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DORDARIO\ActiveSecurity");
                    string strUsername = (string)omenukey.GetValue("username");
                    omenukey.Close();

                    if (strUsername != null && strUsername.Length != 0)
                        m_strUserName = "[ " + strUsername + " ]";
                    else
                        m_strUserName = "";
                }
                catch
                {
                    m_strUserName = "";
                }

                //--------------------------------------------
                // Date, Timeで画像描画をする必要がないか絶えず見続けておく.
                DateTime oDateTime = NativeWindowClass.GetNowDate();
                string strDate = oDateTime.ToLongDateString();
                string strTime = oDateTime.ToLongTimeString();

                // Both texts are stored as they are compared, so an unforced call right after a
                // draw finds nothing new.
                bool bDraw = false;
                if (bFoce)
                {
                    bDraw = true;
                }
                if (m_strTime != strTime)
                {
                    m_strTime = strTime;
                    bDraw = true;
                }
                if (m_strDate != strDate)
                {
                    bDraw = true;
                    m_strDate = strDate;
                }

                //--------------------------------------------
                // スキン描画する必要がある場合はリソースを使用して書き込む.
                if (bDraw)
                {
					// Each item gets its own StringFormat and brush and is drawn unwrapped,
					// centred horizontally across the client width, at its configured Y.
					Graphics g = Graphics.FromImage(DoubleBuffImage);
					// Orientation is checked at draw time, so after a rotation the other resource
					// set is used on the next forced draw or text change.
					if (NativeWindowClass.IsHorizon() == false)									// 縦画面には縦画面用リソースを使用する.
					{
						//-------------------------------------------
						// 背景画像描画.
						if (m_bmpvBackImage != null)
							g.DrawImage(m_bmpvBackImage, 0, 0);

						//------------------------
						// + Time描画
						if (m_bvDisplayTime)
						{
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							// Only Y is replaced; X and width stay those of ClientRectangle, so
							// Center alignment centres across the full width.
							rect.Y = m_nvDisplayTimeY;		// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_vTimeFontColor))
								g.DrawString(m_strTime, m_vTimeFont, brush, rect, format);
							format.Dispose();
						}

						//------------------------
						// + Date描画
						if (m_bvDisplayDate)
						{
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							rect.Y = m_nvDisplayDateY;		// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_vDateFontColor))
								g.DrawString(m_strDate, m_vDateFont, brush, rect, format);
							format.Dispose();
						}

						//------------------------
						// + ユーザー名の描画
						if (m_bvDisplayUserName)
						{
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							rect.Y = m_nvDisplayUserNameY;		// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_vUserNameFontColor))
								g.DrawString(m_strUserName, m_vUserNameFont, brush, rect, format);
							format.Dispose();
						}

						//------------------------
						// + 動作メッセージ描画
						if (m_strActionDisplay.Length != 0)
						{
							// Drawn while m_strActionDisplay is non-empty, which timerBlink
							// switches on and off.
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							rect.Y = m_nvActionStringY;	// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_vActionStringColor))
								g.DrawString(m_strActionDisplay, m_vActionStringFont, brush, rect, format);
							format.Dispose();
						}

					}
					else
					{
						//-------------------------------------------
						// 背景画像描画.
						if (m_bmphBackImage != null)
							g.DrawImage(m_bmphBackImage, 0, 0);

						//------------------------
						// + Time描画
						if (m_bhDisplayTime)
						{
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							rect.Y = m_nhDisplayTimeY;		// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_hTimeFontColor))
								g.DrawString(m_strTime, m_hTimeFont, brush, rect, format);
							format.Dispose();
						}

						//------------------------
						// + Date描画
						if (m_bhDisplayDate)
						{
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							rect.Y = m_nhDisplayDateY;		// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_hDateFontColor))
								g.DrawString(m_strDate, m_hDateFont, brush, rect, format);
							format.Dispose();
						}

						//------------------------
						// + ユーザー名の描画
						if (m_bhDisplayUserName)
						{
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							rect.Y = m_nhDisplayUserNameY;		// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_hUserNameFontColor))
								g.DrawString(m_strUserName, m_hUserNameFont, brush, rect, format);
							format.Dispose();
						}

						//------------------------
						// + 動作メッセージ描画
						if (m_strActionDisplay.Length != 0)
						{
							Rectangle rect = base.ClientRectangle;
							StringFormat format = new StringFormat();
							format.FormatFlags = StringFormatFlags.NoWrap;
							format.Alignment = StringAlignment.Center;			// Horizon
							format.LineAlignment = StringAlignment.Near;		// Vartical
							rect.Y = m_nhActionStringY;	// Vertical location forcing
							using (SolidBrush brush = new SolidBrush(m_hActionStringColor))
								g.DrawString(m_strActionDisplay, m_hActionStringFont, brush, rect, format);
							format.Dispose();
						}
					}
					// Refresh invalidates the form and repaints it at once, so OnPaint copies the
					// new buffer before this call returns.
					g.Dispose();
                    this.Refresh();
                }
            }
        }

		/// <summary>
		/// Alternates the message between shown and hidden each interval; at 700 ms it is visible
		/// for 700 ms and then hidden for 700 ms.
		/// </summary>
		private void timerBlink_Tick(object sender, EventArgs e)
		{
			if (m_strActionDisplay.Length == 0)
				m_strActionDisplay = m_strActionString;
			else
				m_strActionDisplay = "";
			// The forced redraw is needed because the time text alone may not have changed since
			// the last draw.
			CreateSkin(true);
			this.Refresh();
		}
	}
}
