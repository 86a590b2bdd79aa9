using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExpertM4;
using ExpertM4.Recorder;
using Xunit;

namespace ExpertM4.Tests
{
    /// <summary>
    /// FindPosFromTimeForm, RecoveryIdxForm and Records.RecoveryAllDataFromBkt on a card written by
    /// the recorder stand-in: 12 s, records 10:00:00-10:00:05.8 and 10:00:16-10:00:22.8 UTC on
    /// 2024-05-01, baskets 1, 2, 3.
    /// </summary>
    public class DialogsTests : IClassFixture<DialogsTests.Card>
    {
        /// <summary>
        /// The card is written once for all tests of the class; none of them changes it.
        /// </summary>
        public class Card : IDisposable
        {
            /// <summary>
            /// A fresh GUID in the name keeps this card apart from the folders of other test
            /// classes and of earlier runs.
            /// </summary>
            public readonly string dir = Path.Combine(Path.GetTempPath(), "DialogsTests_" + Guid.NewGuid().ToString("N"));

            public Card()
            {
                // No length is passed, so the card has the writer's default length.
                CardWriter.Write(dir);
            }

            public void Dispose()
            {
                // Runs once, after the last test of the class, and removes the card with
                // everything under it.
                Directory.Delete(dir, true);
            }
        }

        private readonly string dir;

        public DialogsTests(Card card)
        {
            // Every test reads the same folder, so a test that has to change files works on a copy
            // of its own.
            dir = card.dir;
        }

        /// <summary>
        /// The basket id is formatted as eight zero-padded digits, so bid 3 gives "00000003.bkt"
        /// inside folder d.
        /// </summary>
        private string BktName(string d, uint bid)
        {
            return Path.Combine(d, string.Format("{0:00000000}.bkt", bid));
        }

        /// <summary>
        /// The order is fixed at 1, 2, 3 rather than taken from a folder listing, so index 1 of the
        /// result is always basket 2.
        /// </summary>
        private static List<Records.FileIDX> LoadIdxFiles(string d)
        {
            return new uint[] { 1, 2, 3 }
                .Select(bid => Records.LoadIdxFile(Path.Combine(d, string.Format("{0:00000000}.idx", bid))))
                .ToList();
        }

        /// <summary>
        /// Writes each index entry as id, time as seconds.microseconds, file position, channel,
        /// width x height and capture mode, and joins the entries with ';'. On a failure the assert
        /// then shows which entry differs.
        /// </summary>
        private static string Dump(IEnumerable<Basket.IndexData> indexs)
        {
            return string.Join(";", indexs.Select(x => string.Format("{0} {1}.{2} {3} {4} {5}x{6} {7}",
                x.id, x.ts.sec, x.ts.usec, x.fpos, x.ch, x.width, x.height, x.capMode)));
        }

        /// <summary>
        /// Writes each record as its start and end time, followed by its start and end positions as
        /// list-entry.index-in-entry.
        /// </summary>
        private static string Dump(IEnumerable<Records.Record> records)
        {
            return string.Join(";", records.Select(r => string.Format("{0}-{1} {2}.{3}-{4}.{5}",
                r.startTime, r.endTime, r.startIndexNumFileInList, r.startIndexPositionIndex,
                r.endIndexNumFileInList, r.endIndexPositionIndex)));
        }

        /// <summary>
        /// Builds the same record map that playback uses from the card's index files. It sets the
        /// time to find before the form is shown, so accepting the form searches for that time.
        /// </summary>
        private FindPosFromTimeForm MakeFindPosForm(DateTime findTime)
        {
            List<Records.FileIDX> filesIDX = LoadIdxFiles(dir);
            MapRecords mapRecords = new MapRecords();
            // Assign draws into the buffer that the first resize creates.
            mapRecords.Size = new System.Drawing.Size(400, 60);
            // The record list and the index list go in together, because a record names its files
            // by their position in filesIDX.
            mapRecords.Assign(Records.ComputeRecordList(filesIDX, dir), filesIDX);
            FindPosFromTimeForm form = new FindPosFromTimeForm(mapRecords);
            form.findTime = findTime;
            return form;
        }

