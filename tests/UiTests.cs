/*
 * Drives real Windows Forms controls on the test thread, pumping messages by hand instead of
 * running a message loop. One test screenshots a TextBoxWithTip and counts red pixels to tell
 * whether its tip is painted. The other checks that UiEventInvoker and UiHelper.Invoke move calls
 * made from a worker thread onto the form's thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using welneZa.iGame;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Windows Forms on the test's own thread, which pumps the messages; run under Xvfb.
    /// </summary>
    public class UiTests
    {
        /// <summary>
        /// Runs queued messages every 10 ms until done returns true or 200 rounds, about two
        /// seconds, have passed; the tests depend on it because nothing else processes the form's
        /// messages.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Forces a repaint, then copies the control's area of the screen and counts strongly red
        /// pixels, the colour the test gives the tip; anything drawn over that area would also be
        /// counted.
        /// </summary>
        static int CountTipPixels(Control box)
        {
            box.Invalidate();
            box.Update();
            // A condition that is always false makes Pump run its full two seconds, so painting
            // settles before the capture.
            Pump(() => false);
            Rectangle rect = box.RectangleToScreen(box.ClientRectangle);
            int count = 0;
            using (var shot = new Bitmap(rect.Width, rect.Height))
            {
                using (Graphics g = Graphics.FromImage(shot))
                    g.CopyFromScreen(rect.Location, Point.Empty, rect.Size);
                for (int x = 0; x < shot.Width; x++)
                    for (int y = 0; y < shot.Height; y++)
                    {
                        Color c = shot.GetPixel(x, y);
                        if (c.R > 150 && c.G < 100 && c.B < 100)
                            count++;
                    }
            }
            return count;
        }

        [Fact]
        public void TextBoxPaintsItsTipWhileEmpty()
        {
            using (var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(10, 10), Size = new Size(300, 120) })
            {
                var box = new TextBoxWithTip { TipText = "Type your name", TipColor = Color.Red, BackColor = Color.White, Width = 250 };
                var button = new Button { Top = 40 };
                form.Controls.Add(box);
                form.Controls.Add(button);
                form.Show();
                // Focus moves to the button, so the empty box is unfocused while it is painted.
                button.Focus();
                Assert.True(CountTipPixels(box) > 10);
                // Any text hides the tip, so no red pixels remain.
                box.Text = "x";
                Assert.Equal(0, CountTipPixels(box));
            }
        }

        [Fact]
        public void EventsRunOnTheFormsThread()
        {
            using (var form = new Form())
            {
                form.Show();
                int uiThread = Thread.CurrentThread.ManagedThreadId;
                int ranOn = -1, asyncRanOn = -1;
                var invoker = new UiEventInvoker<EventArgs>(form, (s, e) => ranOn = Thread.CurrentThread.ManagedThreadId);
                var asyncInvoker = new UiEventInvoker<EventArgs>(form, (s, e) => asyncRanOn = Thread.CurrentThread.ManagedThreadId);
                Task worker = Task.Run(() => {
                    // Both handlers are called from the worker; the pump below runs the marshalled
                    // calls, and the asserts check that they ran on the test thread that created
                    // the form.
                    invoker.Handler(this, EventArgs.Empty);
                    asyncInvoker.AsyncHandler(this, EventArgs.Empty);
                });
                Pump(() => worker.IsCompleted && asyncRanOn >= 0);
                Assert.Equal(uiThread, ranOn);
                Assert.Equal(uiThread, asyncRanOn);

                int calls = 0;
                Action count = () => calls++;
                // Once the form is disposed, Invoke does not run the action, so the count stays at
                // 1.
                UiHelper.Invoke(form, count);
                form.Dispose();
                UiHelper.Invoke(form, count);
                Assert.Equal(1, calls);
            }
        }
    }
}
