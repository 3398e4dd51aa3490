//*****************************************************************
// Stand-in for the suite's task manager (ActiveTaskManager.exe): it
// says that it started and ends.
//*****************************************************************
using System;

namespace ActiveTaskManager
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("ActiveTaskManager: started");
        }
    }
}
