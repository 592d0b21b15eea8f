/*
 * Shows a borderless, always-on-top window with a title bar and a read-only text area holding the
 * given text, plus a close button. All the controls are built once in the constructor. The window
 * and the button get rounded outlines from native regions. The window can be dragged by its title
 * area: a left press there is handed to Windows as if it were a press on a real caption.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PointManagement
{
    public class StatusInfoForm : Form
    {   
        private Label titleLabel;
        private RichTextBox contentTextBox;
        private Button closeButton;
        
        // 드래그 기능
        private const int WM_NCLBUTTONDOWN = 0xA1;
        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HT_CAPTION tells Windows that a left press landed on the
        /// title bar, so the system runs its own window-move loop.
        /// </summary>
        private const int HT_CAPTION = 0x2;
        
        /// <summary>
        /// Returns a GDI region handle, which NativeMethods.RegionFromHrgn turns into the Region
        /// assigned to the window and the button.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        public StatusInfoForm(string title, string content)
        {
            InitializeComponents(title, content);
        }


        private void InitializeComponents(string title, string content)
        {
            this.FormBorderStyle = FormBorderStyle.None; 
            this.StartPosition = FormStartPosition.CenterScreen;
            // Size must be set before the Region line below, because that line reads Width and
            // Height (550 and 600) to shape the rounded outline.
            this.Size = new Size(550, 600);
            this.BackColor = Color.White;
            this.ShowInTaskbar = false; // 작업표시줄에 표시 안함
            this.TopMost = true; // 항상 위에 표시
            
            // 둥근 모서리 적용
            this.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 15, 15));

            Panel titlePanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 60,
                BackColor = Config.publicColor
            };

            titleLabel = new Label
            {
                Text = title,
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.White,
                Dock = DockStyle.Fill
            };

            // The box starts at y=80, 20 px below the 60 px title panel. Its size is 510 by 450
            // (550-40 by 600-150), so its bottom sits at 530, just above the close button at 540.
            contentTextBox = new RichTextBox
            {
                Text = content,
                Font = new Font("맑은 고딕", 12),
                BackColor = Color.White,
                ReadOnly = true,
                BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle,
                Location = new Point(20, 80),
                Size = new Size(this.Width - 40, this.Height - 150),
                Multiline = true,
                ScrollBars = RichTextBoxScrollBars.Vertical,
                WordWrap = true,
                AutoSize = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                TabStop = false,  // 포커스를 받지 않도록 설정
                HideSelection = false
            };
            
            // 텍스트 박스가 자동으로 선택되지 않도록 선처리
            contentTextBox.Clear();
            contentTextBox.AppendText(content);
            // Putting the caret at the start after the text is appended keeps the view at the top
            // instead of at the end of the text.
            contentTextBox.SelectionStart = 0;
            contentTextBox.SelectionLength = 0;
            
            // RichTextBox가 포커스를 받을 때 버튼으로 즉시 이동하는 이벤트 핸들러 추가
            contentTextBox.GotFocus += (s, e) => 
            {
                // closeButton is read when the event fires, not when this lambda is made, so
                // assigning it further down still works.
                this.ActiveControl = closeButton;
            };

            closeButton = new Button
            {
                Text = "닫기",
                Font = new Font("맑은 고딕", 12, FontStyle.Bold),
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Location = new Point((this.Width - 120) / 2, this.Height - 60),
                Size = new Size(120, 40)
            };
            closeButton.FlatAppearance.BorderSize = 0;
            closeButton.Click += (s, e) => this.Close();
            
            // 버튼 모서리 둥글게
            closeButton.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, closeButton.Width, closeButton.Height, 10, 10));

            titlePanel.Controls.Add(titleLabel);
            this.Controls.Add(titlePanel);
            this.Controls.Add(contentTextBox);
            this.Controls.Add(closeButton);
            
            // 드래그 기능 추가
            titlePanel.MouseDown += (s, e) => 
            {
                if (e.Button == MouseButtons.Left)
                {
                    // The pressed control holds mouse capture after MouseDown. Releasing it first
                    // lets the move started by the message below take the mouse.
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            };
            
            // The label fills the panel, so presses on the visible title reach the label, not the
            // panel. It needs the same drag handler.
            titleLabel.MouseDown += (s, e) => 
            {
                if (e.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            };
        }
    }
}
