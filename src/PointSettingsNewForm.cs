/*
 * Shows a borderless WinForms dialog for editing the earning settings: point or stamp mode, fixed
 * or percentage earning, the fixed amount, the percentage and the minimum usable amount. The value
 * boxes are read-only, and an on-screen keypad writes into whichever box was clicked last. On
 * Load, it reads a percentage from local config, gets a token (refreshing it through /auth/refresh
 * when Config asks for that), reads /my, and copies the reply into plain fields.
 * UpdateUIFromSettings and UpdateLabelsBasedOnMode then copy those fields into the boxes for the
 * checked mode. Confirm validates the input and then posts earn-state, min-point, earn-percent
 * (point mode only) and fixing in that order, stopping at the first failure and restoring
 * backed-up fields. On full success it fetches again, pushes the new state into open Form2 and
 * PointInputForm instances through reflection, and closes; stamps convert to points at 100 points
 * per stamp both ways.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PointManagement
{
    /// <summary>
    /// Holds both the controls and a separate copy of every setting in fields. The fields are what
    /// a mode switch reads back into the boxes, and the boxes are copied into the fields only
    /// during Confirm.
    /// </summary>
    public class PointSettingsNewForm : Form
    {
        // 색상 정의
        private readonly Color primaryColor = Color.FromArgb(64, 86, 161);       // 메인 색상
        /// <summary>
        /// Used for the unit labels (P, % or 개) beside each input.
        /// </summary>
        private readonly Color secondaryColor = Color.FromArgb(72, 149, 239);    // 보조 색상
        /// <summary>
        /// Background of the Cancel button and text color of the C key.
        /// </summary>
        private readonly Color accentColor = Color.FromArgb(255, 107, 107);      // 강조색
        /// <summary>
        /// Form background; the white cards and the transparent panels sit on top of it.
        /// </summary>
        private readonly Color backgroundColor = Color.FromArgb(245, 246, 250);  // 배경색
        private readonly Color textColor = Color.FromArgb(50, 50, 50);           // 텍스트 색상
        
        // 키패드 관련 색상
        private readonly Color keypadBgColor = Color.FromArgb(238, 242, 250);           // 키패드 배경 색상
        /// <summary>
        /// The hover and press shades are applied through FlatAppearance, which only takes effect
        /// because every keypad key uses FlatStyle.Flat.
        /// </summary>
        private readonly Color numberBtnColor = Color.FromArgb(255, 255, 255);          // 숫자 버튼 색상
        private readonly Color numberBtnHoverColor = Color.FromArgb(240, 244, 254);     // 숫자 버튼 호버 색상
        private readonly Color numberBtnPressColor = Color.FromArgb(224, 234, 252);     // 숫자 버튼 클릭 색상
        /// <summary>
        /// Background of the 00 key. The backspace key takes backspaceBtnColor instead.
        /// </summary>
        private readonly Color functionBtnColor = Color.FromArgb(227, 237, 255);        // 기능 버튼 색상 (00, 백스페이스)
        /// <summary>
        /// Background of the C key. Its hover and press shades are literal values set on that
        /// button in CreateKeypad.
        /// </summary>
        private readonly Color clearBtnColor = Color.FromArgb(255, 230, 230);           // C(초기화) 버튼 색상
        private readonly Color backspaceBtnColor = Color.FromArgb(225, 235, 255);       // 백스페이스 버튼 색상

        /// <summary>
        /// Stored for the form's lifetime but not read by any method.
        /// </summary>
        private string userMid;
        /// <summary>
        /// Both tokens are replaced in place whenever RefreshToken succeeds, so each later request
        /// made while this form is open uses the newest pair.
        /// </summary>
        private string accessToken;
        private string refreshToken;
        /// <summary>
        /// Mirrors the fixed/percentage choice. UpdateUIFromSettings reads it to check the radios,
        /// SaveInputValues and SetFixingSetting write it, and NotifyForm2OfStateChange pushes it to
        /// other forms.
        /// </summary>
        private bool isFixing;
        /// <summary>
        /// Compared case-insensitively with "point" and "stamp" throughout. Any other text leaves
        /// both mode radios unchecked, and the dialog then behaves as stamp mode wherever it reads
        /// rbModePoint.Checked.
        /// </summary>
        private string earnState;
        /// <summary>
        /// Point and stamp fixed amounts are kept apart, so a mode switch can show the stored value
        /// for that mode. Only the field for the checked mode is written back from txtFixedValue.
        /// </summary>
        private int fixedPointValue;
        private int fixedStampValue;
        /// <summary>
        /// Zero counts as unset. UpdateUIFromSettings shows and stores 10 in its place.
        /// </summary>
        private int percentValue;
        /// <summary>
        /// Starts from the constructor defaults. FetchMinRequirements derives minStampValue from
        /// min_point at 100 points per stamp, unless the reply carries its own min_stamp.
        /// </summary>
        private int minPointValue;
        private int minStampValue;

        // UI 컨트롤 - 라벨 참조 추가
        private RadioButton rbModePoint;
        private RadioButton rbModeStamp;
        private RadioButton rbFixNo;
        private RadioButton rbFixYes;
        private TextBox txtFixedValue;
        private TextBox txtPercent;
        private TextBox txtMinUsableValue;    // 최소 사용값 입력 필드
        private Button btnConfirm;
        private Button btnCancel;
        private GroupBox gbMode;
        private GroupBox gbFix;
        private Label lblFixedValue;     // 고정값 라벨 추가
        private Label lblPercent;        // 적립 퍼센트 라벨 추가
        private Label lblMinUsableValue; // 최소 사용값 라벨 추가
        private Panel settingsPanel;      // settingsPanel 필드 추가
        private Panel minValuePanel;
        private Panel minValueShadow;
        private Panel fixedValuePanel;      // 포인트/스탬프 고정값 패널
        private Panel fixedValueShadow;     // 포인트/스탬프 고정값 그림자
        private Panel percentPanel;         // 적립 퍼센트 패널
        private Panel percentShadow;        // 적립 퍼센트 그림자
        private Panel keypadPanel;           // 키패드 패널 필드 추가
        /// <summary>
        /// Null until one of the three value boxes is clicked, and every keypad key does nothing
        /// while it is null. It keeps pointing at the last clicked box even after
        /// UpdateControlsVisibility hides that box.
        /// </summary>
        private TextBox activeTextBox;      // 현재 활성화된 텍스트박스
        private Label lblFixedValueUnit;   // 고정값 단위 라벨
        private Label lblPercentUnit;      // 적립 퍼센트 단위 라벨
        private Label lblMinUsableValueUnit; // 최소 사용값 단위 라벨
        
        // 둥근 모서리와 그림자를 위한 Windows API
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        /// <summary>
        /// _earnState is read through earnState.Equals inside InitializeComponents, so it must not
        /// be null. The numeric fields get fallbacks here because the server values only arrive
        /// once Load runs.
        /// </summary>
        public PointSettingsNewForm(string mid, string _accessToken = null, string _refreshToken = null, bool _isFixing = false, string _earnState = "point")
        {
            userMid = mid;
            accessToken = _accessToken;
            refreshToken = _refreshToken;
            isFixing = _isFixing;
            earnState = _earnState;
            
            // 현재 설정값은 API에서 로드할 예정이므로 여기서는 기본값만 설정
            percentValue = 0;
            // These fallbacks show until the server replies. The same numbers are applied again
            // later whenever a fetched or stored value turns out to be zero.
            minPointValue = 1000;
            minStampValue = 1;
            fixedPointValue = 100;
            fixedStampValue = 1;

            // The controls are built before Load is wired, so the radios first reflect only the
            // constructor arguments. The Load handler then fills every box from config and the
            // server.
            InitializeComponents();
            
            // 폼이 로드된 후에 설정값을 가져와서 UI 업데이트
            this.Load += PointSettingsNewForm_Load;
        }
        
        // 폼 로드 이벤트 핸들러
        private void PointSettingsNewForm_Load(object sender, EventArgs e)
        {
            // 폼이 로드된 후에 설정값 가져오기
            FetchCurrentSettings();
            
            // UI 업데이트
            UpdateUIFromSettings();
        }
        
        /// <summary>
        /// Builds the whole dialog in code on a fixed 800×600 absolute layout. The parts are a
        /// 60-pixel title bar and a 760×500 main panel at (20,80). That panel holds a 500-wide
        /// settings column and the keypad from x = 500. Each white card gets a rounded region and a
        /// same-sized, semi-transparent black shadow panel offset by 2 pixels.
        /// </summary>
        private void InitializeComponents()
        {
            // 폼 기본 설정
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterParent;
            // The rounded form region built below reads Width and Height, so it has to come after
            // this size. A later resize would not reshape the region.
            this.Size = new Size(800, 600);
            this.BackColor = backgroundColor;  // 새로운 배경색 적용
            // With no border, the window has no title bar of its own; Form_MouseDown supplies the
            // dragging instead.
            this.ShowInTaskbar = false;
            
            // 둥근 모서리 적용
            this.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, Width, Height, 20, 20));
            
            // 제목 패널
            Panel titlePanel = new Panel
            {
                Location = new Point(0, 0),
                Size = new Size(this.Width, 60),
                BackColor = primaryColor  // primaryColor로 변경
            };
            // The title panel spans the full form width, so presses on its 60-pixel strip go to
            // the panel and not to the form's MouseDown.
            this.Controls.Add(titlePanel);
            
            Label titleLabel = new Label
            {
                Text = "포인트/스탬프 관리",
                Font = new Font("맑은 고딕", 16, FontStyle.Bold),
                ForeColor = Color.White,
                Location = new Point(30, 15),
                Size = new Size(400, 30),
                TextAlign = ContentAlignment.MiddleLeft
            };
            titlePanel.Controls.Add(titleLabel);
            
            // 메인 컨텐츠 패널 - 컨트롤 배치용
            Panel mainPanel = new Panel
            {
                Location = new Point(20, 80),
                Size = new Size(this.Width - 40, this.Height - 100),
                BackColor = Color.Transparent
            };
            // 760×500 leaves a 20-pixel margin on each side and below the 80-pixel top offset.
            // Those margins are where the form itself receives mouse presses.
            this.Controls.Add(mainPanel);
            
            // 설정 패널
            settingsPanel = new Panel
            {
                Location = new Point(0, 0),
                Size = new Size(500, mainPanel.Height),
                BackColor = Color.Transparent
            };
            // Exactly 500 pixels wide, so it ends where CreateKeypad places the keypad at x = 500.
            mainPanel.Controls.Add(settingsPanel);
            
            // 설정 제목
            Label settingsTitle = new Label
            {
                Text = "설정",
                Font = new Font("맑은 고딕", 14, FontStyle.Bold),
                ForeColor = primaryColor,  // primaryColor로 변경
                Location = new Point(20, 10),
                Size = new Size(460, 30),
                TextAlign = ContentAlignment.MiddleCenter
            };
            settingsPanel.Controls.Add(settingsTitle);
            
            // 모드 패널
            Panel modePanel = new Panel
            {
                Location = new Point(20, 50),
                Size = new Size(460, 70),
                BackColor = Color.White
            };
            // Clips the card to 15-pixel rounded corners. The shadow below gets an identical
            // region, so the two outlines match.
            modePanel.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, modePanel.Width, modePanel.Height, 15, 15));
            Panel modeShadow = new Panel
            {
                Location = new Point(modePanel.Left + 2, modePanel.Top + 2),
                Size = new Size(modePanel.Width, modePanel.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0)
            };
            modeShadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, modeShadow.Width, modeShadow.Height, 15, 15));
            // The shadow is added before the card, and the card is then brought to front. The card
            // draws over the shadow, and only the 2-pixel offset edge shows. Every card and button
            // in this method follows the same pattern.
            settingsPanel.Controls.Add(modeShadow);
            settingsPanel.Controls.Add(modePanel);
            modePanel.BringToFront();
            
            // 모드 라벨
            Label modeLabel = new Label
            {
                Text = "적립 모드:",
                Font = new Font("맑은 고딕", 12, FontStyle.Bold),
                ForeColor = primaryColor,  // primaryColor로 변경
                Location = new Point(20, 10),
                Size = new Size(100, 50),
                TextAlign = ContentAlignment.MiddleLeft
            };
            modePanel.Controls.Add(modeLabel);
            
            // 모드 라디오 버튼
            rbModePoint = new RadioButton
            {
                Text = "포인트",
                Location = new Point(130, 15),
                Size = new Size(150, 40),
                Font = new Font("맑은 고딕", 12),
                ForeColor = textColor,
                Checked = earnState.Equals("point", StringComparison.OrdinalIgnoreCase)
            };
            // Checked is set in the initializer before this handler is attached, so no handler
            // runs during construction. That matters because UpdateLabelsBasedOnMode reads
            // rbFixYes, the labels and the text boxes, which do not exist yet at this point.
            rbModePoint.CheckedChanged += RbMode_CheckedChanged;
            // Both mode radios have modePanel as parent, so WinForms treats them as one group and
            // checking one unchecks the other. The fix radios live in fixPanel for the same
            // reason.
            modePanel.Controls.Add(rbModePoint);
            
            // If earnState matches neither "point" nor "stamp", both mode radios start unchecked.
            rbModeStamp = new RadioButton
            {
                Text = "스탬프",
                Location = new Point(290, 15),
                Size = new System.Drawing.Size(150, 40),
                Font = new System.Drawing.Font("맑은 고딕", 12),
                ForeColor = textColor,
                Checked = earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)
            };
            // A click raises CheckedChanged on both mode radios, so UpdateLabelsBasedOnMode runs
            // twice per switch and ends with the same result.
            rbModeStamp.CheckedChanged += RbMode_CheckedChanged;
            modePanel.Controls.Add(rbModeStamp);
            
            // 고정 설정 패널
            Panel fixPanel = new Panel
            {
                Location = new Point(20, 130),
                Size = new Size(460, 70),
                BackColor = Color.White
            };
            fixPanel.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, fixPanel.Width, fixPanel.Height, 15, 15));
            Panel fixShadow = new Panel
            {
                Location = new Point(fixPanel.Left + 2, fixPanel.Top + 2),
                Size = new Size(fixPanel.Width, fixPanel.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0)
            };
            fixShadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, fixShadow.Width, fixShadow.Height, 15, 15));
            settingsPanel.Controls.Add(fixShadow);
            settingsPanel.Controls.Add(fixPanel);
            fixPanel.BringToFront();
            
            // 고정 설정 라벨
            Label fixLabel = new Label
            {
                Text = "고정 설정:",
                Font = new Font("맑은 고딕", 12, FontStyle.Bold),
                ForeColor = primaryColor,  // primaryColor로 변경
                Location = new Point(20, 10),
                Size = new Size(100, 50),
                TextAlign = ContentAlignment.MiddleLeft
            };
            fixPanel.Controls.Add(fixLabel);
            
            // 고정 설정 라디오 버튼
            rbFixNo = new RadioButton
            {
                Text = "고정 안함",
                Location = new Point(130, 15),
                Size = new Size(150, 40),
                Font = new Font("맑은 고딕", 12),
                ForeColor = textColor,
                Checked = !this.isFixing
            };
            // Fires for both the unchecking and the checking radio, so one click runs
            // UpdateControlsVisibility twice. The handler only recomputes state, so repeats are
            // harmless.
            rbFixNo.CheckedChanged += RbFix_CheckedChanged;
            fixPanel.Controls.Add(rbFixNo);
            
            // Checked = isFixing here and !isFixing above leave exactly one fix radio checked from
            // the start.
            rbFixYes = new RadioButton
            {
                Text = "고정",
                Location = new Point(290, 15),
                Size = new Size(150, 40),
                Font = new Font("맑은 고딕", 12),
                ForeColor = textColor,
                Checked = this.isFixing
            };
            rbFixYes.CheckedChanged += RbFix_CheckedChanged;
            fixPanel.Controls.Add(rbFixYes);
             
            // 고정값 패널 (모던한 입력 필드)
            fixedValuePanel = new Panel
            {
                Location = new Point(20, 210),
                Size = new Size(460, 50),
                BackColor = Color.White
            };
            fixedValuePanel.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, fixedValuePanel.Width, fixedValuePanel.Height, 15, 15));
            // Tags are set on the fixed and percent panels and their shadows but are not read by
            // any method.
            fixedValuePanel.Tag = "FixedValuePanel"; // 태그 추가로 명확하게 식별
            
            // Kept in a field, unlike the mode and fix shadows, so that UpdateControlsVisibility
            // can hide it together with its card.
            fixedValueShadow = new Panel
            {
                Location = new Point(fixedValuePanel.Left + 2, fixedValuePanel.Top + 2),
                Size = new Size(fixedValuePanel.Width, fixedValuePanel.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0)
            };
            fixedValueShadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, fixedValueShadow.Width, fixedValueShadow.Height, 15, 15));
            fixedValueShadow.Tag = "FixedValueShadow";
            
            settingsPanel.Controls.Add(fixedValueShadow);
            settingsPanel.Controls.Add(fixedValuePanel);
            fixedValuePanel.BringToFront();
            
            lblFixedValue = new Label
            {
                Text = "고정값 설정:",
                Font = new Font("맑은 고딕", 12),
                ForeColor = textColor,
                Location = new Point(20, 5),
                Size = new Size(150, 40),
                TextAlign = ContentAlignment.MiddleLeft
            };
            fixedValuePanel.Controls.Add(lblFixedValue);
            
            // ReadOnly stops keyboard editing. The keypad handlers assign Text directly, which
            // ReadOnly does not block, so the keypad is the only way to enter a value.
            txtFixedValue = new TextBox
            {
                Location = new Point(180, 10),
                Size = new Size(150, 30),
                Font = new Font("맑은 고딕", 12),
                TextAlign = HorizontalAlignment.Right,
                ReadOnly = true,
                BackColor = Color.FromArgb(250, 250, 250),
                BorderStyle = BorderStyle.None
            };
            // One handler serves all three value boxes. A click makes the clicked box the keypad
            // target.
            txtFixedValue.Click += TxtInput_Click;
            fixedValuePanel.Controls.Add(txtFixedValue);
            
            // 입력 필드 라인
            Panel fixedValueLine = new Panel
            {
                Location = new Point(180, 40),
                Size = new Size(150, 1),
                BackColor = Color.FromArgb(200, 200, 200)
            };
            // A 1-pixel gray panel under the borderless box draws an underline beneath the value.
            fixedValuePanel.Controls.Add(fixedValueLine);
            
            // UpdateLabelsBasedOnMode and UpdateControlsVisibility swap this between "P" and "개"
            // according to the mode.
            lblFixedValueUnit = new Label
            {
                Text = "P",
                Font = new Font("맑은 고딕", 12),
                ForeColor = secondaryColor,  // secondaryColor로 변경
                Location = new Point(340, 5),
                Size = new Size(40, 40),
                TextAlign = ContentAlignment.MiddleLeft
            };
            fixedValuePanel.Controls.Add(lblFixedValueUnit);
            
            // 적립 퍼센트 패널
            percentPanel = new Panel
            {
                Location = new Point(20, 270),
                Size = new Size(460, 50),
                BackColor = Color.White
            };
            percentPanel.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, percentPanel.Width, percentPanel.Height, 15, 15));
            percentPanel.Tag = "PercentPanel"; // 태그 추가
            
            // Held in a field for the same reason as fixedValueShadow. This card shows only in
            // point mode without fixing.
            percentShadow = new Panel
            {
                Location = new Point(percentPanel.Left + 2, percentPanel.Top + 2),
                Size = new Size(percentPanel.Width, percentPanel.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0)
            };
            percentShadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, percentShadow.Width, percentShadow.Height, 15, 15));
            percentShadow.Tag = "PercentShadow";
            
            settingsPanel.Controls.Add(percentShadow);
            settingsPanel.Controls.Add(percentPanel);
            percentPanel.BringToFront();
            
            lblPercent = new Label
            {
                Text = "적립 퍼센트:",
                Font = new Font("맑은 고딕", 12),
                ForeColor = textColor,
                Location = new Point(20, 5),
                Size = new Size(150, 40),
                TextAlign = ContentAlignment.MiddleLeft
            };
            percentPanel.Controls.Add(lblPercent);
            
            // The only box KeypadButton_Click caps at 100. The fixed and minimum boxes have no
            // upper limit on the keypad side.
            txtPercent = new TextBox
            {
                Location = new Point(180, 10),
                Size = new Size(150, 30),
                Font = new Font("맑은 고딕", 12),
                TextAlign = HorizontalAlignment.Right,
                ReadOnly = true,
                BackColor = Color.FromArgb(250, 250, 250),
                BorderStyle = BorderStyle.None
            };
            txtPercent.Click += TxtInput_Click;
            percentPanel.Controls.Add(txtPercent);
            
            // 입력 필드 라인
            Panel percentLine = new Panel
            {
                Location = new Point(180, 40),
                Size = new Size(150, 1),
                BackColor = Color.FromArgb(200, 200, 200)
            };
            percentPanel.Controls.Add(percentLine);
            
            lblPercentUnit = new Label
            {
                Text = "%",
                Font = new Font("맑은 고딕", 12),
                ForeColor = secondaryColor,  // secondaryColor로 변경
                Location = new Point(340, 5),
                Size = new Size(40, 40),
                TextAlign = ContentAlignment.MiddleLeft
            };
            percentPanel.Controls.Add(lblPercentUnit);
            
            // 최소 사용값 패널
            minValuePanel = new Panel
            {
                Location = new Point(20, 330),
                Size = new Size(460, 50),
                BackColor = Color.White
            };
            minValuePanel.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, minValuePanel.Width, minValuePanel.Height, 15, 15));
            
            // The minimum-value card and its shadow are never hidden. UpdateControlsVisibility
            // sets both visible on every call.
            minValueShadow = new Panel
            {
                Location = new Point(minValuePanel.Left + 2, minValuePanel.Top + 2),
                Size = new Size(minValuePanel.Width, minValuePanel.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0)
            };
            minValueShadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, minValueShadow.Width, minValueShadow.Height, 15, 15));
            
            settingsPanel.Controls.Add(minValueShadow);
            settingsPanel.Controls.Add(minValuePanel);
            minValuePanel.BringToFront();
            
            lblMinUsableValue = new Label
            {
                Text = "최소 사용값:",
                Font = new Font("맑은 고딕", 12),
                ForeColor = textColor,
                Location = new Point(20, 5),
                Size = new Size(150, 40),
                TextAlign = ContentAlignment.MiddleLeft
            };
            minValuePanel.Controls.Add(lblMinUsableValue);
            
            txtMinUsableValue = new TextBox
            {
                Location = new Point(180, 10),
                Size = new Size(150, 30),
                Font = new Font("맑은 고딕", 12),
                TextAlign = HorizontalAlignment.Right,
                ReadOnly = true,
                BackColor = Color.FromArgb(250, 250, 250),
                BorderStyle = BorderStyle.None
            };
            txtMinUsableValue.Click += TxtInput_Click;
            minValuePanel.Controls.Add(txtMinUsableValue);
            
            // 입력 필드 라인
            Panel minValueLine = new Panel
            {
                Location = new Point(180, 40),
                Size = new Size(150, 1),
                BackColor = Color.FromArgb(200, 200, 200)
            };
            minValuePanel.Controls.Add(minValueLine);
            
            // 최소 사용값 단위 라벨
            lblMinUsableValueUnit = new Label
            {
                Text = "P",
                Font = new Font("맑은 고딕", 12),
                ForeColor = secondaryColor,  // secondaryColor로 변경
                Location = new Point(340, 5),  // 위치 조정: 340
                Size = new Size(40, 40),
                TextAlign = ContentAlignment.MiddleLeft
            };
            minValuePanel.Controls.Add(lblMinUsableValueUnit);
            
            // 버튼 컨테이너 패널
            Panel btnPanel = new Panel
            {
                Location = new Point(20, 400),
                Size = new Size(460, 60),
                BackColor = Color.Transparent
            };
            // At y = 400 in settingsPanel, just under the last card, which spans y 330–380.
            settingsPanel.Controls.Add(btnPanel);
            
            // 취소 버튼
            btnCancel = new Button
            {
                Text = "취소",
                Location = new Point(20, 0),
                Size = new Size(200, 50),
                FlatStyle = FlatStyle.Flat,
                BackColor = accentColor,  // accentColor로 변경
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 12, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            // BorderSize 0 removes the flat-style outline, so the rounded region forms the visible
            // edge.
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.Click += BtnCancel_Click;
            btnCancel.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btnCancel.Width, btnCancel.Height, 15, 15));
            
            Panel btnCancelShadow = new Panel
            {
                Location = new Point(btnCancel.Left + 2, btnCancel.Top + 2),
                Size = new Size(btnCancel.Width, btnCancel.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0)
            };
            btnCancelShadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btnCancelShadow.Width, btnCancelShadow.Height, 15, 15));
            
            btnPanel.Controls.Add(btnCancelShadow);
            btnPanel.Controls.Add(btnCancel);
            btnCancel.BringToFront();
            
            // 확인 버튼
            btnConfirm = new Button
            {
                Text = "확인",
                Location = new Point(240, 0),
                Size = new Size(200, 50),
                FlatStyle = FlatStyle.Flat,
                BackColor = primaryColor,  // primaryColor 사용
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 12, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btnConfirm.FlatAppearance.BorderSize = 0;
            // Confirm drives the whole save sequence through BtnConfirm_Click, ValidateInputs and
            // ApplySettings.
            btnConfirm.Click += BtnConfirm_Click;
            btnConfirm.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btnConfirm.Width, btnConfirm.Height, 15, 15));
            
            Panel btnConfirmShadow = new Panel
            {
                Location = new Point(btnConfirm.Left + 2, btnConfirm.Top + 2),
                Size = new Size(btnConfirm.Width, btnConfirm.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0)
            };
            btnConfirmShadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btnConfirmShadow.Width, btnConfirmShadow.Height, 15, 15));
            
            btnPanel.Controls.Add(btnConfirmShadow);
            btnPanel.Controls.Add(btnConfirm);
            btnConfirm.BringToFront();
            
            // 키패드 패널 생성
            CreateKeypad(mainPanel);
            
            // 폼의 MouseDown 이벤트 핸들러 추가
            this.MouseDown += Form_MouseDown;
        }
        
        /// <summary>
        /// Lays out a 3×3 grid for keys 1–9, a row with 0, 00 and C, and a backspace key spanning
        /// all three columns. Keys are 64 pixels with 12 pixels of spacing, a 76-pixel step. Keys
        /// 0–9 and 00 go through KeypadButton_Click, while C and backspace edit activeTextBox in
        /// their own lambdas. TabStop is off on every key, which keeps them out of Tab order.
        /// </summary>
        private void CreateKeypad(Panel parentPanel)
        {
            // 키패드 패널
            keypadPanel = new Panel
            {
                Location = new Point(500, 0),
                Size = new Size(280, parentPanel.Height - 20),
                BackColor = Color.Transparent,
                BorderStyle = BorderStyle.None
            };
            // parentPanel is mainPanel, 500 high, so the keypad is 280×480 with rounded 15-pixel
            // corners.
            keypadPanel.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, keypadPanel.Width, keypadPanel.Height, 15, 15));
            parentPanel.Controls.Add(keypadPanel);
            
            // 키패드 제목 라벨
            Label keypadTitle = new Label
            {
                Text = "숫자 키패드",
                Font = new Font("맑은 고딕", 14, FontStyle.Bold),
                ForeColor = primaryColor,  // primaryColor로 변경
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Location = new Point(0, 10),
                Size = new Size(keypadPanel.Width, 30)
            };
            keypadPanel.Controls.Add(keypadTitle);
            
            // 숫자 버튼 배치 설정
            int buttonSize = 64;  // 버튼 크기
            int spacing = 12;     // 버튼 간 간격
            int startX = 20;     // 시작 X 위치
            int startY = 50;     // 시작 Y 위치
            
            // 숫자 1-9 버튼 (3x3 그리드)
            for (int i = 0; i < 9; i++)
            {
                // Row-major placement. For example, i = 4 (key 5) gives row 1 and column 1, so the
                // key sits at (20 + 76, 50 + 76) = (96, 126).
                int row = i / 3;
                int col = i % 3;
                
                Button btn = new Button
                {
                    Text = (i + 1).ToString(),
                    Location = new Point(startX + col * (buttonSize + spacing), startY + row * (buttonSize + spacing)),
                    Size = new Size(buttonSize, buttonSize),
                    Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = numberBtnColor,
                    ForeColor = textColor,
                    Cursor = Cursors.Hand,
                    TabStop = false
                };
                btn.FlatAppearance.BorderSize = 0;
                btn.FlatAppearance.MouseOverBackColor = numberBtnHoverColor;
                btn.FlatAppearance.MouseDownBackColor = numberBtnPressColor;
                btn.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
                
                // Same 2-pixel, semi-transparent shadow as the cards, added before the key so the
                // key can be brought in front of it.
                Panel shadow = new Panel
                {
                    Location = new Point(btn.Left + 2, btn.Top + 2),
                    Size = new Size(buttonSize, buttonSize),
                    BackColor = Color.FromArgb(20, 0, 0, 0),
                    BorderStyle = BorderStyle.None
                };
                shadow.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
                keypadPanel.Controls.Add(shadow);
                
                // 버튼 클릭 이벤트 연결
                btn.Click += (s, e) => KeypadButton_Click(s, e, null);
                // The key is added after its shadow and brought to front, so it covers the shadow
                // in the z-order.
                keypadPanel.Controls.Add(btn);
                btn.BringToFront();
            }
            
            // 하단 행 위치 계산
            int bottomRowY = startY + 3 * (buttonSize + spacing);
            
            // 0 버튼 (좌측)
            Button btn0 = new Button
            {
                Text = "0",
                Location = new Point(startX, bottomRowY),
                Size = new Size(buttonSize, buttonSize),
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                BackColor = numberBtnColor,
                ForeColor = textColor,
                Cursor = Cursors.Hand,
                TabStop = false
            };
            // bottomRowY is 50 + 3 × 76 = 278, so 0, 00 and C sit at x = 20, 96 and 172 on that
            // row.
            btn0.FlatAppearance.BorderSize = 0;
            btn0.FlatAppearance.MouseOverBackColor = numberBtnHoverColor;
            btn0.FlatAppearance.MouseDownBackColor = numberBtnPressColor;
            btn0.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
            
            Panel shadow0 = new Panel
            {
                Location = new Point(btn0.Left + 2, btn0.Top + 2),
                Size = new Size(buttonSize, buttonSize),
                BackColor = Color.FromArgb(20, 0, 0, 0),
                BorderStyle = BorderStyle.None
            };
            shadow0.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
            keypadPanel.Controls.Add(shadow0);
            
            btn0.Click += (s, e) => KeypadButton_Click(s, e, null);
            keypadPanel.Controls.Add(btn0);
            btn0.BringToFront();
            
            // 00 버튼 (중앙)
            Button btn00 = new Button
            {
                Text = "00",
                Location = new Point(startX + (buttonSize + spacing), bottomRowY),
                Size = new Size(buttonSize, buttonSize),
                Font = new Font("맑은 고딕", 16, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                BackColor = functionBtnColor,
                ForeColor = primaryColor,
                Cursor = Cursors.Hand,
                TabStop = false
            };
            btn00.FlatAppearance.BorderSize = 0;
            btn00.FlatAppearance.MouseOverBackColor = numberBtnHoverColor;
            btn00.FlatAppearance.MouseDownBackColor = numberBtnPressColor;
            btn00.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
            
            Panel shadow00 = new Panel
            {
                Location = new Point(btn00.Left + 2, btn00.Top + 2),
                Size = new Size(buttonSize, buttonSize),
                BackColor = Color.FromArgb(20, 0, 0, 0),
                BorderStyle = BorderStyle.None
            };
            shadow00.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
            keypadPanel.Controls.Add(shadow00);
            
            btn00.Click += (s, e) => KeypadButton_Click(s, e, null);
            keypadPanel.Controls.Add(btn00);
            btn00.BringToFront();
            
            // C 버튼 (우측)
            Button btnClear = new Button
            {
                Text = "C",
                Location = new Point(startX + 2 * (buttonSize + spacing), bottomRowY),
                Size = new Size(buttonSize, buttonSize),
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                BackColor = clearBtnColor,
                ForeColor = accentColor,
                Cursor = Cursors.Hand,
                TabStop = false
            };
            btnClear.FlatAppearance.BorderSize = 0;
            btnClear.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 220, 220);
            btnClear.FlatAppearance.MouseDownBackColor = Color.FromArgb(255, 200, 200);
            btnClear.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
            
            Panel shadowClear = new Panel
            {
                Location = new Point(btnClear.Left + 2, btnClear.Top + 2),
                Size = new Size(buttonSize, buttonSize),
                BackColor = Color.FromArgb(20, 0, 0, 0),
                BorderStyle = BorderStyle.None
            };
            shadowClear.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, buttonSize, buttonSize, 15, 15));
            keypadPanel.Controls.Add(shadowClear);
            
            // C does not go through KeypadButton_Click. It writes the box directly, so the percent
            // clamp there does not apply (and "0" never needs it).
            btnClear.Click += (s, e) => 
            {
                // C sets the text to "0" rather than empty. That matches the "0" that the digit
                // keys treat as blank and overwrite.
                if (this.activeTextBox != null)
                {
                    this.activeTextBox.Text = "0";
                }
            };
            keypadPanel.Controls.Add(btnClear);
            btnClear.BringToFront();
            
            // 마지막 행 위치 계산
            int lastRowY = bottomRowY + buttonSize + spacing;
            
            // 백스페이스 버튼 (가운데 정렬)
            Button btnBackspace = new Button
            {
                Text = "←",
                Location = new Point(startX, lastRowY),
                Size = new Size(buttonSize * 3 + spacing * 2, buttonSize),
                Font = new Font("맑은 고딕", 20, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                BackColor = backspaceBtnColor,
                ForeColor = primaryColor,
                Cursor = Cursors.Hand,
                TabStop = false
            };
            // The width 64 × 3 + 12 × 2 = 216 spans the three columns. lastRowY is 278 + 76 = 354.
            btnBackspace.FlatAppearance.BorderSize = 0;
            btnBackspace.FlatAppearance.MouseOverBackColor = Color.FromArgb(215, 225, 245);
            btnBackspace.FlatAppearance.MouseDownBackColor = Color.FromArgb(200, 215, 235);
            btnBackspace.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btnBackspace.Width, btnBackspace.Height, 15, 15));
            
            // This shadow is offset by 3 pixels rather than the 2 used elsewhere. Its region uses
            // the button's size, which equals the shadow's.
            Panel shadowBackspace = new Panel
            {
                Location = new Point(btnBackspace.Left + 3, btnBackspace.Top + 3),
                Size = new Size(btnBackspace.Width, btnBackspace.Height),
                BackColor = Color.FromArgb(20, 0, 0, 0),
                BorderStyle = BorderStyle.None
            };
            shadowBackspace.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btnBackspace.Width, btnBackspace.Height, 15, 15));
            keypadPanel.Controls.Add(shadowBackspace);
            
            btnBackspace.Click += (s, e) => 
            {
                // Drops the last character, and emptying the box leaves "0". For example, "120"
                // becomes "12" and "7" becomes "0".
                if (this.activeTextBox != null && this.activeTextBox.Text.Length > 0)
                {
                    this.activeTextBox.Text = this.activeTextBox.Text.Substring(0, this.activeTextBox.Text.Length - 1);
                    if (this.activeTextBox.Text.Length == 0)
                    {
                        this.activeTextBox.Text = "0";
                    }
                }
            };
            keypadPanel.Controls.Add(btnBackspace);
            btnBackspace.BringToFront();
        }
        
        // 키패드 버튼 클릭 이벤트 처리
        private void KeypadButton_Click(object sender, EventArgs e, TextBox display)
        {
            // 모든 경우에서 display 매개변수 무시하고 this.activeTextBox만 사용
            
            // 활성 텍스트박스가 있는 경우에만 처리
            if (this.activeTextBox == null)
                return;
            
            // sender is always one of the keypad buttons wired in CreateKeypad. Another sender
            // would leave btn null and make reading Text throw.
            Button btn = sender as Button;
            string btnText = btn.Text;
            
            // Empty text and "0" count as blank: 0 and 00 keep the box at "0", and a digit 1–9
            // replaces it, so leading zeros never build up. Otherwise the key's text is appended;
            // for example, "12" followed by 00 gives "1200".
            string currentValue = activeTextBox.Text;
            
            if (btnText == "00")
            {
                if (string.IsNullOrEmpty(currentValue) || currentValue == "0")
                {
                    activeTextBox.Text = "0";
                }
                else
                {
                    activeTextBox.Text += "00";
                }
            }
            else if (btnText == "0")
            {
                if (string.IsNullOrEmpty(currentValue) || currentValue == "0")
                {
                    activeTextBox.Text = "0";
                }
                else
                {
                    activeTextBox.Text += "0";
                }
            }
            else if (btnText.Length == 1 && char.IsDigit(btnText[0]))
            {
                if (string.IsNullOrEmpty(currentValue) || currentValue == "0")
                {
                    activeTextBox.Text = btnText;
                }
                else
                {
                    activeTextBox.Text += btnText;
                }
            }
            
            // 퍼센트 값이 100을 초과하지 않도록 제한
            if (activeTextBox == txtPercent)
            {
                int value;
                // Only the percent box is clamped. For example, typing 9, 9, 9 gives "999", which
                // parses above 100 and is reset to "100". The other boxes keep growing; once their
                // text exceeds int range, every later int.TryParse of them fails.
                if (int.TryParse(activeTextBox.Text, out value) && value > 100)
                {
                    activeTextBox.Text = "100";
                }
            }
        }
        
        // 텍스트박스 클릭 이벤트 처리
        private void TxtInput_Click(object sender, EventArgs e)
        {
            // Assumes the handler is attached only to the three value boxes, so the cast never
            // yields null.
            TextBox textBox = sender as TextBox;
            // The only place activeTextBox is set. It stays on this box until another value box is
            // clicked.
            this.activeTextBox = textBox;
            
            // 텍스트 선택 방지 (커서만 표시)
            textBox.SelectionStart = textBox.Text.Length;
            // Puts the caret at the end with nothing selected, in line with the keypad appending
            // at the end.
            textBox.SelectionLength = 0;
        }
        
        // 폼 MouseDown 이벤트 처리 - 폼 드래그 가능하도록
        private void Form_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left press starts a drag. ReleaseCapture drops the capture taken on
            // mouse-down, and the message sent to the form's own handle then lets the held drag
            // move the borderless form. The form's MouseDown fires only where no child control
            // covers it, such as the margins around mainPanel.
            if (e.Button == MouseButtons.Left)
            {
                // WinAPI 메서드 호출을 위한 참조
                NativeMethods.ReleaseCapture();
                NativeMethods.SendMessage(this.Handle, 0xA1, 0x02, 0);
            }
        }
        
        // 텍스트박스에 숫자만 입력되도록 처리 (외부 키보드 입력 제한)
        private void TxtNumeric_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as backspace pass through. Any other non-digit is marked
            // handled, so it never reaches the text.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }
        
        // 고정 설정 변경 이벤트 핸들러
        private void RbFix_CheckedChanged(object sender, EventArgs e)
        {
            // 고정 설정은 보이는 행만 바꾸므로, 입력 중인 값은 그대로 두고 UI 만 업데이트
            UpdateControlsVisibility(rbModePoint.Checked, rbFixYes.Checked);
        }
        
        // 현재 설정 UI에 반영
        private void RbMode_CheckedChanged(object sender, EventArgs e)
        {
            // 포인트/스탬프 모드에 따라 라벨 업데이트
            UpdateLabelsBasedOnMode();
        }
        
        /// <summary>
        /// The fixed card shows only when fixing is on. The percent card shows only in point mode
        /// without fixing, and the minimum card always shows. For example, point with no fixing
        /// shows percent and minimum, while stamp with fixing shows fixed and minimum.
        /// </summary>
        private void UpdateControlsVisibility(bool isPointMode, bool isFixed)
        {
            // 고정값 패널 표시 여부
            fixedValuePanel.Visible = isFixed;
            fixedValueShadow.Visible = isFixed;
            // The children are set as well as the card and its shadow, so showing a card again
            // also shows every control on it.
            foreach (Control c in fixedValuePanel.Controls)
            {
                c.Visible = isFixed;
            }
            
            // 퍼센트 패널 표시 여부 (포인트 모드에서만)
            bool showPercent = isPointMode && !isFixed;
            percentPanel.Visible = showPercent;
            percentShadow.Visible = showPercent;
            foreach (Control c in percentPanel.Controls)
            {
                c.Visible = showPercent;
            }
            
            // 최소값 단위 업데이트
            minValuePanel.Visible = true;
            minValueShadow.Visible = true;
            if (lblMinUsableValueUnit != null)
            {
                // The minimum unit follows the mode: "P" for points, "개" for stamps.
                lblMinUsableValueUnit.Text = isPointMode ? "P" : "개";
            }
            
            // 스탬프 모드에서는 모든 포인트 관련 패널을 숨김
            if (!isPointMode)
            {
                // 포인트 관련 패널들 숨기기
                percentPanel.Visible = false;
                percentShadow.Visible = false;
                foreach (Control c in percentPanel.Controls)
                {
                    c.Visible = false;
                }
            }
            
            // 상태 로그 출력
            Console.WriteLine($"가시성 업데이트 - 포인트 모드: {isPointMode}, 고정: {isFixed}");
            Console.WriteLine($"고정값 패널 가시성: {fixedValuePanel.Visible}");
            Console.WriteLine($"퍼센트 패널 가시성: {percentPanel.Visible}");
        }

        /// <summary>
        /// Closes without sending anything. Edits made since the form opened go away with the form,
        /// and settings already stored on the server stay as they were.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        // 포인트/스탬프 모드에 따라 라벨 텍스트 업데이트
        private void UpdateLabelsBasedOnMode()
        {
            // Reads the mode from the radio rather than from earnState, so it follows the user's
            // unsaved choice.
            bool isPointMode = rbModePoint.Checked;
            bool isFixed = rbFixYes.Checked;
            
            // 라디오 버튼 텍스트 업데이트
            rbFixYes.Text = isPointMode ? "포인트 고정" : "스탬프 고정";
            
            // 라벨 텍스트 업데이트
            lblFixedValue.Text = isPointMode ? "고정 포인트:" : "고정 스탬프:";
            lblMinUsableValue.Text = isPointMode ? "최소 사용 포인트:" : "최소 사용 스탬프:";
            
            // 단위 업데이트
            lblFixedValueUnit.Text = isPointMode ? "P" : "개";
            lblMinUsableValueUnit.Text = isPointMode ? "P" : "개";
            
            // 해당 모드에 맞는 값으로 텍스트박스 업데이트
            if (isPointMode)
            {
                // 포인트 모드 - 포인트 값 표시
                txtFixedValue.Text = fixedPointValue.ToString();
                // A mode switch overwrites whatever was typed in the fixed and minimum boxes with
                // the stored field for the new mode. Keypad input that was not saved through
                // Confirm is lost on a switch.
                txtMinUsableValue.Text = minPointValue.ToString();
            }
            else
            {
                // 스탬프 모드 - 스탬프 값 표시
                txtFixedValue.Text = fixedStampValue.ToString();
                txtMinUsableValue.Text = minStampValue.ToString();
            }
            
            // UI 업데이트
            UpdateControlsVisibility(isPointMode, isFixed);
        }
        
        /// <summary>
        /// Runs on the UI thread, both from Load and after a successful save, so the form waits for
        /// each request, up to 30 seconds per request. The local percentage is read first, and a
        /// percentage in the /my reply then overwrites it. With no usable token, the server fetch
        /// is skipped and the fields keep their prior values.
        /// </summary>
        private void FetchCurrentSettings()
        {
            try
            {
                // 1. 로컬 퍼센트 설정 가져오기
                int percentSetting;
                // When Config.GetPercentSetting returns false, percentValue stays as it was.
                if (Config.GetPercentSetting(out percentSetting))
                {
                    this.percentValue = percentSetting;
                }
                
                // 2. 토큰 만료되었을 수 있으니 갱신 시도
                string validToken = GetValidAccessToken();
                // GetValidAccessToken may POST to /auth/refresh first. Null or empty means no
                // stored or refreshed token is available.
                if (!string.IsNullOrEmpty(validToken))
                {
                    // 3. API를 통해 최소 사용값 가져오기
                    FetchMinRequirements(validToken);
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console. The dialog keeps showing its current
                // field values.
                Console.WriteLine("설정 로드 중 오류: " + ex.Message);
            }
        }
        
        // API를 통해 최소 요구사항 정보를 가져오는 메서드
        private void FetchMinRequirements(string token)
        {
            try
            {
                // GET /my with the token as the Authorization value. Only a reply whose status
                // field is true is copied into the fields; any other reply leaves them unchanged.
                string url = Config.APIDomain + "/my";
                
                // TLS 설정
                try {
                    // ServicePointManager.SecurityProtocol is process-wide, so this setting
                    // applies to every later HttpWebRequest in the program. If the Tls13 flag is
                    // refused at runtime, the catch falls back to TLS 1.2 and 1.1.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                } catch (Exception ex) {
                    Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                }
                
                // API 요청
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Accept = "application/json";
                // The token is the entire header value; no scheme word is put in front of it here.
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                request.Timeout = 30000;
                
                string responseStr;
                // GetResponse throws a WebException for error statuses such as 401 or 500, and the
                // outer catch logs it. This StatusCode check only sees statuses that did not
                // throw.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine("API 응답 오류: " + response.StatusCode.ToString());
                        return;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                
                Console.WriteLine("API 응답: " + responseStr);
                
                // API 응답에서 필요한 정보 추출
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // JavaScriptSerializer returns the values as object. Convert.ToInt32 and
                // Convert.ToBoolean turn numbers, booleans and their string forms into field
                // types, and throw on anything else, which the outer catch logs.
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                
                // A body of JSON null deserializes to null, and this check keeps that case from
                // throwing.
                if (jsonObj != null && jsonObj.ContainsKey("status") && Convert.ToBoolean(jsonObj["status"]))
                {
                    // min_point 가져오기
                    if (jsonObj.ContainsKey("min_point"))
                    {
                        // For example, min_point 2500 gives 2500 / 100 = 25 stamps. min_point 50
                        // gives 0, which is raised to 1.
                        minPointValue = Convert.ToInt32(jsonObj["min_point"]);
                        // min_stamp를 min_point에서 계산하여 할당 (100 포인트 = 1 스탬프)
                        int calculatedMinStampValue = minPointValue / 100;
                        minStampValue = calculatedMinStampValue > 0 ? calculatedMinStampValue : 1; // 최소값은 1
                        Console.WriteLine($"min_point 값: {minPointValue}, 변환된 minStampValue: {minStampValue}");
                    }
                    
                    // min_stamp 값이 별도로 있으면 우선 사용
                    if (jsonObj.ContainsKey("min_stamp"))
                    {
                        // A min_stamp key replaces the derived value even when it is 0. The zero
                        // check further down then resets that to 1.
                        minStampValue = Convert.ToInt32(jsonObj["min_stamp"]);
                        Console.WriteLine($"API 제공 min_stamp 값: {minStampValue}");
                    } 
                    else
                    {
                        Console.WriteLine($"min_stamp 속성이 없어 min_point에서 변환한 값 사용: {minStampValue}");
                    }
                    
                    // earn_percent 가져오기
                    if (jsonObj.ContainsKey("earn_percent"))
                    {
                        percentValue = Convert.ToInt32(jsonObj["earn_percent"]);
                    }
                    
                    // earn_state 가져오기
                    if (jsonObj.ContainsKey("earn_state"))
                    {
                        // Taken verbatim. Any casing works later because every comparison uses
                        // OrdinalIgnoreCase.
                        earnState = jsonObj["earn_state"].ToString();
                    }
                    
                    // is_fixing 가져오기
                    if (jsonObj.ContainsKey("is_fixing"))
                    {
                        isFixing = Convert.ToBoolean(jsonObj["is_fixing"]);
                    }
                    
                    // 기본값 설정 - 0인 경우 기본값으로 설정
                    if (fixedPointValue == 0)
                    {
                        // Zero counts as missing for all four amounts and is replaced by the
                        // constructor's defaults.
                        fixedPointValue = 100;
                    }
                    
                    if (fixedStampValue == 0)
                    {
                        fixedStampValue = 1;
                    }
                    
                    // For example, min_point 0 leaves minPointValue 0 and minStampValue 1 from the
                    // derivation above, and minPointValue is then reset to 1000 here.
                    if (minPointValue == 0)
                    {
                        minPointValue = 1000;
                    }
                    
                    if (minStampValue == 0)
                    {
                        minStampValue = 1;
                    }
                    
                    // API 응답에 point 값이 있으면 fixedPointValue로 사용
                    if (jsonObj.ContainsKey("point"))
                    {
                        // point takes precedence: when the key exists, fixing_point is never read,
                        // even if point is 0 or negative and therefore ignored. For example, point
                        // 350 sets fixedPointValue 350 and fixedStampValue 3 (350 / 100 with the
                        // remainder dropped).
                        int pointValue = Convert.ToInt32(jsonObj["point"]);
                        if (pointValue > 0)
                        {
                            Console.WriteLine($"API에서 받은 point 값: {pointValue}");
                            fixedPointValue = pointValue;
                            // 스탬프 값 계산 (100 포인트 = 1 스탬프)
                            int calculatedFixedStampValue = pointValue / 100;
                            fixedStampValue = calculatedFixedStampValue > 0 ? calculatedFixedStampValue : 1;
                            Console.WriteLine($"변환된 스탬프 값: {fixedStampValue}");
                        }
                    }
                    
                    // fixing_point가 있는 경우 FixedPointValue로 사용 (대체 필드)
                    else if (jsonObj.ContainsKey("fixing_point"))
                    {
                        // Read only when point is absent. The same 100-to-1 conversion applies, so
                        // for example 80 gives 0 and then 1.
                        int fixingPoint = Convert.ToInt32(jsonObj["fixing_point"]);
                        if (fixingPoint > 0)
                        {
                            Console.WriteLine($"fixing_point 값: {fixingPoint}");
                            fixedPointValue = fixingPoint;
                            // 스탬프 값 계산 (100 포인트 = 1 스탬프)
                            int calculatedFixedStampValue = fixingPoint / 100;
                            fixedStampValue = calculatedFixedStampValue > 0 ? calculatedFixedStampValue : 1;
                            Console.WriteLine($"fixing_point에서 변환된 스탬프 값: {fixedStampValue}");
                        }
                    }
                    
                    Console.WriteLine("현재 earnState: " + earnState);
                    Console.WriteLine($"최종 fixedPointValue: {fixedPointValue}");
                    Console.WriteLine($"최종 fixedStampValue: {fixedStampValue}");
                    Console.WriteLine($"최종 minPointValue: {minPointValue}");
                    Console.WriteLine($"최종 minStampValue: {minStampValue}");
                    
                    // UI에 바로 반영 (UI 스레드에서)
                    this.BeginInvoke((MethodInvoker)delegate {
                        // BeginInvoke queues this on the form's message loop. When the fetch ran
                        // from Load, it executes after Load's own UpdateUIFromSettings call and
                        // writes the same values a second time.
                        UpdateUIFromSettings();
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("최소 요구사항 정보 요청 중 오류: " + ex.Message);
            }
        }
        
        // 서버에서 받은 설정 값으로 UI 업데이트
        private void UpdateUIFromSettings()
        {
            try
            {
                // Setting the radios below raises CheckedChanged, which already runs
                // UpdateLabelsBasedOnMode and UpdateControlsVisibility before the explicit text
                // assignments that follow.
                Console.WriteLine($"UpdateUIFromSettings 시작 - earnState: {earnState}, fixedPointValue: {fixedPointValue}, fixedStampValue: {fixedStampValue}");
                
                // 라디오 버튼 상태 설정
                rbModePoint.Checked = earnState.Equals("point", StringComparison.OrdinalIgnoreCase);
                // If earnState matches neither word, both radios end unchecked and isPointMode is
                // false. The boxes then get point values here, and UpdateLabelsBasedOnMode later
                // replaces them with stamp values.
                rbModeStamp.Checked = earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase);
                
                rbFixNo.Checked = !isFixing;
                rbFixYes.Checked = isFixing;
                
                // 고정값 설정 - 현재 모드에 맞는 값으로 설정
                bool isPointMode = rbModePoint.Checked;
                
                if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine($"스탬프 모드 - fixedStampValue: {fixedStampValue}");
                    txtFixedValue.Text = fixedStampValue.ToString();
                }
                else
                {
                    Console.WriteLine($"포인트 모드 - fixedPointValue: {fixedPointValue}");
                    txtFixedValue.Text = fixedPointValue.ToString();
                }
                
                // 기타 값 설정
                txtPercent.Text = percentValue.ToString();
                
                // 퍼센트 값이 0이면 기본값 설정
                if (percentValue == 0)
                {
                    // Because the box now reads "10", a save that never touches it sends 10 as the
                    // percentage.
                    txtPercent.Text = "10";
                    percentValue = 10;
                }
                
                // 포인트/스탬프 모드에 따라 최소 사용값 필드 값 설정
                if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    // 스탬프 모드
                    txtMinUsableValue.Text = minStampValue.ToString();
                    
                    // 스탬프 값이 0이면 기본값 설정
                    if (minStampValue == 0)
                    {
                        txtMinUsableValue.Text = "1";
                        minStampValue = 1;
                    }
                }
                else
                {
                    // 포인트 모드
                    txtMinUsableValue.Text = minPointValue.ToString();
                    
                    // 포인트 값이 0이면 기본값 설정
                    if (minPointValue == 0)
                    {
                        // These zero fallbacks repeat the constructor defaults and the ones in
                        // FetchMinRequirements, so a zero minimum never reaches the screen.
                        txtMinUsableValue.Text = "1000";
                        minPointValue = 1000;
                    }
                }
                
                // UI 업데이트
                UpdateControlsVisibility(isPointMode, isFixing);
                
                // 라벨 텍스트 업데이트 - 이 부분이 텍스트 변경 핵심
                UpdateLabelsBasedOnMode();
                
                // 텍스트박스 커서 위치 설정
                txtFixedValue.SelectionStart = txtFixedValue.Text.Length;
                txtPercent.SelectionStart = txtPercent.Text.Length;
                txtMinUsableValue.SelectionStart = txtMinUsableValue.Text.Length;
            }
            catch (Exception ex)
            {
                // Failures are only logged. Controls assigned before the exception keep their new
                // values, and the rest stay as they were.
                Console.WriteLine("UI 업데이트 중 오류: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Confirm is disabled at the start, so a second click cannot start another save while the
        /// synchronous requests run. Each failure path in this method and in ApplySettings
        /// re-enables it, and success closes the form.
        /// </summary>
        private void BtnConfirm_Click(object sender, EventArgs e)
        {
            try
            {
                // 버튼 비활성화 (중복 클릭 방지)
                btnConfirm.Enabled = false;
                
                // 숫자가 유효한지 확인
                if (!ValidateInputs())
                {
                    btnConfirm.Enabled = true;
                    return;
                }
                
                // API에 설정 적용 (입력한 값은 ApplySettings 가 원래 값을 백업한 뒤 저장한다)
                ApplySettings();
            }
            catch (Exception ex)
            {
                // Reached only by exceptions that escape ValidateInputs or ApplySettings, whose
                // own catches handle the errors from requests.
                using (CustomAlertForm alert = new CustomAlertForm("설정 저장 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                btnConfirm.Enabled = true;
            }
        }
        
        // 입력값 유효성 검사
        private bool ValidateInputs()
        {
            // The checks run in order and stop at the first problem, each showing one alert and
            // focusing the offending box. Empty or whitespace text fails, while "0" passes these
            // presence checks.
            if (string.IsNullOrEmpty(txtFixedValue.Text) || txtFixedValue.Text.Trim() == "")
            {
                using (CustomAlertForm alert = new CustomAlertForm("고정값을 입력해주세요.", "알림"))
                {
                    alert.ShowDialog();
                }
                txtFixedValue.Focus();
                return false;
            }
            
            // The percent box is required only where it is visible: point mode without fixing.
            if (rbModePoint.Checked && rbFixNo.Checked)
            {
                if (string.IsNullOrEmpty(txtPercent.Text) || txtPercent.Text.Trim() == "")
                {
                    using (CustomAlertForm alert = new CustomAlertForm("적립 퍼센트를 입력해주세요.", "알림"))
                    {
                        alert.ShowDialog();
                    }
                    txtPercent.Focus();
                    return false;
                }
            }
            
            if (string.IsNullOrEmpty(txtMinUsableValue.Text) || txtMinUsableValue.Text.Trim() == "")
            {
                using (CustomAlertForm alert = new CustomAlertForm("최소 사용값을 입력해주세요.", "알림"))
                {
                    alert.ShowDialog();
                }
                txtMinUsableValue.Focus();
                return false;
            }
            
            int minValue;
            // Applies only in point mode and only when the text parses: the minimum must be a
            // multiple of 1000. For example, 1500 % 1000 = 500 is rejected, while 3000 and 0 pass.
            // Text beyond int range skips this check and is rejected later by SetMinimumValue.
            if (rbModePoint.Checked && int.TryParse(txtMinUsableValue.Text, out minValue) && minValue % 1000 != 0)
            {
                using (CustomAlertForm alert = new CustomAlertForm("최소 사용 포인트는 1000단위로 입력해주세요.", "알림"))
                {
                    alert.ShowDialog();
                }
                txtMinUsableValue.Focus();
                return false;
            }
            
            return true;
        }
        
        // 텍스트박스 입력값 저장
        private void SaveInputValues()
        {
            // 적립 상태 저장
            earnState = rbModePoint.Checked ? "point" : "stamp";
            
            // 고정 상태 저장
            isFixing = rbFixYes.Checked;
            
            // 고정값 저장 - 현재 모드에 맞게 저장
            int fixedValue;
            // Writes the box into the field for the checked mode only; the other mode's field
            // keeps its value. Text that does not parse leaves the field unchanged.
            if (int.TryParse(txtFixedValue.Text, out fixedValue))
            {
                // 포인트/스탬프 모드에 따라 다른 변수에 저장
                if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    // 스탬프 모드면 스탬프 변수에만 저장
                    fixedStampValue = fixedValue;
                }
                else
                {
                    // 포인트 모드면 포인트 변수에만 저장
                    fixedPointValue = fixedValue;
                }
            }
            
            // 퍼센트 저장
            int percent;
            // Taken from the box even in stamp mode or with fixing on, where the percent card is
            // hidden.
            if (int.TryParse(txtPercent.Text, out percent))
            {
                percentValue = percent;
            }
            
            // 최소값 저장
            int minValue;
            if (int.TryParse(txtMinUsableValue.Text, out minValue))
            {
                if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    minStampValue = minValue;
                }
                else
                {
                    minPointValue = minValue;
                }
            }
        }
        
        // API를 통해 설정 적용
        private void ApplySettings()
        {
            // Sends up to four sequential POSTs: earn state, minimum value, percentage (point mode
            // only) and fixing. Each step runs only if the one before succeeded. After full
            // success, it fetches the settings again, updates other open forms and closes the
            // dialog.
            try
            {
                // 현재 토큰 가져오기
                string currentToken = GetValidAccessToken();
                // Null or empty means a missing token pair or a failed refresh. Nothing has been
                // sent at this point.
                if (string.IsNullOrEmpty(currentToken))
                {
                    using (CustomAlertForm alert = new CustomAlertForm("토큰 재발급에 실패했습니다. 다시 시도해주세요.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                    btnConfirm.Enabled = true;
                    return;
                }
                
                // 설정 저장 - 롤백 가능하도록 현재 값 백업
                string originalEarnState = earnState;
                // This snapshot is taken before any request, so each failure branch below can put
                // its listed fields back. The restore changes only fields of this form.
                bool originalIsFixing = isFixing;
                int originalPercentValue = percentValue;
                int originalMinPointValue = minPointValue;
                int originalMinStampValue = minStampValue;
                int originalFixedPointValue = fixedPointValue;
                int originalFixedStampValue = fixedStampValue;
                
                try
                {
                    // 적립 상태 설정 - 가장 먼저 처리
                    string newEarnState = rbModePoint.Checked ? "point" : "stamp";
                    
                    // earn_state API 직접 호출
                    string url = Config.APIDomain + "/set/earn-state";
                    
                    // TLS 설정
                    try {
                        // Same process-wide TLS setting and fallback as in FetchMinRequirements.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                    } catch (Exception ex) {
                        Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                    }
                    
                    // Built by interpolation. newEarnState can only be one of the two literal
                    // words above.
                    string requestData = $"{{\"earn_state\":\"{newEarnState}\"}}";
                    Console.WriteLine("적립 상태 변경 요청: " + url);
                    Console.WriteLine("요청 데이터: " + requestData);
                    
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    request.Accept = "application/json";
                    request.Headers.Add("Authorization", currentToken);
                    request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                    request.Timeout = 30000;
                    
                    byte[] data = Encoding.UTF8.GetBytes(requestData);
                    // ContentLength is the UTF-8 byte count, not the string length, and must be
                    // set before the request stream is opened.
                    request.ContentLength = data.Length;
                    
                    // The body has to be written and the stream closed before GetResponse sends
                    // the request and reads the reply.
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    
                    string responseStr;
                    // Error statuses throw here as a WebException, which the catch below turns
                    // into a status-specific alert.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            using (CustomAlertForm alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                            {
                                alert.ShowDialog();
                            }
                            btnConfirm.Enabled = true;
                            return;
                        }
                        
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            responseStr = reader.ReadToEnd();
                        }
                    }
                    
                    Console.WriteLine("적립 상태 응답: " + responseStr);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                    
                    // A reply without a true status field counts as failure. The server's message,
                    // if present, is appended to the alert.
                    if (jsonObj.ContainsKey("status") && Convert.ToBoolean(jsonObj["status"]))
                    {
                        // 성공시 earnState 업데이트
                        earnState = newEarnState;
                        Console.WriteLine("earn_state가 " + earnState + "로 업데이트됨");
                    }
                    else
                    {
                        string errorMsg = "적립 상태 변경에 실패했습니다.";
                        if (jsonObj.ContainsKey("message"))
                        {
                            errorMsg += "\n" + jsonObj["message"].ToString();
                        }
                        
                        using (CustomAlertForm alert = new CustomAlertForm(errorMsg, "오류"))
                        {
                            alert.ShowDialog();
                        }
                        btnConfirm.Enabled = true;
                        return;
                    }
                    
                    // 1. 먼저 주요 설정 저장
                    SaveInputValues();
                    
                    // 2. 최소 사용값 설정
                    if (!SetMinimumValue(currentToken))
                    {
                        // 실패 시 롤백
                        earnState = originalEarnState;
                        // Restores earnState and both minimum fields. SetMinimumValue has already
                        // shown its own alert, so none is shown here.
                        minPointValue = originalMinPointValue;
                        minStampValue = originalMinStampValue;
                        
                        btnConfirm.Enabled = true;
                        return;
                    }
                    
                    // 3. 포인트 모드면 적립 퍼센트 설정
                    if (earnState.Equals("point", StringComparison.OrdinalIgnoreCase))
                    {
                        // Reached only in point mode, so stamp mode never sends a percentage. In
                        // point mode the percentage is sent even when fixing is chosen.
                        if (!SetPercentValue(currentToken))
                        {
                            // 실패 시 롤백
                            earnState = originalEarnState;
                            percentValue = originalPercentValue;
                            minPointValue = originalMinPointValue;
                            minStampValue = originalMinStampValue;
                            
                            btnConfirm.Enabled = true;
                            return;
                        }
                    }
                    
                    // 4. 고정 설정 변경
                    if (!SetFixingSetting(currentToken))
                    {
                        // 실패 시 롤백
                        earnState = originalEarnState;
                        // The fixing request is the last write, and its failure restores every
                        // backed-up field.
                        isFixing = originalIsFixing;
                        percentValue = originalPercentValue;
                        minPointValue = originalMinPointValue;
                        minStampValue = originalMinStampValue;
                        fixedPointValue = originalFixedPointValue;
                        fixedStampValue = originalFixedStampValue;
                        
                        btnConfirm.Enabled = true;
                        return;
                    }
                    
                    // 5. 설정 정보 다시 가져와서 화면에 반영
                    FetchCurrentSettings();
                    
                    // By now FetchCurrentSettings has reloaded the fields and queued a UI refresh.
                    // NotifyForm2OfStateChange below reads those reloaded fields.
                    using (CustomAlertForm successAlert = new CustomAlertForm("설정이 성공적으로 저장되었습니다.", "알림"))
                    {
                        successAlert.ShowDialog();
                    }
                    
                    // Form2에 설정 변경 알리기
                    NotifyForm2OfStateChange();
                    
                    // Reached only on full success. Every failure branch returns with the form
                    // still open and Confirm enabled again.
                    Close();
                }
                catch (WebException webEx)
                {
                    // Thrown by the earn-state request or by other code in this block. The Set
                    // methods catch their own exceptions and return false, so their failures do
                    // not arrive here.
                    string errorMessage = "API 요청 중 오류가 발생했습니다.";
                    
                    if (webEx.Response != null) 
                    {
                        // For HTTP-level failures the response is an HttpWebResponse. It is null
                        // when no response arrived at all, for example on a timeout or a failed
                        // connection.
                        HttpWebResponse errorResponse = (HttpWebResponse)webEx.Response;
                        
                        if (errorResponse.StatusCode == HttpStatusCode.NotFound)
                        {
                            errorMessage = "API 요청 주소를 찾을 수 없습니다 (404).";
                        }
                        else if (errorResponse.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            errorMessage = "서버 내부 오류가 발생했습니다 (500).";
                        }
                        
                        try
                        {
                            // Reading the error body can itself fail. The empty catch keeps the
                            // message built so far.
                            using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                            {
                                string responseText = reader.ReadToEnd();
                                errorMessage += "\n서버 응답: " + responseText;
                            }
                        }
                        catch { }
                    }
                    
                    using (CustomAlertForm alert = new CustomAlertForm(errorMessage, "오류"))
                    {
                        alert.ShowDialog();
                    }
                    
                    // 오류 시 롤백
                    earnState = originalEarnState;
                    isFixing = originalIsFixing;
                    percentValue = originalPercentValue;
                    minPointValue = originalMinPointValue;
                    minStampValue = originalMinStampValue;
                    fixedPointValue = originalFixedPointValue;
                    fixedStampValue = originalFixedStampValue;
                    
                    btnConfirm.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                using (CustomAlertForm alert = new CustomAlertForm("설정 적용 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                btnConfirm.Enabled = true;
            }
        }
        
        /// <summary>
        /// Every call goes through RefreshToken, which returns the stored token unless
        /// Config.IsTokenRefreshNeeded reports that a refresh is needed.
        /// </summary>
        private string GetValidAccessToken()
        {
            return RefreshToken();
        }
        
        // 토큰 갱신
        private string RefreshToken()
        {
            try
            {
                // Both tokens are required. With either one missing, no request is made, and null
                // tells callers to skip their work.
                if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
                {
                    Console.WriteLine("토큰 정보가 없어 갱신할 수 없습니다.");
                    return null;
                }
                
                // 토큰이 만료되지 않았으면 기존 토큰 반환
                if (!Config.IsTokenRefreshNeeded(accessToken))
                {
                    Console.WriteLine("토큰이 유효합니다. 갱신이 필요하지 않습니다.");
                    return accessToken;
                }
                
                Console.WriteLine("토큰 갱신이 필요합니다. 갱신을 시도합니다.");
                
                // POST /auth/refresh without an Authorization header; the refresh token travels
                // only in the JSON body, with any double quotes backslash-escaped.
                string url = Config.APIDomain + "/auth/refresh";
                
                // TLS 설정
                try {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                } catch (Exception ex) {
                    Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                }
                
                // HTTP 요청 생성
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000;
                
                // refreshToken 문자열을 JSON 형식으로 변환하여 요청 본문에 포함
                string requestData = $"{{\"refresh_token\":\"{refreshToken.Replace("\"", "\\\"")}\"}}";
                byte[] data = Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = data.Length;
                
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                string responseStr;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine("토큰 갱신 실패: " + response.StatusCode.ToString());
                        return null;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                
                // Both new tokens must be in the reply. They replace the fields together, and this
                // is the only place either field changes after construction.
                if (jsonObj.ContainsKey("accessToken") && jsonObj.ContainsKey("refreshToken"))
                {
                    string newAccessToken = jsonObj["accessToken"].ToString();
                    string newRefreshToken = jsonObj["refreshToken"].ToString();
                    
                    // 토큰 정보 업데이트
                    accessToken = newAccessToken;
                    refreshToken = newRefreshToken;
                    
                    Console.WriteLine("토큰 갱신 성공");
                    return newAccessToken;
                }
                
                Console.WriteLine("토큰 갱신 실패: 응답에 토큰 정보가 없습니다.");
                return null;
            }
            catch (Exception ex)
            {
                // Any failure returns null. FetchCurrentSettings treats that as a reason to skip
                // the fetch, and ApplySettings reports it as a failed token refresh.
                Console.WriteLine("토큰 갱신 중 오류: " + ex.Message);
                return null;
            }
        }

        // 포인트/스탬프 모드 설정
        private bool SetEarnState(string token)
        {
            // Posts the checked mode to /set/earn-state unless it already matches the stored
            // earnState. On success it updates earnState and relabels the dialog. On any failure
            // it shows an alert and returns false.
            try
            {
                // 1. 현재 모드와 요청한 모드가 동일성 확인
                string earnState = rbModePoint.Checked ? "point" : "stamp";
                // The local earnState above hides the field, so this.earnState is the stored
                // state. For example, stored "point" with the point radio checked skips the
                // request and returns true. Stored "point" with stamp checked sends
                // {"earn_state":"stamp"}.
                bool currentIsPointMode = this.earnState.Equals("point", StringComparison.OrdinalIgnoreCase) && rbModePoint.Checked;
                bool currentIsStampMode = this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) && rbModeStamp.Checked;
                
                if (currentIsPointMode || currentIsStampMode)
                {
                    // 이미 같은 모드면 API 요청 생략
                    return true;
                }
                
                string url = Config.APIDomain + "/set/earn-state";
                
                // TLS 설정
                try {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                } catch (Exception ex) {
                    Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                }
                
                // 요청 데이터
                string requestData = $"{{\"earn_state\":\"{earnState}\"}}";
                Console.WriteLine("적립 상태 변경 요청: " + url);
                Console.WriteLine("요청 데이터: " + requestData);
                
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000;
                
                byte[] data = Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = data.Length;
                
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                string responseStr;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        return false;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                
                if (jsonObj.ContainsKey("status") && Convert.ToBoolean(jsonObj["status"]))
                {
                    // 성공시 earnState 업데이트
                    this.earnState = earnState;
                    Console.WriteLine("earn_state가 " + this.earnState + "로 업데이트됨");
                    
                    // UI 업데이트
                    UpdateLabelsBasedOnMode();
                    return true;
                }
                else
                {
                    string errorMsg = "적립 상태 변경에 실패했습니다.";
                    if (jsonObj.ContainsKey("message"))
                    {
                        errorMsg += "\n" + jsonObj["message"].ToString();
                    }
                    
                    using (CustomAlertForm alert = new CustomAlertForm(errorMsg, "오류"))
                    {
                        alert.ShowDialog();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                using (CustomAlertForm alert = new CustomAlertForm("적립 상태 변경 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                return false;
            }
        }
        
        // 현재 상태 조회 격리 메서드
        private void FetchCurrentStatus(string token, string expectedEarnState)
        {
            // Reads /my and takes earnState from the reply. Every failure path (non-OK status,
            // false status, missing earn_state or an exception) falls back to expectedEarnState.
            // Either way UpdateLabelsBasedOnMode runs, which also refills the text boxes from the
            // stored fields.
            try
            {
                string url = Config.APIDomain + "/my";
                Console.WriteLine("현재 상태 요청: " + url);
                
                // TLS 설정
                try {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                } catch (Exception ex) {
                    Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                }
                
                // API 요청
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                request.Timeout = 30000;
                
                string responseStr;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine("상태 조회 실패: " + response.StatusCode.ToString());
                        
                        // 오류 발생 시 적용 시도했던 earn_state를 사용
                        earnState = expectedEarnState;
                        UpdateLabelsBasedOnMode();
                        return;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                
                Console.WriteLine("현재 상태 응답: " + responseStr);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                
                if (jsonObj.ContainsKey("status") && Convert.ToBoolean(jsonObj["status"]))
                {
                    // earn_state 업데이트
                    if (jsonObj.ContainsKey("earn_state"))
                    {
                        earnState = jsonObj["earn_state"].ToString();
                        Console.WriteLine("earn_state가 " + earnState + "로 업데이트됨");
                        UpdateLabelsBasedOnMode(); // UI 즉시 업데이트
                    }
                    else
                    {
                        // API에서 earn_state를 반환하지 않으면 요청했던 상태 사용
                        earnState = expectedEarnState;
                        UpdateLabelsBasedOnMode(); // UI 즉시 업데이트
                    }
                }
                else
                {
                    Console.WriteLine("상태 조회 실패: 응답에 earn_state 정보가 없습니다.");
                    
                    // 정보가 없으면 요청했던 상태 유지
                    earnState = expectedEarnState;
                    UpdateLabelsBasedOnMode(); // UI 즉시 업데이트
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("상태 조회 중 오류: " + ex.Message);
                
                // 실패 시 요청했던 상태 유지
                earnState = expectedEarnState;
                UpdateLabelsBasedOnMode(); // UI 즉시 업데이트
            }
        }

        // 최소 사용값 설정
        private bool SetMinimumValue(string token)
        {
            // Parses the minimum box, stores it in the field for the checked mode, and posts it to
            // /set/min-point, always as a point amount.
            try
            {
                // 입력값 검증
                int inputValue = 0;
                // Unparseable text, including text beyond int range, shows an alert and returns
                // false before any request is made.
                if (int.TryParse(txtMinUsableValue.Text, out inputValue))
                {
                    // 포인트/스탬프 모드에 따라 다른 변수에 저장
                    if (rbModePoint.Checked)
                    {
                        // 포인트 모드인 경우 최소 사용 포인트 저장
                        minPointValue = inputValue;
                    }
                    else
                    {
                        // 스탬프 모드인 경우 최소 사용 스탬프 저장
                        minStampValue = inputValue;
                    }
                }
                else
                {
                    using (CustomAlertForm invalidAlert = new CustomAlertForm("최소 사용값은 숫자여야 합니다.", "오류"))
                    {
                        invalidAlert.ShowDialog();
                    }
                    return false;
                }
                
                string url = Config.APIDomain + "/set/min-point";
                
                // TLS 설정
                try {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                } catch (Exception ex) {
                    Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                }
                
                // 포인트 모드인지 스탬프 모드인지 확인
                bool isPointMode = rbModePoint.Checked;
                // For example, stamp mode with 5 sends {"point":500}, and point mode with 3000
                // sends {"point":3000}.
                string pointToSend;
                
                // API에 전송할 값 준비
                if (isPointMode)
                {
                    // 포인트 모드일 때는 포인트 값을 그대로 전송
                    pointToSend = inputValue.ToString();
                }
                else
                {
                    // 스탬프 모드일 때는 스탬프 값을 100으로 곱해서 포인트로 변환
                    int pointValue = inputValue * 100;
                    pointToSend = pointValue.ToString();
                }
                
                // 요청 데이터
                string requestData = $"{{\"point\":{pointToSend}}}";
                Console.WriteLine("최소 사용값 설정 요청: " + url);
                Console.WriteLine("요청 데이터: " + requestData);
                
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000;
                
                byte[] data = Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = data.Length;
                
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                string responseStr;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        return false;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                
                if (jsonObj.ContainsKey("status") && Convert.ToBoolean(jsonObj["status"]))
                {
                    return true;
                }
                else
                {
                    string errorMsg = "최소 사용값 설정에 실패했습니다.";
                    if (jsonObj.ContainsKey("message"))
                    {
                        errorMsg += "\n" + jsonObj["message"].ToString();
                    }
                    
                    using (CustomAlertForm alert = new CustomAlertForm(errorMsg, "오류"))
                    {
                        alert.ShowDialog();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                using (CustomAlertForm alert = new CustomAlertForm("최소 사용값 설정 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                return false;
            }
        }
        
        // 적립 퍼센트 설정
        private bool SetPercentValue(string token)
        {
            // Parses the percent box, stores it in percentValue and local config, and posts it
            // unchanged to /set/earn-percent. There is no range check here; the keypad's clamp
            // keeps the box at 100 or below.
            try
            {
                // 입력값 검증
                int inputValue = 0;
                if (!int.TryParse(txtPercent.Text, out inputValue))
                {
                    using (CustomAlertForm invalidAlert = new CustomAlertForm("적립 퍼센트는 숫자여야 합니다.", "오류"))
                    {
                        invalidAlert.ShowDialog();
                    }
                    return false;
                }
                
                // 변수에 저장
                percentValue = inputValue;
                
                // 로컬에 저장
                Config.SavePercentSetting(inputValue);
                
                // The config write above happens before this request, so the local value is
                // already saved when the server is asked.
                string url = Config.APIDomain + "/set/earn-percent";
                
                // TLS 설정
                try {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                } catch (Exception ex) {
                    Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                }
                
                // 요청 데이터 - 퍼센트는 그대로 전송
                string requestData = $"{{\"percent\":{inputValue}}}";
                Console.WriteLine("적립 퍼센트 설정 요청: " + url);
                Console.WriteLine("요청 데이터: " + requestData);
                
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000;
                
                byte[] data = Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = data.Length;
                
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                string responseStr;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        return false;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                
                if (jsonObj.ContainsKey("status") && Convert.ToBoolean(jsonObj["status"]))
                {
                    return true;
                }
                else
                {
                    string errorMsg = "적립 퍼센트 설정에 실패했습니다.";
                    if (jsonObj.ContainsKey("message"))
                    {
                        errorMsg += "\n" + jsonObj["message"].ToString();
                    }
                    
                    using (CustomAlertForm alert = new CustomAlertForm(errorMsg, "오류"))
                    {
                        alert.ShowDialog();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                using (CustomAlertForm alert = new CustomAlertForm("적립 퍼센트 설정 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                return false;
            }
        }
        
        // 고정 설정 변경
        private bool SetFixingSetting(string token)
        {
            // Parses the fixed box and posts both the fixing flag and the amount to /set/fixing.
            // The amount is sent even when fixing is off.
            try
            {
                // 입력값 검증
                int fixedValue = 0;
                if (!int.TryParse(txtFixedValue.Text, out fixedValue))
                {
                    using (CustomAlertForm invalidAlert = new CustomAlertForm("고정값은 숫자여야 합니다.", "오류"))
                    {
                        invalidAlert.ShowDialog();
                    }
                    return false;
                }
                
                // 포인트/스탬프 모드에 따라 다른 변수에 저장
                int apiFixedValue = 0; // API 요청용 값
                // Stamp amounts are sent as points. For example, 3 stamps with fixing on send
                // {"fixing":true,"point":300}, and 250 in point mode sends 250.
                if (rbModePoint.Checked)
                {
                    // 포인트 모드인 경우 고정 포인트 저장
                    fixedPointValue = fixedValue;
                    apiFixedValue = fixedValue;
                }
                else
                {
                    // 스탬프 모드인 경우 고정 스탬프 저장
                    fixedStampValue = fixedValue;
                    apiFixedValue = fixedValue * 100; // 스탬프 값을 100 포인트로 환산
                }
                
                string url = Config.APIDomain + "/set/fixing";
                
                // TLS 설정
                try {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                } catch (Exception ex) {
                    Console.WriteLine("TLS 설정 중 오류: " + ex.Message);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                }
                
                string requestData = $"{{\"fixing\":{(rbFixYes.Checked ? "true" : "false")},\"point\":{apiFixedValue}}}";
                Console.WriteLine("고정 설정 요청: " + url);
                Console.WriteLine("요청 데이터: " + requestData);
                
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000;
                
                byte[] data = Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = data.Length;
                
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                string responseStr;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        return false;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseStr = reader.ReadToEnd();
                    }
                }
                
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(responseStr);
                
                if (jsonObj.ContainsKey("status") && Convert.ToBoolean(jsonObj["status"]))
                {
                    // 성공시 isFixing 업데이트
                    isFixing = rbFixYes.Checked;
                    return true;
                }
                else
                {
                    string errorMsg = "고정 설정에 실패했습니다.";
                    if (jsonObj.ContainsKey("message"))
                    {
                        errorMsg += "\n" + jsonObj["message"].ToString();
                    }
                    
                    using (CustomAlertForm alert = new CustomAlertForm(errorMsg, "오류"))
                    {
                        alert.ShowDialog();
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                using (CustomAlertForm alert = new CustomAlertForm("고정 설정 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                return false;
            }
        }

        // Form2에 상태 변경을 알리는 메서드
        private void NotifyForm2OfStateChange()
        {
            // Finds other open forms by type name and writes the saved state into them through
            // reflection, so this class needs no reference to their types. Members that are not
            // found are skipped. Exceptions from setting or invoking are logged by the outer
            // catch, or by the per-form catch for PointInputForm.
            try
            {
                // Form2의 인스턴스 찾기
                foreach (Form form in Application.OpenForms)
                {
                    // Only the first form whose type is named Form2 is updated. Both exits from
                    // this branch leave the loop.
                    if (form.GetType().Name == "Form2")
                    {
                        // 리플렉션으로 Form2의 필드값 업데이트
                        System.Reflection.PropertyInfo earnStateProp = form.GetType().GetProperty("IsFixing");
                        if (earnStateProp != null && earnStateProp.CanWrite)
                        {
                            earnStateProp.SetValue(form, isFixing, null);
                        }
                        
                        // 적립 방식 설정
                        System.Reflection.MethodInfo setEarnStateMethod = form.GetType().GetMethod("SetEarnState");
                        if (setEarnStateMethod != null)
                        {
                            // Invoked with earnState as reloaded by FetchCurrentSettings. An
                            // exception inside the target method arrives as a
                            // TargetInvocationException.
                            setEarnStateMethod.Invoke(form, new object[] { earnState });
                        }
                        
                        // 포인트와 스탬프 값 설정
                        if (isFixing)
                        {
                            if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                            {
                                // 스탬프 모드
                                System.Reflection.FieldInfo stampField = form.GetType().GetField("fixedStampValue", 
                                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                // Only the fixed amount for the active mode is pushed, and only
                                // when fixing is on. The lookup also finds non-public instance
                                // fields.
                                if (stampField != null)
                                {
                                    stampField.SetValue(form, fixedStampValue);
                                }
                            }
                            else
                            {
                                // 포인트 모드
                                System.Reflection.FieldInfo pointField = form.GetType().GetField("fixedPointValue", 
                                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                if (pointField != null)
                                {
                                    pointField.SetValue(form, fixedPointValue);
                                }
                            }
                        }
                        
                        // 최소 사용값 설정 
                        System.Reflection.FieldInfo minPointField = form.GetType().GetField("minUsePoint", 
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                        // A missing minUsePoint field ends the Form2 update here, so
                        // UpdateStatusLabelsWithCurrentState is not invoked in that case.
                        if (minPointField == null)
                        {
                            break;
                        }
                        
                        if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                        {
                            // 스탬프 모드인 경우 minStampValue를 100으로 곱해서 포인트로 변환
                            int convertedMinValue = minStampValue * 100;
                            // Form2 always receives the minimum in points. For example, 5 stamps
                            // are written as 500. SetValue throws if the field is not an int.
                            minPointField.SetValue(form, convertedMinValue);
                            Console.WriteLine($"Form2의 minUsePoint 값 업데이트: {convertedMinValue} (스탬프 {minStampValue}개)");
                        }
                        else
                        {
                            // 포인트 모드인 경우 그대로 설정
                            minPointField.SetValue(form, minPointValue);
                            Console.WriteLine($"Form2의 minUsePoint 값 업데이트: {minPointValue}");
                        }
                        
                        // 상태 라벨 업데이트
                        System.Reflection.MethodInfo updateLabelsMethod = form.GetType().GetMethod("UpdateStatusLabelsWithCurrentState", 
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                        if (updateLabelsMethod != null)
                        {
                            // Invoked with no arguments, so the target method must take no
                            // parameters.
                            updateLabelsMethod.Invoke(form, null);
                            Console.WriteLine("Form2의 상태 레이블 업데이트 완료");
                        }
                        
                        break;
                    }
                }
                
                // PointInputForm 인스턴스가 있으면 해당 인스턴스의 설정 값도 업데이트
                foreach (Form form in Application.OpenForms)
                {
                    // Unlike Form2, every open PointInputForm is updated, each inside its own try,
                    // so one failure does not stop the others.
                    if (form.GetType().Name == "PointInputForm")
                    {
                        try
                        {
                            // 필드 값 교체
                            System.Reflection.FieldInfo earnStateField = form.GetType().GetField("earnState", 
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                            if (earnStateField != null)
                            {
                                earnStateField.SetValue(form, earnState);
                            }
                            
                            System.Reflection.FieldInfo isFixingField = form.GetType().GetField("isFixing", 
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                            if (isFixingField != null)
                            {
                                isFixingField.SetValue(form, isFixing);
                            }
                            
                            // 모드에 따라 적절한 필드 업데이트
                            if (isFixing)
                            {
                                if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                                {
                                    System.Reflection.FieldInfo fixedStampField = form.GetType().GetField("fixedStampValue", 
                                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                    if (fixedStampField != null)
                                    {
                                        fixedStampField.SetValue(form, fixedStampValue);
                                    }
                                }
                                else
                                {
                                    System.Reflection.FieldInfo fixedPointField = form.GetType().GetField("fixedPointValue", 
                                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                    if (fixedPointField != null)
                                    {
                                        fixedPointField.SetValue(form, fixedPointValue);
                                    }
                                }
                            }
                        }
                        catch (Exception innerEx)
                        {
                            Console.WriteLine("PointInputForm 상태 업데이트 중 오류: " + innerEx.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Form2 상태 업데이트 중 오류: " + ex.Message);
            }
        }
    }
}
