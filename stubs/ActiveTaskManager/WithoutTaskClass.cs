//*****************************************************************
// Part of the ActiveTaskManager stand-in: the windows that the task
// manager leaves out of its list.
//*****************************************************************
using System;

namespace ActiveTaskManager
{
    public class WithoutTaskClass
    {
        // The shell's windows.
        public bool IsWithoutWindow(string strTitle, string strClassName)
        {
            return strClassName == "DesktopExplorerWindow" || strClassName == "HHTaskBar";
        }
    }
}
