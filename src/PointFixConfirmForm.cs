/*
 * Shows a borderless, rounded dialog that asks whether to fix a setting, with the supplied label
 * (default "포인트") spliced into the painted title and message. The constructor stores the label,
 * then InitializeComponents sizes the form to 350x200, adds confirm and cancel buttons at y=130
 * and hooks the Paint handler that draws the text. Confirm invokes ConfirmCallback before closing,
 * while cancel only closes, so the callback is the caller's only signal of a confirmation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PointManagement
{
    public class PointFixConfirmForm : Form
    {
        private Button btnConfirm;
        private Button btnCancel;
        /// <summary>
        /// The Paint handler reads this label on every repaint; nothing else uses it after
        /// construction.
        /// </summary>
        private string stateText;

        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect,
            int nWidthEllipse, int nHeightEllipse);

        // 확인 버튼 콜백 델리게이트
        public delegate void OnConfirmCallback();
        /// <summary>
        /// Null by default; the confirm click then closes the form without doing anything else,
        /// just like cancel.
        /// </summary>
        public OnConfirmCallback ConfirmCallback { get; set; }

        private readonly Color primaryColor = Color.FromArgb(64, 86, 161);     // 진한 파란색
        private readonly Color secondaryColor = Color.FromArgb(72, 149, 239);  // 밝은 파란색
        private readonly Color accentColor = Color.FromArgb(255, 107, 107);    // 포인트 색상
        private readonly Color backgroundColor = Color.FromArgb(245, 246, 250); // 연한 배경색
        private readonly Color textColor = Color.FromArgb(50, 50, 50);        // 어두운 글씨색

        /// <summary>
        /// The default label applies when the caller passes no argument; an explicit null becomes
        /// empty text in the concatenated strings.
        /// </summary>
        public PointFixConfirmForm(string _stateText = "포인트")
        {
            stateText = _stateText;
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            // 폼 기본 설정
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            // The buttons sit at y=130 and are 40 tall, so they end at 170, leaving 30 pixels at
            // the bottom of the 200-pixel form.
            Size = new Size(350, 200);
            BackColor = backgroundColor;
            ShowInTaskbar = false;

            // 폼 모서리 둥글게
            Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, Width, Height, 15, 15));

            // 확인 버튼
            btnConfirm = CreateStyledButton("확인", 50, 130);
            btnConfirm.Click += BtnConfirm_Click;

            // 취소 버튼
            btnCancel = CreateStyledButton("취소", 180, 130);
            btnCancel.BackColor = accentColor;
            btnCancel.FlatAppearance.MouseOverBackColor = Color.FromArgb(220, 80, 80);
            btnCancel.Click += BtnCancel_Click;

            // The buttons share the horizontal layout of 50–170 and 180–300, with a 10-pixel gap
            // in the 350-wide form.
            Controls.Add(btnConfirm);
            Controls.Add(btnCancel);

            // 폼 내용 그리기
            Paint += PointFixConfirmForm_Paint;
        }

        /// <summary>
        /// Redraws the title, divider and message on every paint; the stacked using blocks dispose
        /// each font and brush per call.
        /// </summary>
        private void PointFixConfirmForm_Paint(object sender, PaintEventArgs e)
        {
            // 제목
            using (Font titleFont = new Font("맑은 고딕", 14, FontStyle.Bold))
            using (SolidBrush titleBrush = new SolidBrush(textColor))
            {
                e.Graphics.DrawString(stateText + " 고정 확인", titleFont, titleBrush, new Point(20, 20));
            }

            // 구분선
            using (Pen linePen = new Pen(Color.FromArgb(200, 200, 200), 1))
            {
                e.Graphics.DrawLine(linePen, 20, 50, Width - 20, 50);
            }

            // 메시지 내용
            using (Font contentFont = new Font("맑은 고딕", 10))
            using (SolidBrush contentBrush = new SolidBrush(textColor))
            {
                // The label appears twice, once in the question and once in the accrual sentence,
                // and "\n\n" leaves a blank line between them.
                string content = stateText + " 설정을 진행한 후 고정하시겠습니까?\n\n고정하면 고객이 앱에 접속할 때마다\n" +
                                "자동으로 " + stateText + "가 적립됩니다.";
                // The text is confined to a 60-pixel-high box from y=60 to y=120, 10 pixels above
                // the buttons; DrawString clips whatever does not fit instead of growing the box.
                e.Graphics.DrawString(content, contentFont, contentBrush, new RectangleF(20, 60, Width - 40, 60));
            }
        }

        /// <summary>
        /// Creates a flat 120x40 button with rounded corners computed from its size at creation,
        /// with the primary color and the secondary hover color.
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
            // The callback runs while the form is still open; if it throws, Close is skipped.
            ConfirmCallback?.Invoke();
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // DialogResult is not set here or in the confirm handler, so only the callback tells
            // the two outcomes apart.
            Close();
        }
    }
}
