//*****************************************************************
// Part of the ActiveMenu stand-in: the calls that the suite makes to
// the operating system and the key driver. On this platform the
// windows are Windows Forms windows of this process, and the other
// programs' park windows (ParkWindowClass); the shared state stays in
// the registry under HKLM\Comm\Security\LASSD\LAP.
//*****************************************************************
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Calib.SystemLibNet;

namespace ActiveMenu
{
    public class NativeWindowClass
    {
        public const int GWL_WNDPROC = -4;
        public const int WM_CLOSE = 0x0010;
        public const int WM_HOTKEY = 0x0312;
        public const int HWND_TOP = 0;
        public const int HWND_BOTTOM = 1;
        public const int HWND_TOPMOST = -1;
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_SHOWWINDOW = 0x0040;
        public const int SW_HIDE = 0;
        public const int SW_SHOW = 5;

        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WM_KEYDOWN = 0x0100;
        private const string LAP_KEY = @"Comm\Security\LASSD\LAP";
        private const string SECURITY_KEY = @"SOFTWARE\DORDARIO\ActiveSecurity";

        private delegate int WndProcDelegate(IntPtr hwnd, uint msg, uint wParam, int lParam);

        //*****************************************************************
        // Window procedures: one installed procedure a window, which passes
        // messages on to the window's own Windows Forms procedure.
        //*****************************************************************
        private static WndProcDelegate m_ownWndProc = new WndProcDelegate(OwnWndProc);
        private static IntPtr m_ownWndProcPtr = Marshal.GetFunctionPointerForDelegate(m_ownWndProc);
        private static Dictionary<IntPtr, IntPtr> m_wndProcs = new Dictionary<IntPtr, IntPtr>();

        // Hotkeys by virtual key: the window and the id.
        private static Dictionary<int, KeyValuePair<IntPtr, int>> m_hotKeys = new Dictionary<int, KeyValuePair<IntPtr, int>>();
        private static HotKeyFilter m_hotKeyFilter;
        private static bool m_bVOffExecute = false;

        private static int OwnWndProc(IntPtr hwnd, uint msg, uint wParam, int lParam)
        {
            Message m = Message.Create(hwnd, (int)msg, (IntPtr)wParam, (IntPtr)lParam);
            Control.FromHandle(hwnd).WindowTarget.OnMessage(ref m);
            return m.Result.ToInt32();
        }

        // Returns the procedure that is replaced: the one installed before, or the window's own.
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            IntPtr oldProc;
            if (m_wndProcs.TryGetValue(hWnd, out oldProc) == false)
            {
                oldProc = m_ownWndProcPtr;
            }
            // Only GWL_WNDPROC is stored. Any other index changes nothing and still returns a
            // procedure pointer, unlike Win32 SetWindowLong, which sets that index and returns its
            // previous value.
            if (nIndex == GWL_WNDPROC)
            {
                m_wndProcs[hWnd] = dwNewLong;
            }
            return oldProc;
        }

