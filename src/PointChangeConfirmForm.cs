/*
 * Shows a borderless, rounded confirmation dialog for switching between two named states. It
 * paints a title, a divider and a message built from those names, and offers confirm and cancel
 * buttons. The constructor stores both names before InitializeComponents builds the buttons and
 * hooks the Paint handler, so the painted text always uses the names given at construction.
 * Confirm runs the caller-supplied ConfirmCallback and then closes, while cancel only closes, so a
 * caller learns of a confirmation only through the callback.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PointManagement
{
    public class PointChangeConfirmForm : Form
    {
        private Button btnConfirm;
        private Button btnCancel;
        /// <summary>
        /// Only the Paint handler reads these two fields; a change to them after construction would
        /// show on the next repaint.
        /// </summary>
        private string currentState;
        private string targetState;

        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect,
            int nWidthEllipse, int nHeightEllipse);

        // 확인 버튼 콜백 델리게이트
        public delegate void OnConfirmCallback();
        /// <summary>
        /// Stays null unless the caller sets it; in that case the confirm click just closes the
        /// form, exactly like cancel.
        /// </summary>
        public OnConfirmCallback ConfirmCallback { get; set; }

        private readonly Color primaryColor = Color.FromArgb(64, 86, 161);     // 진한 파란색
        private readonly Color secondaryColor = Color.FromArgb(72, 149, 239);  // 밝은 파란색
        private readonly Color accentColor = Color.FromArgb(255, 107, 107);    // 포인트 색상
        private readonly Color backgroundColor = Color.FromArgb(245, 246, 250); // 연한 배경색
        private readonly Color textColor = Color.FromArgb(50, 50, 50);        // 어두운 글씨색

        /// <summary>
        /// Both names go straight into the title and message text, and string concatenation turns a
        /// null name into empty text.
        /// </summary>
        public PointChangeConfirmForm(string fromState, string toState)
        {
            currentState = fromState;
            targetState = toState;
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            // 폼 기본 설정
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            // This is taller than the fix dialog, because the message has five lines plus the
            // ratio line. The buttons sit at y=190 and end at 230.
            Size = new Size(350, 260);
            BackColor = backgroundColor;
            ShowInTaskbar = false;
            // Keeps the dialog above other top-level windows while it is open.
            TopMost = true;

            // 폼 모서리 둥글게
            Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, Width, Height, 15, 15));

            // 확인 버튼
            btnConfirm = CreateStyledButton("확인", 50, 190);
            btnConfirm.Click += BtnConfirm_Click;

            // 취소 버튼
            btnCancel = CreateStyledButton("취소", 180, 190);
            // Replaces the primary color set by CreateStyledButton so that cancel looks different
            // from confirm; its hover color is replaced the same way.
            btnCancel.BackColor = accentColor;
            btnCancel.FlatAppearance.MouseOverBackColor = Color.FromArgb(220, 80, 80);
            btnCancel.Click += BtnCancel_Click;

            // Each button is 120 wide, at x=50 and x=180, so they span 50–170 and 180–300, leaving
            // 50-pixel margins in the 350-wide form and a 10-pixel gap between them.
            Controls.Add(btnConfirm);
            Controls.Add(btnCancel);

            // 폼 내용 그리기
            Paint += PointChangeConfirmForm_Paint;
        }

        /// <summary>
        /// Runs on every repaint and creates and disposes its fonts, brushes and pen each time;
        /// nothing is cached between paints.
        /// </summary>
        private void PointChangeConfirmForm_Paint(object sender, PaintEventArgs e)
        {
            // 제목
            using (Font titleFont = new Font("맑은 고딕", 14, FontStyle.Bold))
            {
                using (SolidBrush titleBrush = new SolidBrush(textColor))
                {
                    e.Graphics.DrawString(currentState + " → " + targetState + " 전환 확인", titleFont, titleBrush, new Point(20, 20));
                }
            }

            // 구분선
            using (Pen linePen = new Pen(Color.FromArgb(200, 200, 200), 1))
            {
                // Runs from x=20 to Width-20, which is 20 to 330 at the 350 width, 30 pixels below
                // the top of the title.
                e.Graphics.DrawLine(linePen, 20, 50, Width - 20, 50);
            }

            // 메시지 내용
            using (Font contentFont = new Font("맑은 고딕", 10))
            {
                // Both state names are spliced into the first two lines; DrawString honors the
                // "\n" breaks inside the layout rectangle.
                string content = currentState + " → " + targetState + " 전환 시,\n" +
                                "적립 " + currentState + " 방식이 바뀝니다.\n\n" +
                                "100P = 1 스탬프\n\n" +
                                "그래도 바꾸시겠습니까?";
                // The box runs from y=60 to y=180, tall enough for all six lines, leaving 10
                // pixels above the buttons. Overflowing text is clipped rather than growing the form.
                using (SolidBrush contentBrush = new SolidBrush(textColor))
                {
                    e.Graphics.DrawString(content, contentFont, contentBrush, new RectangleF(20, 60, Width - 40, 120));
                }
            }
        }

        /// <summary>
        /// Builds a flat, borderless 120x40 button with the primary color and the secondary hover
        /// color, then clips it to rounded corners computed from its own size, so a later resize
        /// would keep the old rounded region.
        /// </summary>
        private Button CreateStyledButton(string text, int x, int y)
        {
            Button btn = new Button
            {
                Text = text,
                Size = new Size(120, 40),
                Location = new Point(x, y),
                FlatStyle = FlatStyle.Flat,
                BackColor = primaryColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 10, FontStyle.Bold),
                Cursor = Cursors.Hand,
                TextAlign = ContentAlignment.MiddleCenter
            };

            btn.FlatAppearance.BorderSize = 0;
            btn.FlatAppearance.MouseOverBackColor = secondaryColor;

            // 버튼 모서리 둥글게
            btn.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btn.Width, btn.Height, 10, 10));

            return btn;
        }

        private void BtnConfirm_Click(object sender, EventArgs e)
        {
            // The callback runs before Close, so it executes while the form is still open; if it
            // throws, Close is never reached.
            ConfirmCallback?.Invoke();
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Neither click handler sets DialogResult, so a caller using ShowDialog sees the same
            // result after confirm and after cancel.
            Close();
        }
    }
}
