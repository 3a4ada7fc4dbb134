/*
 * Paints a string turned to read from bottom to top over the label's normal painting, placed at
 * the bottom, the centre or the top of the control's height; changing the text or the alignment
 * repaints it.
 */
using DevExpress.XtraEditors;
using System.Drawing;
using System.Windows.Forms;

namespace TorraVia.Controls
{
    public class VerticalLabel : LabelControl
    {
        public enum VAllignment { Bottom, Centre, Top };

        private string l_VerticalText = "";

        public string VerticalText
        {
            get
            {
                return l_VerticalText;
            }
            set
            {
                l_VerticalText = value;
                Invalidate();
            }
        }

        VAllignment l_VerticalAllignment = VAllignment.Bottom;
        public VAllignment VerticalAllignment
        {
            get
            {
                return l_VerticalAllignment;
            }
            set
            {
                l_VerticalAllignment = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Height > 0 && Width > 0)
            {
                int XZero = 0;
                int YZero = Height;
                // Moving the origin to the bottom-left corner and then rotating by 270 degrees
                // makes the x axis run upward, so an x offset in DrawString is a distance up from
                // the bottom edge.
                e.Graphics.TranslateTransform(XZero, YZero);

                e.Graphics.RotateTransform(270);

                if (l_VerticalAllignment == VAllignment.Bottom)
                    e.Graphics.DrawString(l_VerticalText, Font, new SolidBrush(ForeColor), 0, 0);
                else
                {
                    float width = e.Graphics.MeasureString(l_VerticalText, Font).Width;
                    if (l_VerticalAllignment == VAllignment.Centre)
                        e.Graphics.DrawString(l_VerticalText, Font, new SolidBrush(ForeColor),
                            (int)(Height * 0.5 - width * 0.5), 0);
                    if (l_VerticalAllignment == VAllignment.Top)
                        e.Graphics.DrawString(l_VerticalText, Font, new SolidBrush(ForeColor),
                            (int)(Height - width), 0);
                }
            }
        }
    }
}
