/*
 * Shows a borderless, top-most dialog that asks the operator to approve or cancel a pending point
 * or stamp use request, then posts that decision to the point server. The constructor stores the
 * request data and tokens, copies earnState from an open Form2 by reflection, and starts a
 * one-shot 300 ms timer that lifts the Deactivate suppression. Load builds the layout. Each button
 * disables both buttons, sets SuppressDeactivate and runs HandleRequest on a background thread.
 * HandleRequest sends a JSON body with request_id and status and closes the form through Invoke
 * whether the call succeeds or fails. An earnState of "stamp" switches the texts to stamp counts
 * at 100 points per stamp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace PointManagement
{
    public class PendingApprovalForm : Form
    {
        /// <summary>
        /// Created with UTF-8 encoding in the constructor, and disposed and cleared in Form_Closed.
        /// </summary>
        private WebClient webClient;
        private string userMid;
        private string requestId;
        private string phoneNumber;
        /// <summary>
        /// Kept as the caller's string. Point mode shows it unparsed. Stamp mode parses it with
        /// int.TryParse, and a non-numeric value gives 0 stamps.
        /// </summary>
        private string points;
        /// <summary>
        /// Sent unchanged as the Authorization header value in HandleRequest.
        /// </summary>
        private string accessToken;
        private string refreshToken;
        
        // Deactivate 이벤트를 관리하기 위한 속성
        public bool SuppressDeactivate { get; set; }

        // 별도의 타이머 변수 추가
        private System.Threading.Timer suppressDeactivateTimer;

        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Defaults to "point" and is overwritten in the constructor from an open Form2. Any value
        /// other than "stamp" (case-insensitive), including null, selects the point wording.
        /// </summary>
        private string earnState = "point"; // 기본값
        
        public PendingApprovalForm(string _mid, string _requestId, string _phoneNumber, string _points, string _accessToken, string _refreshToken)
        {
            // Runs first so the Load handler is attached. The size and AutoScaleMode set further
            // down then replace the values it assigns.
            InitializeComponent();
            
            userMid = _mid;
            requestId = _requestId;
            phoneNumber = _phoneNumber;
            points = _points;
            accessToken = _accessToken;
            refreshToken = _refreshToken;
            
            // Form2 인스턴스에서 earnState 가져오기
            try {
                // Looks for the first open form whose runtime type name is exactly "Form2" and
                // reads its earnState field, public or not, by reflection.
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == "Form2") {
                        var fieldInfo = form.GetType().GetField("earnState", 
                            System.Reflection.BindingFlags.Instance | 
                            System.Reflection.BindingFlags.NonPublic | 
                            System.Reflection.BindingFlags.Public);
                            
                        if (fieldInfo != null) {
                            // A null field value leaves earnState null, which the text checks
                            // treat as point mode. A non-string value throws on the cast, and the
                            // catch below keeps the current value.
                            earnState = (string)fieldInfo.GetValue(form);
                            Console.WriteLine("PendingApprovalForm: earnState = " + earnState);
                        }
                        
                        // Stops after the first Form2 even when it has no such field, so later
                        // forms are never examined.
                        break;
                    }
                }
            }
            catch (Exception ex) {
                // Reflection failures are only logged and the form carries on with whatever
                // earnState holds.
                Console.WriteLine("earnState 가져오기 오류: " + ex.Message);
            }

            // 폼 기본 설정
            FormBorderStyle = FormBorderStyle.None;  // 가장 중요한 설정
            
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;  // 스케일링 비활성화
            BackColor = Color.White;
            Size = new System.Drawing.Size(400, 350);
            // Together with PendingApprovalForm_Deactivate, keeps the dialog above other windows.
            TopMost = true;
            
            // 폼 이벤트 연결 (Load는 InitializeComponent에서 연결됨)
            FormClosed += Form_Closed;
            Deactivate += PendingApprovalForm_Deactivate;
            
            // 300ms 동안 Deactivate 이벤트 억제 후 자동 해제
            SuppressDeactivate = true;
            // Due after 300 ms with period Timeout.Infinite, so the callback runs once on a
            // thread-pool thread and must marshal the flag change back with Invoke.
            // SuppressDeactivate starts true so activation changes while the form first appears
            // are not fought.
            suppressDeactivateTimer = new System.Threading.Timer(
                state => {
                    try {
                        // Invoke throws if the window handle does not exist yet or is gone. The
                        // catch logs that case, and the flag then stays true.
                        this.Invoke(new MethodInvoker(() => {
                            if (!this.IsDisposed) {
                                SuppressDeactivate = false;
                                Console.WriteLine("PendingApprovalForm의 Deactivate 이벤트 억제 타이머에 의해 자동 해제됨");
                            }
                        }));
                    }
                    catch (Exception ex) {
                        Console.WriteLine("억제 해제 타이머 처리 중 오류: " + ex.Message);
                    }
                    finally {
                        // The timer disposes itself from inside its own callback and the field is
                        // cleared, so it cannot fire again.
                        suppressDeactivateTimer?.Dispose();
                        suppressDeactivateTimer = null;
                    }
                }, 
                null, 300, Timeout.Infinite);

            // WebClient 인스턴스 생성
            webClient = new WebClient();
            webClient.Encoding = Encoding.UTF8;
        }
        
        // Deactivate 이벤트 핸들러 - 언제나 Form을 초점에 유지
        private void PendingApprovalForm_Deactivate(object sender, EventArgs e)
        {
            // While suppressed (the first 300 ms, and from the moment a button is clicked), losing
            // activation is allowed, so the error alert or other windows can take focus.
            if (SuppressDeactivate)
            {
                Console.WriteLine("PendingApprovalForm Deactivate 이벤트 억제됨");
                return; // 억제 모드에서는 초점 유지하지 않음
            }
                
            // 항상 초점 유지 (백그라운드로 전환 방지)
            this.Activate();
            // Otherwise the form reactivates itself and reasserts TopMost every time another
            // window becomes active, so it cannot be left in the background.
            this.TopMost = true;
        }
        
        // 폼 정리
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            // The null check and the clearing make a repeated close harmless.
            if (webClient != null)
            {
                webClient.Dispose();
                webClient = null;
            }
        }

        // 폼 로드 이벤트
        private void PendingApprovalForm_Load(object sender, EventArgs e)
        {
            // Controls are built at Load rather than in the constructor, after earnState has been
            // read from Form2.
            SetupUI();
        }
        
        // UI 설정
        private void SetupUI()
        {
            // 행 높이를 명확하게 타이트하게 설정
            TableLayoutPanel mainPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 5,
                ColumnCount = 1,
                BackColor = Color.White,
                Padding = new Padding(0, 0, 0, 15),
                Margin = new Padding(0)
            };

            // The five fixed rows total 70+60+50+50+50 = 280 pixels, which plus the 15-pixel
            // bottom padding fits inside the 350-pixel form height.
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 70)); // 타이틀
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 60)); // 메시지
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50)); // 사용자 정보
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50)); // 포인트 정보
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50)); // 버튼

            string titleText;
            string messageText;
            
            // earnState에 따라 텍스트 설정
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                // 스탬프 계산 (100P = 1개)
                int stampCount = 0;
                // Integer division by 100: "250" gives 2 stamps, "99" gives 0, and a non-numeric
                // or overflowing string also gives 0.
                if (int.TryParse(points, out int pointValue))
                {
                    stampCount = pointValue / 100;
                }
                titleText = $"{stampCount}개 스탬프 사용 요청";
                messageText = $"확인 버튼을 누르면 스탬프가 사용됩니다.";
            }
            else
            {
                // Point mode uses the raw string, so "1500" becomes "1500P 사용 요청".
                titleText = $"{points}P 사용 요청";
                messageText = $"확인 버튼을 누르면 포인트가 사용됩니다.";
            }

            // 하단 테두리가 있는 제목 라벨 - 내부 여백 0으로 설정
            BottomBorderLabel titleLabel = new BottomBorderLabel
            {
                Text = titleText,
                Font = new Font("맑은 고딕", 20, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                BackColor = Color.Snow,
                ForeColor = Config.publicColor,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // 설명 라벨
            Label messageLabel = new Label
            {
                Text = messageText,
                Font = new Font("맑은 고딕", 14, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                Margin = new Padding(15, 5, 15, 5)
            };

            // 사용자 정보
            Label userLabel = new Label
            {
                Text = $"사용자: {FormatPhoneNumber(phoneNumber)}",
                Font = new Font("맑은 고딕", 13),
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                Margin = new Padding(15, 5, 15, 5)
            };

            // 포인트/스탬프 정보
            Label lblPoints = new Label
            {
                Font = new Font("맑은 고딕", 13),
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                Margin = new Padding(15, 5, 15, 5),
                AutoSize = false
            };
            // lblPoints has no Text. Its content is drawn entirely in lblPoints_Paint, so the
            // value part can be bold and colored.
            lblPoints.Paint += lblPoints_Paint; // Paint 이벤트 추가

            // 버튼 영역
            TableLayoutPanel buttonPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Margin = new Padding(5, 0, 5, 0)
            };
            // Two equal columns, each holding a panel that positions one 180x70 button.
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

            // 버튼 크기
            Size buttonSize = new Size(180, 70);

            // 취소 버튼
            Button btnReject = new Button
            {
                Text = "사용 취소",
                Dock = DockStyle.None,
                BackColor = Color.WhiteSmoke,
                ForeColor = Color.Black,
                Font = new Font("맑은 고딕", 14),
                Size = buttonSize,
                Margin = new Padding(0),
                FlatStyle = FlatStyle.Flat
            };
            btnReject.FlatAppearance.BorderSize = 1;
            btnReject.Click += btnReject_Click;

            // 승인 버튼
            Button btnApprove = new Button
            {
                Text = "승인",
                Dock = DockStyle.None,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 14, FontStyle.Bold),
                Size = buttonSize,
                Margin = new Padding(0),
                FlatStyle = FlatStyle.Flat
            };
            btnApprove.FlatAppearance.BorderSize = 0;
            btnApprove.Click += btnApprove_Click;

            // 버튼 패널 정렬
            Panel rejectPanel = new Panel { Dock = DockStyle.Fill };
            Panel approvePanel = new Panel { Dock = DockStyle.Fill };

            // 버튼 정중앙 배치
            btnReject.Location = new Point((rejectPanel.Width - btnReject.Width) / 2, 
                                           rejectPanel.Height - btnReject.Height - 10);
            // These positions use the panels' sizes before layout. The Resize handlers recompute
            // them once docking gives the panels their real size.
            btnApprove.Location = new Point((approvePanel.Width - btnApprove.Width) / 2, 
                                            approvePanel.Height - btnApprove.Height - 10);

            // 패널 리사이즈 이벤트 추가
            rejectPanel.Resize += rejectPanel_Resize;
            // Each handler re-centers its button whenever the table layout resizes the panel.
            approvePanel.Resize += approvePanel_Resize;

            // 패널에 컨트롤 추가
            rejectPanel.Controls.Add(btnReject);
            approvePanel.Controls.Add(btnApprove);
            // Column 0 holds the cancel button and column 1 the approve button. btnReject_Click
            // and btnApprove_Click rely on this nesting when they disable the buttons.
            buttonPanel.Controls.Add(rejectPanel, 0, 0);
            buttonPanel.Controls.Add(approvePanel, 1, 0);

            // 메인 패널에 컨트롤 추가
            mainPanel.Controls.Add(titleLabel, 0, 0);
            mainPanel.Controls.Add(messageLabel, 0, 1);
            mainPanel.Controls.Add(userLabel, 0, 2);
            mainPanel.Controls.Add(lblPoints, 0, 3);
            mainPanel.Controls.Add(buttonPanel, 0, 4);

            // The whole layout is one docked TableLayoutPanel, the only direct child of the form.
            Controls.Add(mainPanel);
        }
        
        // 라벨 Paint 이벤트 핸들러
        private void lblPoints_Paint(object sender, PaintEventArgs e)
        {
            // Repeats the stamp calculation from SetupUI so the value drawn here matches the
            // title.
            Label lbl = sender as Label;
            string labelText = "사용 금액: ";
            string valueText;
            
            // earnState에 따라 다르게 표시
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                labelText = "사용 개수: ";
                
                // 100P당 1개의 스탬프로 계산
                int stampCount = 0;
                if (int.TryParse(points, out int pointValue))
                {
                    stampCount = pointValue / 100;
                }
                valueText = $"{stampCount}개";
            }
            else
            {
                valueText = $"{points}P";
            }
            
            // 기본 텍스트 그리기
            e.Graphics.DrawString(labelText, lbl.Font, Brushes.Black, new PointF(0, (lbl.Height - e.Graphics.MeasureString(labelText, lbl.Font).Height) / 2));
            
            // 색상이 적용된 포인트/스탬프 텍스트 그리기
            float textWidth = e.Graphics.MeasureString(labelText, lbl.Font).Width;
            // The value is drawn right after the measured width of the prefix, in a bold copy of
            // the label font and Config.publicColor. Each string is centered vertically as (label
            // height − text height) / 2. The using blocks dispose the font and brush after every
            // paint.
            using (Font boldFont = new Font(lbl.Font, FontStyle.Bold))
            using (SolidBrush valueBrush = new SolidBrush(Config.publicColor))
            {
                e.Graphics.DrawString(valueText, boldFont, valueBrush, 
                    new PointF(textWidth, (lbl.Height - e.Graphics.MeasureString(valueText, lbl.Font).Height) / 2));
            }
        }

        // 패널 리사이즈 이벤트 핸들러
        private void rejectPanel_Resize(object sender, EventArgs e)
        {
            // Centers each Button horizontally and keeps its bottom edge 10 pixels above the
            // panel's bottom. For example, a 200x100 panel puts a 180x70 button at (10, 20).
            Panel panel = sender as Panel;
            foreach (Control control in panel.Controls)
            {
                if (control is Button)
                {
                    control.Location = new Point((panel.Width - control.Width) / 2, 
                                                panel.Height - control.Height - 10);
                }
            }
        }
        
        /// <summary>
        /// Applies the same placement rule as rejectPanel_Resize to the approve column.
        /// </summary>
        private void approvePanel_Resize(object sender, EventArgs e)
        {
            Panel panel = sender as Panel;
            foreach (Control control in panel.Controls)
            {
                if (control is Button)
                {
                    control.Location = new Point((panel.Width - control.Width) / 2, 
                                               panel.Height - control.Height - 10);
                }
            }
        }
        
        // 버튼 클릭 이벤트: 거부(Reject)
        private void btnReject_Click(object sender, EventArgs e)
        {
            // 버튼 비활성화하여 중복 클릭 방지
            Button button = sender as Button;
            // Disables the clicked button at once, before the other button is reached.
            if (button != null) {
                button.Enabled = false;
            }
            
            // 다른 버튼도 비활성화
            foreach (Control ctrl in this.Controls) {
                // Walks form → mainPanel → buttonPanel (its only TableLayoutPanel child) → each
                // column panel, and disables every Button found, so neither action can be sent
                // twice.
                foreach (Control panel in ctrl.Controls) {
                    if (panel is TableLayoutPanel) {
                        foreach (Control btnPanel in panel.Controls) {
                            foreach (Control c in btnPanel.Controls) {
                                if (c is Button) {
                                    ((Button)c).Enabled = false;
                                }
                            }
                        }
                    }
                }
            }
            
            // 비동기로 요청 처리
            Console.WriteLine("거부 처리 시작...");
            
            // 처리 중 Deactivate 시 초점 유지 억제
            this.SuppressDeactivate = true;
            
            // 별도 스레드에서 요청 처리
            Thread requestThread = new Thread(() => {
                // Runs on a separate thread so the UI thread stays free to process the Invoke
                // calls HandleRequest uses to close the form. IsBackground lets the process exit
                // without waiting for this thread.
                try {
                    HandleRequest("reject");
                } catch (Exception ex) {
                    // HandleRequest catches its own exceptions, so this catch only sees failures
                    // that escape them, such as Invoke throwing inside its catch block.
                    Console.WriteLine("요청 스레드 오류: " + ex.Message);
                    // 오류 발생시에도 폼 닫기
                    this.Invoke(new MethodInvoker(() => {
                        this.Close();
                    }));
                }
            });
            requestThread.IsBackground = true;
            requestThread.Start();
        }

        // 버튼 클릭 이벤트: 승인(Approve)
        private void btnApprove_Click(object sender, EventArgs e)
        {
            // 버튼 비활성화하여 중복 클릭 방지
            Button button = sender as Button;
            // Same sequence as btnReject_Click, except that HandleRequest receives "approve".
            if (button != null) {
                button.Enabled = false;
            }
            
            // 다른 버튼도 비활성화
            foreach (Control ctrl in this.Controls) {
                foreach (Control panel in ctrl.Controls) {
                    if (panel is TableLayoutPanel) {
                        foreach (Control btnPanel in panel.Controls) {
                            foreach (Control c in btnPanel.Controls) {
                                if (c is Button) {
                                    ((Button)c).Enabled = false;
                                }
                            }
                        }
                    }
                }
            }
            
            // 비동기로 요청 처리
            Console.WriteLine("승인 처리 시작...");
            
            // 처리 중 Deactivate 시 초점 유지 억제
            this.SuppressDeactivate = true;
            
            // 별도 스레드에서 요청 처리
            Thread requestThread = new Thread(() => {
                try {
                    // The action string picks both the endpoint path and the status value sent to
                    // the server.
                    HandleRequest("approve");
                } catch (Exception ex) {
                    Console.WriteLine("요청 스레드 오류: " + ex.Message);
                    // 오류 발생시에도 폼 닫기
                    this.Invoke(new MethodInvoker(() => {
                        this.Close();
                    }));
                }
            });
            requestThread.IsBackground = true;
            requestThread.Start();
        }

        // 전화번호 포맷팅
        private string FormatPhoneNumber(string phoneNumber)
        {
            // Only 11-character strings are masked. "01012345678" becomes "010-1234-5678", and the
            // first three characters of the middle group are replaced, giving "010-***4-5678". Any
            // other length is returned unchanged.
            if (phoneNumber.Length == 11)
            {
                string formatted = phoneNumber.Insert(3, "-").Insert(8, "-");
                string[] parts = formatted.Split('-');
                parts[1] = "***" + parts[1].Substring(3);
                return string.Join("-", parts);
            }
            return phoneNumber;
        }

        // 승인/거부 요청 처리
        private void HandleRequest(string action)
        {
            try
            {
                Console.WriteLine($"HandleRequest 시작: {action}");
                
                // TLS 설정
                try
                {
                    // ServicePointManager is process-wide, so this restricts every later request
                    // in the process to TLS 1.2. If setting it fails, the failure is logged and
                    // the previous setting is used.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    Console.WriteLine("TLS 1.2 설정 완료");
                }
                catch (Exception tlsEx)
                {
                    Console.WriteLine($"TLS 설정 중 오류: {tlsEx.Message}");
                }
                
                // API 엔드포인트
                string endpoint = Config.PointServerDomain + "/api/point/" + action;
                
                // HttpWebRequest 사용
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endpoint);
                // Posts to Config.PointServerDomain + "/api/point/approve" or "/api/point/reject".
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.KeepAlive = false; // 연결 유지 비활성화
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/91.0.4472.124 Safari/537.36";
                // The timeout applies to GetRequestStream and GetResponse. When it expires, the
                // call throws a WebException with no Response.
                request.Timeout = 10000; // 10초 타임아웃
                
                // 인증 헤더 추가
                request.Headers.Add("Authorization", accessToken);
                
                // 연결 제한 설정
                ServicePointManager.DefaultConnectionLimit = 10;
                
                // JSON 페이로드 준비
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                
                // Body is {"request_id": ..., "status": "approved"} for "approve". Any other
                // action is sent as "rejected".
                Dictionary<string, string> data = new Dictionary<string, string>();
                data["request_id"] = requestId;
                data["status"] = action == "approve" ? "approved" : "rejected";
                
                string jsonData = serializer.Serialize(data);
                
                // 요청 디버깅 정보
                Console.WriteLine($"요청 URL: {endpoint}");
                Console.WriteLine($"요청 데이터: {jsonData}");
                // Logs only whether the token is set, never its value.
                Console.WriteLine($"액세스 토큰: {(accessToken != null ? "(설정됨)" : "null")}");
                
                // 요청 데이터 전송
                byte[] dataBytes = Encoding.UTF8.GetBytes(jsonData);
                // The UTF-8 byte count has to be set before GetRequestStream opens the body.
                request.ContentLength = dataBytes.Length;
                
                try
                {
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(dataBytes, 0, dataBytes.Length);
                        stream.Flush();
                        
                        Console.WriteLine("요청 데이터 전송 완료");
                    }
                    
                    // 응답 처리
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        // The body is read and logged before the status is checked, and the status
                        // decides nothing beyond the log output.
                        string responseText = reader.ReadToEnd();
                        Console.WriteLine($"서버 응답: {responseText}");
                        
                        // 성공적인 응답 처리
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // The parsed result is only logged. A parse failure is logged and
                            // ignored, and the form closes either way.
                            try
                            {
                                // 응답 파싱
                                var result = serializer.Deserialize<Dictionary<string, object>>(responseText);
                                Console.WriteLine("서버 응답 파싱 성공:");
                                foreach (var key in result.Keys)
                                {
                                    Console.WriteLine($"  {key}: {result[key]}");
                                }
                            }
                            catch (Exception parseEx)
                            {
                                Console.WriteLine($"응답 파싱 오류 (무시됨): {parseEx.Message}");
                            }
                            
                            // 파싱 결과와 관계없이 항상 폼 닫기 - 서버 응답 확인하지 않음
                            this.Invoke(new MethodInvoker(() => {
                                this.Close();
                            }));
                        }
                        else
                        {
                            // 오류 상태 코드지만 UI 유지보다는 닫기
                            this.Invoke(new MethodInvoker(() => {
                                // GetResponse throws WebException for error statuses, so this
                                // branch only sees other non-200 codes, such as 201 or 204. The
                                // form closes without a message.
                                this.Close();
                            }));
                        }
                    }
                }
                catch (WebException webEx)
                {
                    Console.WriteLine($"WebException 발생: {webEx.Message}");
                    // For HTTP error statuses, Response is set and its body is logged. For
                    // timeouts and connection failures it is null.
                    if (webEx.Response != null)
                    {
                        using (StreamReader errorReader = new StreamReader(webEx.Response.GetResponseStream()))
                        {
                            string errorResponse = errorReader.ReadToEnd();
                            Console.WriteLine($"서버 오류 응답: {errorResponse}");
                        }
                    }
                    else
                    {
                        Console.WriteLine($"네트워크 오류: {webEx.Message}");
                    }
                    
                    // 실패를 알린 뒤 폼 닫기
                    this.Invoke(new MethodInvoker(() => {
                        // Runs on the UI thread with this form as owner. SuppressDeactivate is
                        // still true from the click, so the Deactivate handler does not pull focus
                        // back from the alert. The form closes only after the alert is dismissed.
                        using (CustomAlertForm alert = new CustomAlertForm((action == "approve" ? "승인" : "사용 취소") + "에 실패했습니다: " + webEx.Message, "오류"))
                        {
                            alert.ShowDialog(this);
                        }
                        this.Close();
                    }));
                }
            }
            catch (Exception ex)
            {
                // Covers every other failure, such as an invalid endpoint URI or a non-Web I/O
                // error, after logging the message and any inner exception.
                Console.WriteLine($"요청 처리 오류: {ex.Message}");
                if (ex.InnerException != null)
                    Console.WriteLine($"내부 오류: {ex.InnerException.Message}");
                    
                // 오류 발생해도 폼 닫기
                try {
                    // Wrapped again because Invoke throws if the form's handle is already
                    // destroyed, and that exception would otherwise reach the thread's own catch.
                    this.Invoke(new MethodInvoker(() => {
                        this.Close();
                    }));
                }
                catch (Exception closeEx) {
                    Console.WriteLine($"폼 닫기 실패: {closeEx.Message}");
                }
            }
        }

        /// <summary>
        /// Disposes the component container only on an explicit dispose, then lets the base form
        /// release its window and controls.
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
        /// Its lasting effect is the Load subscription. The constructor overwrites ClientSize
        /// through Size and sets AutoScaleMode to None.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(914, 562);
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "PendingApprovalForm";
            this.Load += PendingApprovalForm_Load;
            this.ResumeLayout(false);
        }
    }
}
