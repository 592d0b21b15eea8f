/*
 * A Label that, after its normal painting, draws a 2-pixel line in Config.publicColor along its
 * bottom edge as an underline.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PointManagement
{
    public class BottomBorderLabel : Label
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(Config.publicColor, 2))
            {
                e.Graphics.DrawLine(pen, new Point(0, this.Height - 1), new Point(this.Width, this.Height - 1));
            }
        }
    }
}
