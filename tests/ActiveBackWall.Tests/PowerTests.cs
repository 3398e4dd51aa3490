/*
 * Sends WM_POWER events, with various wParam and lParam values, to the started form. It checks the
 * results through the counted Api lines, the virtual-off flag, the cover form's text and stages,
 * and the ActiveMenuReady registry value. Some tests first set Api.ResumeStatus, the registry boot
 * time or security flag, or Option.ini keys for fake-off mode, low-battery intervals and the daily
 * reset. The last two post the menu's messages 1536 and 1537 to the form's private msgWindow.
 */
using System;
using System.Windows.Forms;
using ActiveMenu;
using Calib.SystemLibNet;
using Xunit;

namespace ActiveBackWall.Tests
{
    //*****************************************************************
    // The device's power events, low battery, resume, and the menu's
    // messages to the MsgWindow.
    //*****************************************************************
    public class PowerTests : BackWallTest
    {
        private const uint WM_POWER = 0x0218;

        private string CoverText
        {
            // Null while the cover is hidden, so an empty string tells a shown but empty cover
            // apart from a hidden one.
            get { return m_cover.Visible ? m_cover.Controls[0].Text : null; }
        }

        [Fact]
        public void PowerButtonPowersOffAfterTheNoticeWithApoAndSecurityOff()
        {
            OnUi(delegate
            {
                Start(BASE_INI);
                // With security on, this event does not power off, even with auto power-off turned
                // off.
                SetValue(SECURITY_KEY, "EnableSecurity", 1);
                Api.SysDisableAPO();
                Post(WM_POWER, 4, 0);
                Assert.Equal(0, Count("power off"));

                SetValue(SECURITY_KEY, "EnableSecurity", 0);
                // Once security is off, the same event powers off once and leaves "Power off" on
                // the cover.
                Post(WM_POWER, 4, 0);
                Assert.Equal(1, Count("power off"));
                Assert.Equal("Power off", CoverText);
            });
        }

        [Fact]
        public void PowerButtonInFakeOffModeGoesToVirtualOff()
        {
            OnUi(delegate
            {
                // With FAKEOFFMODE=1, the same event sets the virtual-off flag and shows an empty
                // cover, without powering off.
                Start(BASE_INI + "FAKEOFFMODE=1\n");
                Api.SysEnableAPO();
                Post(WM_POWER, 4, 0);
                Assert.True(NativeWindowClass.GetVOffExecute());
                Assert.Equal("", CoverText);
                Assert.Equal(0, Count("power off"));
            });
        }

        [Fact]
        public void KeyUpRebootGoesToVirtualOffAndPowerLostThenReArmsThePowerOffLock()
        {
            OnUi(delegate
            {
                Start(BASE_INI);
                // lParam 0 leaves virtual-off unset; 0x1000 sets it.
                Post(WM_POWER, 11, 0);
                Assert.False(NativeWindowClass.GetVOffExecute());
                Post(WM_POWER, 11, 0x1000);
                Assert.True(NativeWindowClass.GetVOffExecute());

                // Kept so that only the lines written after message 0x0900 are compared. That
                // message clears virtual-off and hides the cover, and it writes exactly these five
                // lines in this order. The Replace makes the comparison independent of line-end
                // style.
                string strBefore = Output;
                Post(0x0900, 1, 0);
                Assert.False(NativeWindowClass.GetVOffExecute());
                Assert.Null(CoverText);
                Assert.Equal("device: power-off allowed\ndevice: power-off allowed\ndevice: power-off not allowed\ndevice: virtual-off mode 0\ndevice: virtual-off mode 1\n",
                             Output.Substring(strBefore.Length).Replace("\r", ""));
                Assert.Equal(1, Api.SysGetPowerOff());
            });
        }

        [Fact]
        public void LowBatteryAnnouncesEveryNthTime()
        {
            OnUi(delegate
            {
                Start(BASE_INI + "LowBatteryAnnounce=2\n");
                // With LowBatteryAnnounce=2, three low-battery events give 2 vibrator lines and 6
                // buzzer lines.
                for (int i = 0; i < 3; i++)
                {
                    Post(WM_POWER, 9, 0);
                }
                Assert.Equal(2, Count("vibrator 4,3,60,50"));
                Assert.Equal(6, Count("buzzer 4,600,75"));
            });
        }

