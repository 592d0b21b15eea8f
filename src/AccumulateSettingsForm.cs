/*
 * Shows a fixed 240×200 borderless panel where the user picks an amount and posts it to an
 * earn-point endpoint on a worker thread. The constructor copies the earn mode from an open Form2
 * by reflection, and Load builds the layout: an earn button on the left, and ▲, amount and ▼
 * buttons on the right. Pressing the earn button, or confirming a value in a PointInputForm opened
 * from the amount button, disables every button and runs PerformSetting in the background. On
 * success it updates open PointInputForms and closes the form; its failure paths show a message
 * and re-enable the buttons.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text; 
using System.Threading;

/// <summary>
/// A form type that lets mouse input pass through it, handled both at hit-test time and through its
/// window style.
/// </summary>
public class MouseTransparentForm : System.Windows.Forms.Form
{
    /// <summary>
    /// Every non-client hit test is answered here without reaching the base handler, so the window
    /// never reports itself as a click target; all other messages go to the base class unchanged.
    /// </summary>
    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
        if (m.Msg == 0x0084) // WM_NCHITTEST
        {
            m.Result = new IntPtr(-1); // HTTRANSPARENT (마우스 클릭을 아래 창으로 전달)
            return;
        }
        base.WndProc(ref m);
    }

    /// <summary>
    /// Adds the transparent extended style when the window handle is created, so it applies from
    /// the first paint rather than being toggled afterwards.
    /// </summary>
    protected override System.Windows.Forms.CreateParams CreateParams
    {
        get
        {
            System.Windows.Forms.CreateParams cp = base.CreateParams;
            cp.ExStyle |= 0x20; // WS_EX_TRANSPARENT
            return cp;
        }
    }
}

namespace PointManagement
{
    /// <summary>
    /// Holds the chosen amount as a string in currentPoints, which the arrow buttons, the
    /// typed-input path and PerformSetting all read and write.
    /// </summary>
    public class AccumulateSettingsForm : Form
    {
        /// <summary>
        /// Kept as digits only, with no separators or suffix; the "P" shown on btnPoints is added
        /// only for display.
        /// </summary>
        private string currentPoints = "0";
        private string userMid;
        private Button btnPoints;
        /// <summary>
        /// Either "point" or "stamp" as read from Form2; any value other than "stamp" in any letter
        /// case, including null, is treated as point mode by every check in this class.
        /// </summary>
        private string earnState = "point";  // 기본값은 point
        private System.ComponentModel.IContainer components;

        private static readonly WebClient webClient = new WebClient();

        /// <summary>
        /// InitializeComponent runs first, so the size, scaling and border settings below replace
        /// the 800×450 font-scaled values it sets.
        /// </summary>
        public AccumulateSettingsForm(string userMid)
        {
            InitializeComponent();
            this.userMid = userMid;
            
            // Form2에서 earnState 값 가져오기
            try {
                // 열린 폼 중에서 Form2 인스턴스 찾기
                foreach (Form form in Application.OpenForms) {
                    // Forms are matched by type name only, and the loop stops at the first match,
                    // so with several Form2 windows open only the first one in
                    // Application.OpenForms is read.
                    if (form.GetType().Name == "Form2") {
                        // earnState 필드 가져오기 (리플렉션 사용)
                        var earnStateField = form.GetType().GetField("earnState", 
                            System.Reflection.BindingFlags.Instance | 
                            System.Reflection.BindingFlags.NonPublic | 
                            System.Reflection.BindingFlags.Public); 
                        
                        if (earnStateField != null) {
                            // The cast throws if the field holds a non-string, which the catch
                            // below logs while leaving the default "point"; a null field value
                            // sets earnState to null, which later reads as point mode.
                            earnState = (string)earnStateField.GetValue(form);
                            Console.WriteLine("AccumulateSettingsForm: earnState = " + earnState);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine("earnState 가져오기 오류: " + ex.Message);
            }
            
            // 폼 크기 고정 (240x200)
            this.FormBorderStyle = FormBorderStyle.None;
            // Min and max equal to the client size so the window cannot be resized; AutoScaleMode
            // is turned off so system font scaling does not alter these pixel sizes.
            this.ClientSize = new Size(240, 200);
            this.MinimumSize = new Size(240, 200);
            this.MaximumSize = new Size(240, 200);
            this.AutoScaleMode = AutoScaleMode.None;
            
            // 전체 폼을 흰색 배경으로 설정
            this.BackColor = Color.White;
            
            // 패딩 제거 - 중요: 여백을 완전히 제거
            this.Padding = new Padding(0);
            
            // AutoSize 속성 끄기 - 자동 크기 조정 방지
            this.AutoSize = false;
        }

        /// <summary>
        /// The UI is built on Load rather than in the constructor, so btnPoints is null until the
        /// form has loaded; the arrow handlers and BtnPoints_Click rely on it being set.
        /// </summary>
        private void AccumulateSettingsForm_Load(object sender, EventArgs e)
        {
            SetupUI();
        }

        /// <summary>
        /// Builds a 1×2 outer table split 40:60, with the earn button on the left and a 3-row inner
        /// table of ▲, amount and ▼ on the right.
        /// </summary>
        private void SetupUI()
        {
            // Clears anything InitializeComponent added so the layout below is the only content;
            // calling SetupUI again would rebuild all controls and reset the amount label to "0P"
            // while currentPoints keeps its value.
            this.Controls.Clear();

            // ▶ 테이블 레이아웃 패널
            TableLayoutPanel mainTable = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                RowCount = 1,
                ColumnCount = 2,
                Margin = new Padding(0),
                Padding = new Padding(0),
                AutoSize = false
            };
            
            // ★ 열 비율을 40:60으로 설정
            mainTable.ColumnStyles.Clear();
            // With a 240-pixel client width the columns come to about 96 and 144 pixels before
            // margins.
            mainTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
            mainTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));

            // ▶ 왼쪽 적립 버튼 - 40% 너비
            string earnButtonText = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)
                ? "스탬프"
                : "적립";

            // The label is "스탬프" (stamp) in stamp mode and "적립" (earn) otherwise, fixed at build
            // time from earnState.
            Button btnAccumulate = new Button
            {
                Text = earnButtonText,
                FlatStyle = FlatStyle.Flat,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                Dock = DockStyle.Fill,
                Margin = new Padding(2),
                AutoSize = false,
                FlatAppearance = { BorderSize = 0 }
            };
            // Registered with the button as sender, so the handler disables this button first and
            // then every button.
            btnAccumulate.Click += BtnAccumulate_Click;

            // ▶ 오른쪽 영역 (포인트 표시와 조절 버튼들) - 60% 너비
            TableLayoutPanel rightTable = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                RowCount = 3,
                ColumnCount = 1,
                Margin = new Padding(0),
                Padding = new Padding(0),
                AutoSize = false
            };
            
            // ★ 오른쪽 테이블 비율을 35:30:35로 명시적 설정 (위:중간:아래)
            rightTable.RowStyles.Clear();
            rightTable.RowStyles.Add(new RowStyle(SizeType.Percent, 35f)); // 상단 (위)
            rightTable.RowStyles.Add(new RowStyle(SizeType.Percent, 30f)); // 중간 (중앙) 
            rightTable.RowStyles.Add(new RowStyle(SizeType.Percent, 35f)); // 하단 (아래)
            rightTable.ColumnStyles.Clear();
            rightTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

            // 상단 버튼 (+)
            Button btnAdd = new Button
            {
                Text = "▲",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                Font = new Font("맑은 고딕", 16, FontStyle.Bold),
                Dock = DockStyle.Fill,
                Margin = new Padding(3),
                FlatAppearance = { BorderSize = 0 },
                TextAlign = ContentAlignment.MiddleCenter
            };
            // Steps the amount up by 10 each press, e.g. "40" becomes "50" and the label "50P";
            // there is no upper limit here.
            btnAdd.Click += (s, e) => {
                int val = int.Parse(currentPoints);
                val += 10; // 10 단위 증가
                currentPoints = val.ToString();
                btnPoints.Text = currentPoints + "P";
            };

            // ▶ 중앙 포인트 표시 (버튼)
            btnPoints = new Button 
            { 
                Text = "0P", 
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White, 
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                Margin = new Padding(2),
                AutoSize = false,
                FlatAppearance = { BorderSize = 0 }
            };
            btnPoints.Click += BtnPoints_Click;

            // 하단 버튼 (-)
            Button btnSub = new Button
            {
                Text = "▼",
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                Font = new Font("맑은 고딕", 16, FontStyle.Bold),
                Dock = DockStyle.Fill,
                Margin = new Padding(3),
                FlatAppearance = { BorderSize = 0 },
                TextAlign = ContentAlignment.MiddleCenter
            };
            // Steps down by 10 only while the amount is at least 10, so it never goes negative:
            // "5" stays "5" and "10" becomes "0".
            btnSub.Click += (s, e) => {
                int val = int.Parse(currentPoints);
                if (val >= 10)
                {
                    val -= 10; // 10 단위 감소
                    currentPoints = val.ToString();
                    btnPoints.Text = currentPoints + "P";
                }
            };

            // 오른쪽 테이블에 컨트롤 추가
            rightTable.Controls.Add(btnAdd, 0, 0);
            // The rows are sized 35:30:35 of the 200-pixel height, giving the amount label the
            // middle 60 pixels and each arrow about 70.
            rightTable.Controls.Add(btnPoints, 0, 1);
            rightTable.Controls.Add(btnSub, 0, 2);

            // 메인 테이블에 왼쪽, 오른쪽 컨트롤 추가
            mainTable.Controls.Add(btnAccumulate, 0, 0);
            mainTable.Controls.Add(rightTable, 1, 0);

            // 폼에 메인 테이블 추가
            this.Controls.Add(mainTable);
        }

        /// <summary>
        /// Opens a non-modal input form owned by this one, so the user can keep this panel visible
        /// while typing a value.
        /// </summary>
        private void BtnPoints_Click(object sender, EventArgs e)
        {
            PointInputForm inputForm = new PointInputForm();
            inputForm.Owner = this;
            // Like the accumulate button, this path disables the buttons and runs PerformSetting
            // on a background thread, so the form does not freeze during the request.
            inputForm.Confirmed += (points) =>
            {
                // Thousands separators are stripped so the value parses later, e.g. "1,500"
                // becomes "1500" and the label shows "1500P".
                currentPoints = points.Replace(",", "");
                btnPoints.Text = currentPoints + "P";
                
                // 입력 완료 후 적립 버튼과 같이 백그라운드에서 PerformSetting 호출
                BtnAccumulate_Click(null, EventArgs.Empty);
            };
            // Show returns immediately; the Confirmed handler runs whenever the input form raises
            // it, which may be after this method has returned.
            inputForm.Show();
        }

        /// <summary>
        /// Called both by the earn button and with a null sender from the input form; in the null
        /// case only the disable-all step applies.
        /// </summary>
        private void BtnAccumulate_Click(object sender, EventArgs e)
        {
            // 버튼 클릭 비활성화
            if (sender is Button btn)
            {
                // Disabled before the thread starts so a second click cannot queue a second
                // request while the first is running.
                btn.Enabled = false;
            }
            
            // 즉시 모든 버튼 비활성화
            DisableAllButtons();
            
            // 백그라운드 스레드에서 적립 처리 실행
            Thread backgroundThread = new Thread(() =>
            {
                try 
                {
                    // 적립 처리
                    PerformSetting();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("적립 처리 스레드 오류: " + ex.Message);
                    // Only exceptions that escape PerformSetting reach here; PerformSetting
                    // already catches its own, so this is a last fallback that reports back on the
                    // UI thread.
                    this.Invoke(new MethodInvoker(() => 
                    {
                        MessageBox.Show("적립 처리 중 오류가 발생했습니다: " + ex.Message, "오류", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        
                        // 화면에 있는 모든 버튼 활성화
                        EnableAllButtons();
                    }));
                }
            });
            
            // 스레드 시작
            backgroundThread.IsBackground = true;
            // Marked as background so an unfinished request does not keep the process alive after
            // the application's main forms close.
            backgroundThread.Start();
        }
        
        // 모든 버튼 비활성화
        private void DisableAllButtons()
        {
            // Walks every top-level control and its descendants; called on the UI thread right
            // after the click, before the worker thread starts.
            try 
            {
                foreach (Control control in this.Controls)
                {
                    DisableButtonsRecursive(control);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("버튼 비활성화 중 오류: " + ex.Message);
            }
        }
        
        // 모든 버튼 활성화
        private void EnableAllButtons()
        {
            // Runs the whole walk through Invoke so it can be called from the worker thread; when
            // it is called from inside another Invoke block on the UI thread, it runs directly in
            // place.
            try 
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    foreach (Control control in this.Controls)
                    {
                        EnableButtonsRecursive(control);
                    }
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine("버튼 활성화 중 오류: " + ex.Message);
            }
        }
        
        // 재귀적으로 버튼 비활성화
        private void DisableButtonsRecursive(Control control)
        {
            if (control is Button button)
            {
                // Each button is disabled through its own Invoke call; from the UI thread these
                // run at once, so all buttons are off before the worker starts.
                this.Invoke(new MethodInvoker(() =>
                {
                    button.Enabled = false;
                }));
            }
            
            // 자식 컨트롤들에 대해서도 재귀 호출
            foreach (Control childControl in control.Controls)
            {
                DisableButtonsRecursive(childControl);
            }
        }
        
        // 재귀적으로 버튼 활성화
        private void EnableButtonsRecursive(Control control)
        {
            if (control is Button button)
            {
                // No Invoke here because EnableAllButtons already marshals the whole walk onto the
                // UI thread.
                button.Enabled = true;
            }
            
            // 자식 컨트롤들에 대해서도 재귀 호출
            foreach (Control childControl in control.Controls)
            {
                EnableButtonsRecursive(childControl);
            }
        }

        /// <summary>
        /// Runs on the worker thread, so every message box, button change and Close goes through
        /// this.Invoke. It validates the amount, scales stamps, gets the token, posts the JSON and
        /// ends by closing the form on success.
        /// </summary>
        private void PerformSetting()
        {
            try
            {
                // 값 검증
                if (string.IsNullOrEmpty(currentPoints) || currentPoints.Replace("0", "") == "")
                {
                    // An amount made only of zeros counts as empty, e.g. "0" or "000" become ""
                    // after removing zeros and trigger the prompt to enter an amount.
                    string alertMessage = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)
                        ? "적립할 스탬프를 입력하세요!"
                        : "적립할 포인트를 입력하세요!";
                    this.Invoke(new MethodInvoker(() => {
                        MessageBox.Show(alertMessage, "오류", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        EnableAllButtons();
                    }));
                    return;
                }

                // 입력값을 정수로 변환
                int pointsToAdd = 0;
                // TryParse rejects text with letters or values beyond the int range, e.g.
                // "99999999999", which leads to the invalid-number message below.
                if (int.TryParse(currentPoints, out pointsToAdd))
                {
                    // 스탬프 모드인 경우 입력한 값에 100을 곱함
                    if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                    {
                        // Stamp counts are sent scaled by 100, so 3 stamps are posted as 300.
                        pointsToAdd = pointsToAdd * 100;
                    }
                }
                else
                {
                    this.Invoke(new MethodInvoker(() => {
                        MessageBox.Show("올바른 숫자 값이 아닙니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        EnableAllButtons();
                    }));
                    return;
                }

                // Form2에서 액세스 토큰 가져오기
                string accessToken = GetAccessTokenFromForm2();
                // Sending without a token is not attempted; the user is told and the buttons come
                // back.
                if (string.IsNullOrEmpty(accessToken))
                {
                    this.Invoke(new MethodInvoker(() => {
                        MessageBox.Show("액세스 토큰을 가져올 수 없습니다.", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        EnableAllButtons();
                    }));
                    return;
                }
                
                // earn-point API 요청
                string url = Config.APIDomain + "/set/earn-point";
                Console.WriteLine("요청 URL: " + url);
                // A new request is built for each call, since an HttpWebRequest can be sent only
                // once.
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                // The token is sent as the whole Authorization header value, with no scheme prefix
                // added here.
                request.Headers.Add("Authorization", accessToken);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/91.0.4472.124 Safari/537.36";
                request.Timeout = 30000; // 30초 타임아웃
                
                // 본문 생성
                string jsonBody = string.Format("{{\"point\":{0}}}", pointsToAdd);
                // With pointsToAdd 50 the body is {"point":50}; the doubled braces in the format
                // string produce the literal braces.
                byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody);
                // ContentLength must be set before GetRequestStream, and it matches the byte
                // count, not the character count.
                request.ContentLength = bodyBytes.Length;
                
                try
                {
                    // 요청 본문 작성
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(bodyBytes, 0, bodyBytes.Length);
                    }
                    
                    // 응답 받기
                    DateTime startTime = DateTime.Now;
                    string result;
                    // GetResponse throws WebException for error status codes, which the
                    // WebException handler below reports; this block sees only responses the
                    // library treats as successful.
                    using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
                    {
                        // Only 200 counts as success, so another success code such as 201 or 204
                        // is reported as a server error and the form stays open.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            this.Invoke(new MethodInvoker(() => {
                                MessageBox.Show("서버 오류: " + response.StatusCode.ToString(), "오류", 
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                EnableAllButtons();
                            }));
                            return;
                        }
                        
                        // 응답 읽기
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                        
                    // The timer starts after the body is written, so the logged time covers
                    // waiting for and reading the response only.
                    TimeSpan elapsedTime = DateTime.Now - startTime;
                    Console.WriteLine(string.Format("요청 처리 시간: {0}ms", elapsedTime.TotalMilliseconds));
                    Console.WriteLine("응답: " + result);
                    
                    // 적립/스탬프 성공 시 PointInputForm에 업데이트 알림
                    NotifyPointInputFormsOfUpdate();
                    
                    // 폼 닫기
                    this.Invoke(new MethodInvoker(() => {
                        // The form closes only on success; on every failure path it stays open
                        // with its buttons re-enabled.
                        this.Close();
                    }));
                }
                catch (WebException ex)
                {
                    // When the server answered with an error status, the message shows its numeric
                    // and named code plus the URL; otherwise the network error text is shown.
                    this.Invoke(new MethodInvoker(() => {
                        // 서버 응답이 있는 경우
                        if (ex.Response is System.Net.HttpWebResponse)
                        {
                            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)ex.Response;
                            string errorMessage = string.Format("상태 코드: {0} ({1})\nURL: {2}", 
                                (int)response.StatusCode, response.StatusCode, url);
                            
                            response.Close(); // 오류 응답도 닫아야 연결이 돌아간다
                            MessageBox.Show("URL 실행 오류: " + errorMessage, "오류", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            // 일반 네트워크 오류
                            MessageBox.Show("URL 실행 오류: " + ex.Message, "오류", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        EnableAllButtons();
                    }));
                }
                catch (Exception ex)
                {
                    this.Invoke(new MethodInvoker(() => {
                        MessageBox.Show("요청 처리 오류: " + ex.Message, "오류", 
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        EnableAllButtons();
                    }));
                }
            }
            catch (Exception ex)
            {
                // Catches failures before or outside the HTTP exchange, such as building the
                // request or reading Form2 by reflection.
                this.Invoke(new MethodInvoker(() => {
                    MessageBox.Show("적립 설정 오류: " + ex.Message, "오류", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    EnableAllButtons();
                }));
            }
        }

        /// <summary>
        /// Returns the accessToken field of the first open Form2, or null when no Form2 is open,
        /// the field is missing, its value is not a non-empty string, or reflection throws.
        /// </summary>
        private string GetAccessTokenFromForm2()
        {
            // 열린 폼 중에서 Form2 인스턴스 찾기
            foreach (Form form in Application.OpenForms)
            {
                // Like the constructor, only the first form with this type name is examined; the
                // breaks below stop the search even when its token is empty.
                if (form.GetType().Name == "Form2")
                {
                    try
                    {
                        // Form2에서 accessToken 필드 가져오기 (리플렉션 사용)
                        var accessTokenField = form.GetType().GetField("accessToken", 
                            System.Reflection.BindingFlags.Instance | 
                            System.Reflection.BindingFlags.NonPublic | 
                            System.Reflection.BindingFlags.Public);
                            
                        if (accessTokenField != null)
                        {
                            // "as string" gives null for a non-string value rather than throwing,
                            // so such a value falls through to the null result.
                            string token = accessTokenField.GetValue(form) as string;
                            if (!string.IsNullOrEmpty(token))
                            {
                                return token;
                            }
                        }
                        
                        break;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("액세스 토큰 가져오기 오류: " + ex.Message);
                        break;
                    }
                }
            }
            
            return null; // 토큰을 찾지 못한 경우
        }

        // PointInputForm에 업데이트 알림 메서드
        private void NotifyPointInputFormsOfUpdate()
        {
            try
            {
                Console.WriteLine("모든 PointInputForm에 설정 변경 알림 시작...");
                
                // Every open form whose type name is PointInputForm is updated, unlike the Form2
                // lookups, which stop at the first match.
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == "PointInputForm")
                    {
                        try
                        {
                            // earnState 필드를 PointInputForm에 설정
                            var earnStateField = form.GetType().GetField("earnState",
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public |
                                System.Reflection.BindingFlags.NonPublic);
                                
                            if (earnStateField != null)
                            {
                                // Copies this form's earnState into the input form so its later
                                // validation follows the same point or stamp mode.
                                earnStateField.SetValue(form, earnState);
                                Console.WriteLine(string.Format("PointInputForm의 earnState 상태를 {0}로 업데이트했습니다.", earnState));
                            }
                            
                            // 타이틀 라벨 업데이트
                            var titleLabelField = form.GetType().GetField("titleLabel",
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public |
                                System.Reflection.BindingFlags.NonPublic);
                                
                            if (titleLabelField != null)
                            {
                                // The title reads "적립 스탬프 입력" (stamp entry) in stamp mode and "결제
                                // 금액 입력" (payment amount entry) otherwise.
                                var titleLabel = titleLabelField.GetValue(form) as Label;
                                if (titleLabel != null)
                                {
                                    // earnState에 따라 타이틀 업데이트
                                    if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                                    {
                                        titleLabel.Text = "적립 스탬프 입력";
                                    }
                                    else
                                    {
                                        titleLabel.Text = "결제 금액 입력";
                                    }
                                    Console.WriteLine("PointInputForm의 타이틀을 업데이트했습니다.");
                                }
                            }
                            
                            // ValidateInput 메서드 호출하여 버튼 상태 업데이트
                            var validateMethod = form.GetType().GetMethod("ValidateInput", 
                                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                                
                            if (validateMethod != null)
                            {
                                // Invoked with no arguments, so only a parameterless non-public
                                // ValidateInput works; a public one is not found by these binding
                                // flags.
                                validateMethod.Invoke(form, null);
                                Console.WriteLine("PointInputForm의 ValidateInput 메서드를 호출했습니다.");
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            // A failure on one input form is logged and the loop continues with
                            // the remaining forms.
                            Console.WriteLine(string.Format("PointInputForm 상태 업데이트 중 오류: {0}", ex.Message));
                        }
                    }
                }
                
                Console.WriteLine("모든 PointInputForm에 설정 변경 알림 완료");
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("PointInputForm 상태 업데이트 중 오류: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Releases the components container when disposing managed resources, then lets the base
        /// form release its handle and controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the initial size, name and title and hooks Load to SetupUI; the constructor then
        /// overrides the size and scaling.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Name = "AccumulateSettingsForm";
            this.Text = "AccumulateSettingsForm";
            this.Load += new EventHandler(this.AccumulateSettingsForm_Load);
            this.ResumeLayout(false);
        }
    }
} 
