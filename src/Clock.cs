/*
 * A borderless, topmost analog clock window that shows a frosted-glass face over whatever lies
 * behind it. A 250 ms timer invalidates the form, and OnPaint lazily builds bitmaps sized from the
 * client area and BlurFactor. Each paint then copies the screen around the window, blurs it by
 * shrinking and re-enlarging it, tints it, and gives it the alpha of a pre-rendered ellipse before
 * drawing hands from the current time. Changing BlurFactor discards the cached bitmaps so the next
 * paint rebuilds them. Dragging with the left button moves the window, and a double-click closes
 * it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace Clock
{
    public class Clock : Form
    {
        private IContainer components;

        private Timer ClockUpdate;

        /// <summary>
        /// Cached paint surfaces; they stay null until the first OnPaint and are recreated after
        /// BlurFactor changes.
        /// </summary>
        Bitmap GlassBlur, GlassBlurScratch, FinalClockFace;
        Graphics GlassBlurGraphics, GlassBlurScratchGraphics, FinalClockFaceGraphics;
        Rectangle FinalClockFaceArea;

        /// <summary>
        /// Screen capture size: the client size plus a BlurFactor margin on every side.
        /// </summary>
        Size CopyFromScreenSize;
        SolidBrush TintBrush = new SolidBrush(Color.Black);
        RectangleF GlassScratchArea, ScratchToScreenArea;
        /// <summary>
        /// One int per pixel of FinalClockFace, reused on every paint to rewrite alpha values.
        /// </summary>
        int[] AlphaWorkerArea;

        /// <summary>
        /// Pixels of the pre-rendered ellipse; only their alpha bytes are used as the face mask.
        /// </summary>
        int[] FaceAlpha;

        /// <summary>
        /// The last left-button press, in client coordinates; it is kept after release, so
        /// MouseMove also checks the button state.
        /// </summary>
        MouseEventArgs OriginalMouseDown;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.ClockUpdate = new Timer(this.components);
            base.SuspendLayout();
            this.ClockUpdate.Enabled = true;
            this.ClockUpdate.Interval = 250;
            this.ClockUpdate.Tick += new EventHandler(this.ClockUpdate_Tick);
            base.AutoScaleDimensions = new SizeF(6F, 13F);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(200, 200);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "Clock";
            this.Text = "Clock";
            base.TransparencyKey = Color.Fuchsia;
            base.DoubleClick += new EventHandler(this.Clock_DoubleClick);
            base.MouseDown += new MouseEventHandler(this.Clock_MouseDown);
            base.MouseMove += new MouseEventHandler(this.Clock_MouseMove);
            base.ResumeLayout(false);
        }

        public Color TintColor
        {
            get
            {
                return TintBrush.Color;
            }
            set
            {
                TintBrush.Color = value;
            }
        }

        int blurFactor = 4;

        int BlurFactor
        {
            get
            {
                return blurFactor;
            }
            set
            {
                // OnPaint tests only GlassBlur for null, so all three bitmaps are cleared together
                // to force a full rebuild at the new factor.
                blurFactor = value;
                if (GlassBlur != null) GlassBlur.Dispose();
                GlassBlur = null;
                if (GlassBlurScratch != null) GlassBlurScratch.Dispose();
                GlassBlurScratch = null;
                if (FinalClockFace != null) FinalClockFace.Dispose();
                FinalClockFace = null;
            }
        }

        public Clock()
        {
            this.InitializeComponent();

            // With Opaque and UserPaint set, the background is not erased, so OnPaint must cover
            // the whole client area itself.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.Opaque, true);
            TopMost = true;
            // An alpha of 32 keeps the tint faint over the blurred capture.
            TintColor = Color.FromArgb(32, Color.Azure);
            Application.Idle += new EventHandler(this.Application_Idle);
        }

        void Application_Idle(object sender, EventArgs e)
        {
            
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (GlassBlur == null)
            {
                // With a 200x200 client and a factor of 4, this is 208x208.
                GlassBlur = new Bitmap(this.ClientSize.Width + BlurFactor * 2, this.ClientSize.Height + BlurFactor * 2);
                GlassBlurGraphics = Graphics.FromImage(GlassBlur);
                GlassBlurGraphics.PixelOffsetMode = PixelOffsetMode.Half;

                // The downscaled size, for example 50x50. The scratch bitmap adds a 2-pixel margin
                // around it.
                GlassScratchArea = new RectangleF(0, 0, ClientSize.Width / (float)BlurFactor, ClientSize.Height / (float)BlurFactor);
                GlassBlurScratch = new Bitmap((int)Math.Ceiling(GlassScratchArea.Width) + 2, (int)Math.Ceiling(GlassScratchArea.Height) + 2);
                GlassBlurScratchGraphics = Graphics.FromImage(GlassBlurScratch);
                GlassBlurScratchGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                GlassBlurScratchGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                CopyFromScreenSize = GlassBlur.Size;
                
                // This maps the scratch image back to 208x208 at -4,-4, so the blurred margin
                // falls outside the face and the face edges take their colour from the screen
                // around the window.
                ScratchToScreenArea = new RectangleF(-BlurFactor, -BlurFactor, ClientSize.Width + BlurFactor * 2, ClientSize.Height + BlurFactor * 2);

                FinalClockFace = new Bitmap(ClientSize.Width, ClientSize.Height, PixelFormat.Format32bppArgb);
                FinalClockFaceGraphics = Graphics.FromImage(FinalClockFace);
                FinalClockFaceGraphics.PixelOffsetMode = PixelOffsetMode.Half;

                FinalClockFaceArea = ClientRectangle;

                AlphaWorkerArea = new int[ClientSize.Width * ClientSize.Height];
                FaceAlpha = new int[AlphaWorkerArea.Length];

                using (Bitmap TempFace = new Bitmap(FinalClockFace.Width, FinalClockFace.Height))
                using (Graphics TempFaceGraphics = Graphics.FromImage(TempFace))
                {
                    TempFaceGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    TempFaceGraphics.SmoothingMode = SmoothingMode.HighQuality;
                    // Only the alpha matters here: about 240 inside the ellipse, 0 outside, with
                    // antialiased values along the edge.
                    using (Brush FaceBrush = new SolidBrush(Color.FromArgb(240, Color.Black)))
                        TempFaceGraphics.FillEllipse(FaceBrush, 2, 2, FinalClockFace.Width - 3, FinalClockFace.Height - 3);
                    // In 32bpp each pixel is one int and rows are contiguous, so a single
                    // Marshal.Copy fills the array in pixel order.
                    BitmapData TempFaceData = TempFace.LockBits(FinalClockFaceArea, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    Marshal.Copy(TempFaceData.Scan0, FaceAlpha, 0, FaceAlpha.Length);
                    TempFace.UnlockBits(TempFaceData);
                }

            }

            // Captures the screen under the window plus the margin.
            GlassBlurGraphics.CopyFromScreen(new Point(this.Location.X - BlurFactor, this.Location.Y - BlurFactor), new Point(0, 0), CopyFromScreenSize);
            // Shrinking by BlurFactor with bicubic filtering averages neighbouring pixels, and the
            // later enlargement smears them into a blur.
            GlassBlurScratchGraphics.DrawImage(GlassBlur, GlassScratchArea);
            FinalClockFaceGraphics.DrawImage(GlassBlurScratch, ScratchToScreenArea, GlassScratchArea, GraphicsUnit.Pixel);
            FinalClockFaceGraphics.FillRectangle(TintBrush, FinalClockFaceArea);

            BitmapData FinalClockFaceData = FinalClockFace.LockBits(FinalClockFaceArea, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            Marshal.Copy(FinalClockFaceData.Scan0, AlphaWorkerArea, 0, AlphaWorkerArea.Length);
            // This keeps the RGB and replaces the alpha: 0x20AABBCC with a mask of 0xF0000000
            // becomes 0xF0AABBCC.
            for (int i = 0; i < AlphaWorkerArea.Length; i++)
                AlphaWorkerArea[i] = (AlphaWorkerArea[i] & 0x00ffffff) | (FaceAlpha[i] & unchecked((int)0xff000000));
            Marshal.Copy(AlphaWorkerArea, 0, FinalClockFaceData.Scan0, AlphaWorkerArea.Length);
            FinalClockFace.UnlockBits(FinalClockFaceData);

            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            // Paints the unblurred capture as an opaque base, then an Azure disc, then the masked
            // glass face on top.
            e.Graphics.DrawImageUnscaled(GlassBlur, -BlurFactor, -BlurFactor);
            e.Graphics.FillEllipse(Brushes.Azure, 2, 2, FinalClockFace.Width - 4, FinalClockFace.Height - 4);
            e.Graphics.DrawImageUnscaled(FinalClockFace, 0, 0);


            PointF center;
            DateTime time;

            PointF Secondhand, Minutehand, Hourhand;

            center = new PointF(this.ClientSize.Width / 2f, this.ClientSize.Height / 2f);
            time = DateTime.Now;

            // Unit vectors from 12 o'clock; y is negated because screen y grows downward. At 15
            // seconds: sin(pi/2)=1, -cos(pi/2)=0, giving (1,0), pointing right.
            Secondhand = new PointF((float)Math.Sin(time.Second / 60.0F * Math.PI * 2), (float)-Math.Cos(time.Second / 60.0F * Math.PI * 2));
            Minutehand = new PointF((float)Math.Sin((time.Minute + time.Second / 60.0F) / 60.0F * Math.PI * 2), (float)-Math.Cos((time.Minute + time.Second / 60.0F) / 60.0F * Math.PI * 2));
            // Hours 12 to 23 wrap through sine and cosine: 15:30 gives 15.5/12 turns, the same
            // angle as 3:30.
            Hourhand = new PointF((float)Math.Sin((time.Hour + time.Minute / 60.0F) / 12.0F * Math.PI * 2), (float)-Math.Cos((time.Hour + time.Minute / 60.0F) / 12.0F * Math.PI * 2));


            // Each hand runs from a short tail behind the centre to a tip, both scaled by the
            // centre coordinates: the hour hand spans -0.1 to 0.5 of the radius.
            e.Graphics.DrawLine(Pens.White, center.X - 0.1F * center.X * Hourhand.X, center.Y - 0.1F * center.Y * Hourhand.Y, center.X + 0.5f * center.X * Hourhand.X, center.Y + 0.5f * center.Y * Hourhand.Y);
            e.Graphics.DrawLine(Pens.White, center.X - 0.2F * center.X * Minutehand.X, center.Y - 0.2F * center.Y * Minutehand.Y, center.X + 0.8f * center.X * Minutehand.X, center.Y + 0.8f * center.Y * Minutehand.Y);
            e.Graphics.DrawLine(Pens.Red, center.X - 0.3F * center.X * Secondhand.X, center.Y - 0.3F * center.Y * Secondhand.Y, center.X + 0.9f * center.X * Secondhand.X, center.Y + 0.9f * center.Y * Secondhand.Y);
        }

        private void ClockUpdate_Tick(object sender, EventArgs e)
        {
            // Forces OnPaint four times a second, so the hands and the glass keep up with the
            // screen.
            this.Invalidate();
        }

        private void Clock_MouseDown(object sender, MouseEventArgs e)
        {
            // Tests the flag so that presses which include the left button are recorded.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                OriginalMouseDown = e;
            }
        }

        private void Clock_MouseMove(object sender, MouseEventArgs e)
        {
            if (OriginalMouseDown != null && (e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                Point NewLocation = this.Location;
                // Moving by the offset from the press point keeps that point under the cursor.
                NewLocation.Offset(e.X - OriginalMouseDown.X, e.Y - OriginalMouseDown.Y);
                this.Location = NewLocation;
                // Repaints at once so the glass matches the new position instead of waiting for
                // the next tick.
                this.Refresh();
            }
        }

        private void Clock_DoubleClick(object sender, EventArgs e)
        {
            // Closing the form is the only way to exit, since it has no border.
            Close();
        }


    }
}
