/*
 * Exercises the Clock form through a real window: two tests show it, copy its client area from the
 * screen and sample pixel colours, and two feed it mouse or double-click events and check its
 * location or disposal. Pixel positions are worked out from the client size, with the face centred
 * on the middle of the client area.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Clock.Tests
{
    public class ClockTests
    {
        // Mouse and double-click reach the form as Windows Forms hands them on.
        static void Raise(Clock clock, string method, EventArgs e)
        {
            // Looks up Control's protected handler; invoking it dispatches virtually, so the
            // form's override runs with the event args as its only argument.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(clock, new object[] { e });
        }

        /// <summary>
        /// Pumps messages after Show and after Refresh so the window is painted before screen
        /// pixels are copied, which means anything covering it would appear in the shot.
        /// </summary>
        static Bitmap ShowAndCapture(Clock clock)
        {
            clock.Show();
            Application.DoEvents();
            clock.Refresh();
            Application.DoEvents();
            Bitmap shot = new Bitmap(clock.ClientSize.Width, clock.ClientSize.Height);
            using (Graphics g = Graphics.FromImage(shot))
                g.CopyFromScreen(clock.PointToScreen(Point.Empty), Point.Empty, shot.Size);
            return shot;
        }

        static bool SecondHandAt(Bitmap shot, int second)
        {
            // Samples 40, 60 and 80 percent of the way out along the hand, clockwise from 12; e.g.
            // second 15 on a 200x200 shot gives angle pi/2, points x=140, 160, 180 at y=100.
            float cx = shot.Width / 2f, cy = shot.Height / 2f;
            double angle = second / 60.0 * Math.PI * 2;
            foreach (float r in new[] { 0.4f, 0.6f, 0.8f })
            {
                // Y is subtracted because screen rows grow downward.
                int x = (int)Math.Round(cx + r * cx * Math.Sin(angle)), y = (int)Math.Round(cy - r * cy * Math.Cos(angle));
                bool red = false;
                // A reddish pixel anywhere in the 3x3 block around each point is enough, which
                // tolerates rounding and line width.
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        Color c = shot.GetPixel(x + dx, y + dy);
                        red |= c.R > 150 && c.G < 100 && c.B < 100;
                    }
                if (!red)
                    return false;
            }
            return true;
        }

        [Fact]
        public void FaceShowsTheSecondHandAtTheCurrentSecond()
        {
            using (Clock clock = new Clock())
            using (Bitmap shot = ShowAndCapture(clock))
            {
                int now = DateTime.Now.Second;
                // The previous second is also accepted in case the clock ticked after painting;
                // (now + 59) % 60 turns 0 into 59.
                Assert.True(SecondHandAt(shot, now) || SecondHandAt(shot, (now + 59) % 60), "no red second hand at second " + now);
            }
        }

        [Fact]
        public void TintColorColoursTheFace()
        {
            using (Clock clock = new Clock())
            {
                clock.TintColor = Color.Lime;
                using (Bitmap shot = ShowAndCapture(clock))
                {
                    int inside = 0, lime = 0;
                    for (int x = 0; x < shot.Width; x++)
                        for (int y = 0; y < shot.Height; y++)
                        {
                            // Scales each axis to -1..1, so the test keeps an ellipse inside the
                            // face and skips corners and rim.
                            float u = (x - shot.Width / 2f) / (shot.Width / 2f), v = (y - shot.Height / 2f) / (shot.Height / 2f);
                            if (u * u + v * v > 0.8f)
                                continue;
                            Color c = shot.GetPixel(x, y);
                            inside++;
                            if (c.G > 200 && c.R < 60 && c.B < 60)
                                lime++;
                        }
                    Assert.True(lime > inside * 0.8, lime + " of " + inside + " face pixels are lime");
                }
            }
        }

        [Fact]
        public void LeftDragMovesTheWindowByTheOffset()
        {
            using (Clock clock = new Clock())
            {
                clock.Show();
                Point start = clock.Location;
                // Pressing at (10,10) then moving to (25,17) with the left button held should
                // shift the window by (15,7).
                Raise(clock, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                Raise(clock, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 25, 17, 0));
                Assert.Equal(new Point(start.X + 15, start.Y + 7), clock.Location);

                // With no button held the move must leave the location alone.
                Raise(clock, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 40, 40, 0));
                Assert.Equal(new Point(start.X + 15, start.Y + 7), clock.Location);
            }
        }

        [Fact]
        public void DoubleClickClosesTheWindow()
        {
            using (Clock clock = new Clock())
            {
                clock.Show();
                Raise(clock, "OnDoubleClick", EventArgs.Empty);
                // Closing a modeless form disposes it, so IsDisposed shows the close happened.
                Assert.True(clock.IsDisposed);
            }
        }
    }
}
