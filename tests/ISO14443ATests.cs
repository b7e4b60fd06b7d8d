/*
 * Runs MainForm's ISO14443A screens through FormDriver, with a new form for every test. CardList
 * opens the card list and waits for exactly three rows. Selected builds on CardList by picking one
 * UID and requiring the operation panel. Read fills in sector and block, presses Read and returns
 * the data box. The same data box shows either the hex block or the error or success text, so each
 * test checks its results as strings.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class ISO14443ATests
    {
        // The ISO14443A cards of stubs/field.txt.
        const string S50 = "8e4a2b1c", S70 = "4d7c9a02", MFUL = "80c4b3a2f15e04";

        static FormDriver CardList()
        {
            FormDriver driver = new FormDriver();
            driver.Click("bt_ISO14443A");
            // Until polls for up to ten seconds, so a slow card scan still passes, but a fourth or
            // missing row fails.
            Assert.True(driver.Until(() => driver.List("lv_ISO14443A").Items.Count == 3));
            return driver;
        }

        static FormDriver Selected(string uid)
        {
            FormDriver driver = CardList();
            driver.Select("lv_ISO14443A", uid);
            // The operation panel must be visible right after the selection events have been
            // pumped, with no further waiting.
            Assert.True(driver.Get<Panel>("pnl_opera14443P3A").Visible);
            return driver;
        }

        static string Read(FormDriver driver, string sector, string block)
        {
            driver.Set("tb_P3ASeNo", sector);
            driver.Set("tb_P3ABlockNo", block);
            driver.Click("bt_14443P3ARead");
            return driver.Text("tb_P3AData");
        }

        [Fact]
        public void CardListListsEachCardOnceWithItsType()
        {
            using (FormDriver driver = CardList())
            {
                ListViewItem[] items = driver.List("lv_ISO14443A").Items.Cast<ListViewItem>().ToArray();
                // Waits until the third column of every row reads "2". The comparison then sorts
                // "UID type" strings, so row order does not matter.
                Assert.True(driver.Until(() => items.All(i => i.SubItems[2].Text == "2")));
                Assert.Equal(new[] { S70 + " S70", MFUL + " MFUL", S50 + " S50" }, items.Select(i => i.Text + " " + i.SubItems[1].Text).OrderBy(t => t));
            }
        }

        [Fact]
        public void SelectingACardShowsItsSectorsAndBlockSize()
        {
            using (FormDriver driver = Selected(S50))
            {
                // The S50 has 16 sectors of 4 blocks. The S70 has 40: sectors 0–31 of 4 blocks and
                // 32–39 of 16 blocks, so 32 × 4 + 8 × 16 = 256 blocks, each of 16 bytes.
                Assert.Equal(new[] { S50, "16", "16B", "0~15 Section 4 block" }, new[] { "lb_14443AUid", "lb_P3ASections", "lb_P3ASize", "lb_P3APart1" }.Select(driver.Text));
                // Goes back to the list before selecting the second card, so the labels below come
                // from a fresh selection.
                driver.Click("bt_OperaReturn");
                driver.Select("lv_ISO14443A", S70);
                Assert.Equal(new[] { S70, "40", "16B", "0~31 Section 4 block", "32~39 Section 16 block" }, new[] { "lb_14443AUid", "lb_P3ASections", "lb_P3ASize", "lb_P3APart1", "lb_P3APart2" }.Select(driver.Text));
            }
        }

        [Fact]
        public void ABlockIsReadAsHexAndAWrongAddressIsRefused()
        {
            using (FormDriver driver = Selected(S50))
            {
                // Block 0: the UID, its BCC, the SAK and the ATQA, shown last byte first.
                Assert.Equal("0000000000000000000408f3" + S50, Read(driver, "0", "0"));
                // An empty sector field, sector 45 and sector 20 each give their own message. The
                // S50 has only sectors 0–15.
                Assert.Equal("Section or Block is empty", Read(driver, "", "0"));
                Assert.Equal("address is failure!", Read(driver, "45", "0"));
                Assert.Equal("This block no access!", Read(driver, "20", "0"));
            }
        }

        [Fact]
        public void ABlockWrittenReadsBackButAKeyBlockIsNotWritten()
        {
            using (FormDriver driver = Selected(S70))
            {
                // Sector 33 lies in the S70's 16-block part. Four bytes written to block 2 read
                // back at the end of 32 zero-led, lower-case hex digits.
                driver.Set("tb_P3ASeNo", "33");
                driver.Set("tb_P3ABlockNo", "2");
                driver.Set("tb_P3AData", "AABBCCDD");
                driver.Click("bt_14443P3AWrite");
                Assert.Equal("Write block is success!", driver.Text("tb_P3AData"));
                Assert.Equal("000000000000000000000000aabbccdd", Read(driver, "33", "2"));
                // Block 3 of the 4-block sector 1 is refused as the key block.
                driver.Set("tb_P3ASeNo", "1");
                driver.Set("tb_P3ABlockNo", "3");
                driver.Set("tb_P3AData", "11223344");
                driver.Click("bt_14443P3AWrite");
                Assert.Equal("This block is password's block !", driver.Text("tb_P3AData"));
                driver.Set("tb_P3ABlockNo", "2");
                // "11zz" is not hex, so the write is refused before reaching the card.
                driver.Set("tb_P3AData", "11zz");
                driver.Click("bt_14443P3AWrite");
                Assert.Equal("Section Data or Block is wrong", driver.Text("tb_P3AData"));
            }
        }

        [Fact]
        public void EWalletKeepsValueBlocks()
        {
            using (FormDriver driver = Selected(S50))
            {
                // The e-wallet panel treats block 4 as a value block holding 1000, with 200 as the
                // step used by Add, Sub, AddTo and DecTo.
                driver.Click("bt_Test");
                Assert.True(driver.Get<Panel>("pnl_Test").Visible);
                driver.Set("tb_TPAddr", "4");
                driver.Set("tb_TPDesAddr", "5");
                driver.Set("tb_TPValue", "1000");
                driver.Set("tb_TPSecVal", "200");
                driver.Click("bt_TPWrite");
                driver.Click("bt_TPRead");
                Assert.Equal(new[] { "1000", "04" }, new[] { driver.Text("tb_TPValue"), driver.Text("tb_TPData") });
                // 1000 + 200 gives 1200, and Sub then brings block 4 back to 1000.
                driver.Click("bt_TPAdd");
                driver.Click("bt_TPRead");
                Assert.Equal("1200", driver.Text("tb_TPValue"));
                driver.Click("bt_TPSub");
                driver.Click("bt_TPRead");
                Assert.Equal("1000", driver.Text("tb_TPValue"));
                // AddTo leaves block 4 at 1000 and stores 1000 + 200 = 1200 in destination block
                // 5.
                driver.Click("bt_TPAddTo");
                Assert.Equal("MfcIncresmentTransfer success!", driver.Text("tb_TPData"));
                driver.Set("tb_TPAddr", "5");
                driver.Click("bt_TPRead");
                Assert.Equal("1200", driver.Text("tb_TPValue"));
                driver.Set("tb_TPAddr", "4");
                // DecTo stores 1000 − 200 = 800 from block 4 into block 5.
                driver.Click("bt_TPDecTo");
                Assert.Equal("MfcDecresmentTransfer success!", driver.Text("tb_TPData"));
                driver.Set("tb_TPAddr", "5");
                driver.Click("bt_TPRead");
                Assert.Equal("800", driver.Text("tb_TPValue"));
                driver.Click("bt_TPRestor");
                Assert.Equal("MfcRestore success!", driver.Text("tb_TPData"));
                driver.Click("bt_TPActive");
                Assert.Equal("ActiveCard Success!", driver.Text("tb_TPData"));
                // Block 6 was never written as a value block, so reading it fails.
                driver.Set("tb_TPAddr", "6");
                driver.Click("bt_TPRead");
                Assert.Equal("read block is failure!", driver.Text("tb_TPData"));
                // Closing the e-wallet returns to the operation panel, not to the card list.
                driver.Click("bt_TestClose");
                Assert.True(driver.Get<Panel>("pnl_opera14443P3A").Visible);
            }
        }

        [Fact]
        public void ReturnsGoBackToTheListAndThenReleaseTheReader()
        {
            using (FormDriver driver = Selected(S50))
            {
                ListViewItem item = driver.List("lv_ISO14443A").Items.Cast<ListViewItem>().First();
                // The third column changes once the list is shown again, which proves that
                // scanning resumes after Return.
                string times = item.SubItems[2].Text;
                driver.Click("bt_OperaReturn");
                Assert.False(driver.Get<Panel>("pnl_opera14443P3A").Visible);
                Assert.True(driver.Get<Panel>("pnl_ISO14443A").Visible);
                Assert.True(driver.Until(() => item.SubItems[2].Text != times));
                driver.Click("bt_14443P3AReturn");
                Assert.False(driver.Get<Panel>("pnl_ISO14443A").Visible);
                // The condition is never true, so this only pumps the form's timers for half a
                // second before the emptiness check.
                driver.Until(() => false, 500);
                Assert.Empty(driver.List("lv_ISO14443A").Items);
            }
        }
    }
}
