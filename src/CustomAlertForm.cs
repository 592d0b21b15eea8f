using System;
using System.Drawing;
using System.Windows.Forms;

namespace PointManagement
{
    /// <summary>
    /// 모든 폼이 쓰는 모달 알림창. 제목 띠, 메시지, 확인 버튼 하나.
    /// </summary>
    public class CustomAlertForm : Form
    {
        public CustomAlertForm(string message, string title)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(320, 170);
            BackColor = Color.White;
            ShowInTaskbar = false;
            TopMost = true;
            Text = title;

            // 제목 띠
            Label titleLabel = new Label
            {
                Text = title,
                Dock = DockStyle.Top,
                Height = 36,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 11, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(10, 0, 0, 0)
            };

            // 메시지
            Label messageLabel = new Label
            {
                Name = "messageLabel",
                Text = message,
                Location = new Point(15, 46),
                Size = new Size(290, 68),
                Font = new Font("맑은 고딕", 10),
                ForeColor = Color.FromArgb(50, 50, 50),
                TextAlign = ContentAlignment.MiddleCenter
            };

            // 확인 버튼
            Button btnOk = new Button
            {
                Text = "확인",
                Size = new Size(100, 34),
                Location = new Point(110, 122),
                FlatStyle = FlatStyle.Flat,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 10, FontStyle.Bold),
                DialogResult = DialogResult.OK
            };
            btnOk.FlatAppearance.BorderSize = 0;

            Controls.Add(messageLabel);
            Controls.Add(titleLabel);
            Controls.Add(btnOk);
            AcceptButton = btnOk;

            // 테두리
            Paint += (s, e) => e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
        }
    }
}
