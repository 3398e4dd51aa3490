/*
 * Shows one full-screen black form for each start-up stage and reports the stage back through
 * RaiseCoverFormEvent. WndProc maps message numbers 1280 to 1296 to a stage, and most stages
 * report as soon as the default message handling is done. The network stage reports later: a 250
 * ms timer raises CONNECTED or WAITTIMEOUT, or a tap raises CANCEL. The timer's Enabled flag is
 * the only sign that a wait is running, and the tick and tap handlers share it. The virtual-off
 * methods keep their on/off flag in NativeWindowClass, not in this form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;

using ActiveMenu;
using Calib.SystemLibNet;
using Microsoft.Win32;

namespace ActiveBackWall
{
    //*****************************************************************
    // カバーフォーム: the full-screen cover over the back wall during
    // the start-up. Each message posted to it starts one stage, shown as
    // one line of text; the stage ends by raising RaiseCoverFormEvent.
    //*****************************************************************
    public class CoverForm : Form
    {
        /// <summary>
        /// Messages 1289 and 1296 set no CoverAction, so they raise no report at all.
        /// </summary>
        public enum CoverAction { SYSTEM, TASKMANAGER, NETWORK, MOUPDATE, APPLAUNCH, ACTIVESECURITY, MENU }
        /// <summary>
        /// DONTNEED marks a skipped stage, and EXISTED comes only from the menu stage. CONNECTED,
        /// WAITTIMEOUT and CANCEL come only from the network wait, while END is the default that
        /// APPLAUNCH and ACTIVESECURITY report.
        /// </summary>
        public enum CoverOption { INITEND, DONTNEED, CONNECTED, WAITTIMEOUT, CANCEL, END, EXISTED }

        public class CoverFormEventArgs : EventArgs
        {
            public CoverAction Action;
            public CoverOption Option;

            public CoverFormEventArgs(CoverAction action, CoverOption option)
            {
                Action = action;
                Option = option;
            }
        }

        public event EventHandler<CoverFormEventArgs> RaiseCoverFormEvent;

        /// <summary>
        /// Read only when message 1282 arrives, so a later change does not move the deadline of a
        /// wait already running.
        /// </summary>
        public int WaitNetworkTime = 0;								// ネットワークの接続待ち時間(秒).

        private Label labelStage = new Label();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so its ticks cannot run at the same time
        /// as WndProc or the tap handler.
        /// </summary>
        private System.Windows.Forms.Timer timerNetwork = new System.Windows.Forms.Timer();
        private DateTime m_dtNetworkLimit;
        /// <summary>
        /// The folder of the running assembly; the task manager is started from it, and the menu's
        /// park window name is built from it.
        /// </summary>
        private string strCurrentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public CoverForm()
        {
            labelStage.Dock = DockStyle.Fill;
            labelStage.TextAlign = ContentAlignment.MiddleCenter;
            labelStage.ForeColor = Color.White;
            // The label fills the whole form and takes its clicks, so it needs the same handler as
            // the form for a tap to cancel.
            labelStage.MouseUp += new MouseEventHandler(CoverForm_MouseUp);
            // Example: with WaitNetworkTime 10 the network is checked about four times a second,
            // about 40 times before the timeout.
            timerNetwork.Interval = 250;
            timerNetwork.Tick += new EventHandler(timerNetwork_Tick);

            BackColor = Color.Black;
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
            ShowInTaskbar = false;
            TopMost = true;
            Controls.Add(labelStage);
            MouseUp += new MouseEventHandler(CoverForm_MouseUp);
        }

        //******************************************
        // 段階の開始.
        //-
        protected override void WndProc(ref Message m)
        {
            // Stays null for stages that report nothing, and for the network wait, whose report
            // comes from the timer or a tap.
            CoverAction? action = null;
            // Kept by stages that do not choose an option themselves.
            CoverOption option = CoverOption.END;
            switch (m.Msg)
            {
            case 1280:
                // 起動: the boot time, read at resume for the one-day reset.
                ShowStage("Starting");
                // CreateSubKey opens the key, or creates it when missing. The fixed pattern with
                // the invariant culture writes the same text whatever the locale.
                RegistryKey omenukey = Registry.LocalMachine.CreateSubKey(@"Comm\Security\LASSD\LAP");
                omenukey.SetValue("boottime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                omenukey.Close();
                action = CoverAction.SYSTEM;
                option = CoverOption.INITEND;
                break;

            case 1281:
                ShowStage("Task manager");
                try
                {
                    // A failed start is ignored, and the stage still reports INITEND.
                    Process.Start(Path.Combine(strCurrentDir, "ActiveTaskManager.exe"));
                }
                catch
                {
                }
                action = CoverAction.TASKMANAGER;
                option = CoverOption.INITEND;
                break;

            case 1282:
                // ネットワーク待ち (wParam 1 after a resume).
                ShowStage("Waiting for the network");
                if (WaitNetworkTime == 0)
                {
                    action = CoverAction.NETWORK;
                    option = CoverOption.DONTNEED;
                }
                else
                {
                    // Example: a WaitNetworkTime of 30 sets the limit 30 seconds from now, and the
                    // timer then checks until that time.
                    m_dtNetworkLimit = DateTime.Now.AddSeconds(WaitNetworkTime);
                    timerNetwork.Enabled = true;
                }
                break;

            // The update, the applications and the password belong to programs that are not
            // here: their stages end at once.
            case 1283:
                ShowStage("Checking for updates");
                action = CoverAction.MOUPDATE;
                option = CoverOption.DONTNEED;
                break;

            case 1284:
                ShowStage("Launching applications");
                action = CoverAction.APPLAUNCH;
                break;

            case 1286:
                ShowStage("Security");
                action = CoverAction.ACTIVESECURITY;
                break;

            case 1285:
                ShowStage("Menu");
                action = CoverAction.MENU;
                // The park window name that the menu program registers: the prefix followed by the
                // full path of ActiveMenu.exe. A window found under it means the menu already
                // runs, which gives EXISTED.
                string strMenuWnd = "#NETCF_AGL_PARK_" + Path.Combine(strCurrentDir, "ActiveMenu.exe");
                option = NativeWindowClass.FindWindowMessageWnd(strMenuWnd) != IntPtr.Zero ? CoverOption.EXISTED : CoverOption.INITEND;
                break;

            case 1289:
                ShowStage("One-day reset");
                // No action is set, so no report is raised for this stage.
                Api.SysReset();
                break;

            case 1296:
                ShowStage("Power off");
                break;
            }
            // Every message, stage or not, still gets the default handling, and any report is
            // raised only after it.
            base.WndProc(ref m);

            if (action != null)
            {
                Raise(action.Value, option);
            }
        }

        private void Raise(CoverAction action, CoverOption option)
        {
            // With no subscriber the report is dropped.
            if (RaiseCoverFormEvent != null)
            {
                RaiseCoverFormEvent(this, new CoverFormEventArgs(action, option));
            }
        }

        private void ShowStage(string strStage)
        {
            labelStage.Text = strStage;
            Show();
            BringToFront();
            Refresh();
        }

        //******************************************
        // ネットワーク接続確認.
        //-
        private void timerNetwork_Tick(object sender, EventArgs e)
        {
            // The connection is tested before the deadline, so a network that comes up on the last
            // tick reports CONNECTED, not WAITTIMEOUT.
            if (IsNetworkAvailable())
            {
                // The timer is stopped before the report, so one wait can never report twice.
                timerNetwork.Enabled = false;
                Raise(CoverAction.NETWORK, CoverOption.CONNECTED);
            }
            else if (DateTime.Now >= m_dtNetworkLimit)
            {
                timerNetwork.Enabled = false;
                Raise(CoverAction.NETWORK, CoverOption.WAITTIMEOUT);
            }
        }

        // A network interface that is up and is not a loopback or a tunnel. Mono's
        // NetworkInterface.GetIsNetworkAvailable always answers true, so the test is made here.
        private static bool IsNetworkAvailable()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // The first matching adapter is enough. With no adapters, or only loopback and
                // tunnel ones, the answer is false.
                if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    return true;
                }
            }
            return false;
        }

        // A tap while the network is awaited cancels the wait.
        private void CoverForm_MouseUp(object sender, MouseEventArgs e)
        {
            // Outside a wait a tap does nothing, and a wait is cancelled only once because the
            // timer stops here.
            if (timerNetwork.Enabled)
            {
                timerNetwork.Enabled = false;
                Raise(CoverAction.NETWORK, CoverOption.CANCEL);
            }
        }

        //*****************************************************************
        // 仮想電源ＯＦＦ: the cover covers the screen in black.
        //*****************************************************************
        public void GotoVirtualOffMode(bool bOn)
        {
            // Turning on shows the cover with empty text. Turning off hides the cover only if the
            // flag was set, so an off with no earlier on leaves the cover as it is.
            if (bOn)
            {
                NativeWindowClass.SetVOffExecute(true);
                ShowStage("");
            }
            else if (NativeWindowClass.GetVOffExecute())
            {
                NativeWindowClass.SetVOffExecute(false);
                Hide();
            }
        }

        public void SetHardwareVirtualOffMode(bool bOn)
        {
            Api.SysSetVirtualOffMode(bOn ? 1 : 0);
        }

        // 作業中は自動電源ＯＦＦを有効にする.
        public void GotoWorkAPO()
        {
            Api.SysEnableAPO();
        }

        public void GotoHide()
        {
            Hide();
        }
    }
}
