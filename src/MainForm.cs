/*
 * Main window that opens recorder data, orders its basket files by time and drives playback. A
 * folder or a set of chosen bkt files goes through LoadData, which builds the per-file index list,
 * rotates it to start at the oldest recording and hands the file paths to StreamManager, the
 * records to MapRecords and the coordinates to MapGeo. MapRecords.SetPosition is multicast to
 * StreamManager.SetPosition and ViewResetOnSetPosition, so one timeline seek moves the streams,
 * the view and the map together. A timer polls the shared playback time in streamManager.dtmSync
 * under its lock. Settings are read in the constructor and written on close.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using NLog;
using System.Diagnostics;
using System.Configuration;
using GMap.NET.MapProviders;

namespace ExpertM4
{
    public partial class MainForm : Form, IMessageFilter
    {
        /// <summary>
        /// Class-wide NLog logger, used for warnings and debug traces about file loading and
        /// ordering.
        /// </summary>
        static private readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Window message codes compared in ProcessCmdKey so arrow seeking reacts only to key-down
        /// messages, including system key-down (keys pressed with Alt).
        /// </summary>
        const int WM_KEYDOWN = 0x100;
        const int WM_KEYUP = 0x101;
        const int WM_SYSKEYDOWN = 0x0104;

        /// <summary>
        /// Owns decoding and playback; its dtmSync.value holds the current playback time and must
        /// be read under dtmSync.synch.
        /// </summary>
        private StreamManager streamManager;
        private ViewPanel view;
        /// <summary>
        /// Captured in the constructor after InitializeComponent; streamManager_stopEvent posts
        /// through it so its control changes run on the form's thread whichever thread raises the
        /// event.
        /// </summary>
        private SynchronizationContext synchContext;
        /// <summary>
        /// When non-null, tsmiOpenDir_Click removes it from panelMapRecords and shows mapRecords
        /// and the zoom buttons again, and each timer tick sets its Value.
        /// </summary>
        private ProgressBar pbPositionOneBktFile;
        /// <summary>
        /// Two-state flag for bPause: false after Play, Stop or a load; set true by the first Pause
        /// click, after which each click steps one frame instead of pausing.
        /// </summary>
        private bool stepOneFrame;
        /// <summary>
        /// Result of StreamManager.AudioInit; when false the audio menus are disabled and emptied,
        /// and LoadSettings and SaveSettings skip every audio setting.
        /// </summary>
        public bool audioInit;
        /// <summary>
        /// Full bkt paths in playback order, built by LoadData; null until a load succeeds, which
        /// tsmiShowMap_CheckedChanged checks before offering to load coordinates.
        /// </summary>
        private List<string> fileNames;
        private string pathDir;
        /// <summary>
        /// Index list and folder of the last successful load, kept so MainMap.LoadCoords can be run
        /// later when the map is switched on.
        /// </summary>
        private List<Records.FileIDX> filesIDX;
        /// <summary>
        /// Measures each timer tick; the elapsed milliseconds go to
        /// mapRecords.debugComputeTimeUpdateTime.
        /// </summary>
        private Stopwatch swTimeUpdateTime = new Stopwatch();

        /// <summary>
        /// Order matters: controls must exist before their Tags are set, Tags and streamManager
        /// must exist before LoadSettings, because setting Checked there fires CheckedChanged
        /// handlers that unbox the Tags and call streamManager and view, and audioInit must be
        /// known before LoadSettings decides whether to touch audio.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            // The filter is registered for the form's lifetime and removed by the FormClosed
            // lambda, so Application stops calling PreFilterMessage on a closed form.
            Application.AddMessageFilter(this);
            FormClosed += new FormClosedEventHandler((s, e) => { 
                Application.RemoveMessageFilter(this);
            });
            // With Panel2 fixed, resizing the form changes only the video panel's height; the
            // timeline strip in Panel2 keeps its height.
            this.splitContainerGlobal.FixedPanel = FixedPanel.Panel2;

            // Channel tags are 0-based indexes passed to StreamManager; the settings file stores
            // them 1-based, so LoadSettings subtracts one and SaveSettings adds one.
            this.tsmiAudioChannel_1.Tag = 0;
            this.tsmiAudioChannel_2.Tag = 1;
            this.tsmiAudioChannel_3.Tag = 2;
            this.tsmiAudioChannel_4.Tag = 3;

            // Tags are boxed floats and are unboxed with (float) in LoadSettings, SaveSettings and
            // tsmiSoundVolume_CheckedChanged; a tag of any other numeric type would make that
            // unboxing throw InvalidCastException.
            this.tsmiSoundVolume_0_0.Tag = (float)0.0;
            this.tsmiSoundVolume_0_25.Tag = (float)0.25;
            this.tsmiSoundVolume_0_5.Tag = (float)0.5;
            this.tsmiSoundVolume_0_75.Tag = (float)0.75;
            this.tsmiSoundVolume_1_0.Tag = (float)1.0;

            // Tags are height-to-width ratios unboxed as double?: 3/4 = 0.75, 4/5 = 0.8, 9/16 =
            // 0.5625; the null tag of the original item becomes a null UserFrameScale.
            this.tsmiFrameScale_Original.Tag = null;
            this.tsmiFrameScale_4x3.Tag = 0.75;
            this.tsmiFrameScale_5x4.Tag = 0.8000;
            this.tsmiFrameScale_16x9.Tag = 0.5625;

            // Each format item carries the OpenAL format that tsmiSoundFormat_CheckedChanged
            // assigns to streamManager.SoundFormat.
            this.tsmiSoundFormat_PCM_8bit.Tag = OpenTK.Audio.OpenAL.ALFormat.Mono8;
            this.tsmiSoundFormat_PCM_16bit.Tag = OpenTK.Audio.OpenAL.ALFormat.Mono16;
            this.tsmiSoundFormat_G711_MuLaw.Tag = OpenTK.Audio.OpenAL.ALFormat.MonoMuLawExt;
            this.tsmiSoundFormat_G711_ALaw.Tag = OpenTK.Audio.OpenAL.ALFormat.MonoALawExt;

            this.synchContext = SynchronizationContext.Current;
            this.pbPositionOneBktFile = null;
            this.stepOneFrame = false;

            this.streamManager = new StreamManager();
            // ViewPanel draws into Panel1 of splitContainerGlobal, above the timeline strip.
            this.view = new ViewPanel(this.streamManager, this.splitContainerGlobal.Panel1);
            // Delegates run in subscription order, so on a timeline seek the streams are
            // repositioned before ViewResetOnSetPosition clears the view and moves the map.
            this.mapRecords.SetPosition += new MapRecords.SetPositionHandle(this.streamManager.SetPosition);
            this.streamManager.stopEvent += new EventHandler(streamManager_stopEvent);
            this.mapRecords.SetPosition += new MapRecords.SetPositionHandle(this.ViewResetOnSetPosition);

            // Audio must be initialised before LoadSettings, which applies the volume and channels
            // only when this is true.
            this.audioInit = this.streamManager.AudioInit();

            this.fileNames = null;

            // Every GMap provider goes into the combo box; LoadSettings then selects one, which
            // fires tsmiMapProvider_SelectedIndexChanged.
            tsmiMapProvider.Items.AddRange(GMapProviders.List.ToArray());

            LoadSettings();
        }

        /// <summary>
        /// Runs after the constructor, so LoadSettings has already touched the audio menus; on
        /// audio failure they are disabled and emptied so none of their handlers can run later.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            this.Text = "Эксперт-М4 v" + Application.ProductVersion;

            this.view.Load();

            if (!this.audioInit)
            {
                MessageBox.Show("Не удалось инициализировать аудиоустройство.\nАудио будет не доступно.",
                    "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                this.tsmiAudio.Enabled = false;
                this.tsmiSoundVolume.Enabled = false;
                this.tsmiSoundFormats.Enabled = false;
                this.tsmiAudio.DropDownItems.Clear();
                this.tsmiSoundVolume.DropDownItems.Clear();
                this.tsmiSoundFormats.DropDownItems.Clear();
            }
            
            // The map control is initialised last, after the view and audio checks.
            this.MainMap.InitMap();
        }

        /// <summary>
        /// Sizes the bottom panel to just fit the button stack: with splitter width 1 and bZoomOut
        /// at Y 26 with height 25, a 540-pixel container gets 540 - (1 + 26 + 25) = 488.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            this.splitContainerGlobal.SplitterDistance = this.splitContainerGlobal.Height -
                (this.splitContainerGlobal.SplitterWidth + this.bZoomOut.Location.Y + this.bZoomOut.Size.Height);
        }


        /// <summary>
        /// Settings are saved before Release so the view and stream manager still hold the values
        /// being read.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.SaveSettings();

            this.streamManager.Release();
            this.view.Release();
            this.MainMap.Release();
        }


        #region Load Settings and Save Settings

        /// <summary>
        /// Menu items are set from the stored values, not only the objects; setting Checked fires
        /// each item's handler, which pushes the value to streamManager or view again.
        /// ShowDebugInfo, frame scale and sound format always start at fixed defaults whatever the
        /// file holds.
        /// </summary>
        private void LoadSettings()
        {
            SettingsSection cfg = SettingsSection.GetConfig();


            this.view.ShowDebugInfo = false;
            this.tsmiPerf_ShowDebugInfo.Checked = this.view.ShowDebugInfo;

            
            this.view.HighSpeedImageScaleQuality = cfg.HighSpeedImageScaleQuality.value;
            this.tsmiPerf_HighSpeedImageScale.Checked = this.view.HighSpeedImageScaleQuality;


            this.streamManager.OmitFrames = cfg.OmitFrames.value;
            this.tsmiPerf_OmitFrames.Checked = this.streamManager.OmitFrames;


            this.streamManager.DecodeOnlyVisibleCams = cfg.DecodeOnlyVisibleCams.value;
            this.tsmiPerf_DecodeOnlyVisibleCams.Checked = this.streamManager.DecodeOnlyVisibleCams;


            this.view.UserFrameScale = null;
            this.tsmiFrameScale_Original.Checked = true;


            if (this.audioInit)
            {
                this.streamManager.SoundFormat = OpenTK.Audio.OpenAL.ALFormat.MonoMuLawExt;
                this.tsmiSoundFormat_G711_MuLaw.Checked = true;


                // Snaps the stored volume up to the nearest menu level by scanning from the last
                // item (0.0) toward the first (1.0): a stored 0.3 fails 0.0 and 0.25 and stops at
                // 0.5; anything above 1.0 falls through to index 0.
                float volume = cfg.SoundVolume.value;

                for (int i = this.tsmiSoundVolume.DropDownItems.Count - 1; i >= 0; i--)
                {
                    float val = (float)this.tsmiSoundVolume.DropDownItems[i].Tag;
                    if (volume <= val || i == 0)
                    {
                        ((ToolStripMenuItem)this.tsmiSoundVolume.DropDownItems[i]).Checked = true;
                        volume = val;
                        break;
                    }
                }

                // Called explicitly because checking an item that is already checked, such as the
                // designer-checked 1.0, fires no CheckedChanged and would leave the volume unset.
                this.streamManager.SetSoundVolume(volume);

                // A channel item ends up checked only if the configured list holds its 1-based
                // number; unchecking fires tsmiAudioChannel_CheckedChanged, which disables
                // decoding of that channel.
                foreach (ToolStripMenuItem tsmi in this.tsmiAudio.DropDownItems)
                {
                    int channelNum = (int)tsmi.Tag;
                    bool tsmiChecked = false;
                    foreach (SoundChannelElement sce in cfg.SoundChannels)
                    {
                        if (sce.value - 1 == channelNum)
                        {
                            tsmiChecked = true;
                            break;
                        }
                    }
                    tsmi.Checked = tsmiChecked;
                }
            }

            // Setting false here fires tsmiShowMap_CheckedChanged, which collapses the map panel
            // and narrows the form.
            this.tsmiShowMap.Checked = cfg.Map.ShowMap;
            // OpenStreetMap is the fallback when no provider name in GMapProviders.List matches
            // the stored name.
            this.MainMap.MapProvider = GMapProviders.OpenStreetMap;
            foreach (GMapProvider gmp in GMapProviders.List)
            {
                if (gmp.Name == cfg.Map.MapProvider)
                {
                    this.MainMap.MapProvider = gmp;
                    break;
                }
            }
            this.tsmiMapProvider.SelectedItem = this.MainMap.MapProvider;
        }

        /// <summary>
        /// Writes to the executable's configuration file; if the settings section is missing
        /// nothing is saved. Audio values are written only when audio was initialised, otherwise
        /// the stored ones stay.
        /// </summary>
        private void SaveSettings()
        {
            Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            SettingsSection ourProgSection = SettingsSection.GetConfig(cfg);

            if (ourProgSection == null)
                return;


            ourProgSection.ShowDebugInfo.value = this.view.ShowDebugInfo;


            ourProgSection.HighSpeedImageScaleQuality.value = this.view.HighSpeedImageScaleQuality;


            ourProgSection.OmitFrames.value = this.streamManager.OmitFrames;

            ourProgSection.DecodeOnlyVisibleCams.value = this.streamManager.DecodeOnlyVisibleCams;

            if (this.audioInit)
            {
                // The first checked volume item wins; the radio-style handler keeps exactly one
                // checked.
                foreach (ToolStripMenuItem tsmi in this.tsmiSoundVolume.DropDownItems)
                {
                    if (tsmi.Checked)
                    {
                        float vol = (float)tsmi.Tag;
                        ourProgSection.SoundVolume.value = vol;
                        break;
                    }
                }

                // The stored channel list is emptied and rebuilt from the checked items,
                // converting each 0-based tag back to a 1-based number.
                while (ourProgSection.SoundChannels.Count > 0)
                {
                    ourProgSection.SoundChannels.RemoveFirstElement();
                }
                foreach (ToolStripMenuItem tsmi in this.tsmiAudio.DropDownItems)
                {
                    if (tsmi.Checked)
                    {
                        int channelNum = (int)tsmi.Tag;
                        ourProgSection.SoundChannels.Add(new SoundChannelElement { value = (channelNum + 1) });
                    }
                }
            }

            ourProgSection.Map.ShowMap = this.tsmiShowMap.Checked;
            ourProgSection.Map.MapProvider = this.MainMap.MapProvider.Name;
            // Full mode writes every property of the section, not only changed ones.
            cfg.Save(ConfigurationSaveMode.Full);
        }

        #endregion

        /// <summary>
        /// Opening other data is blocked while playing so the loaded file list is not replaced
        /// under the stream manager; Pause is reset to its pause icon and state.
        /// </summary>
        private void bPlay_Click(object sender, EventArgs e)
        {
            this.bPlay.Enabled = false;
            
            this.tsmiOpenDir.Enabled = false;
            this.tsmiOpenBktFiles.Enabled = false;

            this.mapRecords.Play();
            this.streamManager.Play();

            this.bPause.Enabled = true;
            this.bStop.Enabled = true;
            this.stepOneFrame = false;
            this.bPause.Image = Properties.Resources.Playback_Pause;
            this.toolTip.SetToolTip(this.bPause, "Приостановить воспроизведение");
        }

        /// <summary>
        /// First click pauses streams and timeline and switches the button to step mode; while
        /// paused, each further click asks StreamManager for one more frame.
        /// </summary>
        private void bPause_Click(object sender, EventArgs e)
        {
            if (!this.stepOneFrame)
            {
                this.streamManager.Pause();
                this.mapRecords.StopPlay();

                this.bPlay.Enabled = true;

                this.stepOneFrame = true;
                this.bPause.Image = Properties.Resources.Playback_StepFrame;
                this.toolTip.SetToolTip(this.bPause, "Кадр вперёд");
            }
            else
                this.streamManager.StepOneFrame();
        }

        /// <summary>
        /// Stops streams and timeline, clears the view and returns the buttons and open commands to
        /// their idle state, including the pause icon.
        /// </summary>
        private void bStop_Click(object sender, EventArgs e)
        {
            this.streamManager.Stop();
            this.mapRecords.StopPlay();

            this.view.Reset();

            this.bPlay.Enabled = true;
            
            this.tsmiOpenDir.Enabled = true;
            this.tsmiOpenBktFiles.Enabled = true;

            this.bPause.Enabled = false;
            this.bStop.Enabled = false;
            this.stepOneFrame = false;
            this.bPause.Image = Properties.Resources.Playback_Pause;
            this.toolTip.SetToolTip(this.bPause, "Приостановить воспроизведение");
        }

        /// <summary>
        /// Only the reference is copied under the lock; the conversions and control updates run
        /// outside it so the playback side is held as briefly as possible.
        /// </summary>
        private void timerPositionUpdate_Tick(object sender, EventArgs e)
        {
            this.swTimeUpdateTime.Restart();
            Common.DateTimeMicrosecond dt;
            lock (this.streamManager.dtmSync.synch)
            {
                dt = this.streamManager.dtmSync.value;
            }

            DateTime? dtmin = null;
            // A null time leaves both the timeline and the map untouched for this tick.
            if (dt != null)
                dtmin = dt.GetDateTime();

            long nanosInPixel = 0L;
            long debugcRecTimeTicks = 0L;


                
            if (dt != null)
            {
                this.mapRecords.UpdateTime(dt);
            }
            if (dtmin != null)
                this.MainMap.UpdateTime((DateTime)dtmin);
                        
            if (this.pbPositionOneBktFile != null)
            {
                // The ratio is clamped to 1.0 and scaled to the bar's range, so 0.4 with Maximum
                // 100 gives 40.
                double value = (double)debugcRecTimeTicks / (double)nanosInPixel;
                if (value > 1.0)
                    value = 1.0;
                pbPositionOneBktFile.Value = (int)(value * pbPositionOneBktFile.Maximum);
            }

            this.swTimeUpdateTime.Stop();
            this.mapRecords.debugComputeTimeUpdateTime = (int)this.swTimeUpdateTime.ElapsedMilliseconds;
        }

        /// <summary>
        /// Posts asynchronously to the form's thread; unlike bStop_Click it does not reset the view
        /// or the pause icon and tooltip.
        /// </summary>
        void streamManager_stopEvent(object sender, EventArgs e)
        {
            synchContext.Post(o =>
            {
                this.streamManager.Stop();
                this.mapRecords.StopPlay();

                this.bPlay.Enabled = true;
                tsmiOpenDir.Enabled = true;
                tsmiOpenBktFiles.Enabled = true;

                this.bPause.Enabled = false;
                this.bStop.Enabled = false;
                this.stepOneFrame = false;
            }, null);

        }


        #region Операции в меню

        /// <summary>
        /// Sets the text for mapRecords at the moment its tooltip is about to appear.
        /// </summary>
        private void toolTip_Popup(object sender, PopupEventArgs e)
        {
            if (e.AssociatedControl == this.mapRecords)
                this.toolTip.SetToolTip(this.mapRecords, "mapRecords");
        }

        /// <summary>
        /// Opens a recorder folder: checks it, reads the two udf files to rebuild the order in
        /// which baskets were written, and passes that order of basket ids to LoadData.
        /// </summary>
        private void tsmiOpenDir_Click(object sender, EventArgs e)
        {
            string pathDir = null;
            using (FolderBrowserDialog openPathDir = new FolderBrowserDialog())
            {
                openPathDir.Description = @"Расположение исходных файлов";
                openPathDir.ShowNewFolderButton = false;
                if (openPathDir.ShowDialog() != DialogResult.OK)
                    return;
                pathDir = openPathDir.SelectedPath;
            }

            // Refuses only a missing drive root, such as an unreadable card; a missing subfolder
            // passes on and fails later when the udf file cannot be loaded.
            if (!System.IO.Directory.Exists(pathDir) && System.IO.Path.GetPathRoot(pathDir) == pathDir)
            {
                MessageBox.Show(String.Format("Указанное место недоступно.\n{0}\n" +
                    "Если это SD-карта и она отформатирована устройством в файловую систему Ext,\n" +
                    "то возможно не установлен специальный драйвер.\nОзнакомьтесь с руководством пользователя!",
                    pathDir), "Нет данных", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Presence of this file marks data from another recorder type; the method stops with a
            // warning.
            if (System.IO.File.Exists(pathDir + @"\iframeindex.avx"))
            {
                MessageBox.Show("Вы пытаетесь открыть данные другой типа видеорегистратора.\n" +
                    "Для этих данных используйте ПО Эксперт-М2 ГЛОНАСС", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Restores the timeline view if the progress bar had replaced it.
            if (this.pbPositionOneBktFile != null)
            {
                this.panelMapRecords.Controls.Remove(this.pbPositionOneBktFile);
                this.mapRecords.Visible = true;
                this.pbPositionOneBktFile = null;
                this.pGroupButton1.Visible = true;
            }

            this.tsmiPosFromTime.Enabled = false;

            // bkt_rec_info.udf supplies the bid of the current basket; bktmgr.udf lists every
            // basket slot with its bid and save flag.
            Basket.FileHeaderBktrecinfoUDF fileHeaderBktRecInfoUdf = new Basket.FileHeaderBktrecinfoUDF();
            if (!Records.LoadBktRecInfoUdfFile(pathDir + @"\bkt_rec_info.udf", ref fileHeaderBktRecInfoUdf))
            {
                MessageBox.Show("Не удалось загрузить файл bkt_rec_info.udf", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Basket.FileHeaderBktmgrUDF fileHeaderBktmgrUdf = new Basket.FileHeaderBktmgrUDF();
            List<Basket.DataBktmgrUDF> dataBktmgrUdf = new List<Basket.DataBktmgrUDF>();
            if (!Records.LoadBktMgrUdfFile(pathDir + @"\bktmgr.udf", ref fileHeaderBktmgrUdf, ref dataBktmgrUdf))
            {
                MessageBox.Show("Не удалось загрузить файл bktmgr.udf", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            List<uint> fileIds = new List<uint>();
            logger.Debug("Получаем список файлов в порядке использования (bid[{0}])...", fileHeaderBktRecInfoUdf.bid);

            uint id = 0;
            bool found = false;
            // Finds the slot holding the current bid, searching from the last slot; if none
            // matches, the start is set to the last slot so the walk below begins at slot 0.
            for (int i = (int)fileHeaderBktmgrUdf.bkt_count - 1; i >= 0; i--)
            {
                if (dataBktmgrUdf[i].bid == fileHeaderBktRecInfoUdf.bid)
                {
                    id = (uint)i;
                    logger.Debug("Найден id[{0}]", id);
                    found = true;
                    break;
                }
            }
            if (!found)
                id = (uint)(dataBktmgrUdf.Count - 1);
            
            // Walks the slots circularly from the one after the current basket, keeping full or
            // in-use baskets, and stops at the current basket or after bkt_count steps; with 4
            // slots and the current in slot 1 the order is 2, 3, 0, 1.
            id++;
            uint steps = 0;
            while (true)
            {
                if (id >= fileHeaderBktmgrUdf.bkt_count)
                    id = 0;
                Basket.DataBktmgrUDF data = dataBktmgrUdf[(int)id];
                if (data.save_flag == Basket.save_flag_enum.SF_FULL ||
                    data.save_flag == Basket.save_flag_enum.SF_USYNG)
                    fileIds.Add(data.bid);

                if (data.bid == fileHeaderBktRecInfoUdf.bid || ++steps >= fileHeaderBktmgrUdf.bkt_count)
                    break;

                id++;
            }

            LoadData(fileIds, pathDir, null);
        }

        /// <summary>
        /// Builds or takes the per-file index list, rotates it to start at the oldest recording,
        /// and on success loads streams, timeline and map; returns false only when
        /// ComputeRecordList gives null. When filesIDX is null, ids without a bkt file are removed
        /// from fileIds.
        /// </summary>
        private bool LoadData(List<uint> fileIds, string pathDir, List<Records.FileIDX> filesIDX = null)
        {
            if (filesIDX == null)
            {
                filesIDX = new List<Records.FileIDX>(fileIds.Count);

                List<uint> absentBktFiles = new List<uint>();
                List<uint> idxLoadError = new List<uint>();

                foreach (uint f in fileIds)
                {
                    string bktfile = String.Format("{0}\\{1:00000000}.bkt", pathDir, f);
                    if (!System.IO.File.Exists(bktfile))
                    {
                        logger.Warn("bkt-файл не найден [{0}]", bktfile);
                        absentBktFiles.Add(f);
                        continue;
                    }
                    string idxfile = String.Format("{0}\\{1:00000000}.idx", pathDir, f);

                    Records.FileIDX fi = null;
                    if (System.IO.File.Exists(idxfile))
                    {
                        fi = Records.LoadIdxFile(idxfile);
                    }
                    // A missing file, a failed load or a header bid of 0 all lead to a placeholder
                    // with the basket id set and null indexs, which marks it for recovery below.
                    if (fi == null || fi.fileHeader.bid == 0)
                    {
                        string msg = String.Format("Не удалось загрузить индексный файл {0:00000000}.idx\n" +
                            "Данные будут загружены из bkt-файла", f);
                        logger.Warn(msg);

                        idxLoadError.Add(f);

                        fi = new Records.FileIDX();
                        fi.fileHeader.id = Basket.IDX_HEADER_ID;
                        fi.fileHeader.bid = f;
                        fi.fileHeader.count = 0;
                        fi.indexs = null;
                    }
                    filesIDX.Add(fi);
                    if (fi != null)
                        logger.Debug("Загружен и добавлен индексный файл {0:00000000}.idx", f);
                }

                if (idxLoadError.Count > 0)
                {
                    List<Records.FileIDX> resListFileIDX = null;

                    using (RecoveryIdxForm recoveryIdxForm = new RecoveryIdxForm(idxLoadError, pathDir))
                    {
                        // The form's filesIDX is read whether or not the dialog returned OK.
                        // Placeholders with no match get an empty indexs.
                        if (recoveryIdxForm.ShowDialog() != DialogResult.OK)
                        {
                            logger.Info("Отказ пользователя от восстановления данных из части idx файлов");
                        }
                        resListFileIDX = recoveryIdxForm.filesIDX;
                    }

                    // Placeholders are matched to recovered entries by bid; a matched placeholder
                    // takes the recovered header and indexes.
                    foreach (Records.FileIDX fi in filesIDX)
                    {
                        if (fi.indexs == null)
                        {
                            foreach (Records.FileIDX ri in resListFileIDX)
                            {
                                if (ri.fileHeader.bid == fi.fileHeader.bid)
                                {
                                    fi.fileHeader = ri.fileHeader;
                                    fi.indexs = ri.indexs;
                                    break;
                                }
                            }
                            // Guarantees a non-null list so the ordering loop below can read Count
                            // for every entry.
                            if (fi.indexs == null) fi.indexs = new List<Basket.IndexData>();
                        }
                    }

                    resListFileIDX.Clear();
                }

                // Missing files are removed after the loop because fileIds cannot change while
                // being enumerated.
                foreach (uint absfile in absentBktFiles)
                    fileIds.Remove(absfile);
                absentBktFiles.Clear();
            }

            // Compares the first timestamps of neighbouring files; at the first pair where the
            // next file starts earlier, the list is rotated so that file comes first. Starts [10,
            // 20, 5, 7] break at i = 1 and become [5, 7, 10, 20]. Pairs with an empty index are
            // skipped.
            for (int i = 0; i < filesIDX.Count - 1; i++)
            {
                int j = i + 1;

                if (filesIDX[i].indexs.Count <= 0 || filesIDX[j].indexs.Count <= 0)
                {
                    logger.Warn("Один из indexs имеет нулевой размер. i1[{0}].count = {1}, i2[{2}].count = {3}", 
                        i, filesIDX[i].indexs.Count, j, filesIDX[j].indexs.Count);
                    continue;
                }

                Common.DateTimeMicrosecond dt1 = new Common.DateTimeMicrosecond(filesIDX[i].indexs[0].ts);
                Common.DateTimeMicrosecond dt2 = new Common.DateTimeMicrosecond(filesIDX[j].indexs[0].ts);

                if (dt2 < dt1)
                {
                    logger.Debug("Нашли первый разрыв во времени, считаем началом цикла записи, смещаем записи. i1[{0}], t1[{1}] < t2[{2}]",
                        i, dt1.ToString(), dt2.ToString());
                    List<Records.FileIDX> reordFilesIDX = new List<Records.FileIDX>();
                    reordFilesIDX.AddRange(filesIDX.GetRange(j, filesIDX.Count - j));
                    reordFilesIDX.AddRange(filesIDX.GetRange(0, i+1));
                    filesIDX.Clear();
                    filesIDX.AddRange(reordFilesIDX);

                    break;
                }
            }

            // Null here means the records could not be built and nothing is loaded.
            List<Records.Record> allRecs = Records.ComputeRecordList(filesIDX, pathDir);
            if (allRecs != null)
            {
                this.mapRecords.Assign(allRecs, filesIDX);

                this.fileNames = new List<string>();
                foreach (Records.FileIDX fi in filesIDX)
                {
                    // Paths are taken from the rotated filesIDX, not fileIds, so the stream order
                    // matches the timeline order.
                    fileNames.Add(String.Format("{0}\\{1:00000000}.bkt", pathDir, fi.fileHeader.bid));
                }
                this.streamManager.LoadFiles(fileNames);
                
                this.filesIDX = filesIDX;
                this.pathDir = pathDir;

                this.MainMap.Reset();


                // Coordinates are loaded only if the map is shown and the user accepts the slow
                // load.
                if (this.tsmiShowMap.Checked && (MessageBox.Show("Для показа трека на карте данные\nо координатах будут загружены из всех файлов.\nПроцесс может быть длительным.", "Внимание", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK))
                    this.MainMap.LoadCoords(this.fileNames, filesIDX, pathDir);


                this.bPlay.Enabled = true;
                this.tsmiPosFromTime.Enabled = true;
                this.tsmiRecoveryAllData.Enabled = false;
                this.stepOneFrame = false;
                this.bPause.Image = Properties.Resources.Playback_Pause;
                this.toolTip.SetToolTip(this.bPause, "Приостановить воспроизведение");

                // Starts at offset 0 of the first file in the list, with no time or per-camera
                // positions.
                this.streamManager.SetPosition(0, 0, null, null, null);
            }
            else
            {
                MessageBox.Show("Не удалось получить список записей", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Opens hand-picked bkt files: numeric file names become basket ids, sorted ascending, and
        /// the folder of the first file is used for all. If the user agrees, RecoveryIdxForm builds
        /// the indexes and a cancel there aborts the open; otherwise LoadData reads idx files
        /// itself.
        /// </summary>
        private void tsmiOpenBktFiles_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "*.bkt|*.bkt";
                dialog.Multiselect = true;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                if (dialog.FileNames == null || dialog.FileNames.Length <= 0)
                    return;

                List<uint> fileIds = new List<uint>();

                foreach (string f in dialog.FileNames)
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(f);
                    int fileNum = 0;
                    try
                    {
                        // Names that are not integers throw FormatException and are skipped with a
                        // warning.
                        fileNum = Convert.ToInt32(name);
                    }
                    catch (FormatException ex)
                    {
                        logger.Warn("Неожидаемое имя bkt-файла. [{0}] ex[{1}]", f, ex.Message);
                        continue;
                    }
                    fileIds.Add((uint)fileNum);
                }

                fileIds.Sort();

                string pathDir = System.IO.Path.GetDirectoryName(dialog.FileNames[0]);

                List<Records.FileIDX> filesIDX = null;

                if (MessageBox.Show("Файлы будут проанализированы для извлечения сведений о видео.\n" +
                    "Вы можете отказаться.", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    using (RecoveryIdxForm recoveryIdxForm = new RecoveryIdxForm(fileIds, pathDir))
                    {
                        if (recoveryIdxForm.ShowDialog() != DialogResult.OK)
                            return;
                        filesIDX = recoveryIdxForm.filesIDX;
                    }
                }
                if (!LoadData(fileIds, pathDir, filesIDX))
                    return;
                
            }
        }

        /// <summary>
        /// The search form starts at the current local time cut to the minute; on OK the streams
        /// seek to the file and offset it found, without per-camera positions.
        /// </summary>
        private void tsmiPosFromTime_Click(object sender, EventArgs e)
        {
            using (FindPosFromTimeForm form = new FindPosFromTimeForm(this.mapRecords))
            {
                DateTime now = DateTime.Now;
                form.findTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    this.streamManager.SetPosition(form.fnil, form.fp, null, null, null);
                    this.view.Reset();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and a folder, then rebuilds the idx and udf files there from the
        /// bkt files.
        /// </summary>
        private void tsmiRecoveryAllData_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Внимание! Данная операция удалит все имеющиеся в папке idx и udf файлы и создаст новые.\n" + 
                "Применять только для восстановления при повреждении части данных на SD-карте,\n" +
                "после копирования их на диск. Время операции зависит от объёма данных.", 
                "Внимание!", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
                return;

            string pathDir = null;
            using (FolderBrowserDialog openPathDir = new FolderBrowserDialog())
            {
                openPathDir.Description = @"Расположение исходных файлов";
                openPathDir.ShowNewFolderButton = false;
                if (openPathDir.ShowDialog() != DialogResult.OK)
                    return;
                pathDir = openPathDir.SelectedPath;
            }

            Records.RecoveryAllDataFromBkt(pathDir);
        }
        #endregion 

        #region Операции над MapRecords - Зумирования, Перемещение

        private void bZoomIn_Click(object sender, EventArgs e)
        {
            this.mapRecords.ZoomIn();
        }

        private void bZoomOut_Click(object sender, EventArgs e)
        {
            this.mapRecords.ZoomOut();
        }

        #endregion

        /// <summary>
        /// Each item switches decoding of one channel, passed as a one-element list.
        /// </summary>
        private void tsmiAudioChannel_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            int channelNum = (int)tsmi.Tag;
            List<int> channels = new List<int>();
            channels.Add(channelNum);

            if (tsmi.Checked)
                this.streamManager.EnableDecodeSounds(channels);
            else
                this.streamManager.DisableDecodeSounds(channels);
        }

        /// <summary>
        /// Gives the volume items radio behaviour: clicking the checked item unchecks it and this
        /// handler checks it back; checking another item applies its volume and unchecks the rest,
        /// each of those unchecks re-entering here and finding the new item checked, so they change
        /// nothing.
        /// </summary>
        private void tsmiSoundVolume_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            ToolStripMenuItem pmen = (ToolStripMenuItem)tsmi.OwnerItem;

            if (!tsmi.Checked)
            {
                bool checkSelf = true;
                foreach (ToolStripItem tsmiToolStripItem in pmen.DropDownItems)
                {
                    ToolStripMenuItem tsmiOther = tsmiToolStripItem as ToolStripMenuItem;
                    if (tsmiOther != null && tsmiOther != tsmi && tsmiOther.Checked)
                        checkSelf = false;
                }
                if (checkSelf)
                    tsmi.Checked = true;
            }
            else
            {
                float volume = (float)tsmi.Tag;

                this.streamManager.SetSoundVolume(volume);

                foreach (ToolStripItem tsmiToolStripItem in pmen.DropDownItems)
                {
                    ToolStripMenuItem tsmiSetFalseCheck = tsmiToolStripItem as ToolStripMenuItem;
                    if (tsmiSetFalseCheck != null && tsmiSetFalseCheck != tsmi)
                        tsmiSetFalseCheck.Checked = false;
                }
            }

        }

        private void tsmiPerf_ShowDebugInfo_CheckedChanged(object sender, EventArgs e)
        {
            this.view.ShowDebugInfo = this.tsmiPerf_ShowDebugInfo.Checked;
        }

        private void tsmiPerf_HighSpeedImageScale_CheckedChanged(object sender, EventArgs e)
        {
            this.view.HighSpeedImageScaleQuality = this.tsmiPerf_HighSpeedImageScale.Checked;
        }

        private void tsmiPerf_OmitFrames_CheckedChanged(object sender, EventArgs e)
        {
            this.streamManager.OmitFrames = this.tsmiPerf_OmitFrames.Checked;
        }

        private void tsmiPerf_DecodeOnlyVisibleCams_CheckedChanged(object sender, EventArgs e)
        {
            this.streamManager.DecodeOnlyVisibleCams = this.tsmiPerf_DecodeOnlyVisibleCams.Checked;
        }

        private void tsmiPerf_ImageDecodeYUV2RGBfromSWSCale_CheckedChanged(object sender, EventArgs e)
        {
            this.streamManager.ImageDecodeYUV2RGBfromSWSCale = 
                this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Checked;
        }

        /// <summary>
        /// Same radio pattern for frame proportions; the separator in this drop-down is skipped by
        /// the as cast.
        /// </summary>
        private void tsmiFrameScale_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            ToolStripMenuItem pmen = (ToolStripMenuItem)tsmi.OwnerItem;

            if (!tsmi.Checked)
            {
                bool checkSelf = true;
                foreach (ToolStripItem tsmiToolStripItem in pmen.DropDownItems)
                {
                    ToolStripMenuItem tsmiOther = tsmiToolStripItem as ToolStripMenuItem;
                    if (tsmiOther != null && tsmiOther != tsmi && tsmiOther.Checked)
                        checkSelf = false;
                }
                if (checkSelf)
                    tsmi.Checked = true;
            }
            else
            {
                this.view.UserFrameScale = (double?)tsmi.Tag;

                foreach (ToolStripItem tsmiToolStripItem in pmen.DropDownItems)
                {
                    ToolStripMenuItem tsmiSetFalseCheck = tsmiToolStripItem as ToolStripMenuItem;
                    if (tsmiSetFalseCheck != null && tsmiSetFalseCheck != tsmi)
                        tsmiSetFalseCheck.Checked = false;
                }
            }
        }

        /// <summary>
        /// Same radio pattern, but the loops cast every drop-down item to ToolStripMenuItem
        /// directly, which holds only while this drop-down contains no separator.
        /// </summary>
        private void tsmiSoundFormat_CheckedChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            ToolStripMenuItem pmen = (ToolStripMenuItem)tsmi.OwnerItem;

            if (!tsmi.Checked)
            {
                bool checkSelf = true;
                foreach (ToolStripMenuItem tsmiToolStripItem in pmen.DropDownItems)
                {
                    if (tsmiToolStripItem != tsmi && tsmiToolStripItem.Checked)
                        checkSelf = false;
                }
                if (checkSelf)
                    tsmi.Checked = true;
            }
            else
            {
                this.streamManager.SoundFormat = (OpenTK.Audio.OpenAL.ALFormat)tsmi.Tag;

                foreach (ToolStripMenuItem tsmiToolStripItem in pmen.DropDownItems)
                {
                    if (tsmiToolStripItem != tsmi)
                        tsmiToolStripItem.Checked = false;
                }
            }
        }

        /// <summary>
        /// Matches MapRecords.SetPositionHandle so it can be chained after
        /// streamManager.SetPosition; time must be non-null because GetDateTime is called on it.
        /// </summary>
        public void ViewResetOnSetPosition(int fileNumInList, 
            Int64 filePos, Common.DateTimeMicrosecond time, 
            Dictionary<int, int> camFN, Dictionary<int, Int64> camFP)
        {
            this.view.Reset();
            this.MainMap.UpdateTime(time.GetDateTime());
        }

        /// <summary>
        /// When not maximised, the form width changes by the map panel's width so the video area
        /// keeps its size: the width is taken before collapsing and after expanding.
        /// </summary>
        private void tsmiShowMap_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.tsmiShowMap.Checked && this.WindowState != FormWindowState.Maximized)
                this.Width -= this.splitContainerMap.Panel2.Width;
 
            this.splitContainerMap.Panel2Collapsed = !this.tsmiShowMap.Checked;
            if (this.tsmiShowMap.Checked && this.WindowState != FormWindowState.Maximized)
                this.Width += this.splitContainerMap.Panel2.Width;

            // Offers to load coordinates only when data is loaded, the map is shown and no
            // coordinates exist yet.
            if (this.fileNames != null && this.tsmiShowMap.Checked && this.MainMap.Coordinates == null)
                if (MessageBox.Show("Для показа трека на карте данные\nо координатах будут загружены из всех файлов.\nПроцесс может быть длительным.", "Внимание", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                    this.MainMap.LoadCoords(this.fileNames, filesIDX, pathDir);
        }

        private void tsmiMapProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.MainMap.MapProvider = (GMapProvider)tsmiMapProvider.SelectedItem;
        }

        /// <summary>
        /// Holding Shift while opening Settings shows the hidden debug items and syncs the YUV
        /// item's check from the stream manager; opening without Shift hides them again.
        /// </summary>
        private void tsddbSettings_DropDownOpening(object sender, EventArgs e)
        {
            if (Control.ModifierKeys.HasFlag(Keys.Shift))
            {
                this.tsmiLine2.Visible = true;
                this.tsmiPerf_ShowDebugInfo.Visible = true;
                this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Visible = true;
                this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Checked = this.streamManager.ImageDecodeYUV2RGBfromSWSCale;
            }
            else
            {
                this.tsmiLine2.Visible = false;
                this.tsmiPerf_ShowDebugInfo.Visible = false;
                this.tsmiPerf_ImageDecodeYUV2RGBfromSWSCale.Visible = false;
            }
        }

        /// <summary>
        /// KeyPreview is set, so these keys reach the form before focused controls: Space pauses or
        /// steps, Enter plays or else pauses or steps, Back and Escape stop; each acts only when
        /// its button is enabled.
        /// </summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Space:
                    if (this.bPause.Enabled)
                        this.bPause.PerformClick();
                    break;
                case Keys.Return:
                    if (this.bPlay.Enabled)
                        this.bPlay.PerformClick();
                    else if (this.bPause.Enabled)
                        this.bPause.PerformClick();
                        
                    break;
                case Keys.Back:
                case Keys.Escape:
                    if (this.bStop.Enabled)
                        this.bStop.PerformClick();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Holds the keyData of the last key-down seen by ProcessCmdKey.
        /// </summary>
        private Keys lastKeyPressed;

        /// <summary>
        /// Returns false, so every message continues to normal dispatch.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }

        /// <summary>
        /// Arrow keys are handled here rather than in MainForm_KeyDown because ProcessCmdKey sees
        /// them before focused controls take them for navigation; Left and Right seek two seconds
        /// back or forward.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN)
            {
                this.lastKeyPressed = keyData;

                switch (keyData)
                {
                    case Keys.Left:
                        Common.DateTimeMicrosecond dt = null;
                        lock (this.streamManager.dtmSync.synch)
                        {
                            // A zero Sec is treated as no known playback time, and the key does
                            // nothing.
                            if (this.streamManager.dtmSync.value.Sec != 0)
                                dt = this.streamManager.dtmSync.value;
                        }

                        if (dt == null)
                            break;

                        // The shift is done on DateTime and converted back, so 12:00:05 becomes
                        // 12:00:03.
                        DateTime dtmin = dt.GetDateTime();
                        dtmin = dtmin.AddSeconds(-2);
                        dt = new Common.DateTimeMicrosecond(dtmin);

                        int fileNumInList = -1;
                        Int64 filePos = -1;
                        
                        Dictionary<int, int> camFn = new Dictionary<int,int>();
                        Dictionary<int, Int64> camFp = new Dictionary<int,Int64>();

                        // On success the streams seek and the view and map are reset; if no
                        // position matches that time nothing changes.
                        if (this.mapRecords.FindPositionFromTime(dt, ref fileNumInList, ref filePos, ref camFn, ref camFp))
                        {
                            streamManager.SetPosition(fileNumInList, filePos, dt, camFn, camFp);
                            ViewResetOnSetPosition(fileNumInList, filePos, dt, camFn, camFp);
                        }

                        break;
                    // Mirrors the Left case, moving two seconds forward.
                    case Keys.Right:
                        Common.DateTimeMicrosecond dt2 = null;
                        lock (this.streamManager.dtmSync.synch)
                        {
                            if (this.streamManager.dtmSync.value.Sec != 0)
                                dt2 = this.streamManager.dtmSync.value;
                        }

                        if (dt2 == null)
                            break;

                        DateTime dt2min = dt2.GetDateTime();
                        dt2min = dt2min.AddSeconds(2);
                        dt2 = new Common.DateTimeMicrosecond(dt2min);


                        int fileNumInList2 = -1;
                        Int64 filePos2 = -1;

                        Dictionary<int, int> camFn2 = new Dictionary<int,int>();
                        Dictionary<int, Int64> camFp2 = new Dictionary<int,Int64>();

                        if (this.mapRecords.FindPositionFromTime(dt2, ref fileNumInList2, ref filePos2,
                            ref camFn2, ref camFp2))
                        {
                            streamManager.SetPosition(fileNumInList2, filePos2, dt2, camFn2, camFp2);
                            ViewResetOnSetPosition(fileNumInList2, filePos2, dt2, camFn2, camFp2);
                        }
                        break;
                    default:
                        break;
                }
            }
            // The base call still runs, so the arrow keys and all other keys continue to their
            // usual processing.
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
