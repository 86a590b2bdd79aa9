/*
 * Shows camera video in a GLControl that fills the owner control and follows its size. Load must
 * run once the GL context exists: it sets the loaded flag that Paint and resize wait for, builds
 * one texture-backed ViewCamera for each of camera numbers 0 to 3, builds the text overlay
 * texture, and starts the refresh timer. Every 40 ms the timer copies the newest frame of each
 * camera in the StreamManager's video threads into its ViewCamera. It re-uploads only the frames
 * that changed and then repaints. Paint draws camera 0's texture in the top-left corner and blends
 * the text texture over the whole view, and Release stops the timer and frees the GL textures.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using System.Collections.Generic;

namespace ExpertM4 {

	public class ViewGL {

		/// <summary>
		/// These are keyed by camera number. Frames from a camera whose number is outside 0 to 3
		/// have no entry here.
		/// </summary>
		Dictionary<int, ViewCamera> viewCams;

		#region Variables
		private Font serif = new Font(FontFamily.GenericSerif, 24);
		private bool OpenGLControlLoaded;
		private GLControl glView;
		private StreamManager streamManager;
		Timer timerRefresh;
		Control owner;
		TextRenderer textRenderer;
		public bool ShowDebugInfo;
		#endregion
		#region Area
		/// <summary>
		/// Only the control and timer are set up here. No GL calls are made until Load.
		/// </summary>
		public ViewGL(StreamManager streamManager, Control owner) {
			this.streamManager = streamManager;
			this.owner = owner;
			glView = new GLControl();
			glView.Width = owner.Width;
			glView.Height = owner.Height;
			glView.Left = 0;
			glView.Top = 0;

			glView.Paint += glView_Paint;

			timerRefresh = new Timer();
			// A 40 ms interval gives about 25 refreshes per second. A Windows Forms timer ticks on
			// the UI thread, so it shares the GL context with Paint.
			timerRefresh.Interval = 40;
			timerRefresh.Tick += timerRefresh_Tick;
			this.owner.Controls.Add(this.glView);
			this.owner.Resize+=OwnerResize;
		}
		public void Load() {
			OpenGLControlLoaded = true;
			SetupViewport();

			viewCams = new Dictionary<int, ViewCamera> {
				{ 0, new ViewCamera(0) },
				{ 1, new ViewCamera(1) },
				{ 2, new ViewCamera(2) },
				{ 3, new ViewCamera(3) }
			};
			// The texture is cleared to fully transparent green, so only the drawn text shows up
			// in the overlay. Clear marks the whole 1024x1024 bitmap dirty, so the first Texture
			// read uploads all of it.
			textRenderer = new TextRenderer(1024,1024);
			textRenderer.Clear(Color.FromArgb(0, Color.Green));
			textRenderer.DrawString("test dfhfhhdfgh", serif, new SolidBrush(Color.FromArgb(255, Color.Red)), new PointF(10, 10));

			timerRefresh.Start();
		}

		/// <summary>
		/// This depends on Load having created viewCams and textRenderer.
		/// </summary>
		public void Release() {
			timerRefresh.Stop();
			this.owner.Resize -= OwnerResize;
			foreach (ViewCamera viewCam in viewCams.Values)
				viewCam.Release();
			textRenderer.Dispose();
		}
		private void SetupViewport() {
			int w = glView.Width;
			int h = glView.Height;
			GL.MatrixMode(MatrixMode.Projection);
			GL.LoadIdentity();
			// Because the origin is at the bottom left, glView.Height is the top edge in Paint's
			// vertex coordinates.
			GL.Ortho(0, w, 0, h, -1, 1); // Bottom-left corner pixel has coordinate (0, 0)
			GL.Viewport(0, 0, w, h); // Use all of the glControl painting area
			GL.ClearColor(Color.SkyBlue);
			GL.Disable(EnableCap.DepthTest);
			GL.Enable(EnableCap.Texture2D);
		}

		/// <summary>
		/// Until Load has run, Paint returns early so that no GL call runs before the textures
		/// exist.
		/// </summary>
		void glView_Paint(object sender, PaintEventArgs e) {
			if (!OpenGLControlLoaded) {
				return;
			}
			GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
			GL.BindTexture(TextureTarget.Texture2D, viewCams[0].nTexture);

			GL.Begin(PrimitiveType.Quads);

			// The quad covers x 0..352 and the top 288 rows, from Height down to Height-288.
			// Texture coordinates 0..1 stretch the whole 1024x1024 texture into that area. Bitmap
			// row 0 is the image top, so t=0 is placed on the upper edge.
			GL.TexCoord2(0, 0); GL.Vertex2(0, glView.Height);
			GL.TexCoord2(1, 0); GL.Vertex2(352, glView.Height);
			GL.TexCoord2(1, 1); GL.Vertex2(352, glView.Height - 288);
			GL.TexCoord2(0, 1); GL.Vertex2(0, glView.Height - 288);

			GL.End();


			// The TextRenderer sets the texture upside-down,
			// so the texture coordinates below are flipped.
			GL.Enable(EnableCap.Blend);
			// With this additive blend, the text brightens the video rather than replacing it. The
			// alpha of 100 set next scales how strongly it adds.
			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);


			GL.Color4(Color.FromArgb(100, Color.GreenYellow));

			GL.BindTexture(TextureTarget.Texture2D, textRenderer.Texture);

			GL.Begin(PrimitiveType.Quads);

			GL.TexCoord2(0.0f, 1.0f); GL.Vertex2(0, 0);
			GL.TexCoord2(1.0f, 1.0f); GL.Vertex2(owner.Width, 0);
			GL.TexCoord2(1.0f, 0.0f); GL.Vertex2(owner.Width, owner.Height);
			GL.TexCoord2(0.0f, 0.0f); GL.Vertex2(0, owner.Height);
			GL.End();


			GL.Disable(EnableCap.Blend);
			// The colour stays current, so it is reset to white before the next camera quad.
			GL.Color4(Color.White);

			glView.SwapBuffers();
		}

		/// <summary>
		/// Resizing the GL control alone does not update the projection, so the viewport is rebuilt
		/// right after, once Load has run.
		/// </summary>
		void OwnerResize(object sender, EventArgs e) {
			glView.Size = owner.Size;
			glView_Resize(sender, e);
		}
		void glView_Resize(object sender, EventArgs e) {
			if (!OpenGLControlLoaded) {
				return;
			}
			SetupViewport();
		}

		void timerRefresh_Tick(object sender, EventArgs e) {
			foreach (VideoThread videoThread in streamManager.videoThreads) {
				foreach (Camera cam in videoThread.cams.Values) {
					// The camera writes straight into the ViewCamera fields through ref arguments.
					// Only when it reports a new frame does the costly texture upload run.
					bool refreshed = cam.CopyFrameNoResize(ref viewCams[cam.camNum].frame,
						ref viewCams[cam.camNum].frameYUV,
						ref viewCams[cam.camNum].timeStamp,
						ref viewCams[cam.camNum].coord,
						ref viewCams[cam.camNum].width,
						ref viewCams[cam.camNum].height,
						false
						);
					if (refreshed)
						viewCams[cam.camNum].Update();
				}
			}
			glView.Refresh();
		}

		public void Reset() {
		}
		#endregion


		/// <summary>
		/// This holds one camera's CPU-side frame and its matching GL texture. The constructor
		/// makes GL calls, so it needs a current context.
		/// </summary>
		private class ViewCamera {
			public int camNum;
			public Bitmap frame;
			public byte[] frameYUV;
			public int width;
			public int height;
			public int widthFull;
			public int heightFull;
			public int top;
			public int left;
			public int right;
			public int bottom;
			public Common.DateTimeMicrosecond timeStamp;
			public MapGeo.OneCoord coord;
			public int nTexture;
			public int debugLostFrameCount;

			public ViewCamera(int camNum) {
				this.camNum = camNum;
				widthFull = 1024;
				heightFull = 1024;
				frame = new Bitmap(widthFull, heightFull, PixelFormat.Format24bppRgb);
				timeStamp = new Common.DateTimeMicrosecond();
				// The width and height start at 120x100 and are then overwritten by
				// CopyFrameNoResize. Upload always sends the full 1024x1024 bitmap whatever these
				// hold.
				width = 120;
				height = 100;
				debugLostFrameCount = 0;
				Random rnd = new Random();
				// The random colour is used only for camera numbers outside 0 to 3. Those four
				// cases overwrite it with a fixed colour.
				Color bground = Color.FromArgb(rnd.Next(255), rnd.Next(255), rnd.Next(255));
				switch (camNum) {
					case 0:
						bground = Color.Red;
						break;
					case 1:
						bground = Color.Green;
						break;
					case 2:
						bground = Color.Blue;
						break;
					case 3:
						bground = Color.BlueViolet;
						break;
				}
				
				using (Graphics g = Graphics.FromImage(frame))
					g.Clear(bground);
				nTexture = GL.GenTexture();
				GL.BindTexture(TextureTarget.Texture2D, nTexture);                    // Select our Texture, so any upcoming texture commands will affect this texture.
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				BitmapData bmp_data = frame.LockBits(new Rectangle(0, 0, widthFull, heightFull), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				IntPtr scan0 = bmp_data.Scan0;
				// In memory, GDI+ 24bpp pixels are in B,G,R order, hence the Bgr source format.
				// Each row is 1024*3 = 3072 bytes, which is a multiple of 4, so the rows match
				// GL's default unpack alignment.
				GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb8, widthFull, heightFull, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, PixelType.UnsignedByte, scan0);   // Build Texture From loaded image
				frame.UnlockBits(bmp_data);
				ErrorCode e = GL.GetError();


				coord = new MapGeo.OneCoord();
				coord.mode = Basket.gnss_state_modeEnum.NotUse;
				
			}
			public void Release() {
				GL.DeleteTexture(nTexture);
			}
			/// <summary>
			/// The bitmap stays locked until after TexImage2D has read from Scan0, and only then is
			/// it unlocked. The whole texture is re-specified on every update.
			/// </summary>
			public void Update() {
				BitmapData bmp_data = frame.LockBits(new Rectangle(0, 0, widthFull, heightFull), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				GL.BindTexture(TextureTarget.Texture2D, nTexture);
				// buffer the texture
				IntPtr scan0 = bmp_data.Scan0;

				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgb8, widthFull, heightFull, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, PixelType.UnsignedByte, scan0);   // Build Texture From loaded image
				GL.GetError();

				frame.UnlockBits(bmp_data);
			}

			
		}

		#region TextRenderer
		/// <summary>
		/// This draws text into a 32bpp GDI+ bitmap and mirrors it into a GL texture. It records
		/// only the changed rectangle and uploads that rectangle when Texture is next read.
		/// </summary>
		private class TextRenderer {

			private Bitmap bmp;
			private Graphics gfx;
			private int texture;
			private Rectangle dirty_region;
			private bool disposed;

			public TextRenderer(int width, int height) {
				if (width <= 0)
					throw new ArgumentOutOfRangeException("width");
				if (height <= 0)
					throw new ArgumentOutOfRangeException("height ");

				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				gfx = Graphics.FromImage(bmp);
				gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

				texture = GL.GenTexture();
				GL.BindTexture(TextureTarget.Texture2D, texture);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMagFilter.Linear);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
				// The storage is allocated with no data. Its pixels are filled in later by
				// UploadBitmap.
				GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
			}

			public void Clear(Color color) {
				gfx.Clear(color);
				dirty_region = new Rectangle(0, 0, bmp.Width, bmp.Height);
			}

			public void DrawString(string text, Font font, Brush brush, PointF point) {
				gfx.DrawString(text, font, brush, point);

				SizeF size = gfx.MeasureString(text, font);
				// The union starts from the previous dirty rectangle. Starting from an empty
				// (0,0,0,0) region, text at (10,10) measuring 200x37 gives (0,0,210,47), since the
				// union keeps the origin. Intersect then clips the rectangle to the bitmap bounds.
				dirty_region = Rectangle.Round(RectangleF.Union(dirty_region, new RectangleF(point, size)));
				dirty_region = Rectangle.Intersect(dirty_region, new Rectangle(0, 0, bmp.Width, bmp.Height));
			}

			public int Texture {
				get {
					UploadBitmap();
					return texture;
				}
			}

			/// <summary>
			/// After an upload, the region is reset to empty, so repeated Texture reads with no new
			/// drawing do no GL work.
			/// </summary>
			private void UploadBitmap() {
				if (dirty_region != RectangleF.Empty) {
					System.Drawing.Imaging.BitmapData data = bmp.LockBits(dirty_region, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

					GL.BindTexture(TextureTarget.Texture2D, texture);
					// The Bgra source order matches how Format32bppArgb pixels are stored in
					// memory.
					GL.TexSubImage2D(TextureTarget.Texture2D, 0, dirty_region.X, dirty_region.Y, dirty_region.Width, dirty_region.Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

					bmp.UnlockBits(data);
					dirty_region = Rectangle.Empty;
				}
			}

			private void Dispose(bool manual) {
				if (!disposed) {
					if (manual) {
						bmp.Dispose();
						gfx.Dispose();
						GL.DeleteTexture(texture);
					}

					disposed = true;
				}
			}

			public void Dispose() {
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// This only logs. It runs only when Dispose was never called, because Dispose
			/// suppresses finalization.
			/// </summary>
			~TextRenderer() {
				Console.WriteLine("[Warning] Resource leaked: {0}.", typeof(TextRenderer));
			}
		}
		#endregion

		#region Properties

		public bool HighSpeedImageScaleQuality;
		double? userFrameScale;
		/// <summary>
		/// The property passes the value straight through, and null is stored as is.
		/// </summary>
		public double? UserFrameScale {
			get {
				return userFrameScale;
			}
			set {
				userFrameScale = value;
			}
		}

		#endregion
	}
}
