using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace torsaFen.Forms.CustomControls
{
    /// <summary>
    /// Primary flight display in the Garmin style, drawn with GDI+: horizon with roll and pitch,
    /// airspeed tape (left) and altitude tape (right) with target bugs, vertical speed, heading tape
    /// with the home bearing, and the control-surface deflections. Values are set by the owner,
    /// which calls Invalidate() to redraw.
    /// </summary>
    public class AHRS_Garmin : Control
    {
        public float Roll { get; set; }
        public float Pitch { get; set; }
        public float Heading { get; set; }
        public float Airspeed { get; set; }
        public float TargetAirspeed { get; set; }
        public float Altitude { get; set; }
        public float TargetAltitude { get; set; }
        public float VerticalSpeed { get; set; }
        public float LidarAltitude { get; set; }
        public float HomeBearing { get; set; }

        /// <summary>Surface deflections, -7..7.</summary>
        public int AileronLeft { get; set; }
        public int AileronRight { get; set; }
        public int VtailLeft { get; set; }
        public int VtailRight { get; set; }

        public string AirspeedUnits { get; set; } = "m/s";
        public string AltitudeUnits { get; set; } = "m";

        /// <summary>Kept for the designer; GDI+ painting has no vertical sync.</summary>
        public bool VSync { get; set; }

        static readonly Color Sky = Color.FromArgb(40, 110, 200), Ground = Color.FromArgb(140, 90, 40),
            TapeBack = Color.FromArgb(140, 30, 30, 30), Bug = Color.Magenta, Home = Color.LimeGreen;

        public AHRS_Garmin()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Black;
            ForeColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(BackColor);

            int w = ClientSize.Width, h = ClientSize.Height;
            if (w < 50 || h < 50)
                return;

            float headingH = Math.Max(24, h * 0.09f);
            RectangleF att = new RectangleF(0, 0, w, h - headingH);
            float tapeW = Math.Max(44, w * 0.15f);
            float vsiW = Math.Max(16, w * 0.05f);

            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(7f, h / 40f)))
            using (Font big = new Font(FontFamily.GenericSansSerif, Math.Max(8f, h / 30f), FontStyle.Bold))
            {
                DrawAttitude(g, att, font);
                DrawSpeedTape(g, new RectangleF(4, att.Height * 0.12f, tapeW, att.Height * 0.76f), font, big);
                DrawAltitudeTape(g, new RectangleF(w - tapeW - vsiW - 6, att.Height * 0.12f, tapeW, att.Height * 0.76f), font, big);
                DrawVerticalSpeed(g, new RectangleF(w - vsiW - 2, att.Height * 0.22f, vsiW, att.Height * 0.56f), font);
                DrawSurfaces(g, new RectangleF(tapeW + 12, att.Height - 48, 90, 44), font);
                DrawHeading(g, new RectangleF(0, h - headingH, w, headingH), font, big);
            }
        }

        private void DrawAttitude(Graphics g, RectangleF area, Font font)
        {
            PointF c = new PointF(area.Width / 2, area.Height / 2);
            float pxPerDeg = area.Height / 50f; // +-25 degrees visible
            float big = (area.Width + area.Height) * 2;

            GraphicsState state = g.Save();
            g.SetClip(area);
            g.TranslateTransform(c.X, c.Y);
            g.RotateTransform(-Roll);
            g.TranslateTransform(0, Pitch * pxPerDeg);

            using (SolidBrush sky = new SolidBrush(Sky))
                g.FillRectangle(sky, -big, -big, 2 * big, big);
            using (SolidBrush ground = new SolidBrush(Ground))
                g.FillRectangle(ground, -big, 0, 2 * big, big);
            g.DrawLine(Pens.White, -big, 0, big, 0);

            // pitch ladder, only near the current pitch so it stays inside the roll scale
            for (int p = -90; p <= 90; p += 5)
            {
                if (p == 0 || Math.Abs(p - Pitch) > 17) continue;
                float y = -p * pxPerDeg;
                float half = (p % 10 == 0 ? 0.12f : 0.06f) * area.Width;
                g.DrawLine(Pens.White, -half, y, half, y);
                if (p % 10 == 0)
                {
                    string label = Math.Abs(p).ToString();
                    SizeF s = g.MeasureString(label, font);
                    g.DrawString(label, font, Brushes.White, -half - s.Width - 2, y - s.Height / 2);
                    g.DrawString(label, font, Brushes.White, half + 2, y - s.Height / 2);
                }
            }
            g.Restore(state);

            // roll scale (fixed) and bank pointer (turns with the horizon)
            float r = Math.Min(area.Width, area.Height) * 0.38f;
            using (Pen pen = new Pen(Color.White, 2))
            {
                g.DrawArc(pen, c.X - r, c.Y - r, 2 * r, 2 * r, -150, 120);
                foreach (int a in new[] { -60, -45, -30, -20, -10, 0, 10, 20, 30, 45, 60 })
                {
                    double rad = (a - 90) * Math.PI / 180;
                    float len = a % 30 == 0 ? 12 : 7;
                    g.DrawLine(pen, c.X + (float)Math.Cos(rad) * r, c.Y + (float)Math.Sin(rad) * r,
                        c.X + (float)Math.Cos(rad) * (r + len), c.Y + (float)Math.Sin(rad) * (r + len));
                }
            }
            state = g.Save();
            g.TranslateTransform(c.X, c.Y);
            g.RotateTransform(-Roll);
            g.FillPolygon(Brushes.White, new[] { new PointF(0, -r + 1), new PointF(-7, -r + 13), new PointF(7, -r + 13) });
            g.Restore(state);

            // aircraft symbol
            using (Pen pen = new Pen(Color.Yellow, 4))
            {
                float s = area.Width * 0.1f;
                g.DrawLine(pen, c.X - 2.2f * s, c.Y, c.X - s, c.Y);
                g.DrawLine(pen, c.X + s, c.Y, c.X + 2.2f * s, c.Y);
                g.DrawLines(pen, new[] { new PointF(c.X - s * 0.7f, c.Y + s * 0.35f), new PointF(c.X, c.Y), new PointF(c.X + s * 0.7f, c.Y + s * 0.35f) });
            }
        }

        /// <summary>A vertical tape centred on value; ticks every `step`, labels every `labelStep`.</summary>
        private void DrawTape(Graphics g, RectangleF r, Font font, Font big, float value, float target, float range, float step, float labelStep, string units, bool right)
        {
            using (SolidBrush back = new SolidBrush(TapeBack))
                g.FillRectangle(back, r);

            float mid = r.Y + r.Height / 2;
            float pxPerUnit = r.Height / range;
            GraphicsState state = g.Save();
            g.SetClip(r);
            float first = (float)Math.Floor((value - range / 2) / step) * step;
            for (float v = first; v <= value + range / 2; v += step)
            {
                float y = mid - (v - value) * pxPerUnit;
                bool labelled = Math.Abs(v / labelStep - Math.Round(v / labelStep)) < 0.001;
                float len = labelled ? 10 : 5;
                float x = right ? r.Left : r.Right - len;
                g.DrawLine(Pens.White, x, y, x + len, y);
                if (labelled)
                {
                    string text = Math.Round(v).ToString();
                    SizeF s = g.MeasureString(text, font);
                    g.DrawString(text, font, Brushes.White, right ? r.Left + 12 : r.Right - 12 - s.Width, y - s.Height / 2);
                }
            }

            // target bug, kept at the tape's edge when out of view
            if (!float.IsNaN(target))
            {
                float y = Math.Max(r.Top + 4, Math.Min(r.Bottom - 4, mid - (target - value) * pxPerUnit));
                float x = right ? r.Left : r.Right;
                float d = right ? 8 : -8;
                using (SolidBrush bug = new SolidBrush(Bug))
                    g.FillPolygon(bug, new[] { new PointF(x, y - 6), new PointF(x + d, y - 6), new PointF(x + d, y + 6), new PointF(x, y + 6), new PointF(x + d / 2, y) });
            }
            g.Restore(state);

            // current value box
            string current = float.IsNaN(value) ? "---" : value.ToString("0.0");
            SizeF cs = g.MeasureString(current, big);
            RectangleF box = new RectangleF(r.Left, mid - cs.Height / 2 - 2, r.Width, cs.Height + 4);
            g.FillRectangle(Brushes.Black, box);
            g.DrawRectangle(Pens.White, box.X, box.Y, box.Width, box.Height);
            g.DrawString(current, big, Brushes.White, box.Left + (box.Width - cs.Width) / 2, box.Top + 2);

            // target value above, units below
            using (SolidBrush bug = new SolidBrush(Bug))
                g.DrawString(float.IsNaN(target) ? "---" : target.ToString("0.0"), font, bug, r.Left + 2, r.Top - font.Height - 2);
            g.DrawString(units ?? "", font, Brushes.White, r.Left + 2, r.Bottom + 2);
        }

        private void DrawSpeedTape(Graphics g, RectangleF r, Font font, Font big)
        {
            DrawTape(g, r, font, big, Airspeed, TargetAirspeed, 40, 1, 5, AirspeedUnits, false);
        }

        private void DrawAltitudeTape(Graphics g, RectangleF r, Font font, Font big)
        {
            DrawTape(g, r, font, big, Altitude, TargetAltitude, 200, 10, 50, AltitudeUnits, true);
            if (LidarAltitude > 0)
                g.DrawString("AGL " + LidarAltitude.ToString("0.0"), font, Brushes.LightGreen, r.Left + 2, r.Bottom + 2 + font.Height);
        }

        private void DrawVerticalSpeed(Graphics g, RectangleF r, Font font)
        {
            using (SolidBrush back = new SolidBrush(TapeBack))
                g.FillRectangle(back, r);
            float mid = r.Y + r.Height / 2;
            float pxPerUnit = r.Height / 20f; // +-10 per second
            foreach (int v in new[] { -10, -5, 0, 5, 10 })
                g.DrawLine(Pens.White, r.Left, mid - v * pxPerUnit, r.Left + 5, mid - v * pxPerUnit);

            float vs = float.IsNaN(VerticalSpeed) ? 0 : Math.Max(-10, Math.Min(10, VerticalSpeed));
            using (Pen pen = new Pen(Color.White, 3))
                g.DrawLine(pen, r.Left, mid, r.Right, mid - vs * pxPerUnit);
            string text = float.IsNaN(VerticalSpeed) ? "---" : VerticalSpeed.ToString("0.0");
            SizeF s = g.MeasureString(text, font);
            g.DrawString(text, font, Brushes.White, r.Right - s.Width, VerticalSpeed >= 0 ? r.Top - s.Height : r.Bottom);
        }

        private void DrawHeading(Graphics g, RectangleF r, Font font, Font big)
        {
            g.FillRectangle(Brushes.Black, r);
            float mid = r.Left + r.Width / 2;
            float pxPerDeg = r.Width / 90f; // +-45 degrees visible
            int first = (int)Math.Floor((Heading - 45) / 5) * 5;
            for (int d = first; d <= Heading + 45; d += 5)
            {
                float x = mid + (d - Heading) * pxPerDeg;
                int hdg = ((d % 360) + 360) % 360;
                float len = hdg % 10 == 0 ? 8 : 4;
                g.DrawLine(Pens.White, x, r.Top, x, r.Top + len);
                if (hdg % 30 == 0)
                {
                    string text = hdg == 0 ? "N" : hdg == 90 ? "E" : hdg == 180 ? "S" : hdg == 270 ? "W" : (hdg / 10).ToString();
                    SizeF s = g.MeasureString(text, font);
                    g.DrawString(text, font, Brushes.White, x - s.Width / 2, r.Top + len);
                }
            }

            // home bearing marker, kept at the edge when out of view
            float diff = ((HomeBearing - Heading) % 360 + 540) % 360 - 180;
            float hx = mid + Math.Max(-44, Math.Min(44, diff)) * pxPerDeg;
            using (SolidBrush home = new SolidBrush(Home))
            {
                g.FillPolygon(home, new[] { new PointF(hx, r.Top), new PointF(hx - 5, r.Top + 8), new PointF(hx + 5, r.Top + 8) });
                g.DrawString("H", font, home, hx - 5, r.Bottom - font.Height - 1);
            }

            string current = ((int)Math.Round(Heading) % 360).ToString("000") + "°";
            SizeF cs = g.MeasureString(current, big);
            RectangleF box = new RectangleF(mid - cs.Width / 2 - 3, r.Top - cs.Height - 2, cs.Width + 6, cs.Height + 2);
            g.FillRectangle(Brushes.Black, box);
            g.DrawRectangle(Pens.White, box.X, box.Y, box.Width, box.Height);
            g.DrawString(current, big, Brushes.White, box.Left + 3, box.Top + 1);
        }

        /// <summary>Four small gauges: ailerons and V-tail, left and right, -7..7.</summary>
        private void DrawSurfaces(Graphics g, RectangleF r, Font font)
        {
            string[] names = { "AL", "AR", "VL", "VR" };
            int[] values = { AileronLeft, AileronRight, VtailLeft, VtailRight };
            float cellW = r.Width / 4;
            float gaugeH = r.Height - font.Height - 2;
            for (int i = 0; i < 4; i++)
            {
                RectangleF gauge = new RectangleF(r.Left + i * cellW + cellW / 2 - 4, r.Top, 8, gaugeH);
                float mid = gauge.Top + gauge.Height / 2;
                float v = Math.Max(-7, Math.Min(7, values[i])) / 7f * gauge.Height / 2;
                using (SolidBrush back = new SolidBrush(TapeBack))
                    g.FillRectangle(back, gauge);
                g.FillRectangle(Brushes.White, gauge.Left, Math.Min(mid, mid - v), gauge.Width, Math.Max(1, Math.Abs(v)));
                g.DrawRectangle(Pens.Gray, gauge.X, gauge.Y, gauge.Width, gauge.Height);
                g.DrawString(names[i], font, Brushes.White, gauge.Left - 4, gauge.Bottom + 1);
            }
        }
    }
}
