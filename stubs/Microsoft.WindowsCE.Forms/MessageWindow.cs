//*****************************************************************
// Stand-in for the Compact Framework's MessageWindow and Message
// (Microsoft.WindowsCE.Forms). A MessageWindow stands on a hidden
// Windows Forms window: a message sent or posted to its Hwnd reaches
// its WndProc.
//*****************************************************************
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;

        public static Message Create(IntPtr hWnd, int nMsg, IntPtr wParam, IntPtr lParam)
        {
            Message m = new Message();
            m.HWnd = hWnd;
            m.Msg = nMsg;
            m.WParam = wParam;
            m.LParam = lParam;
            return m;
        }
    }

    public class MessageWindow
    {
        private HiddenWindow m_window;

        public MessageWindow()
        {
            m_window = new HiddenWindow(this);
        }

        public IntPtr Hwnd
        {
            get { return m_window.Handle; }
        }

        // The window's default processing.
        protected virtual void WndProc(ref Message m)
        {
            m_window.DefaultWndProc(ref m);
        }

        //******************************************
        // The hidden window: every message goes on to the MessageWindow.
        //-
        private class HiddenWindow : Control
        {
            private MessageWindow m_owner;

            public HiddenWindow(MessageWindow owner)
            {
                m_owner = owner;
            }

            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                Message msg = Message.Create(m.HWnd, m.Msg, m.WParam, m.LParam);
                m_owner.WndProc(ref msg);
                m.Result = msg.Result;
            }

            public void DefaultWndProc(ref Message msg)
            {
                System.Windows.Forms.Message m = System.Windows.Forms.Message.Create(msg.HWnd, msg.Msg, msg.WParam, msg.LParam);
                base.WndProc(ref m);
                msg.Result = m.Result;
            }
        }
    }
}