        public static int CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint Msg, uint wParam, int lParam)
        {
            Delegate proc = Marshal.GetDelegateForFunctionPointer(lpPrevWndFunc, typeof(WndProcDelegate));
            return (int)proc.DynamicInvoke(hWnd, Msg, wParam, lParam);
        }

        //******************************************
        // A message reaches its window through the installed procedure;
        // a key-down of a hotkey reaches the hotkey's window as WM_HOTKEY.
        //-
        public static int SendMessage(IntPtr hWnd, uint Msg, uint wParam, int lParam)
        {
            KeyValuePair<IntPtr, int> hotKey;
            if (Msg == WM_KEYDOWN && m_hotKeys.TryGetValue((int)wParam, out hotKey))
            {
                hWnd = hotKey.Key;
                Msg = WM_HOTKEY;
                wParam = (uint)hotKey.Value;
                lParam = 0;
            }
            if (Control.FromHandle(hWnd) == null)
            {
                return 0;
            }
            IntPtr proc;
            if (m_wndProcs.TryGetValue(hWnd, out proc) == false)
            {
                proc = m_ownWndProcPtr;
            }
            return CallWindowProc(proc, hWnd, Msg, wParam, lParam);
        }

        public static bool PostMessage(IntPtr hWnd, uint Msg, uint wParam, int lParam)
        {
            if (hWnd.ToInt64() < 0)
            {
                return ParkWindowClass.Post(hWnd, Msg, wParam, lParam);
            }
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            control.BeginInvoke(new MethodInvoker(delegate { SendMessage(hWnd, Msg, wParam, lParam); }));
            return true;
        }

        //*****************************************************************
        // Hotkeys.
        //*****************************************************************
        private class HotKeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_KEYDOWN || m_hotKeys.ContainsKey(m.WParam.ToInt32()) == false)
                {
                    return false;
                }
                SendMessage(m.HWnd, WM_KEYDOWN, (uint)m.WParam.ToInt32(), 0);
                return true;
            }
        }

        public static bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk)
        {
            if (m_hotKeyFilter == null)
            {
                m_hotKeyFilter = new HotKeyFilter();
                Application.AddMessageFilter(m_hotKeyFilter);
            }
            // fsModifiers is ignored, and keys are kept only by virtual key, so registering a key
            // again replaces the earlier window and id. True is always returned, unlike Win32
            // RegisterHotKey, which fails when the keystroke is already registered.
            m_hotKeys[(int)vk] = new KeyValuePair<IntPtr, int>(hWnd, id);
            return true;
        }

        public static bool UnregisterHotKey(IntPtr hWnd, int id)
        {
            foreach (KeyValuePair<int, KeyValuePair<IntPtr, int>> hotKey in new List<KeyValuePair<int, KeyValuePair<IntPtr, int>>>(m_hotKeys))
            {
                if (hotKey.Value.Key == hWnd && hotKey.Value.Value == id)
                {
                    m_hotKeys.Remove(hotKey.Key);
                    return true;
                }
            }
            return false;
        }

        public static void AllClearUserDefineKeys()
        {
            m_hotKeys.Clear();
        }

        //*****************************************************************
        // Windows.
        //*****************************************************************
        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            Form form = control as Form;
            // x, y, cx and cy, SWP_NOSIZE and SWP_NOMOVE are ignored, so the window is never moved
            // or sized, unlike Win32 SetWindowPos. Only HWND_TOPMOST, HWND_BOTTOM and HWND_TOP
            // change the order, and any other insert-after handle changes nothing.
            switch (hWndInsertAfter.ToInt32())
            {
            case HWND_TOPMOST:
                if (form != null)
                    form.TopMost = true;
                control.BringToFront();
                break;
            case HWND_BOTTOM:
                if (form != null)
                    form.TopMost = false;
                control.SendToBack();
                break;
            case HWND_TOP:
                control.BringToFront();
                break;
            }
            if ((uFlags & SWP_SHOWWINDOW) != 0)
            {
                control.Show();
            }
            return true;
        }

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            control.Visible = nCmdShow != SW_HIDE;
            return true;
        }

        public static bool EnableWindow(IntPtr hWnd, bool bEnable)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
            {
                return false;
            }
            control.Enabled = bEnable;
            return true;
        }

        // A form of this process with that window text or that class name.
        public static IntPtr FindWindowCE(string lpClassName, string lpWindowName)
        {
            foreach (Form form in Application.OpenForms)
            {
                // When both names are given, a match on either one is enough, unlike Win32
                // FindWindow, which needs both. The class name is compared with the form's .NET
                // type name.
                if ((lpWindowName != null && form.Text == lpWindowName) || (lpClassName != null && form.GetType().Name == lpClassName))
                {
                    return form.Handle;
                }
            }
            return IntPtr.Zero;
        }

        // The windows of the suite's other programs: the park window of the running program.
        public static IntPtr FindWindowMessageWnd(string strName)
        {
            return ParkWindowClass.Find(strName);
        }

        public static IntPtr FindWindowBaseWnd(string strName)
        {
            return ParkWindowClass.Find(strName);
        }

        public static IntPtr GetParent(IntPtr hWnd)
        {
            Control control = Control.FromHandle(hWnd);
            Control parent = control is Form ? ((Form)control).Owner : (control != null ? control.Parent : null);
            return parent != null ? parent.Handle : IntPtr.Zero;
        }

        public static bool IsWindowVisible(IntPtr hWnd)
        {
            Control control = Control.FromHandle(hWnd);
            return control != null && control.Visible;
        }

        public static int GetWindowLong(IntPtr hWnd, int nIndex)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            // Only the tool-window extended style is reported, and every other index or style
            // gives 0. Win32 GetWindowLong, by contrast, returns the window's real value.
            if (nIndex == GWL_EXSTYLE && form != null && (form.FormBorderStyle == FormBorderStyle.FixedToolWindow || form.FormBorderStyle == FormBorderStyle.SizableToolWindow))
            {
                return WS_EX_TOOLWINDOW;
            }
            return 0;
        }

        public static int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount)
        {
            Control control = Control.FromHandle(hWnd);
            return CopyText(control != null ? control.GetType().Name : "", lpClassName, nMaxCount);
        }

        public static int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount)
        {
            Control control = Control.FromHandle(hWnd);
            return CopyText(control != null ? control.Text : "", lpString, nMaxCount);
        }

        private static int CopyText(string strText, StringBuilder lpString, int nMaxCount)
        {
            if (strText.Length > nMaxCount - 1)
            {
                strText = strText.Substring(0, Math.Max(nMaxCount - 1, 0));
            }
            lpString.Append(strText);
            return strText.Length;
        }

        //*****************************************************************
        // State that the suite's programs share.
        //*****************************************************************
        private static object GetValue(string strKey, string strName, object defaultValue)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey);
            if (key == null)
            {
                return defaultValue;
            }
            object value = key.GetValue(strName, defaultValue);
            key.Close();
            return value;
        }

        private static void SetLapValue(string strName, object value)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(LAP_KEY);
            key.SetValue(strName, value);
            key.Close();
        }

        public static void EnableMenuKey(bool bEnable)
        {
            SetLapValue("MenuKeyEnable", bEnable ? 1 : 0);
        }

        public static bool IsMenuKeyEnable()
        {
            return (int)GetValue(LAP_KEY, "MenuKeyEnable", 0) == 1;
        }

        public static void SetKeyInputFlag(bool bFlag)
        {
            SetLapValue("KeyInputFlag", bFlag ? 1 : 0);
        }

        public static void SetMenuCommand(string strCommand)
        {
            SetLapValue("MenuCommand", strCommand);
        }

        internal static string GetMenuCommand()
        {
            return (string)GetValue(LAP_KEY, "MenuCommand", "");
        }

        // Whether the password lock is on: a value of the security program, off when missing.
        public static bool GetEnableSecurity()
        {
            return (int)GetValue(SECURITY_KEY, "EnableSecurity", 0) == 1;
        }

        //*****************************************************************
        // The device.
        //*****************************************************************
        public static bool GetVOffExecute()
        {
            return m_bVOffExecute;
        }

        public static void SetVOffExecute(bool bExecute)
        {
            m_bVOffExecute = bExecute;
        }

        public static int GetResumeStatus()
        {
            return Api.ResumeStatus;
        }

        public static bool IsVGA()
        {
            return Math.Min(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height) >= 480;
        }

        public static bool IsHorizon()
        {
            return Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height;
        }

        public static bool IsWindowsMobile()
        {
            return false;
        }

        public static DateTime GetNowDate()
        {
            return DateTime.Now;
        }

        // There is no soft input panel on this platform: nothing to hide.
        public static void HideSipIcon()
        {
        }
    }
}
