//*****************************************************************
// Stand-in for the suite's menu program (ActiveMenu.exe): it says
// that it started, with the menu command handed on to it, then runs
// until WM_CLOSE, and says which menu each request of the back wall
// asks for. A start while it runs ends at once.
//*****************************************************************
using System;

namespace ActiveMenu
{
    static class Program
    {
        static void Main()
        {
            ParkWindowClass park = ParkWindowClass.Open();
            if (park == null)
            {
                return;
            }
            Console.WriteLine("ActiveMenu: started, menu command \"" + NativeWindowClass.GetMenuCommand() + "\"");

            uint Msg;
            while ((Msg = park.Receive()) != NativeWindowClass.WM_CLOSE)
            {
                switch (Msg)
                {
                case 1281:
                    Console.WriteLine("ActiveMenu: menu 0");
                    break;

                case 1282:
                    Console.WriteLine("ActiveMenu: menu 2, menu command \"" + NativeWindowClass.GetMenuCommand() + "\"");
                    break;
                }
            }
            Console.WriteLine("ActiveMenu: closed");
            park.Close();
        }
    }
}
