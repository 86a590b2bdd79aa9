using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExpertM4
{
    /// <summary>
    /// Asks for a date and a time to the second and finds the position of the key frame that
    /// holds it (or the start of the first later record) through MapRecords.FindPositionFromTime.
    /// </summary>
    public partial class FindPosFromTimeForm : Form
    {
        private MapRecords mapRecords;

        /// <summary>
        /// Time the pickers start at; set by the caller before ShowDialog.
        /// </summary>
        public DateTime findTime;

        /// <summary>
        /// Found position (file number in list, offset in file); valid only after OK.
        /// </summary>
        public int fnil;
        public long fp;

        public FindPosFromTimeForm(MapRecords mapRecords)
        {
            InitializeComponent();
            this.mapRecords = mapRecords;
        }

        private void FindPosFromTimeForm_Load(object sender, EventArgs e)
        {
            this.dtpDate.Value = this.findTime.Date;
            this.dtpTime.Value = this.findTime;
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            DateTime date = this.dtpDate.Value;
            DateTime time = this.dtpTime.Value;
            // Milliseconds the pickers may hold are dropped: the time is chosen to the second.
            DateTime pickedTime = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);

            int fileNumInList = 0;
            long filePos = 0;
            Dictionary<int, int> camFN = new Dictionary<int, int>();
            Dictionary<int, long> camFP = new Dictionary<int, long>();
            // The program shows times as UTC, and DateTimeMicrosecond takes the value as UTC.
            if (!this.mapRecords.FindPositionFromTime(new Common.DateTimeMicrosecond(pickedTime), ref fileNumInList, ref filePos, ref camFN, ref camFP))
            {
                MessageBox.Show("На указанное время и позже записей нет", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            this.fnil = fileNumInList;
            this.fp = filePos;
            this.DialogResult = DialogResult.OK;
        }
    }
}
