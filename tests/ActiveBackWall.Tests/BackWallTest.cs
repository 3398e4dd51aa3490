/*
 * Gives every test class one harness that starts the back wall as Program does. All test bodies go
 * through OnUi to a single background STA thread, so each form is made, pumped and disposed on the
 * same thread. The constructor sends Console output to a StringWriter, so the "device: ..." lines
 * that Api writes can be counted, and it clears two registry keys. Create writes Option.ini,
 * builds MainForm and records the cover form's stages. Start shows the form and pumps until
 * start-up ends. Dispose tears all of this down and then puts back the shipped Option.ini, the
 * registry, Api's static state and the console.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ActiveBackWall;
using ActiveMenu;
using Calib.SystemLibNet;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActiveBackWall.Tests
{
    //*****************************************************************
    // Shared set-up: the back wall started as Program starts it, with an
    // Option.ini written where MainForm reads it, on one UI thread.
    //*****************************************************************
    public abstract class BackWallTest : IDisposable
    {
        /// <summary>
        /// Both keys sit under HKEY_LOCAL_MACHINE. ClearRegistry deletes both whole trees, before
        /// and after each test.
        /// </summary>
        protected const string LAP_KEY = @"Comm\Security\LASSD\LAP";
        protected const string SECURITY_KEY = @"SOFTWARE\DORDARIO\ActiveSecurity";
        /// <summary>
        /// This holds only the version and the key interval. Each test appends its own settings.
        /// The ini tests swap 1.00 for 2.00 to show that a file with another version gives none of
        /// its settings.
        /// </summary>
        protected const string BASE_INI = "[Version]\nVER=1.00\n[OPTION]\nKEYINTERVAL=600\n";

        private static readonly string s_strIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ENV", "INI", "Option.ini");
        /// <summary>
        /// Read once when the type is first used, so that Dispose can put the shipped file back
        /// after a test has overwritten it. If the file is missing, the type fails to initialize
        /// and every test fails.
        /// </summary>
        private static readonly string s_strShippedIni = File.ReadAllText(s_strIni);
        /// <summary>
        /// One queue and one thread serve the whole run. The assembly attribute above turns off
        /// parallel tests, so only one body is queued at a time.
        /// </summary>
        private static readonly BlockingCollection<Action> s_uiQueue = StartUiThread();

        protected MainForm m_form;
        protected CoverForm m_cover;
        /// <summary>
        /// Filled by the cover form's event as "Action/Option" strings, in the order raised, for
        /// example "NETWORK/DONTNEED".
        /// </summary>
        protected List<string> m_stages = new List<string>();
        private StringWriter m_output = new StringWriter();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the console writer
        /// from before SetOut.
        /// </summary>
        private TextWriter m_console = Console.Out;

        protected BackWallTest()
        {
            // From here on, every Api call's line lands in m_output, where Output and Count read
            // it.
            Console.SetOut(m_output);
            // Cleared up front as well, so values left by an earlier test that failed before its
            // Dispose cannot leak in.
            ClearRegistry();
        }

        public void Dispose()
        {
            // The forms were made on the UI thread, so they are disposed there too.
            OnUi(delegate
            {
                if (m_form != null)
                {
                    m_form.Dispose();
                    m_cover.Dispose();
                }
                // CloseStandIns posts WM_CLOSE again on each pass and only returns true once no
                // live child process of this process remains. Ten seconds are allowed.
                Assert.True(PumpUntil(CloseStandIns, 10000), "a stand-in program did not end");
            });
            File.WriteAllText(s_strIni, s_strShippedIni);
            ClearRegistry();
            // Api's fields and the virtual-off flag are static and outlive the form, so each is
            // reset by hand for the next test.
            Api.SysEnableAPO();
            Api.SysEnablePowerOff();
            Api.ResumeStatus = 0;
            NativeWindowClass.SetVOffExecute(false);
            // Restored last, so that the device lines written during the teardown above still go
            // to m_output.
            Console.SetOut(m_console);
        }

        private static void ClearRegistry()
        {
            foreach (string strKey in new string[] { LAP_KEY, SECURITY_KEY })
            {
                // With false, a key that is absent raises no exception.
                Registry.LocalMachine.DeleteSubKeyTree(strKey, false);
            }
        }

        //******************************************
        // Every test body runs on the one UI thread.
        //-
        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            // The loop runs the actions in the order added. The queue is never completed, so the
            // thread lives for the whole process; IsBackground lets the process end anyway.
            Thread thread = new Thread(delegate () { foreach (Action action in queue.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        /// <summary>
        /// Blocks the calling test thread until the body has run on the UI thread. An exception,
        /// including a failed Assert, is captured there and rethrown here with its original stack,
        /// so xUnit reports it against the test.
        /// </summary>
        protected static void OnUi(Action body)
        {
            ExceptionDispatchInfo error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            s_uiQueue.Add(delegate
            {
                try { body(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                // Set after the catch, so the waiting caller is released even when the body
                // throws.
                done.Set();
            });
            done.Wait();
            if (error != null)
                error.Throw();
        }

        //******************************************
        // The back wall, made as Program makes it.
        //-
        protected void Create(string strIni)
        {
            // The file is written before the form is made, so it is in place whenever MainForm
            // reads it.
            File.WriteAllText(s_strIni, strIni);
            m_form = new MainForm();
            // The cover form is the form's private "coverForm" field, reached by reflection.
            m_cover = Field<CoverForm>("coverForm");
            m_cover.RaiseCoverFormEvent += delegate (object sender, CoverForm.CoverFormEventArgs e) { m_stages.Add(e.Action + "/" + e.Option); };
        }

        // Shows it and waits for the start-up to end.
        protected void Start()
        {
            m_form.Show();
            // Start-up counts as done once the registry value ActiveMenuReady is the integer 3 and
            // the cover is hidden. The cast "as int?" yields null while the value is missing, so
            // the check stays false until then. On timeout, the message lists the stages seen.
            Assert.True(PumpUntil(delegate { return Lap("ActiveMenuReady") as int? == 3 && m_cover.Visible == false; }, 10000), "start-up did not end: " + string.Join(" ", m_stages));
        }

        protected void Start(string strIni)
        {
            Create(strIni);
            Start();
        }

        protected T Field<T>(string strName)
        {
            // GetField returns null for a name it does not find, so a wrong name fails here with a
            // NullReferenceException.
            return (T)typeof(MainForm).GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_form);
        }

        //******************************************
        // Messages and waiting.
        //-
        protected static bool PumpUntil(Func<bool> until, int nTimeout)
        {
            // The condition is tested before any pumping, so a condition that already holds
            // returns true at once. With a timeout of 0 the first check still sees about 0 ms
            // elapsed, so one round of DoEvents runs before false comes back.
            Stopwatch watch = Stopwatch.StartNew();
            while (until() == false)
            {
                if (watch.ElapsedMilliseconds > nTimeout)
                    return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        protected static void Pump(int nTime)
        {
            // The condition never holds, so this always pumps for the full nTime and discards the
            // false result.
            PumpUntil(delegate { return false; }, nTime);
        }

        protected void Post(uint nMsg, uint wParam, int lParam)
        {
            // PostMessage only queues the message. The 100 ms pump lets the form handle it before
            // the caller asserts.
            NativeWindowClass.PostMessage(m_form.Handle, nMsg, wParam, lParam);
            Pump(100);
        }

        //******************************************
        // What the device wrote, and the shared state.
        //-
        protected string Output
        {
            get { return m_output.ToString(); }
        }

        protected int Count(string strLine)
        {
            // Only whole lines count, and Trim strips the "\r" of Windows line ends. So
            // Count("power off") does not match "device: power-off allowed".
            return Array.FindAll(Output.Split('\n'), delegate (string s) { return s.Trim() == "device: " + strLine; }).Length;
        }

        protected static object Lap(string strName)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(LAP_KEY);
            // Null when the key is missing, otherwise the value as the registry holds it (a DWORD
            // comes back as an int), or null if the name is absent.
            return key == null ? null : key.GetValue(strName);
        }

        protected static void SetValue(string strKey, string strName, object value)
        {
            // CreateSubKey opens the key if it exists and creates it if not.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(strKey);
            key.SetValue(strName, value);
            key.Close();
        }

        //******************************************
        // What the suite's programs that an action starts write: their
        // standard output is this process's, sent to a file meanwhile.
        //-
        [DllImport("libc")]
        protected static extern int open(string strPath, int nFlags);
        [DllImport("libc")]
        protected static extern int close(int fd);
        [DllImport("libc")]
        private static extern int dup(int fd);
        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        protected static string ChildOutput(Action action, string strUntil, int nTimeout)
        {
            // dup(1) keeps the real stdout. The temp file, already made by GetTempFileName, so it
            // is opened without a create flag, is then put on descriptor 1. Child programs started
            // during the action inherit it as their stdout. This process's own Console writes go
            // to m_output and do not reach the file.
            string strFile = Path.GetTempFileName();
            int nStdout = dup(1);
            int fd = open(strFile, 0x401);						// O_WRONLY | O_APPEND
            dup2(fd, 1);
            close(fd);
            try
            {
                action();
                // The result is not checked. After a timeout the caller's asserts on the returned
                // text report what is missing.
                PumpUntil(delegate { return File.ReadAllText(strFile).Contains(strUntil); }, nTimeout);
                return File.ReadAllText(strFile);
            }
            finally
            {
                // Runs even when the action throws, so descriptor 1 always gets the real stdout
                // back and the temp file is removed.
                dup2(nStdout, 1);
                close(nStdout);
                File.Delete(strFile);
            }
        }

        //******************************************
        // The suite's stand-in programs that a test started: each runs
        // until WM_CLOSE reaches its park window.
        //-
        protected static IntPtr FindStandIn(string strExe)
        {
            // Looks for the message window whose name is the prefix followed by the full path of
            // the exe. IntPtr.Zero means no such window was found.
            return NativeWindowClass.FindWindowMessageWnd("#NETCF_AGL_PARK_" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strExe));
        }

        protected static void WaitForStandIn(string strExe)
        {
            Assert.True(PumpUntil(delegate { return FindStandIn(strExe) != IntPtr.Zero; }, 5000), strExe + " did not start");
        }

        // Asks those that run to close; true once no child process of this one is left.
        protected static bool CloseStandIns()
        {
            // Only programs whose window is found get WM_CLOSE, and each call asks again.
            foreach (string strExe in new string[] { "ActiveMenu.exe", "ActiveTaskManager.exe" })
            {
                IntPtr hWnd = FindStandIn(strExe);
                if (hWnd != IntPtr.Zero)
                    NativeWindowClass.PostMessage(hWnd, NativeWindowClass.WM_CLOSE, 0, 0);
            }
            string strPid = Process.GetCurrentProcess().Id.ToString();
            foreach (string strDir in Directory.GetDirectories("/proc"))
            {
                if (char.IsDigit(Path.GetFileName(strDir)[0]) == false)
                    continue;
                try
                {
                    // For "1234 (ActiveMenu.exe) S 1000 ...", the text after ')' is " S 1000 ...".
                    // Splitting it on spaces gives "", "S", "1000", so [1] is the state and [2]
                    // the parent pid. A zombie child counts as ended.
                    string[] stat = File.ReadAllText(strDir + "/stat").Split(')')[1].Split(' ');	// " state ppid ..."
                    if (stat[2] == strPid && stat[1] != "Z")
                        return false;
                }
                catch (IOException)
                {
                }
            }
            return true;
        }

        //******************************************
        // The rows of the form's painting that hold a pixel of this colour.
        //-
        protected List<int> RowsOf(Color colour)
        {
            // Renders the form and returns each row y, in ascending order, that has at least one
            // pixel whose summed RGB distance to the colour is under 60. The break makes each row
            // appear once. For example, pixel (230,20,10) against red (255,0,0) gives 25+20+10=55,
            // which matches. Callers use Min(), which throws on an empty list.
            List<int> rows = new List<int>();
            using (Bitmap bmp = new Bitmap(m_form.Width, m_form.Height))
            {
                m_form.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color pixel = bmp.GetPixel(x, y);
                        if (Math.Abs(pixel.R - colour.R) + Math.Abs(pixel.G - colour.G) + Math.Abs(pixel.B - colour.B) < 60)
                        {
                            rows.Add(y);
                            break;
                        }
                    }
                }
            }
            return rows;
        }
    }
}