        [Fact]
        public void LowBatteryInVirtualOffWakesAndUsesTheVirtualInterval()
        {
            OnUi(delegate
            {
                Start(BASE_INI + "VirtualLowBatteryAnnounce=1\n");
                // Virtual-off is entered first. With VirtualLowBatteryAnnounce=1, the two
                // low-battery events wake the device, clear the flag and give a single vibrator
                // line.
                Post(WM_POWER, 11, 0x1000);
                Post(WM_POWER, 9, 0);
                Post(WM_POWER, 9, 0);
                Assert.False(NativeWindowClass.GetVOffExecute());
                Assert.Equal(1, Count("vibrator 4,3,60,50"));
            });
        }

        [Fact]
        public void ResumeHidesTheCoverAfterTheNetworkStage()
        {
            OnUi(delegate
            {
                Start(BASE_INI);
                // Cleared so that only stages raised by the resume are compared.
                m_stages.Clear();
                Post(WM_POWER, 7, 0);
                Assert.True(PumpUntil(delegate { return m_stages.Count > 0 && m_cover.Visible == false; }, 3000));
                Assert.Equal("NETWORK/DONTNEED", string.Join(" ", m_stages));
            });
        }

        [Fact]
        public void ResumeStatus240KeepsTheLowBatteryCount()
        {
            OnUi(delegate
            {
                Start(BASE_INI + "LowBatteryAnnounce=2\n");
                Post(WM_POWER, 9, 0);
                // Set before the resume. With an interval of 2, the low-battery event after the
                // resume adds no vibrator line, so the count stays at 1.
                Api.ResumeStatus = 240;
                Post(WM_POWER, 7, 0);
                Post(WM_POWER, 9, 0);
                Assert.Equal(1, Count("vibrator 4,3,60,50"));
            });
        }

        [Fact]
        public void ResumeAfterTodaysResetTimeStartsTheOneDayReset()
        {
            OnUi(delegate
            {
                Start(BASE_INI + "ONEDAYRESET=00:00\n");
                // A boot time one day back, with the reset time at 00:00, makes the resume call
                // SysReset. That ends the program, and the form is disposed.
                SetValue(LAP_KEY, "boottime", DateTime.Now.AddDays(-1).ToString("yyyy/MM/dd HH:mm:ss"));
                Post(WM_POWER, 7, 0);
                Assert.Equal(1, Count("reset"));
                Assert.True(m_form.IsDisposed);
            });
        }

        [Fact]
        public void OneDayResetComparesYesterdaysResetTimeAndSkipsARecentBoot()
        {
            OnUi(delegate
            {
                // The reset time is two hours ahead. Boots one minute ago, in both formats, cause
                // no reset, while a boot two days ago does.
                string strIni = BASE_INI + "ONEDAYRESET=" + DateTime.Now.AddHours(2).ToString("HH:mm") + "\n";
                foreach (string strFormat in new string[] { "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd HH:mm" })
                {
                    Start(strIni);
                    SetValue(LAP_KEY, "boottime", DateTime.Now.AddMinutes(-1).ToString(strFormat));
                    Post(WM_POWER, 7, 0);
                    Assert.True(PumpUntil(delegate { return m_cover.Visible == false; }, 3000));
                    Assert.Equal(0, Count("reset"));
                    m_form.Dispose();
                }

                Start(strIni);
                SetValue(LAP_KEY, "boottime", DateTime.Now.AddDays(-2).ToString("yyyy/MM/dd HH:mm:ss"));
                Post(WM_POWER, 7, 0);
                Assert.Equal(1, Count("reset"));
            });
        }

        [Fact]
        public void MenuPowerOffMessagePowersOffWithStatus2()
        {
            OnUi(delegate
            {
                Start(BASE_INI);
                // The window handle comes from the form's private msgWindow field. Message 1536
                // sets ActiveMenuReady to 2 and powers off once.
                NativeWindowClass.PostMessage(Field<MainForm.MsgWindow>("msgWindow").Hwnd, 1536, 0, 0);
                Pump(500);
                Assert.Equal(2, Lap("ActiveMenuReady"));
                Assert.Equal(1, Count("power off"));
            });
        }

        [Fact]
        public void MenuSecurityMessageWithSecurityOffMovesTheCoverToTheSecurityStage()
        {
            OnUi(delegate
            {
                Start(BASE_INI);
                m_stages.Clear();
                // With security off, message 1537 raises these two stages in order and brings
                // ActiveMenuReady back to 3.
                NativeWindowClass.PostMessage(Field<MainForm.MsgWindow>("msgWindow").Hwnd, 1537, 0, 0);
                Pump(300);
                Assert.Equal("ACTIVESECURITY/END MENU/INITEND", string.Join(" ", m_stages));
                Assert.Equal(3, Lap("ActiveMenuReady"));
            });
        }
    }
}
