/*
 * Draws a timeline of recordings with four bands stacked top to bottom: green bars for records
 * that overlap the visible time window, a tick scale in days, hours, minutes and seconds, a
 * scrollbar for the whole span, and an orange marker at the playback time. All drawing goes into
 * an off-screen bitmap through Draw, and OnPaint only copies that bitmap to the screen. The
 * visible window is kept in windowLeftTime/windowRightTime, its length windowAllSecond and its
 * offset posTimeSroll from firstTime; zooming, dragging and timer steps rewrite these fields
 * together. A left click with no drag turns X into a time, looks up file and offset with
 * FindPositionFromTime and raises SetPosition, while UpdatePosition and UpdateTime move the marker
 * from the player side. Mouse input and position lookups do nothing until Assign has supplied
 * records.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using static ExpertM4.Basket;
using static ExpertM4.Common;
using static ExpertM4.Records;

namespace ExpertM4
{
	public class MapRecords : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Reference DPI for the layout sizes. dpiKoef = dpi / 96, so at 144 DPI the koef is 1.5
		/// and the time band becomes (int)(21 * 1.5) = 31 px.
		/// </summary>
		private const System.Single dpiEtalon = 96;

		private System.ComponentModel.IContainer components = null;

		private List<Record> records = null;
		private List<FileIDX> fileIdxs = null;

		private Bitmap bmpBuffer = null;
		private Graphics gBuffer = null;

		/// <summary>
		/// Band heights from top to bottom. The records band takes whatever Height is left and is
		/// recomputed on every resize.
		/// </summary>
		private Int32 heightInfoArea = 0;
		private Int32 heightRecordsArea = 30;
		private Int32 heightTimeArea = 21;
		private Int32 heightScrollArea = 10;

		/// <summary>
		/// Span of all records: the start of the first record and the end of the last one, taken in
		/// Assign.
		/// </summary>
		private DateTimeMicrosecond firstTime;
		private DateTimeMicrosecond lastTime;

		private DateTimeMicrosecond windowLeftTime;
		private DateTimeMicrosecond windowRightTime;

		/// <summary>
		/// Total span in seconds. The scrollbar and the zoom and drag limits are measured against
		/// it; 0 means nothing is assigned, and DrawScroll then draws an empty track.
		/// </summary>
		private System.Double lastFirstTimeSeconds = 0.0;

		/// <summary>
		/// Visible length in seconds. Width / windowAllSecond is the pixels-per-second factor k
		/// used by every band.
		/// </summary>
		private System.Double windowAllSecond = 0.0;

		/// <summary>
		/// Zoom factor, never below 1; Zoom sets the window length to lastFirstTimeSeconds /
		/// scaleTimeScroll.
		/// </summary>
		private System.Double scaleTimeScroll = 1.0;

		/// <summary>
		/// Seconds from firstTime to windowLeftTime, clamped to [0, lastFirstTimeSeconds -
		/// windowAllSecond] by the zoom and drag code.
		/// </summary>
		private System.Double posTimeSroll = 0.0;

		/// <summary>
		/// Set while the left or right button is held. While it is set, mouse moves drag the window
		/// and UpdateTime does not start auto-scrolling.
		/// </summary>
		private System.Boolean mouseCaptureMap = false;

		private System.Int32 firstMousePosX = 0;

		private System.Double posTimeOnMouseDown = 0.0;

		/// <summary>
		/// Drag direction and scale picked on mouse down: -1 over the records or time band (content
		/// follows the pointer), +1 over the scrollbar (the thumb follows the pointer), 0 above the
		/// info band (no movement).
		/// </summary>
		private System.Int32 moveSign = 1;

		/// <summary>
		/// Last file index and offset passed to UpdatePosition.
		/// </summary>
		private System.Int32 fileNumInList = 0;

		private System.Int64 filePos = 0;

		/// <summary>
		/// Time of the playback marker; null hides it.
		/// </summary>
		private DateTimeMicrosecond posTime = null;

		public volatile Int32 debugComputeTimeUpdateTime = 0;

		private System.Single dpi = 0;
		private System.Single dpiKoef = 0;

		// перемещение интегрированное с анализатором
		private volatile System.Boolean isPlay = false;

		/// <summary>
		/// Carries the file index and byte offset found for a click, the clicked time, and
		/// per-channel file indices and offsets keyed by channel number.
		/// </summary>
		public delegate void SetPositionHandle(System.Int32 fileNumInList, System.Int64 filePos,
			DateTimeMicrosecond time, System.Collections.Generic.Dictionary<int, int> camFN,
			System.Collections.Generic.Dictionary<int, long> camFP);

		public event SetPositionHandle SetPosition;

		/// <summary>
		/// Last pointer X seen by mouse down or move. When the control has focus, Zoom keeps the
		/// time under this X in place.
		/// </summary>
		private System.Int32 lastMousePosX = 0;

		/// <summary>
		/// Created stopped. UpdateTime starts it with a 50 ms period; needWindowLeftTime is the
		/// target left edge and needDelta is the step per tick.
		/// </summary>
		private System.Threading.Timer timerMoveScroll = null;
		private DateTimeMicrosecond needWindowLeftTime = null;
		private System.Double needDelta = 0.0;

		protected override void Dispose(System.Boolean disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
			// The buffer is released after base.Dispose, as losing focus there may still draw into it.
			if (disposing)
			{
				timerMoveScroll.Dispose();
				if (bmpBuffer != null)
				{
					gBuffer.Dispose();
					bmpBuffer.Dispose();
				}
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}

		public MapRecords()
		{
			// Opaque together with AllPaintingInWmPaint stops background erasing, so OnPaint must
			// cover the whole client area from the bitmap.
			this.SetStyle(System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);
			this.ResizeRedraw = true;

			this.Paint += new System.Windows.Forms.PaintEventHandler(OnPaint);
			this.Resize += new System.EventHandler(OnResize);

			this.MouseWheel += new System.Windows.Forms.MouseEventHandler(OnMouseWheel);

			this.GotFocus += new System.EventHandler(OnChangeFocus);
			this.LostFocus += new System.EventHandler(OnChangeFocus);

			this.MouseDown += new MouseEventHandler(OnMouseDown);
			this.MouseMove += new MouseEventHandler(OnMouseMove);
			this.MouseUp += new MouseEventHandler(OnMouseUp);

			// The DPI is read once here and scales every band height and tick threshold.
			using (System.Drawing.Graphics g = this.CreateGraphics())
			{
				dpi = g.DpiX;
			}
			dpiKoef = dpi / (dpiEtalon);

			heightInfoArea = 0;
			heightTimeArea = (System.Int32)(21 * dpiKoef);
			heightScrollArea = (System.Int32)(10 * dpiKoef);
			// This uses the Height at construction time; OnResize recomputes it for the real size.
			heightRecordsArea = this.Height - (heightInfoArea + heightTimeArea + heightScrollArea);

			this.firstTime = new DateTimeMicrosecond();
			this.lastTime = new DateTimeMicrosecond();
			// The window starts as the empty span and shares the firstTime/lastTime objects;
			// Assign replaces all four.
			this.windowLeftTime = this.firstTime;
			this.windowRightTime = this.lastTime;
			this.lastFirstTimeSeconds = 0.0;
			this.windowAllSecond = 0.0;
			this.scaleTimeScroll = 1.0;
			this.posTimeSroll = 0.0;
			this.mouseCaptureMap = false;
			this.firstMousePosX = 0;
			this.posTimeOnMouseDown = 0.0;
			this.moveSign = 1;
			this.fileNumInList = 0;
			this.filePos = 0;
			this.posTime = null;

			this.isPlay = false;

			// The timer's state is the SynchronizationContext current while the control is built,
			// normally the UI thread's. timerMoveScrollFunc posts every step back through it.
			this.timerMoveScroll = new System.Threading.Timer(timerMoveScrollFunc, System.Threading.SynchronizationContext.Current,
				System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			this.needWindowLeftTime = this.windowLeftTime;
			this.needDelta = 0.0;
		}

		/// <summary>
		/// Installs empty lists and a fixed span, so the time scale and scrollbar are drawn but no
		/// record bars.
		/// </summary>
		public void Test()
		{
			records = new List<Record>();
			fileIdxs = new List<FileIDX>();

			firstTime = new DateTimeMicrosecond(new System.DateTime(2014, 7, 20, 10, 11, 12));
			lastTime = new DateTimeMicrosecond(new System.DateTime(2014, 7, 31, 10, 11, 12));
			windowLeftTime = firstTime;
			windowRightTime = lastTime;

			lastFirstTimeSeconds = (lastTime - firstTime).TotalSeconds;
			windowAllSecond = (windowRightTime - windowLeftTime).TotalSeconds;

			scaleTimeScroll = 1;
			posTimeSroll = 0;

			Draw();
		}

		/// <summary>
		/// Runs on a thread-pool thread and posts the step to the context captured in the
		/// constructor, so the window fields change only on that thread. Each tick moves the window
		/// by needDelta until the next step would pass needWindowLeftTime or not move the window
		/// (a zero step, or one lost to rounding to milliseconds), then stops the timer.
		/// Ticks do not redraw; the shifted window appears at the next Draw.
		/// </summary>
		private void timerMoveScrollFunc(System.Object state)
		{
			System.Threading.SynchronizationContext sc = (System.Threading.SynchronizationContext)state;
			sc.Post(delegate(System.Object o)
			{
				DateTimeMicrosecond newLeftTime = new DateTimeMicrosecond(windowLeftTime.GetDateTime().AddSeconds(needDelta));
				if ((newLeftTime > windowLeftTime) && (newLeftTime <= needWindowLeftTime))
				{
					windowLeftTime = newLeftTime;
					windowRightTime = new DateTimeMicrosecond(windowRightTime.GetDateTime().AddSeconds(needDelta));
					posTimeSroll += needDelta;
				}
				else
				{
					timerMoveScroll.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				}
			}, null);
		}

		public void Play()
		{
			this.isPlay = true;
		}

		public void StopPlay()
		{
			this.isPlay = false;
		}

		/// <summary>
		/// firstTime comes from the first element and lastTime from the last, so the list is read
		/// in time order; an empty list throws on indexing. Zoom and scroll go back to the whole
		/// span.
		/// </summary>
		public void Assign(List<Record> records, List<FileIDX> fileIdxs)
		{
			this.records = records;
			this.fileIdxs = fileIdxs;

			firstTime = records[0].startTime;
			lastTime = records[records.Count - 1].endTime;
			windowLeftTime = firstTime;
			windowRightTime = lastTime;

			lastFirstTimeSeconds = (lastTime - firstTime).TotalSeconds;
			windowAllSecond = (windowRightTime - windowLeftTime).TotalSeconds;

			scaleTimeScroll = 1;
			posTimeSroll = 0;

			Draw();
		}

		/// <summary>
		/// Copies the bitmap at 1:1. Until the first resize has built the buffer, nothing is drawn.
		/// </summary>
		private void OnPaint(System.Object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (bmpBuffer == null)
			{
				return;
			}
			e.Graphics.DrawImageUnscaled(bmpBuffer, 0, 0);
		}

		/// <summary>
		/// A zero-size Bitmap cannot be created, so a minimized or collapsed control keeps its old
		/// buffer. Otherwise the buffer is rebuilt at the new size before the band heights are
		/// recomputed.
		/// </summary>
		private void OnResize(System.Object sender, System.EventArgs e)
		{
			if ((this.Width <= 0) || (this.Height <= 0))
			{
				return;
			}

			if (bmpBuffer != null)
			{
				gBuffer.Dispose();
				bmpBuffer.Dispose();
			}
			bmpBuffer = new System.Drawing.Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			gBuffer = System.Drawing.Graphics.FromImage(bmpBuffer);
			gBuffer.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			heightRecordsArea = this.Height - (heightInfoArea + heightTimeArea + heightScrollArea);

			Draw();
		}

		/// <summary>
		/// Each band fills its own background, so the order matters: the marker goes over the
		/// records and time bands, and the 1 px frame goes last (red at alpha 50 when focused). It
		/// needs the buffer made by OnResize. Refresh paints at once.
		/// </summary>
		private void Draw()
		{
			DrawRecords();
			DrawTime();
			DrawScroll();
			DrawPosition();
			if (this.Focused)
			{
				gBuffer.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.FromArgb(50, System.Drawing.Color.Red)),
					0, 0, this.Width - 1, this.Height - 1);
			}
			else
			{
				gBuffer.DrawRectangle(new System.Drawing.Pen(System.Drawing.Color.FromArgb(50, System.Drawing.Color.Black)),
					0, 0, this.Width - 1, this.Height - 1);
			}

			this.Refresh();
		}

		private void DrawRecords()
		{
			gBuffer.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(200, 200, 200)), 0,
				heightInfoArea, this.Width - 1, heightRecordsArea);

			if (records == null)
			{
				return;
			}

			// k is pixels per second. Example: Width 800 and a 3600 s window give k ≈ 0.222, so a
			// record that starts 900 s after the left edge begins at x = 200.
			System.Double k = this.Width / windowAllSecond;

			foreach (Record record in records)
			{
				// Both ends are inclusive, so a record that only touches the window edge still
				// counts.
				if ((windowRightTime >= record.startTime) && (windowLeftTime <= record.endTime))
				{
					System.Single x = 0;
					if (record.startTime < windowLeftTime)
					{
						x = 0;
					}
					else
					{
						x = (System.Single)((record.startTime - windowLeftTime).TotalSeconds * k);
					}
					if (x > this.Width)
					{
						x = this.Width;
					}
					System.Single xEnd = 0;
					if (record.endTime >= windowRightTime)
					{
						xEnd = this.Width;
					}
					else
					{
						xEnd = (System.Single)((record.endTime - windowLeftTime).TotalSeconds * k);
					}
					if (xEnd > this.Width)
					{
						xEnd = this.Width;
					}

					System.Single width = xEnd - x;
					System.Drawing.SolidBrush brush = null;
					// A record clipped to zero width, such as one that starts exactly at the right
					// edge, is drawn as a 1 px paler bar so it stays visible.
					if (width <= 0)
					{
						width = 1;
						brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(128, 150, 128));
					}
					else
					{
						brush = new System.Drawing.SolidBrush(System.Drawing.Color.DarkGreen);
					}
					gBuffer.FillRectangle(brush, x, heightInfoArea + 2, width, heightRecordsArea - 2);
					brush.Dispose();
				}
			}
		}

		/// <summary>
		/// Each unit draws ticks and labels only while k (pixels per second) is in that unit's
		/// range. At 96 DPI, day ticks show when k ≤ 0.1, hour ticks when k &gt; 0.0015, minute
		/// ticks when k &gt; 0.098, second ticks when k &gt; 2 and second labels when k &gt; 10.
		/// </summary>
		private void DrawTime()
		{
			gBuffer.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.LightGray), 0,
				heightInfoArea + heightRecordsArea, this.Width - 1, heightTimeArea);

			if (records == null)
			{
				return;
			}

			System.Double k = this.Width / windowAllSecond;

			// Thresholds in pixels per second, scaled by DPI. For example, hours are labelled
			// "HH:00" once k > 0.0063, which means an hour is wider than about 22.7 px.
			System.Double dayStart = 0.1 * dpiKoef;
			System.Double hourStart = 0.0009 * dpiKoef;
			System.Double hEnd = 0.0015 * dpiKoef;
			System.Double minStart = 0.003 * dpiKoef;
			System.Double minEnd = 0.0063 * dpiKoef;
			System.Double secEnd = 0.02 * dpiKoef;
			System.Double secStart = 0.098 * dpiKoef;
			System.Double msecStart = 0.235 * dpiKoef;
			System.Double msecEnd = 0.65 * dpiKoef;
			System.Double usecStart = 1.7 * dpiKoef;
			System.Double endText = 2 * dpiKoef;
			System.Double startText = 10 * dpiKoef;
			System.Single heightSmall = 3 * dpiKoef;
			System.Single heightBig = 11 * dpiKoef;

			System.DateTime begTime = windowLeftTime.GetDateTime();

			System.Single curPos = 0;

			// дни
			System.Single y = heightInfoArea + heightRecordsArea;
			if (k <= dayStart)
			{
				// Pixels from the left edge to the next midnight after begTime. Example: begTime
				// 22:30:00.000 gives 3600 + 1740 + 59 + 1 = 5400 s, which is 1.5 h.
				System.Double xBeg = ((23 - begTime.Hour) * 60 * 60 + (59 - begTime.Minute) * 60 + (59 - begTime.Second) + (1000 - begTime.Millisecond) / 1000.0) * k;
				System.Single h = heightBig;
				curPos = (System.Single)xBeg;
				// The count starts at -1, so the first tick is the midnight that starts begTime's
				// day, at or left of the edge, labelled with that date. The loop stops after the
				// first tick past the right edge.
				System.Int64 daysCount = -1;
				do
				{
					curPos = (System.Single)(xBeg + k * ((daysCount) * 24 * 60 * 60 * 1));
					System.Single x = curPos;
					gBuffer.DrawLine(new System.Drawing.Pen(System.Drawing.Color.FromArgb(200, System.Drawing.Color.Blue)), x, y + 0, x, y + h);
					System.DateTime date = begTime.AddDays(daysCount + 1);
					System.String s = date.ToString("yyyy.MM.dd");
					System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 6, System.Drawing.FontStyle.Regular);
					System.Drawing.SizeF stringSize = gBuffer.MeasureString(s, font);
					System.Single len = stringSize.Width;
					System.Single pos = x - len / 2;
					gBuffer.DrawString(s, font, new System.Drawing.SolidBrush(System.Drawing.Color.Blue), pos, (System.Single)(y + h + 0.5));
					// The unit name goes midway between this tick and the next one.
					if (k >= hourStart) // вывод названия
					{
						System.Single xNextBeg = (System.Single)(xBeg + k * ((daysCount + 1) * 24 * 60 * 60 * 1));
						System.Single xCenter = x + (xNextBeg - x) / 2;
						s = "дни";
						len = gBuffer.MeasureString(s, font).Width;
						pos = xCenter - len / 2;
						gBuffer.DrawString(s, font, new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, System.Drawing.Color.Blue)), pos, (System.Single)(y + h));
					}
					font.Dispose();
					daysCount++;
				} while (curPos <= this.Width);
			}

			// часы
			if (k > hEnd)
			{
				// Pixels to the next whole hour, worked out like the day offset.
				System.Double xhBeg = ((59 - begTime.Minute) * 60 + (59 - begTime.Second) + (1000 - begTime.Millisecond) / 1000.0) * k;
				// Hour ticks become tall once minute ticks are drawn too (k > secStart).
				System.Single hh = k > secStart ? heightBig : heightSmall;
				curPos = (System.Single)xhBeg;
				System.Int64 hourCount = -1;
				do
				{
					curPos = (System.Single)(xhBeg + k * ((hourCount) * 60 * 60 * 1));
					System.Single xh = curPos;
					gBuffer.DrawLine(new System.Drawing.Pen(System.Drawing.Color.FromArgb(200, System.Drawing.Color.Purple)), xh, y + 0, xh, y + hh);
					// Hour labels appear only for k between minStart and endText. Above endText,
					// the minute labels switch to the HH:MM:00 form.
					if ((k > minStart) && (k < endText))
					{
						System.DateTime dt = begTime.AddHours(hourCount + 1);
						// Midnight is left unlabelled while day ticks are drawn (k ≤ dayStart),
						// because the date already marks it.
						if ((dt.Hour != 0) || (k > dayStart))
						{
							System.String s;
							if (k > minEnd)
							{
								s = String.Format("{0:00}:00", dt.Hour);
							}
							else
							{
								s = String.Format("{0:00}", dt.Hour);
							}
							System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 6, System.Drawing.FontStyle.Regular);
							System.Drawing.SizeF stringSize = gBuffer.MeasureString(s, font);
							System.Single len = stringSize.Width;
							System.Single pos = xh - len / 2;
							gBuffer.DrawString(s, font, new System.Drawing.SolidBrush(System.Drawing.Color.Purple), pos,
								(System.Single)(y + hh + 0.5));
							if (k >= secEnd) // вывод названия
							{
								System.Single xhNextBeg = (System.Single)(xhBeg + k * ((hourCount + 1) * 60 * 60));
								System.Single xhCenter = xh + (xhNextBeg - xh) / 2;
								s = "часы";
								len = gBuffer.MeasureString(s, font).Width;
								pos = xhCenter - len / 2;
								gBuffer.DrawString(s, font, new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, System.Drawing.Color.Purple)),
									pos, (System.Single)(y + hh));
							}
							font.Dispose();
						}
					}
					hourCount++;
				} while (curPos <= this.Width);
			}

			// минуты
			if (k > secStart)
			{
				// Pixels to the next whole minute.
				System.Double xmBeg = ((59 - begTime.Second) + (1000 - begTime.Millisecond) / 1000.0) * k;
				System.Single hh = k > endText ? heightBig : heightSmall;
				curPos = (System.Single)xmBeg;
				System.Int64 minCount = -1;
				do
				{
					curPos = (System.Single)(xmBeg + k * minCount * 60);
					System.Single xm = curPos;
					gBuffer.DrawLine(new System.Drawing.Pen(System.Drawing.Color.FromArgb(200, System.Drawing.Color.Green)), xm, y + 0, xm, y + hh);
					if (k > msecStart)
					{
						System.DateTime dt = begTime.AddMinutes(minCount + 1);
						// The full hour is left unlabelled here while hour labels are shown (k ≤
						// endText).
						if ((dt.Minute != 0) || (k > endText))
						{
							System.String s;
							if (k > msecEnd)
							{
								s = String.Format("{0:00}:{1:00}:00", dt.Hour, dt.Minute);
							}
							else
							{
								s = String.Format("{0:00}", dt.Minute);
							}
							System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 6, System.Drawing.FontStyle.Regular);
							System.Drawing.SizeF stringSize = gBuffer.MeasureString(s, font);
							System.Single len = stringSize.Width;
							System.Single pos = xm - len / 2;
							gBuffer.DrawString(s, font, new System.Drawing.SolidBrush(System.Drawing.Color.Green), pos,
								(System.Single)(y + hh + 0.5));
							if (k >= usecStart) // вывод названия
							{
								System.Single xmNextBeg = (System.Single)(xmBeg + k * ((minCount + 1) * 60));
								System.Single xmCenter = xm + (xmNextBeg - xm) / 2;
								s = "минуты";
								len = gBuffer.MeasureString(s, font).Width;
								pos = xmCenter - len / 2;
								gBuffer.DrawString(s, font, new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(100, System.Drawing.Color.Green)),
									pos, (System.Single)(y + hh));
							}
							font.Dispose();
						}
					}
					minCount++;
				} while (curPos <= this.Width);
			}

			// секунды
			if (k > endText)
			{
				// Pixels to the next whole second. When the milliseconds are 0 this is a full
				// second ahead, and the count starting at -1 covers begTime itself.
				System.Double xsBeg = ((1000 - begTime.Millisecond) / 1000.0) * k;
				curPos = (System.Single)xsBeg;
				System.Int64 secCount = -1;
				do
				{
					curPos = (System.Single)(xsBeg + k * secCount);
					System.Single xs = curPos;
					gBuffer.DrawLine(new System.Drawing.Pen(System.Drawing.Color.FromArgb(200, System.Drawing.Color.Gray)), xs, y + 0, xs, y + heightSmall);
					if (k > startText)
					{
						System.DateTime dt = begTime.AddSeconds(secCount + 1);
						// Second 0 gets no label, because the minute label marks that point.
						if (dt.Second != 0)
						{
							System.String s = String.Format("{0:00}", dt.Second);
							System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 6, System.Drawing.FontStyle.Regular);
							System.Drawing.SizeF stringSize = gBuffer.MeasureString(s, font);
							System.Single len = stringSize.Width;
							System.Single pos = xs - len / 2;
							gBuffer.DrawString(s, font, new System.Drawing.SolidBrush(System.Drawing.Color.Gray), pos,
								(System.Single)(y + heightSmall + 0.5));
							font.Dispose();
						}
					}
					secCount++;
				} while (curPos <= this.Width);
			}
		}

		/// <summary>
		/// Thumb width = Width × window / total − 3, at least 0.5 px; its left = posTimeSroll ×
		/// Width / total, plus 1. Example: Width 800, a 24 h span and a 1 h window give a thumb of
		/// about 30.3 px, and a 12 h offset puts it at x = 401.
		/// </summary>
		private void DrawScroll()
		{
			gBuffer.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Gray), 0,
				heightInfoArea + heightRecordsArea + heightTimeArea, this.Width, heightScrollArea);

			if (lastFirstTimeSeconds == 0)
			{
				return;
			}

			System.Double koef = windowAllSecond / lastFirstTimeSeconds;
			System.Single widthScroll = (System.Single)(this.Width * koef) - 3;
			if (widthScroll <= 0.5f)
			{
				widthScroll = 0.5f;
			}
			System.Single pos = (System.Single)(posTimeSroll * this.Width / lastFirstTimeSeconds);
			gBuffer.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(50, 50, 50)),
				pos + 1, heightInfoArea + heightRecordsArea + heightTimeArea + 1, widthScroll, heightScrollArea - 2.5f);
		}

		/// <summary>
		/// Draws a 5 px bar centred on posTime across the records and time bands; it is skipped
		/// when posTime is outside the window.
		/// </summary>
		private void DrawPosition()
		{
			if (posTime == null)
			{
				return;
			}
			if ((posTime < windowLeftTime) || (posTime > windowRightTime))
			{
				return;
			}
			System.Double posSeconds = (posTime - windowLeftTime).TotalSeconds;
			System.Single posX = (System.Single)(posSeconds * this.Width / windowAllSecond);
			gBuffer.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(200, System.Drawing.Color.OrangeRed)),
				posX - 2, (System.Single)heightInfoArea, 5, (System.Single)(heightRecordsArea + heightTimeArea));
		}

		/// <summary>
		/// Only the sign of the wheel delta is used, so each event is one zoom step.
		/// </summary>
		private void OnMouseWheel(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Delta > 0)
			{
				ZoomIn();
			}
			else if (e.Delta < 0)
			{
				ZoomOut();
			}
		}

		/// <summary>
		/// Zooming in stops once the scale passes 20 pixels per second. Because th × total = Width
		/// × scale, the step equals Width × scale / 8100; with Width 810 each notch multiplies the
		/// scale by 1.1.
		/// </summary>
		public void ZoomIn()
		{
			// 0.1 * (width / wall * 100 * koef)
			System.Double th = this.Width / windowAllSecond;
			if (th < 20)
			{
				System.Double koef = lastFirstTimeSeconds / 81000;
				scaleTimeScroll += 0.1 * (th * 100 * koef);
				if (scaleTimeScroll < 1)
				{
					scaleTimeScroll = 1;
				}
				Zoom();
			}
		}

		/// <summary>
		/// There is no upper limit on the window here; the scale is clamped to 1, which shows the
		/// whole span.
		/// </summary>
		public void ZoomOut()
		{
			System.Double th = this.Width / windowAllSecond;
			System.Double koef = lastFirstTimeSeconds / 81000;
			scaleTimeScroll -= 0.1 * (th * 100 * koef);
			if (scaleTimeScroll < 1)
			{
				scaleTimeScroll = 1;
			}
			Zoom();
		}

		/// <summary>
		/// Rebuilds both window ends from posTimeSroll and the zoomed length, then redraws. When
		/// focused, it moves posTimeSroll so the time under lastMousePosX stays under it. Example:
		/// Width 800, mouse at x = 200 and a 4000 s window at 0 give time 1000; at 2000 s that time
		/// would sit at x = 400, so the offset grows by 500 s and time 1000 returns to x = 200.
		/// </summary>
		private void Zoom()
		{
			// позиция мыши по времени - расчет на старых данных
			System.Double posOnMouse = ((System.Double)lastMousePosX / this.Width) * windowAllSecond + posTimeSroll;

			// The new window length in seconds.
			System.Double sec = lastFirstTimeSeconds * (1 / scaleTimeScroll);
			// инициализация с учетом отсутствия перемещения с помощью scroll
			System.Double maxPosTimeSroll = lastFirstTimeSeconds - sec;
			// Keeps the right end inside the span after zooming out.
			if (posTimeSroll > maxPosTimeSroll)
			{
				posTimeSroll = maxPosTimeSroll;
			}
			// нач позиция
			System.UInt32 sL = firstTime.Sec + (System.UInt32)posTimeSroll;
			System.UInt32 uL = firstTime.Usec + (System.UInt32)((posTimeSroll - (System.Int64)posTimeSroll) * 1000000);
			if (uL > 1000000)
			{
				sL++;
				uL -= 1000000;
			}
			// конечная позиция
			System.Double nextPosSroll = posTimeSroll + sec;
			System.UInt32 sR = firstTime.Sec + (System.UInt32)nextPosSroll;
			System.UInt32 uR = firstTime.Usec + (System.UInt32)((nextPosSroll - (System.Int64)nextPosSroll) * 1000000);
			if (uR > 1000000)
			{
				sR++;
				uR -= 1000000;
			}

			windowLeftTime = new DateTimeMicrosecond(sL, uL);
			windowRightTime = new DateTimeMicrosecond(sR, uR);

			// Recomputed from the rounded ends rather than taken from sec.
			windowAllSecond = (windowRightTime - windowLeftTime).TotalSeconds;

			if (this.Focused)
			{
				// позиция мыши по времени - расчет на новых данных
				System.Double posOnMouseNew = (posOnMouse - posTimeSroll) * this.Width / windowAllSecond;
				// How far, in pixels, the anchored time has drifted from the pointer; it is
				// converted back to seconds at the new scale.
				System.Double delta = posOnMouseNew - lastMousePosX;
				System.Double deltaOnDeltaSroll = (delta / this.Width) * windowAllSecond;
				posTimeSroll += deltaOnDeltaSroll;

				if (posTimeSroll < 0)
				{
					posTimeSroll = 0;
				}

				// The offset is clamped against the new length and then against the earlier bound,
				// and the ends are rebuilt from it.
				System.Double maxPosTimeSroll2 = lastFirstTimeSeconds - windowAllSecond;
				if (posTimeSroll > maxPosTimeSroll2)
				{
					posTimeSroll = maxPosTimeSroll2;
				}

				if (posTimeSroll > maxPosTimeSroll)
				{
					posTimeSroll = maxPosTimeSroll;
				}

				// нач позиция
				sL = firstTime.Sec + (System.UInt32)posTimeSroll;
				uL = firstTime.Usec + (System.UInt32)((posTimeSroll - (System.Int64)posTimeSroll) * 1000000);
				if (uL > 1000000)
				{
					sL++;
					uL -= 1000000;
				}
				// конечная позиция
				nextPosSroll = posTimeSroll + sec;
				sR = firstTime.Sec + (System.UInt32)nextPosSroll;
				uR = firstTime.Usec + (System.UInt32)((nextPosSroll - (System.Int64)nextPosSroll) * 1000000);
				if (uR > 1000000)
				{
					sR++;
					uR -= 1000000;
				}

				windowLeftTime = new DateTimeMicrosecond(sL, uL);
				windowRightTime = new DateTimeMicrosecond(sR, uR);

				windowAllSecond = (windowRightTime - windowLeftTime).TotalSeconds;
			}

			Draw();
		}

		/// <summary>
		/// Redraws so the frame colour follows the focus.
		/// </summary>
		private void OnChangeFocus(System.Object sender, System.EventArgs e)
		{
			Draw();
		}

		/// <summary>
		/// Within the record that holds the time, this returns the file and index entry with ts
		/// &lt;= time &lt; next ts. The next entry may be the first one of the following file in
		/// the same record. A time in a gap falls back to the start of the first later record. A
		/// time after all records returns false. Assign must have been called first.
		/// </summary>
		public System.Boolean FindPositionFromTime(DateTimeMicrosecond fromFirstTime, ref System.Int32 fnil, ref System.Int64 fp,
			ref System.Collections.Generic.Dictionary<int, int> camFN, ref System.Collections.Generic.Dictionary<int, long> camFP)
		{
			foreach (Record record in records)
			{
				if ((fromFirstTime >= record.startTime) && (fromFirstTime <= record.endTime))
				{
					for (System.Int32 i = record.startIndexNumFileInList; i <= record.endIndexNumFileInList; i++)
					{
						List<IndexData> indexs = fileIdxs[i].indexs;

						for (System.Int32 j = 0; j < indexs.Count; j++)
						{
							//позиции для всех
							if (camFN.ContainsKey((int)indexs[j].ch) == false)
							{
								camFN.Add((int)indexs[j].ch, 0);
								camFP.Add((int)indexs[j].ch, 0);
							}
							// Every entry scanned before the match overwrites its channel's file
							// and offset. The dictionaries therefore end up with each channel's
							// last entry up to the match, and they keep those entries even when
							// the search fails.
							camFN[(int)indexs[j].ch] = i;
							camFP[(int)indexs[j].ch] = indexs[j].fpos;

							if (fromFirstTime >= new DateTimeMicrosecond(indexs[j].ts))
							{
								DateTimeMicrosecond nextTime = null;
								System.Int32 newj = j + 1;
								if (newj < indexs.Count)
								{
									nextTime = new DateTimeMicrosecond(indexs[newj].ts);
								}
								else
								{
									System.Int32 newi = i + 1;
									// The following file is looked at only inside the same record.
									// So the last entry of the record's last file has no upper
									// bound and matches any later time within the record.
									if ((newi <= record.endIndexNumFileInList) && (fileIdxs[newi].indexs.Count > 0))
									{
										nextTime = new DateTimeMicrosecond(fileIdxs[newi].indexs[0].ts);
									}
								}
								if ((nextTime != null))
								{
									if (fromFirstTime < nextTime)
									{
										fnil = i;
										fp = indexs[j].fpos;
										return true;
									}
								}
								else
								{
									fnil = i;
									fp = indexs[j].fpos;
									return true;
								}
							}
						}
					}
				}
			}

			foreach (Record record in records)
			{
				// The time lies in a gap or before all records: the first record starting at or
				// after it is used, at its startIndexPositionIndex entry.
				if ((fromFirstTime <= record.startTime))
				{
					fnil = record.startIndexNumFileInList;
					fp = fileIdxs[fnil].indexs[record.startIndexPositionIndex].fpos;
					return true;
				}
			}
			return false;
		}

		private System.Boolean moveWas = false;
		/// <summary>
		/// moveWas is cleared so OnMouseUp can tell a click from a drag. The window offset at press
		/// time is saved as the drag origin.
		/// </summary>
		private void OnMouseDown(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			moveWas = false;

			lastMousePosX = e.X;

			if (records == null)
			{
				return;
			}

			if (e.Button.HasFlag(System.Windows.Forms.MouseButtons.Right))
			{
				mouseCaptureMap = true;
			}

			if (e.Button.HasFlag(System.Windows.Forms.MouseButtons.Left))
			{
				mouseCaptureMap = true;
			}

			firstMousePosX = e.X;
			posTimeOnMouseDown = posTimeSroll;

			// Picks the drag mode from the band under the pointer; see moveSign.
			if ((e.Y >= heightInfoArea) && (e.Y <= (heightInfoArea + heightRecordsArea + heightTimeArea)))
			{
				moveSign = -1;
			}
			else if (e.Y >= (heightInfoArea + heightRecordsArea + heightTimeArea))
			{
				moveSign = 1;
			}
			else
			{
				moveSign = 0;
			}
		}

		private void OnMouseMove(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (records == null)
			{
				return;
			}

			// Any move, even while no button is held, counts as movement, so a click with any
			// motion does not seek.
			moveWas = true;

			lastMousePosX = e.X;

			if (mouseCaptureMap)
			{
				// Example: Width 800, an 8000 s span and an 800 s window. Moving 10 px right over
				// the scrollbar adds 100 s; over the records it subtracts 10 s, so the content
				// follows the pointer.
				System.Int32 delta = (e.X - firstMousePosX) * moveSign;
				System.Double deltaTime = 0;
				if (moveSign >= 0)
				{
					deltaTime = (lastFirstTimeSeconds / this.Width) * delta;
				}
				else
				{
					deltaTime = (windowAllSecond / this.Width) * delta;
				}

				System.Double pos = posTimeOnMouseDown + deltaTime;
				if (pos < 0)
				{
					pos = 0;
				}

				System.Double maxPos = lastFirstTimeSeconds - windowAllSecond;
				if (pos > maxPos)
				{
					pos = maxPos;
				}

				posTimeSroll = pos;

				// The fraction of the offset in microseconds, shared by both ends so the window
				// length is kept.
				System.Int32 usecShift = (System.Int32)((pos - (System.Int64)pos) * 1000000);
				// нач позиция
				System.UInt32 sL = firstTime.Sec + (System.UInt32)posTimeSroll;
				System.UInt32 uL = firstTime.Usec + (System.UInt32)usecShift;
				// конечная позиция
				System.UInt32 sR = firstTime.Sec + (System.UInt32)windowAllSecond + (System.UInt32)posTimeSroll;
				System.UInt32 uR = firstTime.Usec + (System.UInt32)((windowAllSecond - (System.UInt32)windowAllSecond) * 1000000) + (System.UInt32)usecShift;
				// убираем за пределы интервала
				if (uL >= 1000000)
				{
					sL++;
					uL -= 1000000;
				}
				if (uR >= 1000000)
				{
					sR++;
					uR -= 1000000;
				}
				if (uR >= 1000000)
				{
					sR++;
					uR -= 1000000;
				}

				windowLeftTime = new DateTimeMicrosecond(sL, uL);
				windowRightTime = new DateTimeMicrosecond(sR, uR);

			}

			Draw();
		}

		/// <summary>
		/// The capture is cleared before the records check so a drag always ends. A seek happens
		/// only for the left button alone with no movement since the press.
		/// </summary>
		private void OnMouseUp(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mouseCaptureMap = false;

			if (records == null)
			{
				return;
			}

			if ((e.Button == System.Windows.Forms.MouseButtons.Left) && (moveWas == false))
			{
				if ((e.Y >= heightInfoArea) && (e.Y <= (heightInfoArea + heightRecordsArea + heightTimeArea)))
				{
					// Example: Width 800, a 3600 s window and a click at x = 200 give a time 900 s
					// after windowLeftTime.
					System.Double seconds = ((System.Double)e.X / this.Width) * windowAllSecond;
					System.UInt32 s = windowLeftTime.Sec + (System.UInt32)seconds;
					System.UInt32 u = windowLeftTime.Usec + (System.UInt32)((seconds - (System.UInt32)seconds) * 1000000);
					if (u >= 1000000)
					{
						s++;
						u -= 1000000;
					}
					DateTimeMicrosecond fromFirstTime = new DateTimeMicrosecond(s, u);

					// These locals hide the fields of the same name, which stay unchanged here;
					// the fields change only in UpdatePosition.
					System.Int32 fileNumInList = -1;
					System.Int64 filePos = -1;
					Dictionary<int, int> camFileNumInList = new Dictionary<int, int>();
					Dictionary<int, long> camFilePos = new Dictionary<int, long>();
					if (FindPositionFromTime(fromFirstTime, ref fileNumInList, ref filePos, ref camFileNumInList, ref camFilePos))
					{
						OnSetPosition(fileNumInList, filePos,
							fromFirstTime, camFileNumInList, camFilePos);
					}
				}
				moveWas = false;
			}
		}

		/// <summary>
		/// Turns a file offset back into a time. It takes the entry whose fpos ≤ filePos, skipping
		/// ahead while the next fpos is still ≤ filePos, or the last entry when there is no next
		/// one. Example: offsets 0, 1000, 2000 and filePos 1500 give entry 1. An offset before the
		/// first entry leaves the marker where it is and returns null.
		/// </summary>
		public void UpdatePosition(System.Int32 fileNumInList, System.Int64 filePos, ref System.Nullable<DateTime> posTimeRet)
		{
			if (records == null)
			{
				return;
			}

			DateTimeMicrosecond newPosTime = null;
			List<IndexData> indexs = fileIdxs[fileNumInList].indexs;
			for (System.Int32 i = 0; i < indexs.Count; i++)
			{
				if (filePos >= indexs[i].fpos)
				{
					// нужно посмотреть следующую
					System.Int32 newi = i + 1;
					if (newi < indexs.Count)
					{
						if (filePos >= indexs[newi].fpos)
						{
							continue;
						}

						newPosTime = new DateTimeMicrosecond(indexs[i].ts);
						break;
					}
					else
					{
						// последняя
						newPosTime = new DateTimeMicrosecond(indexs[i].ts);
						break;
					}
				}
			}

			if (newPosTime != null)
			{
				posTime = newPosTime;
			}

			this.fileNumInList = fileNumInList;
			this.filePos = filePos;

			if (newPosTime != null)
			{
				posTimeRet = posTime.GetDateTime();
			}
			else
			{
				posTimeRet = null;
			}

			Draw();
		}

		/// <summary>
		/// Moves the marker. When it passes the right edge during play and no drag is held, the
		/// window is scrolled forward by one window length, or by less near lastTime. Example: a 60
		/// s window gives needDelta = 60 / (200 / 50) = 15 s, which is four ticks of 50 ms.
		/// </summary>
		public void UpdateTime(DateTimeMicrosecond posTime)
		{
			// позиция перемещения
			this.posTime = posTime;

			// запуск пошагового перемещения окна просмотра
			if (posTime > windowRightTime)
			{
				if (false == this.mouseCaptureMap)
				{
					if (this.isPlay == true)
					{
						System.Double delta = this.windowAllSecond;
						System.Double deltaRight = (this.lastTime - this.windowRightTime).TotalSeconds;
						if (deltaRight < delta)
						{
							delta = deltaRight;
						}
						System.Int32 interval = 50;
						this.needWindowLeftTime = new DateTimeMicrosecond(this.windowLeftTime.GetDateTime().AddSeconds(delta));
						this.needDelta = delta / (200 / interval);
						this.timerMoveScroll.Change(0, interval);
					}
				}
			}

			// отрисовка
			this.Draw();
		}

		/// <summary>
		/// Raises SetPosition only when it has subscribers.
		/// </summary>
		private void OnSetPosition(System.Int32 fileNumInList, System.Int64 filePos, DateTimeMicrosecond time,
			Dictionary<int, int> camFN, Dictionary<int, long> camFP)
		{
			if (SetPosition != null)
			{
				SetPosition(fileNumInList, filePos, time, camFN, camFP);
			}
		}

	}
}
