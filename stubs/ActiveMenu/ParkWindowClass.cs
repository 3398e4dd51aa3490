//*****************************************************************
// Part of the stand-ins for the suite's programs (ActiveMenu.exe and
// ActiveTaskManager.exe): the park window through which another
// program reaches a running one. Here it is a loopback UDP socket on
// a port that the system picks, kept by the park window's name with
// the process id and the port under HKLM\SOFTWARE\StandIns\ParkWindows,
// in a key for each program file, so that two programs that end
// together don't write over each other's values.
// Its handle is the port made negative: no window has such a handle.
//*****************************************************************
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;

namespace ActiveMenu
{
    internal class ParkWindowClass
    {
        private const string PARK_KEY = @"SOFTWARE\StandIns\ParkWindows";

        private UdpClient m_socket;
        private string m_strName;

        //******************************************
        // The park window of a running program by its name, or
        // IntPtr.Zero when none runs.
        //-
        public static IntPtr Find(string strName)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyOf(strName));
            if (key == null)
                return IntPtr.Zero;
            string strValue = key.GetValue(strName) as string;			// "pid port"
            key.Close();
            if (strValue == null)
                return IntPtr.Zero;

            string[] values = strValue.Split(' ');
            try
            {
                if (Process.GetProcessById(int.Parse(values[0])).HasExited)
                    return IntPtr.Zero;
            }
            catch (ArgumentException)
            {
                // The program has ended.
                return IntPtr.Zero;
            }
            return new IntPtr(-int.Parse(values[1]));
        }

        // The key that holds a program file's park windows.
        private static string KeyOf(string strName)
        {
            return PARK_KEY + "\\" + Path.GetFileName(strName);
        }

        //******************************************
        // Sends the message to the park window's program.
        //-
        public static bool Post(IntPtr hWnd, uint Msg, uint wParam, int lParam)
        {
            byte[] data = new byte[12];
            BitConverter.GetBytes(Msg).CopyTo(data, 0);
            BitConverter.GetBytes(wParam).CopyTo(data, 4);
            BitConverter.GetBytes(lParam).CopyTo(data, 8);
            using (UdpClient client = new UdpClient())
            {
                client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, -hWnd.ToInt32()));
            }
            return true;
        }

        //******************************************
        // Opens this program's park window; null when the program runs
        // already.
        //-
        public static ParkWindowClass Open()
        {
            ParkWindowClass park = new ParkWindowClass();
            park.m_strName = "#NETCF_AGL_PARK_" + Assembly.GetEntryAssembly().Location;
            if (Find(park.m_strName) != IntPtr.Zero)
                return null;

            park.m_socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyOf(park.m_strName));
            key.SetValue(park.m_strName, Process.GetCurrentProcess().Id + " " + ((IPEndPoint)park.m_socket.Client.LocalEndPoint).Port);
            key.Close();
            return park;
        }

        //******************************************
        // Waits for the next message and returns its number: the
        // stand-ins handle no wParam or lParam.
        //-
        public uint Receive()
        {
            IPEndPoint from = null;
            return BitConverter.ToUInt32(m_socket.Receive(ref from), 0);
        }

        //******************************************
        // Closes the park window: the program isn't found any more.
        //-
        public void Close()
        {
            m_socket.Close();
            RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyOf(m_strName));
            key.DeleteValue(m_strName, false);
            key.Close();
        }
    }
}
