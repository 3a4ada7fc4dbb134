/*
 * Plain progress bar control that fills its left part with FromColor up to where Value falls
 * between MinValue and MaxValue, fills the rest with ToColor, and frames it in BorderColor. Each
 * property setter invalidates the control so the next paint shows the change. Values are stored as
 * given and are only clamped while painting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorraVia.Controls
{
    public class ProgressBarSimple : Control
    {
        #region Properties

        public double Value
        {
            get { return l_Value; }
            set
            {
                l_Value = value;
                this.Invalidate();
            }
        }
        private double l_Value = 0.0;

        public double MinValue
        {
            get { return l_MinValue; }
            set
            {
                l_MinValue = value;
                this.Invalidate();
            }
        }
        private double l_MinValue = 0.0;

        public double MaxValue
        {
            get { return l_MaxValue; }
            set
            {
                l_MaxValue = value;
                this.Invalidate();
            }
        }
        private double l_MaxValue = 100.0;

        public Color FromColor
        {
            get { return l_FromColor; }
            set
            {
                l_FromColor = value;
                this.Invalidate();
            }
        }
        private Color l_FromColor = Color.Green;

        public Color ToColor
        {
            get { return l_ToColor; }
            set
            {
                l_ToColor = value;
                this.Invalidate();
            }
        }
        private Color l_ToColor = Color.Red;

        public Color BorderColor
        {
            get { return l_BorderColor; }
            set
            {
                l_BorderColor = value;
                this.Invalidate();
            }
        }
        private Color l_BorderColor = Color.Black;

        #endregion Properties

        protected override void OnPaint(PaintEventArgs e)
        {
            Pen p = new Pen(l_BorderColor, 1.0f);
            SolidBrush bfrom = new SolidBrush(l_FromColor);
            SolidBrush bto = new SolidBrush(l_ToColor);

            int lastx = 0;
            // The check rules out dividing by zero or by a negative range; when MaxValue <=
            // MinValue the split stays at 0 and the whole bar uses ToColor. Example: width 200,
            // Min 0, Max 100, Value 25 gives 200 * 25 / 100 = 50.
            if (l_MaxValue > l_MinValue)
                lastx = (int)((double)this.Width * (l_Value - l_MinValue) / (l_MaxValue - l_MinValue));

            // Out-of-range values are clamped to the control's width, so Value 150 against Max 100
            // fills the whole bar and a value below Min fills none of it.
            lastx = Math.Max(0, Math.Min(this.Width, lastx));

            e.Graphics.FillRectangle(bfrom, new Rectangle(0, 0, lastx, this.Height));
            e.Graphics.FillRectangle(bto, new Rectangle(lastx, 0, this.Width - lastx, this.Height));

            // Width - 1 and Height - 1 keep the right and bottom border pixels inside the client
            // area.
            e.Graphics.DrawRectangle(p, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
            e.Graphics.DrawLine(p, lastx, 0, lastx, 0 + this.Height);

            p.Dispose();
            bfrom.Dispose();
            bto.Dispose();

            base.OnPaint(e);
        }

    }
}
