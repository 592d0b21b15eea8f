/*
 * A modal numeric-keypad dialog that collects a digit string from on-screen buttons, since the
 * text box is read-only. The constructor builds a borderless, rounded window whose header drags
 * the form. The body is a keypad grid whose buttons append to or clear the text box. The OK
 * button, or Enter in the box, rejects empty input with a warning. Otherwise it copies the text
 * into InputValue and closes with DialogResult.OK. Cancel closes with DialogResult.Cancel and
 * leaves InputValue unset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PointManagement
{
    public class InputForm : Form
    {
        private TextBox txtInput;
        private Button btnOK;
        private Button btnCancel;
        private Label lblPrompt;
        private TableLayoutPanel keypadPanel;

        /// <summary>
        /// Gdi32 call whose region handle the constructor passes to NativeMethods.RegionFromHrgn to
        /// round the form's corners with a 10 by 10 ellipse.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect,
            int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        /// <summary>
        /// Assigned only on a successful confirm, so after Cancel or any other close it keeps its
        /// previous value, null on a fresh form. It holds the raw text, for example "007" or "100",
        /// and is never parsed.
        /// </summary>
        public string InputValue { get; private set; }

        public InputForm(string prompt)
        {
            // With no border there is no title bar, which is why the header handles mouse-down
            // itself and the corners are clipped by a custom region.
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            // The rounding region is computed once from this size, so resizing the form later
            // would not reshape the region.
            this.Size = new Size(450, 500);
            this.Text = "입력";
            this.TopMost = true;
            this.BackColor = Color.White;

            // 메인 레이아웃
            TableLayoutPanel mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3,
                ColumnCount = 1,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // Two fixed rows take 135 pixels, and the keypad row gets the remainder of the client
            // height.
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F)); // 프롬프트 (높이 유지)
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 75F)); // 입력창
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F)); // 버튼 영역

            // 헤더 패널
            Panel headerPanel = new Panel { Dock = DockStyle.Fill, BackColor = Config.publicColor, Margin = new Padding(0), Padding = new Padding(0) };
            lblPrompt = new Label
            {
                Text = prompt,
                Font = new Font("맑은 고딕", 18F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent,
                ForeColor = Color.White,
                Margin = new Padding(0)
            };
            // The label fills the header panel, so clicks land on the label rather than the panel;
            // both get the same mouse-down handler below.
            headerPanel.Controls.Add(lblPrompt);

            // 드래그 기능 추가
            headerPanel.MouseDown += (sender, e) =>
            {
                // Only the left button starts the window move; other buttons are ignored.
                if (e.Button == MouseButtons.Left)
                {
                    NativeMethods.ReleaseCapture();
                    NativeMethods.SendMessage(this.Handle, 0xA1, 0x2, 0);
                }
            };
            lblPrompt.MouseDown += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    NativeMethods.ReleaseCapture();
                    NativeMethods.SendMessage(this.Handle, 0xA1, 0x2, 0);
                }
            };

            // 입력창 패널
            Panel txtInputPanel = new Panel { Dock = DockStyle.Fill, Margin = new Padding(0), Padding = new Padding(0), BackColor = Color.White };
            // At x=15 with width 420, the box leaves a 15-pixel margin on each side of the
            // 450-pixel form.
            txtInput = new TextBox
            {
                Width = 420,
                Height = 45,
                Location = new Point(15, 15),
                TextAlign = HorizontalAlignment.Center,
                Font = new Font("맑은 고딕", 24F, FontStyle.Bold),
                BorderStyle = BorderStyle.None,
                BackColor = Color.White
            };
            // Read-only blocks typing, so digits come only from the keypad. KeyDown still fires,
            // which lets Enter confirm.
            txtInput.ReadOnly = true;
            // Clears any selection on focus so the digits are not shown highlighted.
            txtInput.GotFocus += (s, e) => { txtInput.SelectionLength = 0; };
            txtInputPanel.Controls.Add(txtInput);

            // 입력창 중앙 정렬
            txtInput.Location = new Point(txtInput.Location.X, (txtInputPanel.ClientSize.Height - txtInput.Height) / 2);
            // The panel's final height is known only after layout, so the vertical centring is
            // redone on every resize. For example, a 75-pixel panel and a 45-pixel box give y =
            // (75 - 45) / 2 = 15.
            txtInputPanel.Resize += (s, e) =>
            {
                txtInput.Location = new Point(txtInput.Location.X, (txtInputPanel.ClientSize.Height - txtInput.Height) / 2);
            };

            // 키패드 레이아웃
            keypadPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 5,
                ColumnCount = 3,
                Margin = new Padding(0),
                Padding = new Padding(0),
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None
            };

            // 키패드 크기 설정
            keypadPanel.RowStyles.Clear();
            for (int i = 0; i < 4; i++)
            {
                // The loop adds the first four rows and the line after it adds the fifth. All five
                // are 20%, so the digit rows and the OK/Cancel row are equal in height.
                keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            }
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));

            keypadPanel.ColumnStyles.Clear();
            for (int i = 0; i < 3; i++)
            {
                keypadPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33F));
            }

            // 상단부터 배치
            Color borderColor = Color.FromArgb(220, 220, 220);
            // The grey panel background shows through each button's 1-pixel margin and draws the
            // grid lines between keys.
            keypadPanel.BackColor = borderColor;
            for (int i = 0; i < 9; i++)
            {
                Button btn = new Button
                {
                    Text = (i + 1).ToString(),
                    Dock = DockStyle.Fill,
                    FlatStyle = FlatStyle.Flat,
                    Font = new Font("맑은 고딕", 21F),
                    Margin = new Padding(1),
                    BackColor = Color.White,
                    FlatAppearance = { BorderSize = 0, BorderColor = borderColor }
                };
                btn.Click += NumButton_Click;
                // Column is i % 3 and row is i / 3, so 1-2-3 fills the top row. For example, i=4
                // gives "5" at column 1, row 1, and i=8 gives "9" at column 2, row 2.
                keypadPanel.Controls.Add(btn, i % 3, i / 3);
            }

            Button btnC = new Button
            {
                Text = "C",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21F),
                Margin = new Padding(1),
                BackColor = Color.FromArgb(231, 76, 60),
                ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0, BorderColor = borderColor }
            };
            // Clears the whole entry; there is no single-digit backspace.
            btnC.Click += (s, e) => { txtInput.Text = ""; };

            Button btn0 = new Button
            {
                Text = "0",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21F),
                Margin = new Padding(1),
                BackColor = Color.White,
                FlatAppearance = { BorderSize = 0, BorderColor = borderColor }
            };
            btn0.Click += NumButton_Click;

            Button btnDoubleZero = new Button
            {
                Text = "00",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21F),
                Margin = new Padding(1),
                BackColor = Color.White,
                FlatAppearance = { BorderSize = 0, BorderColor = borderColor }
            };
            // Shares the digit handler, which appends the button text, so this key appends two
            // zeros at once.
            btnDoubleZero.Click += NumButton_Click;

            keypadPanel.Controls.Add(btnC, 0, 3);
            keypadPanel.Controls.Add(btn0, 1, 3);
            keypadPanel.Controls.Add(btnDoubleZero, 2, 3);

            // 버튼 영역
            btnOK = new Button
            {
                Text = "확인",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21F, FontStyle.Bold),
                Margin = new Padding(1, 3, 1, 1),
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0 }
            };

            btnCancel = new Button
            {
                Text = "취소",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21F, FontStyle.Bold),
                Margin = new Padding(1, 3, 1, 1),
                BackColor = Color.FromArgb(231, 76, 60),
                ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0 }
            };

            // 확인/취소 버튼을 키패드 아래에 배치
            keypadPanel.Controls.Add(btnOK, 0, 4);
            // OK spans columns 0 and 1 of the last row, and Cancel takes column 2.
            keypadPanel.SetColumnSpan(btnOK, 2);
            keypadPanel.Controls.Add(btnCancel, 2, 4);

            btnOK.Click += (sender, e) =>
            {
                // Empty input shows a warning and returns, leaving the dialog open and InputValue
                // unchanged.
                if (string.IsNullOrEmpty(txtInput.Text) || txtInput.Text.Trim() == "")
                {
                    MessageBox.Show("값을 입력해주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                this.InputValue = txtInput.Text;
                // Setting DialogResult is what the caller of ShowDialog reads back as the outcome.
                this.DialogResult = DialogResult.OK;
                this.Close();
            };

            btnCancel.Click += (sender, e) =>
            {
                // InputValue is not touched here, so callers must check the DialogResult before
                // reading it.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            };

            // 텍스트박스에 키보드 이벤트 추가
            txtInput.KeyDown += TxtInput_KeyDown;

            // 메인 레이아웃에 컨트롤 추가
            mainLayout.Controls.Add(headerPanel, 0, 0);
            mainLayout.Controls.Add(txtInputPanel, 0, 1);
            mainLayout.Controls.Add(keypadPanel, 0, 2);

            this.Controls.Add(mainLayout);

            // 폼 라운딩
            this.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 10, 10));

            // Enter then clicks OK and Esc clicks Cancel through the form's default-button
            // handling.
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Appends the clicked button's own Text, so one handler serves 0 through 9 and "00". No
        /// length limit is applied.
        /// </summary>
        private void NumButton_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            txtInput.Text += btn.Text;
            // Moves the caret to the end so it sits after the digit just added.
            txtInput.SelectionStart = txtInput.Text.Length;
        }

        /// <summary>
        /// Repeats OK's empty check and confirm steps for Enter pressed while the text box has
        /// focus. All other keys are ignored, and the box is read-only anyway.
        /// </summary>
        private void TxtInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (string.IsNullOrEmpty(txtInput.Text) || txtInput.Text.Trim() == "")
                {
                    MessageBox.Show("값을 입력해주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                this.InputValue = txtInput.Text;
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
    }
}