        [Fact]
        public void FindPos_TimeInsideRecord_ClosesWithOkAtTheKeyFrameOfThatSecond()
        {
            using (FindPosFromTimeForm form = MakeFindPosForm(new DateTime(2024, 5, 1, 10, 0, 17)))
            {
                // Clicking Accept here runs the search at once inside the modal loop, and
                // ShowDialog returns with whatever result the click set.
                form.Shown += (s, e) => form.AcceptButton.PerformClick();

                Assert.Equal(DialogResult.OK, form.ShowDialog());

                // 10:00:17 is in basket 2 (second list entry); its last key frame at or before
                // that time is camera 3's frame of 10:00:17.000000.
                Basket.IndexData expected = LoadIdxFiles(dir)[1].indexs
                    .Last(x => x.ts.sec * 1000000L + x.ts.usec <= (1714557600L + 17) * 1000000L);
                // 1714557600 is 2024-05-01 10:00:00 UTC in Unix seconds, so the cutoff is
                // 1714557617 s in microseconds. fnil is the list position of basket 2, and fp is
                // the file position of the chosen entry.
                Assert.Equal(1, form.fnil);
                Assert.Equal((long)expected.fpos, form.fp);
            }
        }

        [Fact]
        public void FindPos_TimeAfterLastRecord_SaysSoAndStaysOpen()
        {
            // 10:00:30 is later than the end of the second record at 10:00:22.8.
            using (FindPosFromTimeForm form = MakeFindPosForm(new DateTime(2024, 5, 1, 10, 0, 30)))
            {
                bool messageShown = false;
                bool stayedOpen = false;
                // The whole handler runs synchronously inside ShowDialog, so each PerformClick
                // returns only after that click's handling is done.
                form.Shown += (s, e) =>
                {
                    // The message box runs its own loop; this timer closes it from inside that loop.
                    Timer timer = new Timer();
                    // Checks the open forms every 100 ms while the Accept click is still blocked
                    // in the message box.
                    timer.Interval = 100;
                    timer.Tick += (s2, e2) =>
                    {
                        // The forms are copied to a list first, because closing a form changes
                        // Application.OpenForms while it is being walked.
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        {
                            // Mono's message box is a form declared inside MessageBox.
                            if (f.GetType().DeclaringType == typeof(MessageBox))
                            {
                                messageShown = true;
                                f.Close();
                            }
                        }
                    };
                    timer.Start();
                    // This click returns only once the timer has closed the message box that it
                    // raised.
                    form.AcceptButton.PerformClick();
                    timer.Stop();
                    // The form is still visible and has no result yet, so the search failure did
                    // not close the dialog.
                    stayedOpen = form.Visible && form.DialogResult == DialogResult.None;
                    // Cancel is what ends ShowDialog; the assert below expects it as the result.
                    form.CancelButton.PerformClick();
                };

                Assert.Equal(DialogResult.Cancel, form.ShowDialog());
                Assert.True(messageShown);
                Assert.True(stayedOpen);
            }
        }

