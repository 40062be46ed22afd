/*
 * Draws a half-circle gauge from its public settings on each paint. OnPaint fits the largest half
 * circle between the title and one line of value text. It fills the upper half in dataNoneColor
 * and the part up to dataValue in dataValueColor. Then it draws two tick rings through drawScale
 * and a needle at the fill's end angle. Only the dataValue setter invalidates the control, so
 * changes to the other properties show only at the next repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AnalogMeter
{
    /// <summary>
    /// A half-circle meter: the title on top, a scale from minDataValue (left) to maxDataValue
    /// (right) filled up to dataValue, a needle, and dataValue as a number under the pivot.
    /// </summary>
    public class Analogmeter : Control
    {
        public int minDataValue { get; set; }
        public int maxDataValue { get; set; }
        public int mainScaleCount { get; set; }
        public int subScaleCount { get; set; }
        public string titleName { get; set; }
        public Font titleFont { get; set; }
        public Color titleColor { get; set; }
        public Color dataValueColor { get; set; }
        public Color dataNoneColor { get; set; }
        public Color lineColor { get; set; }
        public Color telltaleColor { get; set; }

        private int _dataValue;
        public int dataValue
        {
            get
            {
                return _dataValue;
            }
            set
            {
                _dataValue = value;
                Invalidate();
            }
        }

        public Analogmeter()
        {
            // Painting goes to an off-screen buffer first, so repaints after each dataValue change
            // don't flicker.
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int titleHeight = titleFont.Height;
            int valueHeight = Font.Height;
            // The radius is capped by half the width less a 10 px margin and by the height left
            // after title, value text and 4 px; e.g. 200 by 150 with font heights 20 and 15 gives
            // min(95, 111) = 95.
            int r = Math.Min((Width - 10) / 2, Height - titleHeight - valueHeight - 4);
            if (r <= 0)
            {
                return;
            }
            float cx = Width / 2f;
            // The pivot sits r below the title, so the top of the half circle just meets the title
            // area.
            float cy = titleHeight + 2 + r;
            RectangleF arc = new RectangleF(cx - r, cy - r, 2 * r, 2 * r);

            using (Brush titleBrush = new SolidBrush(titleColor))
            {
                g.DrawString(titleName, titleFont, titleBrush, 2, 0);
            }

            // A value past either end pins the needle and the filled part there.
            float rate = (float)(dataValue - minDataValue) / (maxDataValue - minDataValue);
            // E.g. min 0, max 255 and dataValue 64 give a rate of about 0.251 and a sweep of about
            // 45 degrees.
            float sweep = 180f * Math.Max(0f, Math.Min(1f, rate));
            using (Brush noneBrush = new SolidBrush(dataNoneColor))
            using (Brush valueBrush = new SolidBrush(dataValueColor))
            using (Pen linePen = new Pen(lineColor))
            using (Pen needlePen = new Pen(telltaleColor, 2))
            using (Brush textBrush = new SolidBrush(lineColor))
            {
                // GDI+ angles run clockwise with y pointing down, so starting at 180 and sweeping
                // 180 covers the upper half from the left end, over the top, to the right end.
                g.FillPie(noneBrush, arc.X, arc.Y, arc.Width, arc.Height, 180f, 180f);
                if (sweep > 0)
                {
                    g.FillPie(valueBrush, arc.X, arc.Y, arc.Width, arc.Height, 180f, sweep);
                }
                g.DrawPie(linePen, arc.X, arc.Y, arc.Width, arc.Height, 180f, 180f);

                // Sub ticks reach in to 0.9 r and are drawn first; main ticks reach in to 0.75 r,
                // so they are the longer ones.
                drawScale(g, linePen, cx, cy, r, subScaleCount, 0.9f);
                drawScale(g, linePen, cx, cy, r, mainScaleCount, 0.75f);

                // In radians, sweep 0 gives pi (pointing left) and sweep 90 gives 1.5 pi, which
                // points straight up because y grows downward; the needle stops at 0.95 r.
                double needle = Math.PI * (1 + sweep / 180f);
                g.DrawLine(needlePen, cx, cy, cx + (float)(Math.Cos(needle) * r * 0.95), cy + (float)(Math.Sin(needle) * r * 0.95));

                string text = dataValue.ToString();
                SizeF size = g.MeasureString(text, Font);
                g.DrawString(text, Font, textBrush, cx - size.Width / 2, cy + 2);
            }
        }

        /*目盛りを内側の半径 r * inner から外周まで描く*/
        private void drawScale(Graphics g, Pen pen, float cx, float cy, int r, int count, float inner)
        {
            // Draws count + 1 ticks from the left end to the right end inclusive, e.g. count 4
            // puts them at 0, 45, 90, 135 and 180 degrees along the arc; a count of 0 or less
            // draws none.
            for (int i = 0; i <= count && count > 0; i++)
            {
                double a = Math.PI * (1 + (double)i / count);
                float cos = (float)Math.Cos(a);
                float sin = (float)Math.Sin(a);
                g.DrawLine(pen, cx + cos * r * inner, cy + sin * r * inner, cx + cos * r, cy + sin * r);
            }
        }
    }
}
