/*
 * A form that lets mouse input fall through to whatever lies beneath it: every hit test answers
 * HTTRANSPARENT, and the window is created with the WS_EX_TRANSPARENT extended style.
 */
using System;
using System.Windows.Forms;


namespace PointManagement
{
    public class MouseTransparentForm : Form
    {
        protected override void WndProc(ref Message m)
        {
            const int WM_NCHITTEST = 0x84;
            const int HTTRANSPARENT = -1;

            if (m.Msg == WM_NCHITTEST)
            {
                // Returning without calling base keeps default hit testing from claiming the
                // point.
                m.Result = (IntPtr)HTTRANSPARENT;
                return;
            }
            base.WndProc(ref m);
        }

        // 마우스 클릭이 폼을 통과하도록 확장 스타일 설정
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;  // WS_EX_TRANSPARENT: 폼을 마우스 클릭이 통과하도록 설정
                return cp;
            }
        }
    }
}
