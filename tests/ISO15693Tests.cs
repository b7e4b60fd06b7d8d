/*
 * Runs MainForm's ISO15693 screen through FormDriver. Inventory opens it and waits until all five
 * tags of stubs/field.txt are listed, including the four that collide. Tests then select a tag by
 * UID, read and write blocks through the text boxes, release the reader behind the form's back, or
 * leave the screen. Each test owns a new form that the driver closes.
 */
using System.Linq;
using System.Windows.Forms;
using HF_RFID_Device;
using Xunit;

namespace Tests
{
    public class ISO15693Tests
    {
        // The ISO15693 tags of stubs/field.txt: one alone in slot 0, and four that collide in slots 1 and 2.
        static readonly string[] Tags = { "e004015000000010", "e004015000000011", "e004015000000021", "e004015000000012", "e004015000000022" };

        static FormDriver Inventory()
        {
            FormDriver driver = new FormDriver();
            driver.Click("bt_ISO15693");
            Assert.True(driver.Until(() => driver.List("lv_ISO15693").Items.Count == Tags.Length));
            return driver;
        }

        [Fact]
        public void InventoryListsEveryTagOnceARound()
        {
            using (FormDriver driver = Inventory())
            {
                ListView list = driver.List("lv_ISO15693");
                Assert.True(driver.Get<Panel>("pnl_ISO15693").Visible);
                // The second column counts inventory rounds. Once the first row reads "3", every
                // row must read "3", so each tag, colliding or not, is counted once per round.
                Assert.True(driver.Until(() => list.Items[0].SubItems[1].Text == "3"));
                Assert.Equal(Tags.OrderBy(t => t), list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
                Assert.All(list.Items.Cast<ListViewItem>(), i => Assert.Equal("3", i.SubItems[1].Text));
            }
        }

        [Fact]
        public void SelectingATagShowsItsUidBlocksAndBlockSize()
        {
            using (FormDriver driver = Inventory())
            {
                driver.Select("lv_ISO15693", Tags[2]);
                Assert.Equal(Tags[2], driver.Text("lb_15693UID"));
                // The selected tag reports 28 blocks of 4 bytes.
                Assert.Equal("28", driver.Text("lb_15693Blocks"));
                Assert.Equal("4", driver.Text("lb_15693Size"));
            }
        }

        [Fact]
        public void ABlockWrittenReadsBack()
        {
            using (FormDriver driver = Inventory())
            {
                driver.Select("lv_ISO15693", Tags[3]);
                // Block 6 starts out as zeros and reads back exactly what the write sent.
                driver.Set("tb_BlockNo", "6");
                driver.Set("tb_OperaSize", "4");
                driver.Click("bt_15693Read");
                Assert.Equal("00000000", driver.Text("tb_15693Data"));
                driver.Set("tb_15693Data", "11223344");
                driver.Click("bt_15693Write");
                Assert.Equal("Write Block is success !", driver.Text("tb_15693Data"));
                driver.Click("bt_15693Read");
                Assert.Equal("11223344", driver.Text("tb_15693Data"));
            }
        }

        [Fact]
        public void EmptyDataAndABlockPastTheEndAreRefused()
        {
            using (FormDriver driver = Inventory())
            {
                driver.Select("lv_ISO15693", Tags[0]);
                driver.Set("tb_OperaSize", "4");
                driver.Set("tb_BlockNo", "1");
                // Empty data is refused with a message in the data box itself.
                driver.Set("tb_15693Data", "");
                driver.Click("bt_15693Write");
                Assert.Equal("Write Data is Wrong !", driver.Text("tb_15693Data"));
                // Block 28 is one past the last block, so the read leaves the write's error text
                // unchanged.
                driver.Set("tb_BlockNo", "28");
                driver.Click("bt_15693Read");
                Assert.Equal("Write Data is Wrong !", driver.Text("tb_15693Data")); // blocks 0 to 27: nothing is read
            }
        }

        [Fact]
        public void AReaderWhoseHalFailsIsStartedAgainAndPollingGoesOn()
        {
            using (FormDriver driver = Inventory())
            {
                ListViewItem item = driver.List("lv_ISO15693").Items[0];
                // Releases the reader from the test thread while the form is still polling. The
                // counter must keep moving afterward.
                ISO15693.Release();
                string times = item.SubItems[1].Text;
                Assert.True(driver.Until(() => item.SubItems[1].Text != times));
            }
        }

        [Fact]
        public void ReturnStopsPollingAndEmptiesTheList()
        {
            using (FormDriver driver = Inventory())
            {
                driver.Click("bt_15693_ret");
                Assert.False(driver.Get<Panel>("pnl_ISO15693").Visible);
                // Pumps the timers for half a second, after which the list must stay empty.
                driver.Until(() => false, 500);
                Assert.Empty(driver.List("lv_ISO15693").Items);
            }
        }
    }
}
