using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;

namespace PointManagement
{
    public class SettingMinPointForm : Form
    {
        private TextBox txtMinPoints;
        private string userMid;
        private Button btnClose;
        private Label lblTitle;
        
        // Windows API 상수
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HT_CAPTION = 0x2;

        private System.ComponentModel.IContainer components = null;

        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        [System.Runtime.InteropServices.DllImport("user32.DLL", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [System.Runtime.InteropServices.DllImportAttribute("user32.DLL", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        // earnState를 기본값으로 초기화
        private string earnState = "point"; // 기본값
        
        public SettingMinPointForm(string mid)
        {
            this.userMid = mid;
            InitializeMinPointComponents();
            
            // 폼 로드 이벤트 추가
            this.Load += new EventHandler(SettingMinPointForm_Load);
            
            // Form2 참조 시도 (값 가져오기 시도는 하되 실패해도 계속 진행)
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    // Form2 is matched by type name only and the first match wins. If no Form2 is
                    // open, earnState keeps its "point" default and the dialog runs in point mode.
                    if (form.GetType().Name == "Form2")
                    {
                        // Form2의 earnState 값을 직접 가져옴
                        var field = form.GetType().GetField("earnState", 
                            System.Reflection.BindingFlags.Instance | 
                            System.Reflection.BindingFlags.Public | 
                            System.Reflection.BindingFlags.NonPublic);
                        
                        if (field != null)
                        {
                            // A null field value leaves earnState null, which every stamp check
                            // treats as point mode. A non-string value throws here and is
                            // swallowed by the catch below.
                            earnState = (string)field.GetValue(form);
                            Console.WriteLine("SettingMinPointForm: earnState = " + earnState);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("earnState 가져오기 오류: " + ex.Message);
                // 오류가 발생해도 계속 진행
            }
        }
        
        /// <summary>
        /// The UI is built on Load rather than in the constructor, so earnState has already been
        /// read from Form2 when the title text is chosen.
        /// </summary>
        private void SettingMinPointForm_Load(object sender, EventArgs e)
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            // 폼 기본 설정
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackColor = System.Drawing.Color.White;
            // Scaling is turned off so the fixed pixel sizes below hold at 450x560.
            this.AutoScaleMode = AutoScaleMode.None;
            this.StartPosition = FormStartPosition.Manual;

            // 메인 TableLayoutPanel
            TableLayoutPanel mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 4, // 4개 행 (헤더, 텍스트박스, 키패드, 확인/취소 버튼)
                ColumnCount = 1,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // The three fixed rows take 60+75+70 = 205 px of the 560 px height, leaving about 355
            // px for the keypad row.
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60)); // 60으로 유지
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 75)); // 높이 75로 유지 (변경 없음)
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); // 키패드
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 70)); // 확인/취소 버튼

            // 1. 모달 창 헤더 (스탬프/포인트 통합 헤더 스타일 적용)
            Panel headerPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Config.publicColor,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // 타이틀 텍스트 설정 - Text 프로퍼티를 변경하는 코드와 라벨 크기 조정
            lblTitle = new Label
            {
                Text = "최소 포인트 설정",
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                BackColor = Color.Transparent,
                ForeColor = Color.White,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };
            
            // earnState 값이 문자열이고 "stamp"와 같은지 확인
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                lblTitle.Text = "최소 스탬프 설정";
            }
            
            headerPanel.Controls.Add(lblTitle);

            // 헤더를 드래그하여 창 이동
            headerPanel.MouseDown += (sender, e) => {
                if (e.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    // Releasing the mouse capture and then posting a caption hit-test press lets
                    // Windows drag the borderless form as if its title bar had been grabbed.
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            };
            // The label fills the header and receives the clicks itself, so it needs the same drag
            // handler as the panel.
            lblTitle.MouseDown += (sender, e) => {
                if (e.Button == MouseButtons.Left)
                {
                    ReleaseCapture();
                    SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
                }
            };

            // 2. 포인트 입력 필드
            // 텍스트박스의 가운데 정렬에는 PointManagePage.cs와 같은 방식 적용
            txtMinPoints = new TextBox
            {
                Dock = DockStyle.Fill,
                TextAlign = HorizontalAlignment.Center, // 가운데 정렬 유지
                Font = new Font("맑은 고딕", 24, FontStyle.Bold),
                Text = "0",
                Margin = new Padding(10, 0, 10, 0), // 좌우 여백 추가
                BorderStyle = BorderStyle.None // 테두리 없음
            };
            
            // PointManagePage.cs와 같은 가운데 정렬 및 패널 배경색 적용
            Panel txtPointsPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                Padding = new Padding(0),
                BackColor = Color.White // PointManagePage.cs와 동일한 배경색
            };
            
            // 텍스트박스 크기 조정 - 너비 420, 높이 45로 축소
            txtMinPoints.Dock = DockStyle.None;
            txtMinPoints.AutoSize = false;
            // At X=15, a width of 420 leaves 15 px on each side of the 450 px form.
            txtMinPoints.Width = 420; 
            txtMinPoints.Height = 45; 
            txtMinPoints.Location = new Point(15, 15); // 임시 위치 설정
            txtMinPoints.BackColor = Color.White; // 텍스트박스 배경도 흰색으로
            
            // PointManagePage.cs에 있는 이벤트 핸들러 추가
            txtMinPoints.ReadOnly = true;
            // The box is read-only so only the keypad changes the value. Clearing the selection on
            // focus avoids a highlighted number.
            txtMinPoints.GotFocus += (s, e) => {
                txtMinPoints.SelectionLength = 0; // 텍스트 선택 해제
            };
            
            // The box is added before centring because the panel's height is only meaningful once
            // both are placed. The Resize handler corrects it after layout.
            txtPointsPanel.Controls.Add(txtMinPoints);

            // 패널 중앙에 텍스트박스 배치 (수직 중앙)
            txtMinPoints.Location = new Point(
                txtMinPoints.Location.X, 
                (txtPointsPanel.ClientSize.Height - txtMinPoints.Height) / 2
            );

            // 패널 크기 변경 시 텍스트박스 위치 조정
            txtPointsPanel.Resize += (sender, e) => {
                // Re-centres vertically whenever the row is sized. With the 75 px row, (75-45)/2 =
                // 15 px top offset.
                txtMinPoints.Location = new Point(
                    txtMinPoints.Location.X,
                    (txtPointsPanel.ClientSize.Height - txtMinPoints.Height) / 2
                );
            };

            // 3. 키패드 영역 - PointManagePage.cs 스타일로 변경
            TableLayoutPanel keypadLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 5, // 5행으로 변경 (행 여백 추가)
                ColumnCount = 3,
                Margin = new Padding(0),
                Padding = new Padding(0),
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None // 셀 테두리는 버튼에 직접 설정
            };

            // 행 높이 설정 (5행으로 변경)
            keypadLayout.RowStyles.Clear();
            // Five equal rows split the keypad height, about 71 px each at 355 px.
            keypadLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20)); // 1행 - 숫자 3개
            keypadLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20)); // 2행 - 숫자 3개
            keypadLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20)); // 3행 - 숫자 3개
            keypadLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20)); // 4행 - C, 0, 00
            keypadLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20)); // 5행 - 확인 버튼

            // 열 너비 설정
            keypadLayout.ColumnStyles.Clear();
            for (int col = 0; col < 3; col++)
            {
                keypadLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33f));
            }

            // 키패드 배경 추가 (PointManagePage.cs와 동일)
            Color borderColor = Color.FromArgb(220, 220, 220);
            // 키패드 배경을 부드러운 회색으로 설정
            keypadLayout.BackColor = borderColor;

            // 숫자 버튼 (PointManagePage.cs 스타일)
            for (int i = 0; i < 9; i++)
            {
                Button numButton = new Button
                {
                    Text = (i + 1).ToString(),
                    Dock = DockStyle.Fill,
                    FlatStyle = FlatStyle.Flat,
                    Font = new Font("맑은 고딕", 21), // 폰트 크기 축소 (28 -> 21)
                    Margin = new Padding(1), // 버튼 간격을 1로 늘림 (0.5 -> 1)
                    BackColor = Color.White, // 버튼 색상 명시적으로 흰색 설정
                                FlatAppearance = { 
                                    BorderSize = 0, // 테두리 완전히 제거
                                    BorderColor = borderColor
                                }
                };
                numButton.Click += NumberButton_Click;
                                // Index i maps to column i%3 and row i/3. For example, i=4 ("5")
                                // lands at column 1, row 1, giving a 1-9 phone-style grid.
                                keypadLayout.Controls.Add(numButton, i % 3, i / 3);
            }

            // C, 0, 00 버튼 (PointManagePage.cs 스타일)
            Button btnClear = new Button
            {
                Text = "C",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21), // 폰트 크기 축소 (28 -> 21)
                Margin = new Padding(1), // 버튼 간격을 1로 늘림 (0.5 -> 1)
                BackColor = Color.FromArgb(231, 76, 60), // 빨간색
                ForeColor = Color.White,
                FlatAppearance = { 
                    BorderSize = 0, // 테두리 완전히 제거
                    BorderColor = borderColor
                }
            };
            btnClear.Click += ClearButton_Click;

            Button btn0 = new Button
            {
                Text = "0",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21), // 폰트 크기 축소 (28 -> 21)
                Margin = new Padding(1), // 버튼 간격을 1로 늘림 (0.5 -> 1)
                BackColor = Color.White, // 버튼 색상 명시적으로 흰색 설정
                FlatAppearance = { 
                    BorderSize = 0, // 테두리 완전히 제거
                    BorderColor = borderColor
                }
            };
            btn0.Click += NumberButton_Click;

            Button btn00 = new Button
            {
                Text = "00",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21), // 폰트 크기 축소 (28 -> 21)
                Margin = new Padding(1), // 버튼 간격을 1로 늘림 (0.5 -> 1)
                BackColor = Color.White, // 버튼 색상 명시적으로 흰색 설정
                FlatAppearance = { 
                    BorderSize = 0, // 테두리 완전히 제거
                    BorderColor = borderColor
                }
            };
            btn00.Click += (sender, e) =>
            {
                // Same leading-zero rule for "00". "0" stays "0", while "5" becomes "500".
                if (txtMinPoints.Text == "0")
                    txtMinPoints.Text = "0"; // 0이면 00을 눌러도 0 유지 (인터페이스는 "0"으로 표시)
                else
                    txtMinPoints.Text += "00"; // "0" 대신 "00"으로 표시
            };

            // Row 3 holds C, 0 and 00, and row 4 is left for the confirm button.
            keypadLayout.Controls.Add(btnClear, 0, 3);
            keypadLayout.Controls.Add(btn0, 1, 3);
            keypadLayout.Controls.Add(btn00, 2, 3);

            // 확인 버튼 (PointManagePage.cs 스타일)
            Button btnConfirm = new Button
            {
                Text = "확인",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21, FontStyle.Bold), // 폰트 크기 축소 (28 -> 21)
                Margin = new Padding(1, 3, 1, 3),
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                FlatAppearance = { 
                    BorderSize = 0, // 테두리 완전히 제거
                    BorderColor = borderColor
                }
            };
            btnConfirm.Click += ConfirmButton_Click;
            keypadLayout.Controls.Add(btnConfirm, 0, 4); // 4행에 배치
            // The confirm button spans all three columns of the last row.
            keypadLayout.SetColumnSpan(btnConfirm, 3); // 3열까지 확장

            // 4. 닫기 버튼 (CloseStampForm_Modal과 동일)
            Panel btnLayoutPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // 닫기 버튼 (빨간색)
            btnClose = new Button
            {
                Text = "닫기",
                Font = new Font("맑은 고딕", 21, FontStyle.Bold), // 폰트 크기 축소 (28 -> 21)
                FlatStyle = FlatStyle.Flat,
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(231, 76, 60),
                ForeColor = Color.White,
                Cursor = Cursors.Hand,
                Margin = new Padding(1, 3, 1, 3),
                FlatAppearance = { 
                    BorderSize = 0, // 테두리 완전히 제거
                    BorderColor = Color.FromArgb(231, 76, 60)
                }
            };
            btnClose.Click += (sender, e) => {
                // Closing here sends nothing to the server.
                this.Close();
            };
            
            btnLayoutPanel.Controls.Add(btnClose);

            // 메인 레이아웃 구성
            mainLayout.Controls.Add(headerPanel, 0, 0);
            mainLayout.Controls.Add(txtPointsPanel, 0, 1);  // 텍스트 입력 필드
            mainLayout.Controls.Add(keypadLayout, 0, 2);   // 키패드 추가
            mainLayout.Controls.Add(btnLayoutPanel, 0, 3);  // 버튼들을 아래 행으로 이동

            this.Controls.Add(mainLayout);

            // 폼 크기 지정
            this.ClientSize = new Size(450, 560); // 450x560으로 변경
            
            // 라운드된 창 모양 적용
            this.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 10, 10));
        }
        
        // 확인 버튼 클릭 처리 - PointManagePage에서 사용하던 방식 적용
        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            // The keypad and Clear always leave at least "0", so this only triggers if the text is
            // cleared some other way. A value of 0 passes and is sent.
            if (string.IsNullOrEmpty(txtMinPoints.Text.Trim()))
            {
                string message = (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)) 
                    ? "최소 스탬프를 입력해주세요." 
                    : "최소 포인트를 입력해주세요.";
                
                using (var alert = new CustomAlertForm(message, "알림"))
                {
                    alert.ShowDialog();
                }
                return;
            }

            try
            {
                // 로딩 커서로 변경 및 폼 비활성화
                this.Cursor = Cursors.WaitCursor;
                // The call is synchronous on the UI thread. Disabling the form keeps taps from
                // queuing more requests while it blocks.
                this.Enabled = false;
                
                // API 호출로 최소 포인트 설정
                SetMinPoint(userMid, txtMinPoints.Text);
                
                string message = (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)) 
                    ? "최소 스탬프가 설정되었습니다." 
                    : "최소 포인트가 설정되었습니다.";
                        
                using (var alert = new CustomAlertForm(message, "알림"))
                {
                    alert.ShowDialog();
                }
                
                // The dialog closes only after a successful save. On failure it stays open with
                // the typed value so staff can retry.
                this.Close();
            }
            catch (Exception ex)
            {
                string message = (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)) 
                    ? $"최소 스탬프 설정 중 오류가 발생했습니다: {ex.Message}" 
                    : $"최소 포인트 설정 중 오류가 발생했습니다: {ex.Message}";
                    
                using (var alert = new CustomAlertForm(message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                // 원래 상태로 되돌림
                this.Cursor = Cursors.Default;
                // This runs on both paths, including after Close on success.
                this.Enabled = true;
            }
        }
        
        // API 호출 메서드 수정: 서버 성공 여부만 판단하고 Form2의 minUsePoint 직접 업데이트
        // PointManagePage.cs와 같이 입력 텍스트 처리하는 방식 수정
        private void SetMinPoint(string mid, string minPoint)
        {
            try
            {
                // 입력 시 PointManagePage.cs와 같이 처리
                int parsedPoint = 0;
                // TryParse fails for anything outside Int32, so typing more than ten digits (past
                // 2147483647) ends in the "enter a valid number" error rather than a request.
                if (int.TryParse(minPoint, out parsedPoint))
                {
                    // 스탬프 모드에서는 100을 곱해 전송
                    if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                    {
                        // In stamp mode the entered count is scaled by 100 before it is sent, so 5
                        // stamps goes out as {"point":500}. The same scaled value is later written
                        // into Form2's minUsePoint. A count too large for Int32 after scaling throws
                        // instead of wrapping.
                        parsedPoint = checked(parsedPoint * 100);
                    }
                }
                else
                {
                    throw new Exception("유효한 숫자를 입력해주세요");
                }
                
                // 인증 토큰 가져오기
                string accessToken = null;
                // The token is read from Form2's accessToken field. If it is empty,
                // RefreshAccessToken is invoked with a single false argument, and its result must
                // be a bool or the cast throws.
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == "Form2")
                    {
                        var field = form.GetType().GetField("accessToken", 
                            System.Reflection.BindingFlags.Instance | 
                            System.Reflection.BindingFlags.Public | 
                            System.Reflection.BindingFlags.NonPublic);
                        
                        if (field != null)
                        {
                            accessToken = (string)field.GetValue(form);
                            Console.WriteLine("Form2에서 토큰을 가져왔습니다.");
                        }
                        
                        // 토큰이 없으면 재발급 시도
                        if (string.IsNullOrEmpty(accessToken))
                        {
                            var refreshMethod = form.GetType().GetMethod("RefreshAccessToken");
                            if (refreshMethod != null)
                            {
                                bool refreshResult = (bool)refreshMethod.Invoke(form, new object[] { false });
                                if (refreshResult)
                                {
                                    accessToken = (string)field.GetValue(form);
                                    Console.WriteLine("토큰 재발급 성공: " + refreshResult);
                                }
                                else
                                {
                                    Console.WriteLine("토큰 재발급 실패");
                                }
                            }
                        }
                        break;
                    }
                }
                
                // Without an open Form2, or when the refresh also fails, no request is sent and
                // the user is told to log in again.
                if (string.IsNullOrEmpty(accessToken))
                {
                    throw new Exception("인증 토큰이 없습니다. 다시 로그인해주세요.");
                }
                
                // API URL 구성
                string url = Config.APIDomain + "/set/min-point";
                
                Console.WriteLine($"요청 URL: {url}");
                
                // 요청 데이터 구성
                string jsonData = $"{{\"point\":{parsedPoint}}}";
                Console.WriteLine($"요청 데이터: {jsonData}");
                
                // HTTP 요청 생성
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                // The token is sent as the whole Authorization value, so it must already carry
                // whatever scheme prefix the server expects.
                request.Headers.Add("Authorization", accessToken);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                // The timeout is in milliseconds, so 30000 means 30 seconds.
                request.Timeout = 30000; // 30초 타임아웃 설정
                
                // 요청 데이터 쓰기
                byte[] data = Encoding.UTF8.GetBytes(jsonData);
                // ContentLength is the UTF-8 byte count and has to be set before GetRequestStream
                // is opened.
                request.ContentLength = data.Length;
                
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                // 응답 처리
                string responseText;
                // HttpWebRequest throws a WebException for 4xx/5xx responses, so the status check
                // below only ever sees other non-error codes.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception("서버 오류: " + response.StatusCode.ToString());
                    }
                    
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseText = reader.ReadToEnd();
                    }
                }
                
                // Success is decided by finding the exact text "status":true with no space after
                // the colon. Any other response body is thrown as an API error.
                Console.WriteLine($"API 응답: {responseText}");
                
                // 응답 분석
                if (responseText.Contains("\"status\":true"))
                {
                    // 서버에서 성공 응답을 받았으면 UI를 즉시 업데이트
                    Console.WriteLine("최소 포인트 설정 성공");
                    
                    // Form2의 minUsePoint 값을 직접 업데이트
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.GetType().Name == "Form2")
                        {
                            // minUsePoint 값 직접 업데이트
                            var minUseField = form.GetType().GetField("minUsePoint", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public | 
                                System.Reflection.BindingFlags.NonPublic);
                            
                            if (minUseField != null)
                            {
                                // Form2 is updated only after the server reported success.
                                // SetValue throws if minUsePoint is not an int field, and that
                                // exception still reaches the caller's error alert even though the
                                // server has already stored the value.
                                minUseField.SetValue(form, parsedPoint);
                                Console.WriteLine("Form2의 minUsePoint 값을 직접 업데이트: " + parsedPoint);
                            }
                            
                            // 상태 레이블 즉시 업데이트
                            var updateMethod = form.GetType().GetMethod("UpdateStatusLabelsWithCurrentState", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public | 
                                System.Reflection.BindingFlags.NonPublic);
                            
                            if (updateMethod != null)
                            {
                                updateMethod.Invoke(form, null);
                                Console.WriteLine("Form2의 상태 레이블 즉시 업데이트 완료");
                            }
                            break;
                        }
                    }
                    
                    // 포인트 설정 성공 메시지는 ConfirmButton_Click에서 표시하므로 여기서는 표시하지 않음
                }
                else
                {
                    throw new Exception("API 오류: " + responseText);
                }
            }
            catch (WebException webEx)
            {
                // HTTP 오류 상세 정보 추출
                string errorMessage = $"HTTP 요청 오류: {webEx.Message}";
                
                // When the server answered with an error status, its body is appended to the
                // message so the alert shows the server's reason.
                if (webEx.Response != null)
                {
                    using (var reader = new StreamReader(webEx.Response.GetResponseStream()))
                    {
                        string responseText = reader.ReadToEnd();
                        errorMessage += $"\n응답 내용: {responseText}";
                    }
                }
                
                Console.WriteLine(errorMessage);
                // The HTTP error is rethrown as a plain Exception. The outer catch then logs it
                // once more and passes it on to ConfirmButton_Click.
                throw new Exception(errorMessage);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"예외 발생: {ex.Message}");
                // A bare rethrow keeps the original stack for the caller's alert.
                throw;
            }
        }

        // 숫자 버튼 클릭 이벤트 처리
        private void NumberButton_Click(object sender, EventArgs e)
        {
            if (sender is Button btn)
            {
                // A lone "0" is replaced rather than appended to, so the display never gets a
                // leading zero. For example, "0" then 7 gives "7", and "0" then 0 stays "0".
                if (txtMinPoints.Text == "0")
                    txtMinPoints.Text = btn.Text;
                else
                    txtMinPoints.Text += btn.Text;
            }
        }

        // C 버튼 클릭 이벤트 처리
        private void ClearButton_Click(object sender, EventArgs e)
        {
            txtMinPoints.Text = "0";
        }

        // 폼 크기를 450x560으로 고정
        private void InitializeMinPointComponents()
        {
            // Layout is suspended while the size and name are set, then resumed without forcing an
            // immediate layout pass.
            this.SuspendLayout();
            
            // 폼 크기 450x560으로 고정
            this.ClientSize = new System.Drawing.Size(450, 560);
            this.Name = "SettingMinPointForm";
            
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SettingMinPointForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "SettingMinPointForm";
            this.Text = "SettingMinPointForm";
            this.Load += new System.EventHandler(this.SettingMinPointForm_Load);
            this.ResumeLayout(false);
        }
    }
}
