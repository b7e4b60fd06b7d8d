/*
 * Covers MainForm's start screen, the message shown when the ISO14443B reader starts, and
 * RC663.ParseError.
 */
using HF_RFID_Device;
using Xunit;

namespace Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartShowsTheFourButtonsAndCloseClosesTheWindow()
        {
            using (FormDriver driver = new FormDriver())
            {
                foreach (string name in new[] { "bt_ISO14443A", "bt_ISO14443B", "bt_ISO15693", "bt_close" })
                    Assert.True(driver.Get<System.Windows.Forms.Button>(name).Visible, name);
                driver.Click("bt_close");
                // Pressing Close disposes the form; Dispose in the driver then skips closing it
                // again.
                Assert.True(driver.Form.IsDisposed);
            }
        }

        [Fact]
        public void ISO14443BBringsTheReaderUpWithItsProtocolSettings()
        {
            using (FormDriver driver = new FormDriver())
                Assert.Equal("ISO14443B No Error", driver.ClickForMessage("bt_ISO14443B"));
        }

        [Fact]
        public void ParseErrorNamesTheErrorPartOfACode()
        {
            // 0x0A03 and 0x0A55 share their high byte but map to different texts, so the low byte
            // picks the message. An unknown low byte gives "Error Unknow".
            Assert.Equal("Collision Error", RC663.ParseError(0x0A03));
            Assert.Equal("Invalide parameter Error", RC663.ParseError(0x0221));
            Assert.Equal("Error Unknow", RC663.ParseError(0x0A55));
        }
    }
}
