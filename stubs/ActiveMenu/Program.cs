//*****************************************************************
// Stand-in for the suite's menu program (ActiveMenu.exe): it says
// that it started, with the menu command handed on to it, and ends.
//*****************************************************************
using System;

namespace ActiveMenu
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("ActiveMenu: started, menu command \"" + NativeWindowClass.GetMenuCommand() + "\"");
        }
    }
}
