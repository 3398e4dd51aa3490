/*
 * Checks what MainForm draws from Option.ini by rendering the form and finding the rows that hold
 * each colour. One test sets the Y positions and colours of the time, date, user name and blinking
 * message, including a colour that is not RRGGBB and a portrait-only colour. The other feeds
 * comment lines, a wrong version and an empty file, and checks the drawing and the Fn key mask
 * line.
 */
using System;
using System.Drawing;
using System.Linq;
using Xunit;

namespace ActiveBackWall.Tests
{
    //*****************************************************************
    // The back wall's drawing, from Option.ini (the test screen is
    // landscape: 640x480).
    //*****************************************************************
    public class BackWallTests : BackWallTest
    {
        /// <summary>
        /// Every test here adds both background image names to the base settings.
        /// </summary>
        private const string WALL_INI = BASE_INI + "hBackImage=wall_h\nvBackImage=wall_v\n";

        [Fact]
        public void DrawsTimeDateUserAndBlinkingMessageInTheirColoursAndPlaces()
        {
            OnUi(delegate
            {
                // Set before start-up, so there is a user name to draw.
                SetValue(SECURITY_KEY, "username", "tester");
                Start(WALL_INI + "hDisplayTimeY=20\nhDisplayDateY=100\nhDisplayUseNameY=140\nhActionStringY=200\n" +
                      "hDisplayTimeColor=FF0000\nhDisplayDateColor=XYZ\nhDisplayUseNameColor=0000FF\nhActionStringColor=FFFF00\n" +
                      "vDisplayTimeColor=00FFFF\nActionString=Hello\nActionStringBlink=300\n");
                Pump(300);

                // Each range starts at the configured Y and allows for the text's first coloured
                // row to sit a little below it.
                Assert.InRange(RowsOf(Color.Red).Min(), 20, 40);
                Assert.InRange(RowsOf(Color.White).Min(), 100, 115);		// not RRGGBB: white
                Assert.InRange(RowsOf(Color.Blue).Min(), 140, 155);
                Assert.Empty(RowsOf(Color.Cyan));								// the portrait setting

                // With ActionStringBlink=300, the yellow message must first appear near Y 200 and
                // then disappear again, within 2 s each.
                Assert.True(PumpUntil(delegate { return RowsOf(Color.Yellow).Count > 0; }, 2000));
                Assert.InRange(RowsOf(Color.Yellow).Min(), 200, 215);
                Assert.True(PumpUntil(delegate { return RowsOf(Color.Yellow).Count == 0; }, 2000));
            });
        }

        [Fact]
        public void IniRulesMissingFileWrongVersionAndComments()
        {
            OnUi(delegate
            {
                // Comments are no settings; a missing key takes its default (the time is shown).
                Start(WALL_INI + "; DisableFN_1=1\n# DisableFN_2=1\nhDisplayTimeColor=FF0000\n");
                // The two commented DisableFN lines leave the mask at 0x0000.
                Assert.Equal(1, Count("Fn key mask 0x0000"));
                Assert.NotEmpty(RowsOf(Color.Red));
                // Disposing lets Start make a fresh form. m_output keeps growing, so the later
                // counts include this first line.
                m_form.Dispose();

                Start(WALL_INI.Replace("1.00", "2.00") + "hDisplayTimeColor=FF0000\nDisableFN_1=1\n");
                Pump(300);
                // With version 2.00, neither the red time nor a default white is drawn.
                Assert.Empty(RowsOf(Color.Red));
                Assert.Empty(RowsOf(Color.White));
                // The count stays at 1: the second form wrote no further "0x0000" mask line.
                Assert.Equal(1, Count("Fn key mask 0x0000"));
                m_form.Dispose();

                // An empty Option.ini still lets start-up finish, and it too adds no "0x0000"
                // line.
                Start("");
                Assert.Equal(1, Count("Fn key mask 0x0000"));
            });
        }
    }
}
