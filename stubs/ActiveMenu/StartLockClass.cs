//*****************************************************************
// Part of the ActiveMenu stand-in: locks the Windows Mobile start bar.
//*****************************************************************
using System;

namespace ActiveMenu
{
    public class StartLockClass
    {
        //******************************************
        // Disables the shell's task bar window, when there is one.
        //-
        public static void LockStartBar()
        {
            IntPtr hTaskBar = NativeWindowClass.FindWindowCE("HHTaskBar", null);
            if (hTaskBar != IntPtr.Zero)
            {
                NativeWindowClass.EnableWindow(hTaskBar, false);
            }
        }
    }
}
