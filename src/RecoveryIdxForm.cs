using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using NLog;

namespace ExpertM4
{
    /// <summary>
    /// Rebuilds the key-frame index of each requested .bkt file on a worker thread, showing which
    /// file is being read. Closes with OK when every file is done, with Cancel when stopped.
    /// </summary>
    public partial class RecoveryIdxForm : Form
    {
        static private readonly Logger logger = LogManager.GetCurrentClassLogger();

        private List<uint> fileIds;
        private string pathDir;
        private Thread thread;
        private volatile bool cancel;
        private bool done;

        /// <summary>
        /// One entry per requested id, in the order given. Entries start with an empty index list,
        /// which stays empty for a file that could not be read or was not reached before Cancel.
        /// </summary>
        public List<Records.FileIDX> filesIDX;

        public RecoveryIdxForm(List<uint> fileIds, string pathDir)
        {
            InitializeComponent();
            this.fileIds = new List<uint>(fileIds);
            this.pathDir = pathDir;

            this.filesIDX = new List<Records.FileIDX>(fileIds.Count);
            foreach (uint bid in fileIds)
            {
                Records.FileIDX fi = new Records.FileIDX();
                fi.fileHeader.id = Basket.IDX_HEADER_ID;
                fi.fileHeader.bid = bid;
                fi.fileHeader.count = 0;
                this.filesIDX.Add(fi);
            }

            this.pbProgress.Maximum = fileIds.Count;
            ShowProgress(0);
        }

        private void ShowProgress(int n)
        {
            this.lProgress.Text = String.Format("Файл {0} из {1}", Math.Min(n + 1, this.fileIds.Count), this.fileIds.Count);
            this.pbProgress.Value = n;
        }

        private void RecoveryIdxForm_Shown(object sender, EventArgs e)
        {
            this.thread = new Thread(Work);
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        private void Work()
        {
            int n = 0;
            for (; n < this.fileIds.Count && !this.cancel; n++)
            {
                int i = n;
                BeginInvoke(new Action(() => ShowProgress(i)));

                string bktName = string.Format(@"{0}\{1:00000000}.bkt", this.pathDir, this.fileIds[i]);
                List<Basket.IndexData> indexs = Records.RecoveryIdxFromBkt(bktName);
                if (indexs == null)
                {
                    logger.Warn("Не удалось восстановить индексы из файла [{0}]", bktName);
                    continue;
                }

                // A new entry replaces the empty one whole, so the list never holds a half-filled
                // entry.
                Records.FileIDX fi = new Records.FileIDX();
                fi.fileHeader.id = Basket.IDX_HEADER_ID;
                fi.fileHeader.bid = this.fileIds[i];
                fi.fileHeader.count = (uint)indexs.Count;
                fi.indexs = indexs;
                this.filesIDX[i] = fi;
            }

            bool all = n >= this.fileIds.Count;
            BeginInvoke(new Action(() => Finish(all)));
        }

        private void Finish(bool all)
        {
            this.done = true;
            if (all)
                ShowProgress(this.fileIds.Count);
            this.DialogResult = all ? DialogResult.OK : DialogResult.Cancel;
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void RecoveryIdxForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form stays open until the worker has stopped, so filesIDX is not changed after
            // the caller reads it. The file being read is finished first.
            if (!this.done && this.thread != null)
            {
                e.Cancel = true;
                this.cancel = true;
                this.bCancel.Enabled = false;
            }
        }
    }
}
