using GMap.NET.MapProviders;

namespace ExpertM4
{
    partial class MainForm
    {
        /// <summary>
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.timerPositionUpdate = new System.Windows.Forms.Timer(this.components);
            this.splitContainerGlobal = new System.Windows.Forms.SplitContainer();
            this.panelSplitPanel = new System.Windows.Forms.Panel();
            this.panelMapRecords = new System.Windows.Forms.Panel();
            this.mapRecords = new ExpertM4.MapRecords();
            this.pGroupButton2 = new System.Windows.Forms.Panel();
            this.bPlay = new System.Windows.Forms.Button();
            this.bPause = new System.Windows.Forms.Button();
            this.bStop = new System.Windows.Forms.Button();
            this.pGroupButton1 = new System.Windows.Forms.Panel();
            this.bZoomOut = new System.Windows.Forms.Button();
            this.bZoomIn = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.tsddbOperations = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiOpenDir = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOpenBktFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPosFromTime = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRecoveryAllData = new System.Windows.Forms.ToolStripMenuItem();
            this.tsddbSettings = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiAudio = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAudioChannel_1 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAudioChannel_2 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAudioChannel_3 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAudioChannel_4 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundVolume = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundVolume_1_0 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundVolume_0_75 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundVolume_0_5 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundVolume_0_25 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundVolume_0_0 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPerformanceGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPerf_OmitFrames = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPerf_DecodeOnlyVisibleCams = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPerf_HighSpeedImageScale = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFrameScales = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFrameScale_Original = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiFrameScale_5x4 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFrameScale_4x3 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFrameScale_16x9 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundFormats = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundFormat_PCM_8bit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundFormat_PCM_16bit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundFormat_G711_MuLaw = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSoundFormat_G711_ALaw = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLine1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiShowMap = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMapProviders = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMapProvider = new System.Windows.Forms.ToolStripComboBox();
            this.tsmiLine2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiPerf_ShowDebugInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.panelGlobal = new System.Windows.Forms.Panel();
            this.splitContainerMap = new System.Windows.Forms.SplitContainer();
            this.MainMap = new ExpertM4.MapGeo();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerGlobal)).BeginInit();
            this.splitContainerGlobal.Panel2.SuspendLayout();
            this.splitContainerGlobal.SuspendLayout();
            this.panelSplitPanel.SuspendLayout();
            this.panelMapRecords.SuspendLayout();
            this.pGroupButton2.SuspendLayout();
            this.pGroupButton1.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.panelGlobal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMap)).BeginInit();
            this.splitContainerMap.Panel1.SuspendLayout();
            this.splitContainerMap.Panel2.SuspendLayout();
            this.splitContainerMap.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerPositionUpdate
            // 
            this.timerPositionUpdate.Enabled = true;
            this.timerPositionUpdate.Tick += new System.EventHandler(this.timerPositionUpdate_Tick);
            // 
            // splitContainerGlobal
            // 
            this.splitContainerGlobal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerGlobal.IsSplitterFixed = true;
            this.splitContainerGlobal.Location = new System.Drawing.Point(0, 0);
            this.splitContainerGlobal.Name = "splitContainerGlobal";
            this.splitContainerGlobal.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerGlobal.Panel2
            // 
            this.splitContainerGlobal.Panel2.Controls.Add(this.panelSplitPanel);
            this.splitContainerGlobal.Panel2MinSize = 50;
            this.splitContainerGlobal.Size = new System.Drawing.Size(642, 540);
            this.splitContainerGlobal.SplitterDistance = 488;
            this.splitContainerGlobal.SplitterWidth = 1;
            this.splitContainerGlobal.TabIndex = 14;
            // 
            // panelSplitPanel
            // 
            this.panelSplitPanel.Controls.Add(this.panelMapRecords);
            this.panelSplitPanel.Controls.Add(this.pGroupButton2);
            this.panelSplitPanel.Controls.Add(this.pGroupButton1);
            this.panelSplitPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSplitPanel.Location = new System.Drawing.Point(0, 0);
            this.panelSplitPanel.Name = "panelSplitPanel";
            this.panelSplitPanel.Size = new System.Drawing.Size(642, 51);
            this.panelSplitPanel.TabIndex = 3;
            // 
            // panelMapRecords
            // 
            this.panelMapRecords.Controls.Add(this.mapRecords);
            this.panelMapRecords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMapRecords.Location = new System.Drawing.Point(26, 0);
            this.panelMapRecords.Name = "panelMapRecords";
            this.panelMapRecords.Size = new System.Drawing.Size(564, 51);
            this.panelMapRecords.TabIndex = 3;
            // 
            // mapRecords
            // 
            this.mapRecords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapRecords.Location = new System.Drawing.Point(0, 0);
            this.mapRecords.Name = "mapRecords";
            this.mapRecords.Size = new System.Drawing.Size(564, 51);
            this.mapRecords.TabIndex = 1;
            // 
            // pGroupButton2
            // 
            this.pGroupButton2.Controls.Add(this.bPlay);
            this.pGroupButton2.Controls.Add(this.bPause);
            this.pGroupButton2.Controls.Add(this.bStop);
            this.pGroupButton2.Dock = System.Windows.Forms.DockStyle.Right;
            this.pGroupButton2.Location = new System.Drawing.Point(590, 0);
            this.pGroupButton2.Name = "pGroupButton2";
            this.pGroupButton2.Size = new System.Drawing.Size(52, 51);
            this.pGroupButton2.TabIndex = 2;
            // 
            // bPlay
            // 
            this.bPlay.Enabled = false;
            this.bPlay.Image = ((System.Drawing.Image)(resources.GetObject("bPlay.Image")));
            this.bPlay.Location = new System.Drawing.Point(0, 0);
            this.bPlay.Name = "bPlay";
            this.bPlay.Size = new System.Drawing.Size(25, 25);
            this.bPlay.TabIndex = 1;
            this.toolTip.SetToolTip(this.bPlay, "Начать воспроизведение");
            this.bPlay.UseVisualStyleBackColor = true;
            this.bPlay.Click += new System.EventHandler(this.bPlay_Click);
            // 
            // bPause
            // 
            this.bPause.Enabled = false;
            this.bPause.Image = ((System.Drawing.Image)(resources.GetObject("bPause.Image")));
            this.bPause.Location = new System.Drawing.Point(0, 26);
            this.bPause.Name = "bPause";
            this.bPause.Size = new System.Drawing.Size(25, 25);
            this.bPause.TabIndex = 2;
            this.toolTip.SetToolTip(this.bPause, "Приостановить воспроизведение");
            this.bPause.UseVisualStyleBackColor = true;
            this.bPause.Click += new System.EventHandler(this.bPause_Click);
            // 
            // bStop
            // 
            this.bStop.Enabled = false;
            this.bStop.Image = ((System.Drawing.Image)(resources.GetObject("bStop.Image")));
            this.bStop.Location = new System.Drawing.Point(26, 0);
            this.bStop.Name = "bStop";
            this.bStop.Size = new System.Drawing.Size(25, 25);
            this.bStop.TabIndex = 3;
            this.toolTip.SetToolTip(this.bStop, "Остановить воспроизведение");
            this.bStop.UseVisualStyleBackColor = true;
            this.bStop.Click += new System.EventHandler(this.bStop_Click);
            // 
            // pGroupButton1
            // 
            this.pGroupButton1.Controls.Add(this.bZoomOut);
            this.pGroupButton1.Controls.Add(this.bZoomIn);
            this.pGroupButton1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pGroupButton1.Location = new System.Drawing.Point(0, 0);
            this.pGroupButton1.Name = "pGroupButton1";
            this.pGroupButton1.Size = new System.Drawing.Size(26, 51);
            this.pGroupButton1.TabIndex = 2;
            // 
            // bZoomOut
            // 
            this.bZoomOut.Image = global::ExpertM4.Properties.Resources.MapRecord_ZoomOut;
            this.bZoomOut.Location = new System.Drawing.Point(0, 26);
            this.bZoomOut.Name = "bZoomOut";
            this.bZoomOut.Size = new System.Drawing.Size(25, 25);
            this.bZoomOut.TabIndex = 5;
            this.toolTip.SetToolTip(this.bZoomOut, "Уменьшить масштаб");
            this.bZoomOut.UseVisualStyleBackColor = true;
            this.bZoomOut.Click += new System.EventHandler(this.bZoomOut_Click);
            // 
            // bZoomIn
            // 
            this.bZoomIn.Image = global::ExpertM4.Properties.Resources.MapRecord_ZoomIn;
            this.bZoomIn.Location = new System.Drawing.Point(0, 0);
            this.bZoomIn.Name = "bZoomIn";
            this.bZoomIn.Size = new System.Drawing.Size(25, 25);
            this.bZoomIn.TabIndex = 4;
            this.toolTip.SetToolTip(this.bZoomIn, "Увеличить масштаб");
            this.bZoomIn.UseVisualStyleBackColor = true;
            this.bZoomIn.Click += new System.EventHandler(this.bZoomIn_Click);
            // 
            // toolTip
            // 
            this.toolTip.Popup += new System.Windows.Forms.PopupEventHandler(this.toolTip_Popup);
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsddbOperations,
            this.tsddbSettings});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(899, 25);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip1";
            // 
            // tsddbOperations
            // 
            this.tsddbOperations.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiOpenDir,
            this.tsmiOpenBktFiles,
            this.tsmiPosFromTime,
            this.tsmiRecoveryAllData});
            this.tsddbOperations.Image = global::ExpertM4.Properties.Resources.ToolStrip_Operations;
            this.tsddbOperations.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsddbOperations.Name = "tsddbOperations";
            this.tsddbOperations.Size = new System.Drawing.Size(86, 22);
            this.tsddbOperations.Text = "Операции";
            // 
            // tsmiOpenDir
            // 
            this.tsmiOpenDir.Image = global::ExpertM4.Properties.Resources.ToolStrip_OpenDir;
            this.tsmiOpenDir.Name = "tsmiOpenDir";
            this.tsmiOpenDir.Size = new System.Drawing.Size(281, 22);
            this.tsmiOpenDir.Text = "Открыть каталог файлов";
            this.tsmiOpenDir.Click += new System.EventHandler(this.tsmiOpenDir_Click);
            // 
            // tsmiOpenBktFiles
            // 
            this.tsmiOpenBktFiles.Image = global::ExpertM4.Properties.Resources.ToolStrip_OpenBKT;
            this.tsmiOpenBktFiles.Name = "tsmiOpenBktFiles";
            this.tsmiOpenBktFiles.Size = new System.Drawing.Size(281, 22);
            this.tsmiOpenBktFiles.Text = "Открыть BKT файлы";
            this.tsmiOpenBktFiles.Click += new System.EventHandler(this.tsmiOpenBktFiles_Click);
            // 
            // tsmiPosFromTime
            // 
            this.tsmiPosFromTime.Enabled = false;
            this.tsmiPosFromTime.Image = global::ExpertM4.Properties.Resources.ToolStrip_PosFromTime;
            this.tsmiPosFromTime.Name = "tsmiPosFromTime";
            this.tsmiPosFromTime.Size = new System.Drawing.Size(281, 22);
            this.tsmiPosFromTime.Text = "Перейти на указанную позицию";
            this.tsmiPosFromTime.Click += new System.EventHandler(this.tsmiPosFromTime_Click);
            // 
            // tsmiRecoveryAllData
            // 
            this.tsmiRecoveryAllData.Image = global::ExpertM4.Properties.Resources.ToolStrip_RecoveryAllData;
            this.tsmiRecoveryAllData.Name = "tsmiRecoveryAllData";
            this.tsmiRecoveryAllData.Size = new System.Drawing.Size(281, 22);
            this.tsmiRecoveryAllData.Text = "Создать idx, udf на основе bkt-файлов";
            this.tsmiRecoveryAllData.Click += new System.EventHandler(this.tsmiRecoveryAllData_Click);
            // 
            // tsddbSettings
            // 
            this.tsddbSettings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAudio,
            this.tsmiSoundVolume,
            this.tsmiPerformanceGroup,
            this.tsmiFrameScales,
            this.tsmiSoundFormats,
            this.tsmiLine1,
            this.tsmiShowMap,
            this.tsmiMapProviders,
            this.tsmiLine2,
            this.tsmiPerf_ShowDebugInfo});
            this.tsddbSettings.Image = global::ExpertM4.Properties.Resources.ToolStrip_Settings;
            this.tsddbSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsddbSettings.Name = "tsddbSettings";
            this.tsddbSettings.Size = new System.Drawing.Size(90, 22);
            this.tsddbSettings.Text = "Настройки";
            this.tsddbSettings.DropDownOpening += new System.EventHandler(this.tsddbSettings_DropDownOpening);
            // 
            // tsmiAudio
            // 
            this.tsmiAudio.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAudioChannel_1,
            this.tsmiAudioChannel_2,
            this.tsmiAudioChannel_3,
            this.tsmiAudioChannel_4});
            this.tsmiAudio.Image = ((System.Drawing.Image)(resources.GetObject("tsmiAudio.Image")));
            this.tsmiAudio.Name = "tsmiAudio";
            this.tsmiAudio.Size = new System.Drawing.Size(278, 22);
            this.tsmiAudio.Text = "Аудио";
            this.tsmiAudio.ToolTipText = "Воспроизводимые (обрабатываемые) каналы звука. \r\nНомера соответствуют номерам кам" +
                "ер.";
            // 
            // tsmiAudioChannel_1
            // 
            this.tsmiAudioChannel_1.Checked = true;
            this.tsmiAudioChannel_1.CheckOnClick = true;
            this.tsmiAudioChannel_1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiAudioChannel_1.Name = "tsmiAudioChannel_1";
            this.tsmiAudioChannel_1.Size = new System.Drawing.Size(125, 22);
            this.tsmiAudioChannel_1.Tag = "";
            this.tsmiAudioChannel_1.Text = "Канал 1";
            this.tsmiAudioChannel_1.CheckedChanged += new System.EventHandler(this.tsmiAudioChannel_CheckedChanged);
            // 
            // tsmiAudioChannel_2
            // 
            this.tsmiAudioChannel_2.Checked = true;
            this.tsmiAudioChannel_2.CheckOnClick = true;
            this.tsmiAudioChannel_2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiAudioChannel_2.Name = "tsmiAudioChannel_2";
            this.tsmiAudioChannel_2.Size = new System.Drawing.Size(125, 22);
            this.tsmiAudioChannel_2.Tag = "";
            this.tsmiAudioChannel_2.Text = "Канал 2";
            this.tsmiAudioChannel_2.CheckedChanged += new System.EventHandler(this.tsmiAudioChannel_CheckedChanged);
            // 
            // tsmiAudioChannel_3
            // 
            this.tsmiAudioChannel_3.Checked = true;
            this.tsmiAudioChannel_3.CheckOnClick = true;
            this.tsmiAudioChannel_3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiAudioChannel_3.Name = "tsmiAudioChannel_3";
            this.tsmiAudioChannel_3.Size = new System.Drawing.Size(125, 22);
            this.tsmiAudioChannel_3.Tag = "";
            this.tsmiAudioChannel_3.Text = "Канал 3";
            this.tsmiAudioChannel_3.CheckedChanged += new System.EventHandler(this.tsmiAudioChannel_CheckedChanged);
            // 
            // tsmiAudioChannel_4
            // 
            this.tsmiAudioChannel_4.Checked = true;
            this.tsmiAudioChannel_4.CheckOnClick = true;
            this.tsmiAudioChannel_4.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiAudioChannel_4.Name = "tsmiAudioChannel_4";
            this.tsmiAudioChannel_4.Size = new System.Drawing.Size(125, 22);
            this.tsmiAudioChannel_4.Tag = "";
            this.tsmiAudioChannel_4.Text = "Канал 4";
            this.tsmiAudioChannel_4.CheckedChanged += new System.EventHandler(this.tsmiAudioChannel_CheckedChanged);
            // 
            // tsmiSoundVolume
            // 
            this.tsmiSoundVolume.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSoundVolume_1_0,
            this.tsmiSoundVolume_0_75,
            this.tsmiSoundVolume_0_5,
            this.tsmiSoundVolume_0_25,
            this.tsmiSoundVolume_0_0});
            this.tsmiSoundVolume.Image = global::ExpertM4.Properties.Resources.ToolStrip_SoundVolume;
            this.tsmiSoundVolume.Name = "tsmiSoundVolume";
            this.tsmiSoundVolume.Size = new System.Drawing.Size(278, 22);
            this.tsmiSoundVolume.Text = "Громкость";
            // 
            // tsmiSoundVolume_1_0
            // 
            this.tsmiSoundVolume_1_0.Checked = true;
            this.tsmiSoundVolume_1_0.CheckOnClick = true;
            this.tsmiSoundVolume_1_0.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiSoundVolume_1_0.Name = "tsmiSoundVolume_1_0";
            this.tsmiSoundVolume_1_0.Size = new System.Drawing.Size(107, 22);
            this.tsmiSoundVolume_1_0.Text = "1.0";
            this.tsmiSoundVolume_1_0.CheckedChanged += new System.EventHandler(this.tsmiSoundVolume_CheckedChanged);
            // 
            // tsmiSoundVolume_0_75
            // 
            this.tsmiSoundVolume_0_75.CheckOnClick = true;
            this.tsmiSoundVolume_0_75.Name = "tsmiSoundVolume_0_75";
            this.tsmiSoundVolume_0_75.Size = new System.Drawing.Size(107, 22);
            this.tsmiSoundVolume_0_75.Text = "0.75";
            this.tsmiSoundVolume_0_75.CheckedChanged += new System.EventHandler(this.tsmiSoundVolume_CheckedChanged);
            // 
            // tsmiSoundVolume_0_5
            // 
            this.tsmiSoundVolume_0_5.CheckOnClick = true;
            this.tsmiSoundVolume_0_5.Name = "tsmiSoundVolume_0_5";
            this.tsmiSoundVolume_0_5.Size = new System.Drawing.Size(107, 22);
            this.tsmiSoundVolume_0_5.Text = "0.5";
            this.tsmiSoundVolume_0_5.CheckedChanged += new System.EventHandler(this.tsmiSoundVolume_CheckedChanged);
            // 
            // tsmiSoundVolume_0_25
            // 
            this.tsmiSoundVolume_0_25.CheckOnClick = true;
            this.tsmiSoundVolume_0_25.Name = "tsmiSoundVolume_0_25";
            this.tsmiSoundVolume_0_25.Size = new System.Drawing.Size(107, 22);
            this.tsmiSoundVolume_0_25.Text = "0.25";
            this.tsmiSoundVolume_0_25.CheckedChanged += new System.EventHandler(this.tsmiSoundVolume_CheckedChanged);
            // 
            // tsmiSoundVolume_0_0
            // 
            this.tsmiSoundVolume_0_0.CheckOnClick = true;
            this.tsmiSoundVolume_0_0.Name = "tsmiSoundVolume_0_0";
            this.tsmiSoundVolume_0_0.Size = new System.Drawing.Size(107, 22);
            this.tsmiSoundVolume_0_0.Text = "0.0";
            this.tsmiSoundVolume_0_0.CheckedChanged += new System.EventHandler(this.tsmiSoundVolume_CheckedChanged);
            // 
            // tsmiPerformanceGroup
            // 
            this.tsmiPerformanceGroup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiPerf_OmitFrames,
            this.tsmiPerf_DecodeOnlyVisibleCams,
            this.tsmiPerf_HighSpeedImageScale,
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale});
            this.tsmiPerformanceGroup.Image = global::ExpertM4.Properties.Resources.ToolStrip_Performance;
            this.tsmiPerformanceGroup.Name = "tsmiPerformanceGroup";
            this.tsmiPerformanceGroup.Size = new System.Drawing.Size(278, 22);
            this.tsmiPerformanceGroup.Text = "Призводительность";
            // 
            // tsmiPerf_OmitFrames
            // 
            this.tsmiPerf_OmitFrames.CheckOnClick = true;
            this.tsmiPerf_OmitFrames.Name = "tsmiPerf_OmitFrames";
            this.tsmiPerf_OmitFrames.Size = new System.Drawing.Size(288, 22);
            this.tsmiPerf_OmitFrames.Text = "Пропускать кадры";
            this.tsmiPerf_OmitFrames.ToolTipText = "Пропускать (не декодировать) кадры если их обработка замедлит воспроизведение.\r\nВ" +
                " целях поддержания воспроизведения в реальном времени на слабых ПК, в ущерб част" +
                "оте кадров видео.";
            this.tsmiPerf_OmitFrames.CheckedChanged += new System.EventHandler(this.tsmiPerf_OmitFrames_CheckedChanged);
            // 
            // tsmiPerf_DecodeOnlyVisibleCams
            // 
            this.tsmiPerf_DecodeOnlyVisibleCams.CheckOnClick = true;
            this.tsmiPerf_DecodeOnlyVisibleCams.Name = "tsmiPerf_DecodeOnlyVisibleCams";
            this.tsmiPerf_DecodeOnlyVisibleCams.Size = new System.Drawing.Size(288, 22);
            this.tsmiPerf_DecodeOnlyVisibleCams.Text = "Декодировать только видимые камеры";
            this.tsmiPerf_DecodeOnlyVisibleCams.ToolTipText = "На время разворачивания одной камеры на всю область воспроизведения остальные кам" +
                "еры\r\nперестают декодировать кадры.\r\nНа слабых ПК даёт возможность снизить наг" +
                "рузку на ЦП.";
            this.tsmiPerf_DecodeOnlyVisibleCams.CheckedChanged += new System.EventHandler(this.tsmiPerf_DecodeOnlyVisibleCams_CheckedChanged);
            // 
            // tsmiPerf_HighSpeedImageScale
            // 
            this.tsmiPerf_HighSpeedImageScale.CheckOnClick = true;
            this.tsmiPerf_HighSpeedImageScale.Name = "tsmiPerf_HighSpeedImageScale";
            this.tsmiPerf_HighSpeedImageScale.Size = new System.Drawing.Size(288, 22);
            this.tsmiPerf_HighSpeedImageScale.Text = "Упрощённое масштабирование кадра";
            this.tsmiPerf_HighSpeedImageScale.ToolTipText = "Ускоренный вариант масштабирования изображения кадра на экране.\r\nПозволяет повыси" +
                "ть производительность на слабых ПК в ущерб качеству.";
            this.tsmiPerf_HighSpeedImageScale.CheckedChanged += new System.EventHandler(this.tsmiPerf_HighSpeedImageScale_CheckedChanged);
            // 
            // tsmiPerf_ImageDecodeYUV2RGBfromSWSCale
            // 
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.CheckOnClick = true;
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Name = "tsmiPerf_ImageDecodeYUV2RGBfromSWSCale";
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Size = new System.Drawing.Size(288, 22);
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Text = "YUV->RGB средствами swscale";
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Visible = false;
            this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.CheckedChanged += new System.EventHandler(this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale_CheckedChanged);
            // 
            // tsmiFrameScales
            // 
            this.tsmiFrameScales.BackColor = System.Drawing.Color.PaleGreen;
            this.tsmiFrameScales.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFrameScale_Original,
            this.toolStripMenuItem1,
            this.tsmiFrameScale_5x4,
            this.tsmiFrameScale_4x3,
            this.tsmiFrameScale_16x9});
            this.tsmiFrameScales.Image = global::ExpertM4.Properties.Resources.ToolStrip_FrameScale;
            this.tsmiFrameScales.Name = "tsmiFrameScales";
            this.tsmiFrameScales.Size = new System.Drawing.Size(278, 22);
            this.tsmiFrameScales.Text = "Пропорции кадра";
            this.tsmiFrameScales.Visible = false;
            // 
            // tsmiFrameScale_Original
            // 
            this.tsmiFrameScale_Original.CheckOnClick = true;
            this.tsmiFrameScale_Original.Name = "tsmiFrameScale_Original";
            this.tsmiFrameScale_Original.Size = new System.Drawing.Size(134, 22);
            this.tsmiFrameScale_Original.Text = "Оригинал";
            this.tsmiFrameScale_Original.CheckedChanged += new System.EventHandler(this.tsmiFrameScale_CheckedChanged);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(131, 6);
            // 
            // tsmiFrameScale_5x4
            // 
            this.tsmiFrameScale_5x4.CheckOnClick = true;
            this.tsmiFrameScale_5x4.Name = "tsmiFrameScale_5x4";
            this.tsmiFrameScale_5x4.Size = new System.Drawing.Size(134, 22);
            this.tsmiFrameScale_5x4.Text = "5 x 4";
            this.tsmiFrameScale_5x4.CheckedChanged += new System.EventHandler(this.tsmiFrameScale_CheckedChanged);
            // 
            // tsmiFrameScale_4x3
            // 
            this.tsmiFrameScale_4x3.CheckOnClick = true;
            this.tsmiFrameScale_4x3.Name = "tsmiFrameScale_4x3";
            this.tsmiFrameScale_4x3.Size = new System.Drawing.Size(134, 22);
            this.tsmiFrameScale_4x3.Text = "4 x 3";
            this.tsmiFrameScale_4x3.CheckedChanged += new System.EventHandler(this.tsmiFrameScale_CheckedChanged);
            // 
            // tsmiFrameScale_16x9
            // 
            this.tsmiFrameScale_16x9.CheckOnClick = true;
            this.tsmiFrameScale_16x9.Name = "tsmiFrameScale_16x9";
            this.tsmiFrameScale_16x9.Size = new System.Drawing.Size(134, 22);
            this.tsmiFrameScale_16x9.Text = "16 x 9";
            this.tsmiFrameScale_16x9.CheckedChanged += new System.EventHandler(this.tsmiFrameScale_CheckedChanged);
            // 
            // tsmiSoundFormats
            // 
            this.tsmiSoundFormats.BackColor = System.Drawing.Color.PaleGreen;
            this.tsmiSoundFormats.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSoundFormat_PCM_8bit,
            this.tsmiSoundFormat_PCM_16bit,
            this.tsmiSoundFormat_G711_MuLaw,
            this.tsmiSoundFormat_G711_ALaw});
            this.tsmiSoundFormats.Name = "tsmiSoundFormats";
            this.tsmiSoundFormats.Size = new System.Drawing.Size(278, 22);
            this.tsmiSoundFormats.Text = "Формат звука";
            this.tsmiSoundFormats.Visible = false;
            // 
            // tsmiSoundFormat_PCM_8bit
            // 
            this.tsmiSoundFormat_PCM_8bit.CheckOnClick = true;
            this.tsmiSoundFormat_PCM_8bit.Name = "tsmiSoundFormat_PCM_8bit";
            this.tsmiSoundFormat_PCM_8bit.Size = new System.Drawing.Size(158, 22);
            this.tsmiSoundFormat_PCM_8bit.Text = "PCM (8 бит)";
            this.tsmiSoundFormat_PCM_8bit.CheckedChanged += new System.EventHandler(this.tsmiSoundFormat_CheckedChanged);
            // 
            // tsmiSoundFormat_PCM_16bit
            // 
            this.tsmiSoundFormat_PCM_16bit.CheckOnClick = true;
            this.tsmiSoundFormat_PCM_16bit.Name = "tsmiSoundFormat_PCM_16bit";
            this.tsmiSoundFormat_PCM_16bit.Size = new System.Drawing.Size(158, 22);
            this.tsmiSoundFormat_PCM_16bit.Text = "PCM (16 бит)";
            this.tsmiSoundFormat_PCM_16bit.CheckedChanged += new System.EventHandler(this.tsmiSoundFormat_CheckedChanged);
            // 
            // tsmiSoundFormat_G711_MuLaw
            // 
            this.tsmiSoundFormat_G711_MuLaw.CheckOnClick = true;
            this.tsmiSoundFormat_G711_MuLaw.Name = "tsmiSoundFormat_G711_MuLaw";
            this.tsmiSoundFormat_G711_MuLaw.Size = new System.Drawing.Size(158, 22);
            this.tsmiSoundFormat_G711_MuLaw.Text = "G.711 (MuLaw)";
            this.tsmiSoundFormat_G711_MuLaw.CheckedChanged += new System.EventHandler(this.tsmiSoundFormat_CheckedChanged);
            // 
            // tsmiSoundFormat_G711_ALaw
            // 
            this.tsmiSoundFormat_G711_ALaw.CheckOnClick = true;
            this.tsmiSoundFormat_G711_ALaw.Name = "tsmiSoundFormat_G711_ALaw";
            this.tsmiSoundFormat_G711_ALaw.Size = new System.Drawing.Size(158, 22);
            this.tsmiSoundFormat_G711_ALaw.Text = "G.711 (ALaw)";
            this.tsmiSoundFormat_G711_ALaw.CheckedChanged += new System.EventHandler(this.tsmiSoundFormat_CheckedChanged);
            // 
            // tsmiLine1
            // 
            this.tsmiLine1.Name = "tsmiLine1";
            this.tsmiLine1.Size = new System.Drawing.Size(275, 6);
            // 
            // tsmiShowMap
            // 
            this.tsmiShowMap.Checked = true;
            this.tsmiShowMap.CheckOnClick = true;
            this.tsmiShowMap.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiShowMap.Name = "tsmiShowMap";
            this.tsmiShowMap.Size = new System.Drawing.Size(278, 22);
            this.tsmiShowMap.Text = "Показывать карту";
            this.tsmiShowMap.CheckedChanged += new System.EventHandler(this.tsmiShowMap_CheckedChanged);
            // 
            // tsmiMapProviders
            // 
            this.tsmiMapProviders.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiMapProvider});
            this.tsmiMapProviders.Name = "tsmiMapProviders";
            this.tsmiMapProviders.Size = new System.Drawing.Size(278, 22);
            this.tsmiMapProviders.Text = "Провайдер карты";
            // 
            // tsmiMapProvider
            // 
            this.tsmiMapProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsmiMapProvider.Name = "tsmiMapProvider";
            this.tsmiMapProvider.Size = new System.Drawing.Size(164, 21);
            this.tsmiMapProvider.SelectedIndexChanged += new System.EventHandler(this.tsmiMapProvider_SelectedIndexChanged);
            // 
            // tsmiLine2
            // 
            this.tsmiLine2.Name = "tsmiLine2";
            this.tsmiLine2.Size = new System.Drawing.Size(275, 6);
            this.tsmiLine2.Visible = false;
            // 
            // tsmiPerf_ShowDebugInfo
            // 
            this.tsmiPerf_ShowDebugInfo.CheckOnClick = true;
            this.tsmiPerf_ShowDebugInfo.Name = "tsmiPerf_ShowDebugInfo";
            this.tsmiPerf_ShowDebugInfo.Size = new System.Drawing.Size(278, 22);
            this.tsmiPerf_ShowDebugInfo.Text = "Отображать служебную информацию";
            this.tsmiPerf_ShowDebugInfo.Visible = false;
            this.tsmiPerf_ShowDebugInfo.CheckedChanged += new System.EventHandler(this.tsmiPerf_ShowDebugInfo_CheckedChanged);
            // 
            // panelGlobal
            // 
            this.panelGlobal.Controls.Add(this.splitContainerGlobal);
            this.panelGlobal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGlobal.Location = new System.Drawing.Point(0, 0);
            this.panelGlobal.Name = "panelGlobal";
            this.panelGlobal.Size = new System.Drawing.Size(642, 540);
            this.panelGlobal.TabIndex = 15;
            // 
            // splitContainerMap
            // 
            this.splitContainerMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerMap.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainerMap.Location = new System.Drawing.Point(0, 25);
            this.splitContainerMap.Name = "splitContainerMap";
            // 
            // splitContainerMap.Panel1
            // 
            this.splitContainerMap.Panel1.Controls.Add(this.panelGlobal);
            // 
            // splitContainerMap.Panel2
            // 
            this.splitContainerMap.Panel2.Controls.Add(this.MainMap);
            this.splitContainerMap.Size = new System.Drawing.Size(899, 540);
            this.splitContainerMap.SplitterDistance = 642;
            this.splitContainerMap.TabIndex = 16;
            // 
            // MainMap
            // 
            this.MainMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainMap.Location = new System.Drawing.Point(0, 0);
            this.MainMap.Name = "MainMap";
            this.MainMap.Size = new System.Drawing.Size(253, 540);
            this.MainMap.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(899, 565);
            this.Controls.Add(this.splitContainerMap);
            this.Controls.Add(this.toolStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ExpertM4";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.splitContainerGlobal.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerGlobal)).EndInit();
            this.splitContainerGlobal.ResumeLayout(false);
            this.panelSplitPanel.ResumeLayout(false);
            this.panelMapRecords.ResumeLayout(false);
            this.pGroupButton2.ResumeLayout(false);
            this.pGroupButton1.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panelGlobal.ResumeLayout(false);
            this.splitContainerMap.Panel1.ResumeLayout(false);
            this.splitContainerMap.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMap)).EndInit();
            this.splitContainerMap.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion

        private System.Windows.Forms.Button bPlay;
        private System.Windows.Forms.Button bPause;
        private System.Windows.Forms.Button bStop;
        private System.Windows.Forms.Timer timerPositionUpdate;
        private MapRecords mapRecords;
        private System.Windows.Forms.SplitContainer splitContainerGlobal;
        private System.Windows.Forms.Panel pGroupButton2;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripDropDownButton tsddbOperations;
        private System.Windows.Forms.ToolStripMenuItem tsmiOpenDir;
        private System.Windows.Forms.ToolStripMenuItem tsmiOpenBktFiles;
        private System.Windows.Forms.ToolStripMenuItem tsmiPosFromTime;
        private System.Windows.Forms.ToolStripMenuItem tsmiRecoveryAllData;
        private System.Windows.Forms.Panel panelGlobal;
        private System.Windows.Forms.Panel panelSplitPanel;
        private System.Windows.Forms.Panel pGroupButton1;
        private System.Windows.Forms.Panel panelMapRecords;
        private System.Windows.Forms.Button bZoomOut;
        private System.Windows.Forms.Button bZoomIn;
        private System.Windows.Forms.ToolStripDropDownButton tsddbSettings;
        private System.Windows.Forms.ToolStripMenuItem tsmiAudio;
        private System.Windows.Forms.ToolStripMenuItem tsmiAudioChannel_1;
        private System.Windows.Forms.ToolStripMenuItem tsmiAudioChannel_2;
        private System.Windows.Forms.ToolStripMenuItem tsmiAudioChannel_3;
        private System.Windows.Forms.ToolStripMenuItem tsmiAudioChannel_4;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundVolume;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundVolume_1_0;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundVolume_0_75;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundVolume_0_5;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundVolume_0_25;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundVolume_0_0;
        private System.Windows.Forms.ToolStripMenuItem tsmiPerformanceGroup;
        private System.Windows.Forms.ToolStripMenuItem tsmiPerf_OmitFrames;
        private System.Windows.Forms.ToolStripMenuItem tsmiPerf_DecodeOnlyVisibleCams;
        private System.Windows.Forms.ToolStripMenuItem tsmiPerf_HighSpeedImageScale;
        private System.Windows.Forms.ToolStripMenuItem tsmiPerf_ShowDebugInfo;
        private System.Windows.Forms.ToolStripMenuItem tsmiFrameScales;
        private System.Windows.Forms.ToolStripMenuItem tsmiFrameScale_Original;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem tsmiFrameScale_4x3;
        private System.Windows.Forms.ToolStripMenuItem tsmiFrameScale_5x4;
        private System.Windows.Forms.ToolStripMenuItem tsmiFrameScale_16x9;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundFormats;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundFormat_PCM_8bit;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundFormat_G711_MuLaw;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundFormat_G711_ALaw;
        private System.Windows.Forms.ToolStripMenuItem tsmiSoundFormat_PCM_16bit;
        private System.Windows.Forms.SplitContainer splitContainerMap;
        private System.Windows.Forms.ToolStripSeparator tsmiLine1;
        private System.Windows.Forms.ToolStripMenuItem tsmiShowMap;
        private System.Windows.Forms.ToolStripMenuItem tsmiMapProviders;
        private System.Windows.Forms.ToolStripComboBox tsmiMapProvider;
        private System.Windows.Forms.ToolStripSeparator tsmiLine2;
        private ExpertM4.MapGeo MainMap;
        private System.Windows.Forms.ToolStripMenuItem tsmiPerf_ImageDecodeYUV2RGBfromSWSCale;
    }
}
