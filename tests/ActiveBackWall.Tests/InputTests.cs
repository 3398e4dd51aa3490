/*
 * Drives MainForm's input. It posts WM_HOTKEY with the menu key code and WM_KEYDOWN digits to the
 * form, and sends mouse down/up pairs as taps. ChildOutput captures what the child programs print,
 * which shows whether the menu or the task manager was started or asked to act. The registry
 * values KeyInputFlag and MenuCommand show the state kept between keys.
 */
using System;
using ActiveMenu;
using Xunit;

namespace ActiveBackWall.Tests
{
    //*****************************************************************
    // The menu key, digit hotkeys, taps and the Fn keys.
    //*****************************************************************
    public class InputTests : BackWallTest
    {
        /// <summary>
        /// The wParam the form handles as the menu key in WM_HOTKEY.
        /// </summary>
        private const uint MENU_KEY = 45312;
        private const uint WM_KEYDOWN = 0x0100;

        [Fact]
        public void MenuKeyAloneStartsTheMenuThenAsksTheRunningMenuForMenu0()
        {
            OnUi(delegate
            {
                Start(BASE_INI);
                // The first press starts ActiveMenu.exe with an empty command. The second press,
                // once it runs, reaches the running menu, which prints "menu 0".
                string strOutput = ChildOutput(delegate
                {
                    Post(NativeWindowClass.WM_HOTKEY, MENU_KEY, 0);
                    WaitForStandIn("ActiveMenu.exe");
                    Post(NativeWindowClass.WM_HOTKEY, MENU_KEY, 0);
                }, "ActiveMenu: menu 0", 3000);
                Assert.Contains("ActiveMenu: started, menu command \"\"", strOutput);
                Assert.Contains("ActiveMenu: menu 0", strOutput);
            });
        }

        [Fact]
        public void DigitsAfterTheMenuKeyRestartTheIntervalAndAreHandedOn()
        {
            OnUi(delegate
            {
                Start(BASE_INI);
                string strOutput = ChildOutput(delegate
                {
                    Post(NativeWindowClass.WM_HOTKEY, MENU_KEY, 0);
                    Pump(250);
                    Post(WM_KEYDOWN, '1', 0);
                    Pump(250);
                    Post(WM_KEYDOWN, '2', 0);						// 700 ms after the menu key: the interval is 600
                    WaitForStandIn("ActiveMenu.exe");
                    // The digits pressed after the menu key are kept as the string "12" and handed
                    // to the menu at start.
                    Assert.Equal("12", Lap("MenuCommand"));

                    Post(NativeWindowClass.WM_HOTKEY, MENU_KEY, 0);
                    // Posted right after the menu key, so "3" is handed on with the request to the
                    // running menu.
                    Post(WM_KEYDOWN, '3', 0);
                }, "ActiveMenu: menu 2", 3000);
                Assert.Contains("ActiveMenu: started, menu command \"12\"", strOutput);
                Assert.Contains("ActiveMenu: menu 2, menu command \"3\"", strOutput);
            });
        }

        [Fact]
        public void MenuKeyTwiceWithTaskManagerShowsTheTaskManager()
        {
            OnUi(delegate
            {
                string strOutput = ChildOutput(delegate
                {
                    // Started inside ChildOutput, because TASKMANAGER=1 starts
                    // ActiveTaskManager.exe during start-up and its output must be captured.
                    Start(BASE_INI + "TASKMANAGER=1\n");
                    WaitForStandIn("ActiveTaskManager.exe");
                    Post(NativeWindowClass.WM_HOTKEY, MENU_KEY, 0);
                    // The first press sets the flag. The second press shows the task manager
                    // instead of the menu and clears the flag, as checked after the capture.
                    Assert.Equal(1, Lap("KeyInputFlag"));
                    Post(NativeWindowClass.WM_HOTKEY, MENU_KEY, 0);
                    Pump(1000);											// past the interval: no menu
                    Post(WM_KEYDOWN, '1', 0);
                    Pump(1000);											// the digit is no hotkey now
                }, "ActiveTaskManager: shown", 3000);
                Assert.Equal(0, Lap("KeyInputFlag"));
                Assert.Null(Lap("MenuCommand"));
                Assert.Contains("ActiveTaskManager: shown", strOutput);
                Assert.DoesNotContain("ActiveMenu", strOutput);
            });
        }

        [Fact]
        public void TapOpensTheMenuWithTouchToMenu()
        {
            OnUi(delegate
            {
                Start(BASE_INI + "TouchToMenu=1\n");
                // With TouchToMenu=1, one tap in the middle of the screen starts the menu.
                string strOutput = ChildOutput(delegate { Tap(100, 100); }, "ActiveMenu", 3000);
                Assert.Contains("ActiveMenu: started", strOutput);
            });
        }

        [Fact]
        public void TenTapsInTheBottomLeftCornerCloseTheMenuTheTaskManagerAndTheProgram()
        {
            OnUi(delegate
            {
                string strOutput = ChildOutput(delegate
                {
                    Start(BASE_INI + "TASKMANAGER=1\nLaunchMenu=1\n");
                    WaitForStandIn("ActiveMenu.exe");
                    WaitForStandIn("ActiveTaskManager.exe");
                    // Taken before the taps, because start-up may already have written this line.
                    int nVirtualOff = Count("virtual-off mode 0");
                    // Nine taps in the corner leave the form open. The tenth disposes it, writes
                    // one more "virtual-off mode 0" and makes both child programs close.
                    for (int i = 0; i < 9; i++)
                    {
                        Tap(5, m_form.ClientSize.Height - 5);
                    }
                    Assert.False(m_form.IsDisposed);
                    Tap(5, m_form.ClientSize.Height - 5);
                    Assert.True(m_form.IsDisposed);
                    Assert.Equal(nVirtualOff + 1, Count("virtual-off mode 0"));
                    Assert.True(PumpUntil(delegate { return FindStandIn("ActiveMenu.exe") == IntPtr.Zero && FindStandIn("ActiveTaskManager.exe") == IntPtr.Zero; }, 3000));
                }, "closed", 0);
                Assert.Contains("ActiveMenu: closed", strOutput);
                Assert.Contains("ActiveTaskManager: closed", strOutput);
            });
        }

        [Fact]
        public void EachDisabledFnKeyAddsItsBit()
        {
            OnUi(delegate
            {
                string strIni = BASE_INI;
                // Thirteen keys, one DisableFN line each. 0x1FFF is the thirteen low bits set, so
                // each key must add its own bit.
                foreach (string strKey in "1 2 3 4 5 6 7 8 9 0 MENU LMULTI RMULTI".Split(' '))
                {
                    strIni += "DisableFN_" + strKey + "=1\n";
                }
                Start(strIni);
                Assert.Equal(1, Count("Fn key mask 0x1FFF"));
            });
        }

        private void Tap(int x, int y)
        {
            // lParam carries y in the high 16 bits and x in the low 16; for (100,100) it is
            // 100·65536+100 = 6553700. SendMessage returns only after the form has handled the
            // message.
            NativeWindowClass.SendMessage(m_form.Handle, 0x0201, 1, (y << 16) | x);		// WM_LBUTTONDOWN
            NativeWindowClass.SendMessage(m_form.Handle, 0x0202, 0, (y << 16) | x);		// WM_LBUTTONUP
            Pump(20);
        }
    }
}
