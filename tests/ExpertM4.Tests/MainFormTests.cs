/*
 * Builds the real main window and GL view without a user and looks at them through their controls
 * and private members by reflection. MainForm is never shown, so Close calls its closing handler
 * by reflection and then disposes the form; the saved settings are written by that handler.
 * Rereading the settings needs a fresh AppDomain, and values come back out of it through its
 * domain data. The GL tests read a pixel back from OpenGL after calling the view's paint handler
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace ExpertM4.Tests
{
    /// <summary>
    /// Запуск и настройки: главное окно, его ресурсы и конфигурация.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// Walks the tree depth first, giving each child control and then all of its descendants;
        /// the root control itself is left out.
        /// </summary>
        private static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        /// <summary>
        /// If no private instance field has that name, GetField returns null and GetValue throws,
        /// so a renamed field fails the test.
        /// </summary>
        private static T Field<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Close(MainForm form)
        {
            // The form was never shown, so the closed handler is called directly to run its
            // close-time work; Dispose then frees the controls.
            typeof(MainForm).GetMethod("MainForm_FormClosed", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { form, new FormClosedEventArgs(CloseReason.UserClosing) });
            form.Dispose();
        }

        [Fact]
        public void MainWindowHoldsToolbarCamerasTimelineButtonsAndMap()
        {
            MainForm form = new MainForm();
            try
            {
                List<Control> controls = All(form).ToList();
                // Single also checks that there is exactly one tool strip anywhere in the window.
                ToolStrip toolStrip = controls.OfType<ToolStrip>().Single();
                Assert.Equal(new[] { "Операции", "Настройки" }, toolStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                // Four camera panels.
                Assert.Equal(4, controls.OfType<PaintPanel>().Count());
                Assert.Single(controls.OfType<MapRecords>());
                Assert.Single(controls.OfType<MapGeo>());
                foreach (string name in new[] { "bPlay", "bPause", "bStop", "bZoomIn", "bZoomOut" })
                    Assert.NotNull(controls.OfType<Button>().Single(b => b.Name == name).Image);
                Assert.NotNull(form.Icon);
                // A newly built window starts with Play disabled.
                Assert.False(controls.OfType<Button>().Single(b => b.Name == "bPlay").Enabled);
            }
            finally
            {
                Close(form);
            }
        }

        [Fact]
        public void GlViewFollowsItsOwnerResize()
        {
            using (Panel owner = new Panel { Size = new System.Drawing.Size(400, 300) })
            {
                // The view is built only for its side effect: its control becomes the owner's
                // first child, which the assert reads.
                new ViewGL(null, owner);
                owner.Size = new System.Drawing.Size(640, 480);
                // After the owner is resized, the child must take the new size.
                Assert.Equal(owner.Size, owner.Controls[0].Size);
            }
        }

        /// <summary>
        /// The red quad of camera 0 must stay red on the second paint, after the overlay's colour.
        /// The back buffer is read: llvmpipe under Xvfb keeps it after the swap.
        /// </summary>
        [Fact]
        public void GlViewShowsCameraUntintedOnSecondPaint()
        {
            using (Form form = new Form { ClientSize = new System.Drawing.Size(400, 300) })
            {
                // The view is created on a real form, which then has to be shown so the GL control
                // gets a window.
                ViewGL view = new ViewGL(null, form);
                form.Show();
                // Lets the newly shown form handle its pending window messages before the view
                // loads.
                Application.DoEvents();
                view.Load();
                MethodInfo paint = typeof(ViewGL).GetMethod("glView_Paint", BindingFlags.NonPublic | BindingFlags.Instance);
                // The handler ignores its arguments here, so null sender and event arguments are
                // enough; the second call is the paint under test.
                paint.Invoke(view, new object[] { null, null });
                paint.Invoke(view, new object[] { null, null });
                byte[] px = new byte[3];
                // Reads a single RGB pixel of the back buffer at x 200, y 200, which is 200 px up
                // from the bottom edge in OpenGL's coordinates.
                GL.ReadBuffer(ReadBufferMode.Back);
                GL.ReadPixels(200, 200, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Rgb, PixelType.UnsignedByte, px);
                // The view is released before the assert, so a failed colour check does not skip
                // the release.
                view.Release();
                Assert.Equal(new byte[] { 255, 0, 0 }, px);
            }
        }

        /// <summary>
        /// Новый запуск: конфигурация читается заново только в новом домене приложения.
        /// </summary>
        private static void StartAndReadOmitFrames()
        {
            MainForm form = new MainForm();
            // Values stored with SetData stay in this domain, and the calling domain reads them
            // back with GetData after DoCallBack returns.
            AppDomain.CurrentDomain.SetData("checked", Field<ToolStripMenuItem>(form, "tsmiPerf_OmitFrames").Checked);
            AppDomain.CurrentDomain.SetData("omit", Field<StreamManager>(form, "streamManager").OmitFrames);
            Close(form);
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndRestoredOnStart()
        {
            MainForm form = new MainForm();
            ToolStripMenuItem omit = Field<ToolStripMenuItem>(form, "tsmiPerf_OmitFrames");
            // The setting is flipped, so the new start has to read the saved value and not the
            // default.
            bool before = omit.Checked;
            omit.Checked = !before;
            Close(form);

            // The new domain gets the same setup information, so it loads the program and test
            // assemblies from the same place.
            AppDomain start = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The static method runs inside the new domain, where MainForm reads its
                // configuration again from the start.
                start.DoCallBack(StartAndReadOmitFrames);
                Assert.Equal(!before, start.GetData("checked"));
                Assert.Equal(!before, start.GetData("omit"));
            }
            finally
            {
                // Unloads the domain, then restores the original setting by opening a window once
                // more and closing it, which saves it.
                AppDomain.Unload(start);
                form = new MainForm();
                Field<ToolStripMenuItem>(form, "tsmiPerf_OmitFrames").Checked = before;
                Close(form);
            }
        }
    }
}
