/*
 * Starts the application by running a MainForm on an STA thread until that form closes.
 */
using System;
using System.Windows.Forms;

namespace ActiveBackWall
{
    static class Program
    {
        //******************************************
        // アプリケーションのメイン エントリ ポイント.
        //-
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
