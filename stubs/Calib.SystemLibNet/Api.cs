//*****************************************************************
// Stand-in for the handheld's system library (Calib.SystemLibNet).
// The device is not here: this keeps its state in memory and writes
// one line to standard output for each thing the device would do.
//*****************************************************************
using System;
using System.Windows.Forms;

namespace Calib.SystemLibNet
{
    public class Api
    {
        private static int m_nPowerOff = 0;						// 1 while power-off is disabled
        private static int m_nAPO = 1;							// 1 while auto power-off is on

        // The resume status the device reports (240 is a kind of its own); a run or a test sets it.
        public static int ResumeStatus = 0;

        //******************************************
        // Fn key mask.
        //-
        public static void SysSetFnKeyOperation(int nMask)
        {
            Write("Fn key mask 0x" + nMask.ToString("X4"));
        }

        //******************************************
        // Auto power-off.
        //-
        public static void SysEnableAPO()
        {
            m_nAPO = 1;
            Write("APO on");
        }

        public static void SysDisableAPO()
        {
            m_nAPO = 0;
            Write("APO off");
        }

        public static int SysGetAPO()
        {
            return m_nAPO;
        }

        //******************************************
        // Power.
        //-
        public static void SysEnablePowerOff()
        {
            m_nPowerOff = 0;
            Write("power-off allowed");
        }

        public static void SysDisablePowerOff()
        {
            m_nPowerOff = 1;
            Write("power-off not allowed");
        }

        public static int SysGetPowerOff()
        {
            return m_nPowerOff;
        }

        public static void SysPowerOff()
        {
            Write("power off");
        }

        public static void SysSetVirtualOffMode(int nMode)
        {
            Write("virtual-off mode " + nMode);
        }

        // The reset ends the program, as the reboot would.
        public static void SysReset()
        {
            Write("reset");
            Application.Exit();
        }

        //******************************************
        // Vibrator and buzzer.
        //-
        public static void SysPlayVibrator(int nMode, int nCount, int nOnTime, int nOffTime)
        {
            Write("vibrator " + nMode + "," + nCount + "," + nOnTime + "," + nOffTime);
        }

        public static void SysPlayBuzzer(int nVolume, int nFrequency, int nTime)
        {
            Write("buzzer " + nVolume + "," + nFrequency + "," + nTime);
        }

        private static void Write(string strLine)
        {
            Console.WriteLine("device: " + strLine);
        }
    }
}