        [Fact]
        public void RecoveryIdxForm_RebuildsEachFileInTheOrderGiven_EmptyForMissingFile()
        {
            // The ids are out of order, and the card has no basket 99, so this covers both the
            // result order and a missing file.
            List<uint> ids = new List<uint> { 3, 99, 1 };
            using (RecoveryIdxForm form = new RecoveryIdxForm(ids, dir))
            {
                // No handler clicks anything here, so the form has to close itself with OK once
                // all files are done.
                Assert.Equal(DialogResult.OK, form.ShowDialog());

                // There is one result per requested id, in the requested order, and that includes
                // the missing 99.
                Assert.Equal(ids, form.filesIDX.Select(fi => fi.fileHeader.bid));
                Assert.All(form.filesIDX, fi => Assert.Equal(Basket.IDX_HEADER_ID, fi.fileHeader.id));
                Assert.All(form.filesIDX, fi => Assert.Equal((uint)fi.indexs.Count, fi.fileHeader.count));
                // The form's result for a file must equal a direct RecoveryIdxFromBkt rebuild of
                // the same basket.
                Assert.Equal(Dump(Records.RecoveryIdxFromBkt(BktName(dir, 3))), Dump(form.filesIDX[0].indexs));
                Assert.Empty(form.filesIDX[1].indexs);
                Assert.Equal(Dump(Records.RecoveryIdxFromBkt(BktName(dir, 1))), Dump(form.filesIDX[2].indexs));
                // This makes sure that the equality checks above did not just compare two empty
                // lists.
                Assert.NotEmpty(form.filesIDX[0].indexs);
            }
            // the analysis left no file open
            using (new FileStream(BktName(dir, 3), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void ComputeRecordList_EmptyIdxBetweenFiles_KeepsRecordsOfLaterFiles()
        {
            // The last entry of basket 3 is taken before basket 2's list is emptied, so the
            // expected end does not depend on the change.
            List<Records.FileIDX> filesIDX = LoadIdxFiles(dir);
            Basket.IndexData last = filesIDX[2].indexs.Last();
            filesIDX[1].indexs = new List<Basket.IndexData>();

            Records.Record record = Records.ComputeRecordList(filesIDX, dir).Last();

            // The times are compared by their text form.
            Assert.Equal(new Common.DateTimeMicrosecond(last.ts).ToString(), record.endTime.ToString());
            // 2 is the list position of basket 3, so the last record still ends in the last file
            // even though the file before it has no entries.
            Assert.Equal(2, record.endIndexNumFileInList);
        }

        [Fact]
        public void RecoveryIdxForm_Cancel_ClosesWithCancelAndLeavesUnreachedFilesEmpty()
        {
            // 90 ids, which is 1, 2, 3 thirty times over, so the last one should still be waiting
            // when Cancel is clicked in Shown.
            List<uint> ids = Enumerable.Repeat(new uint[] { 1, 2, 3 }, 30).SelectMany(x => x).ToList();
            using (RecoveryIdxForm form = new RecoveryIdxForm(ids, dir))
            {
                form.Shown += (s, e) => form.CancelButton.PerformClick();

                Assert.Equal(DialogResult.Cancel, form.ShowDialog());

                // Even after a cancel, every requested id has an entry with its bid set.
                Assert.Equal(ids, form.filesIDX.Select(fi => fi.fileHeader.bid));
                Assert.Empty(form.filesIDX[ids.Count - 1].indexs);
                for (int i = 0; i < ids.Count; i++)
                {
                    // Any entry that did get indexes must match a full rebuild, so a file cut off
                    // partway through would fail this check.
                    if (form.filesIDX[i].indexs.Count > 0)
                        Assert.Equal(Dump(Records.RecoveryIdxFromBkt(BktName(dir, ids[i]))), Dump(form.filesIDX[i].indexs));
                }
            }
        }

        [Fact]
        public void RecoveryAllDataFromBkt_RewritesIdxAndUdf_NewestBasketCurrent()
        {
            // The copy sits next to the shared card, so the fixture's files are left unchanged.
            string copy = dir + "_copy";
            Directory.CreateDirectory(copy);
            try
            {
                // Copied out of order, so the folder does not list them sorted.
                foreach (uint bid in new uint[] { 2, 3, 1 })
                    File.Copy(BktName(dir, bid), BktName(copy, bid));

                // Rebuilds the idx files, bkt_rec_info.udf and bktmgr.udf from the bkt files
                // alone.
                Records.RecoveryAllDataFromBkt(copy);

                Basket.FileHeaderBktrecinfoUDF recInfo = new Basket.FileHeaderBktrecinfoUDF();
                Assert.True(Records.LoadBktRecInfoUdfFile(Path.Combine(copy, "bkt_rec_info.udf"), ref recInfo));
                // The current basket is the newest one, bid 3, whatever order the files were
                // copied in.
                Assert.Equal(3u, recInfo.bid);

                Basket.FileHeaderBktmgrUDF mgrHeader = new Basket.FileHeaderBktmgrUDF();
                List<Basket.DataBktmgrUDF> mgr = new List<Basket.DataBktmgrUDF>();
                Assert.True(Records.LoadBktMgrUdfFile(Path.Combine(copy, "bktmgr.udf"), ref mgrHeader, ref mgr));
                // The manager file lists the baskets sorted by bid, not in folder order.
                Assert.Equal(new uint[] { 1, 2, 3 }, mgr.Select(m => m.bid));

                List<Records.FileIDX> original = LoadIdxFiles(dir);
                List<Records.FileIDX> rebuilt = LoadIdxFiles(copy);
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(original[i].fileHeader.bid, rebuilt[i].fileHeader.bid);
                    Assert.Equal(Dump(original[i].indexs), Dump(rebuilt[i].indexs));
                }
                // The record lists built from the original and the rebuilt indexes must match.
                Assert.Equal(Dump(Records.ComputeRecordList(original, dir)), Dump(Records.ComputeRecordList(rebuilt, copy)));
            }
            finally
            {
                // The copy is removed even when an assert above fails.
                Directory.Delete(copy, true);
            }
        }
    }
}
