//*****************************************************************
// Stand-in for the suite's task manager (ActiveTaskManager.exe): it
// says that it started, then runs until WM_CLOSE, and says that it is
// shown when the back wall asks for it. A start while it runs ends at
// once.
//*****************************************************************
using System;
using ActiveMenu;

namespace ActiveTaskManager
{
    static class Program
    {
        private const uint WM_CLOSE = 0x0010;

        static void Main()
        {
            ParkWindowClass park = ParkWindowClass.Open();
            if (park == null)
            {
                return;
            }
            Console.WriteLine("ActiveTaskManager: started");

            uint Msg;
            while ((Msg = park.Receive()) != WM_CLOSE)
            {
                if (Msg == 1024)
                {
                    Console.WriteLine("ActiveTaskManager: shown");
                }
            }
            Console.WriteLine("ActiveTaskManager: closed");
            park.Close();
        }
    }
}
