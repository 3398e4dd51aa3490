/*
 * xUnit tests run the start-up sequence through the cover on the UI thread via OnUi, then check
 * the stage names collected in m_stages, values read back with Lap, or output captured from child
 * programs. Every test builds its settings from BASE_INI, in most cases with one line added. The
 * no-network test moves its thread into an empty Linux network namespace and returns it to the
 * original in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace ActiveBackWall.Tests
{
    //*****************************************************************
    // The start-up sequence through the cover.
    //*****************************************************************
    public class StartUpTests : BackWallTest
    {
        /// <summary>
        /// With CLONE_NEWNET, unshare gives the calling thread a new network namespace of its own.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int unshare(int nFlags);
        /// <summary>
        /// setns joins the namespace that fd refers to; nType limits it to a network namespace.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int setns(int fd, int nType);
        private const int CLONE_NEWNET = 0x40000000;

        [Fact]
        public void RunsTheStagesToMenuReadyAndWritesTheBootTime()
        {
            OnUi(delegate
            {
                Create(BASE_INI);
                List<object> ready = new List<object>();
                // Each raise records Lap's value at that moment, so the list keeps the order in
                // which values appeared.
                m_cover.RaiseCoverFormEvent += delegate { ready.Add(Lap("ActiveMenuReady")); };
                Start();

                // Distinct folds repeated raises, and the comparison is ordered, so 1 must come
                // before 2.
                Assert.Equal(new object[] { 1, 2 }, ready.Distinct());			// then 3: Start waits for it
                // The exact string fixes both the order and the full set of stages; the base
                // settings alone produce no TASKMANAGER stage.
                Assert.Equal("SYSTEM/INITEND NETWORK/DONTNEED MOUPDATE/DONTNEED APPLAUNCH/END ACTIVESECURITY/END MENU/INITEND", string.Join(" ", m_stages));
                Assert.InRange(DateTime.Parse((string)Lap("boottime")), DateTime.Now.AddSeconds(-10), DateTime.Now);
            });
        }

        [Fact]
        public void TaskManagerStageStartsTheTaskManager()
        {
            OnUi(delegate
            {
                Create(BASE_INI + "TASKMANAGER=1\n");
                Assert.Contains("ActiveTaskManager: started", ChildOutput(Start, "ActiveTaskManager", 5000));
                // Only the first three stages are checked, which places TASKMANAGER between SYSTEM
                // and NETWORK.
                Assert.Equal("SYSTEM/INITEND TASKMANAGER/INITEND NETWORK/DONTNEED", string.Join(" ", m_stages.GetRange(0, 3)));
            });
        }

        [Fact]
        public void MenuStageFindsTheRunningMenuAndAsksItForMenu0()
        {
            OnUi(delegate
            {
                string strOutput = ChildOutput(delegate
                {
                    Start(BASE_INI + "LaunchMenu=1\n");
                    WaitForStandIn("ActiveMenu.exe");
                    Assert.Contains("MENU/INITEND", m_stages);

                    // The back wall started again while the menu runs.
                    m_form.Dispose();
                    m_cover.Dispose();
                    m_stages.Clear();
                    Start(BASE_INI + "LaunchMenu=1\n");
                }, "ActiveMenu: menu 0", 3000);
                Assert.Contains("MENU/EXISTED", m_stages);
                Assert.Contains("ActiveMenu: menu 0", strOutput);
            });
        }

        [Fact]
        public void NetworkWaitTimesOutWithNoNetwork()
        {
            OnUi(delegate
            {
                Create(BASE_INI + "WAITLANCONNECTTIME=1\n");
                // The device with no network: this thread alone moves to a new, empty network namespace.
                int fd = open("/proc/thread-self/ns/net", 0);
                Assert.Equal(0, unshare(CLONE_NEWNET));
                try
                {
                    DateTime start = DateTime.Now;
                    m_form.Show();
                    Assert.True(PumpUntil(delegate { return m_stages.Contains("NETWORK/WAITTIMEOUT"); }, 5000));
                    // WAITLANCONNECTTIME=1 makes the timeout come after about one second; the
                    // upper bound leaves room for pumping.
                    Assert.InRange((DateTime.Now - start).TotalSeconds, 0.9, 3);
                    Assert.True(PumpUntil(delegate { return Lap("ActiveMenuReady") as int? == 3; }, 5000));
                    Assert.DoesNotContain("MOUPDATE/DONTNEED", m_stages);
                }
                finally
                {
                    // fd stays open until setns has used it.
                    setns(fd, CLONE_NEWNET);
                    close(fd);
                }
            });
        }
    }
}
