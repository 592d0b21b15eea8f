/*
 * Shows a borderless, rounded settings dialog for one user's point or stamp earning mode, and
 * sends the user's choices to the server as JSON POST requests. Two fields hold the dialog's
 * state: earnState for the current mode and isFixing for the fixed state. Every click handler
 * reads them, and only a successful server reply changes them. After a change,
 * UpdateUIBasedOnEarnState re-lays out the buttons and NotifyForm2OfStateChange copies the values
 * into other open forms by reflection. Each server call first gets its Authorization value from
 * RefreshToken, which may replace both stored tokens. Failures are shown in CustomAlertForm
 * dialogs, and the button that started the action is enabled again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace PointManagement
{
    /// <summary>
    /// 포인트/스탬프 관리를 위한 설정 폼
    /// </summary>
    public class PointSettingsForm : Form
    {
        /// <summary>
        /// The five buttons are built in InitializeComponents and stacked 55 pixels apart at y =
        /// 70, 125, 180, 235 and 290: each is 45 pixels high with a 10-pixel gap. Hiding
        /// btnPercentSetting moves the three buttons below it up by one slot.
        /// </summary>
        private Button btnMinPointSetting;
        private Button btnPercentSetting;
        private Button btnPointFixToggle;
        private Button btnEarnStateToggle;
        private Button btnClose;
        
        /// <summary>
        /// Passed unchanged to SettingMinPointForm; no other code here reads it.
        /// </summary>
        private string userMid;
        /// <summary>
        /// Sent as the raw Authorization header. RefreshToken replaces this field and refreshToken
        /// together when the server issues a new pair, so later calls in the same dialog use the
        /// new tokens.
        /// </summary>
        private string accessToken;
        private string refreshToken;
        /// <summary>
        /// True while a fixed value is active. It flips only after /set/fixing replies with status
        /// true. It decides the fix button's wording and, in point mode, whether the percent button
        /// is shown.
        /// </summary>
        private bool isFixing;
        /// <summary>
        /// Compared case-insensitively with "stamp" and "point". The layout code treats any value
        /// that is not "stamp", null included, as point mode, and UpdateEarnStateButtonText
        /// rewrites null, empty or unknown values to "point".
        /// </summary>
        private string earnState;
        /// <summary>
        /// Last fixed amount entered in point mode; fixedStampValue keeps the stamp-mode entry
        /// separately, so one never overwrites the other. Both stay 0 until the user enters a value
        /// in this dialog. So releasing a fix that was already active when the form opened sends
        /// point 0.
        /// </summary>
        private int fixedPointValue = 0;
        private int fixedStampValue = 0;

        private System.ComponentModel.IContainer components = null;
        
        // 현대적인 색상 테마
        private readonly System.Drawing.Color primaryColor = System.Drawing.Color.FromArgb(64, 86, 161);
        /// <summary>
        /// The hover colour of every styled button. The close button replaces both its normal and
        /// its hover colour.
        /// </summary>
        private readonly System.Drawing.Color secondaryColor = System.Drawing.Color.FromArgb(72, 149, 239);
        private readonly System.Drawing.Color accentColor = System.Drawing.Color.FromArgb(255, 107, 107);
        /// <summary>
        /// The form's BackColor behind the buttons. textColor below is used only for the title
        /// drawn in PointSettingsForm_Paint.
        /// </summary>
        private readonly System.Drawing.Color backgroundColor = System.Drawing.Color.FromArgb(245, 246, 250);
        private readonly System.Drawing.Color textColor = System.Drawing.Color.FromArgb(50, 50, 50);
        
        // 둥근 모서리 영역 생성 (GDI32)
        [System.Runtime.InteropServices.DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(
            int nLeftRect, 
            int nTopRect,
            int nRightRect, 
            int nBottomRect, 
            int nWidthEllipse, 
            int nHeightEllipse);

        /// <summary>
        /// Only mid is required. If the token arguments are left null, RefreshToken returns null
        /// and every server action stops at the token-error alert. _isFixing and _earnState are
        /// taken as the server's current state: they set the first labels and layout, and no
        /// request checks them before the first click.
        /// </summary>
        public PointSettingsForm(string mid, string _accessToken = null, string _refreshToken = null, bool _isFixing = false, string _earnState = "point")
        {
            userMid = mid;
            accessToken = _accessToken;
            refreshToken = _refreshToken;
            isFixing = _isFixing;
            earnState = _earnState;
            
            // Must run before the Load handler fires, because that handler and every Update method
            // use the button fields this call creates.
            InitializeComponents();
            
            // 버튼 텍스트 및 UI는 Load 이벤트에서 갱신
            this.Load += PointSettingsForm_Load;
        }

        // 폼 로드 완료 후 UI 설정
        private void PointSettingsForm_Load(object sender, EventArgs e)
        {
            // Runs when the form first loads. It re-applies labels and layout that
            // InitializeComponents already set from the constructor arguments.
            UpdatePointFixButtonText();
            // Can rewrite earnState to "point" when it is null, empty or unknown, so the layout
            // call that follows sees the normalised value.
            UpdateEarnStateButtonText();
            UpdateUIBasedOnEarnState();
            Console.WriteLine($"PointSettingsForm 로드 시 UI 업데이트 완료. isFixing: {isFixing}");
        }

        /// <summary>
        /// 스타일이 적용된 버튼 생성
        /// </summary>
        private Button CreateStyledButton(string text, int x, int y)
        {
            // Every button gets the same 280x45 size, flat borderless style, font and colours.
            // Callers choose only the text and position, and may change colours afterwards, as the
            // close button does.
            Button button = new Button
            {
                Text = text,
                Size = new System.Drawing.Size(280, 45),
                Location = new System.Drawing.Point(x, y),
                FlatStyle = FlatStyle.Flat,
                BackColor = primaryColor,
                ForeColor = System.Drawing.Color.White,
                Font = new Font("맑은 고딕", 10, FontStyle.Bold),
                Cursor = Cursors.Hand,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };
            
            // With the border removed, the rounded Region assigned below is the only visible edge.
            // It is built from the 280x45 size just set, with 10-pixel corner ellipses, and
            // nothing here rebuilds it if the button is resized.
            button.FlatAppearance.BorderSize = 0;
            button.FlatAppearance.MouseOverBackColor = secondaryColor;
            
            // 둥근 모서리 적용
            button.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, button.Width, button.Height, 10, 10));
            
            return button;
        }

        // UI 컴포넌트 초기화
        private void InitializeComponents()
        {
            // 폼 설정
            this.FormBorderStyle = FormBorderStyle.None;
            // With no border there is no caption close box, so btnClose is the visible way to
            // close. ShowInTaskbar false keeps this dialog off the taskbar.
            this.StartPosition = FormStartPosition.CenterParent;
            this.Size = new System.Drawing.Size(320, 380);
            this.BackColor = backgroundColor;
            // The rounded form region assigned next uses Width and Height as they are at this
            // moment, 320x380, with 15-pixel corners.
            this.ShowInTaskbar = false;
            
            // 둥근 모서리 폼 적용
            this.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 15, 15));
            
            // 버튼 텍스트 설정
            string minLabelText = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) ? "최소 사용 스탬프 설정" : "최소 사용 포인트 설정";
            
            // 버튼 생성
            this.btnMinPointSetting = CreateStyledButton(minLabelText, 20, 70);
            // The label above comes from the constructor's earnState. "stamp" in any letter case
            // picks the stamp wording; anything else, null included, picks the point wording.
            this.btnMinPointSetting.Click += new EventHandler(BtnMinPointSetting_Click);
            
            this.btnPercentSetting = CreateStyledButton("적립 퍼센트 설정", 20, 125);
            this.btnPercentSetting.Click += new EventHandler(BtnPercentSetting_Click);
            
            // 고정 버튼 텍스트 설정
            string pointLabelText = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) ? "스탬프" : "포인트";
            // isFixing true gives the release wording and false the set wording.
            // UpdatePointFixButtonText later builds the same text the same way, so changes to one
            // wording must be made in both places.
            this.btnPointFixToggle = CreateStyledButton(isFixing ? $"{pointLabelText} 고정 해제" : $"{pointLabelText} 고정 설정", 20, 180);
            this.btnPointFixToggle.Click += new EventHandler(BtnPointFixToggle_Click);
            
            this.btnEarnStateToggle = CreateStyledButton("적립 상태 변경", 20, 235);
            this.btnEarnStateToggle.Click += new EventHandler(BtnEarnStateToggle_Click);
            
            // Uses accentColor with its own darker hover colour in place of the shared
            // primary/secondary pair.
            this.btnClose = CreateStyledButton("닫기", 20, 290);
            this.btnClose.BackColor = accentColor;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(220, 80, 80);
            this.btnClose.Click += new EventHandler(BtnClose_Click);
            
            // 스탬프 모드일 때 UI 요소 조정
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                // 스탬프 모드일 때 퍼센트 설정 버튼 숨기기
                this.btnPercentSetting.Visible = false;
                
                // 스탬프 모드에서는 퍼센트 설정 버튼 위치를 다시 조정
                this.btnPointFixToggle.Location = new System.Drawing.Point(20, 125);
                // The same stamp-mode layout that UpdateUIBasedOnEarnState applies. The fix button
                // takes the percent slot at y=125, and the form shrinks by one 55-pixel slot to
                // 325 (last button at 235, plus 45 for the button and a 45-pixel bottom margin).
                this.btnEarnStateToggle.Location = new System.Drawing.Point(20, 180);
                this.btnClose.Location = new System.Drawing.Point(20, 235);
                this.Size = new System.Drawing.Size(320, 325); // 버튼이 하나 줄었으므로 폼 크기 축소
            }
            
            // 버튼 추가
            this.Controls.Add(this.btnMinPointSetting);
            // All five buttons are added even if one is hidden. Later layout changes therefore
            // only switch Visible and move the buttons; nothing is added or removed.
            this.Controls.Add(this.btnPercentSetting);
            this.Controls.Add(this.btnPointFixToggle);
            this.Controls.Add(this.btnEarnStateToggle);
            this.Controls.Add(this.btnClose);
            
            // 폼 그리기 이벤트
            this.Paint += PointSettingsForm_Paint;
        }
        
        /// <summary>
        /// 폼 그리기
        /// </summary>
        private void PointSettingsForm_Paint(object sender, PaintEventArgs e)
        {
            // 제목 그리기
            using (Font titleFont = new Font("맑은 고딕", 14, FontStyle.Bold))
            using (SolidBrush titleBrush = new SolidBrush(textColor))
            {
                // Drawn on every Paint instead of with controls: the title at (20,20), then a
                // one-pixel grey rule at y=50 from x=20 to Width-20, between the title and the
                // first button at y=70. The font, brush and pen are disposed after each paint.
                e.Graphics.DrawString("포인트/스탬프 관리", titleFont, 
                                   titleBrush, new System.Drawing.Point(20, 20));
            }
            
            // 구분선 그리기
            using (Pen linePen = new Pen(System.Drawing.Color.FromArgb(200, 200, 200), 1))
            {
                e.Graphics.DrawLine(linePen, 20, 50, this.Width - 20, 50);
            }
        }

        // 닫기 버튼 클릭 처리
        private void BtnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // 포인트/스탬프 고정/해제 버튼 텍스트 갱신
        private void UpdatePointFixButtonText()
        {
            // 적립 상태에 따라 버튼 텍스트 설정
            string fixLabelText = "포인트";
            // The word defaults to the point form for null, empty or unrecognised earnState, which
            // matches the point-mode branch of UpdateUIBasedOnEarnState.
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                fixLabelText = "스탬프";
            }
            
            // 고정 상태에 따라 버튼 텍스트 업데이트
            btnPointFixToggle.Text = isFixing ? $"{fixLabelText} 고정 해제" : $"{fixLabelText} 고정 설정";
        }

        // 적립 상태 버튼 텍스트 갱신
        private void UpdateEarnStateButtonText()
        {
            // earnState 값이 없으면 기본값 설정
            if (string.IsNullOrEmpty(earnState))
            {
                // Rewriting the field here, not only the text, is what lets
                // BtnEarnStateToggle_Click and FetchCurrentStatus call earnState.Equals without a
                // null check once the Load handler has run.
                earnState = "point";
                btnEarnStateToggle.Text = "포인트 → 스탬프로 변경";
            }
            else if (earnState.Equals("point", StringComparison.OrdinalIgnoreCase))
            {
                // 현재 포인트 모드일 때 버튼 텍스트는 스탬프로 변경하는 옵션
                btnEarnStateToggle.Text = "포인트 → 스탬프로 변경";
            }
            else if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                // 현재 스탬프 모드일 때 버튼 텍스트는 포인트로 변경하는 옵션
                btnEarnStateToggle.Text = "스탬프 → 포인트로 변경";
            }
            else
            {
                // 기본값은 포인트
                earnState = "point";
                // Any other value is also rewritten to "point". After this method earnState is
                // non-empty and equals "point" or "stamp" when case is ignored. The button text
                // always names the current mode first and the target mode second.
                btnEarnStateToggle.Text = "포인트 → 스탬프로 변경";
            }
        }

        // 최소 포인트 설정 버튼 클릭 이벤트
        private void BtnMinPointSetting_Click(object sender, EventArgs e)
        {
            // The button stays disabled while the child dialog is open. The finally block enables
            // it again in every case, including when the child form's constructor throws.
            try
            {
                // 버튼 비활성화
                this.btnMinPointSetting.Enabled = false;
                
                // 최소 포인트 설정 폼 열기
                SettingMinPointForm minPointForm = new SettingMinPointForm(userMid);
                minPointForm.StartPosition = FormStartPosition.CenterParent;
                // Passing this as the owner makes CenterParent centre the child on this dialog and
                // makes this dialog the parent that is blocked.
                minPointForm.ShowDialog(this);
                minPointForm.Dispose(); // ShowDialog 로 연 창은 닫아도 해제되지 않는다
            }
            catch (Exception ex)
            {
                // 오류 메시지 표시
                using (var alert = new CustomAlertForm($"최소 포인트 설정 폼 열기 실패: {ex.Message}", "오류"))
                {
                    // The error alert is shown without an owner argument, unlike the child dialog
                    // above.
                    alert.ShowDialog();
                }
            }
            finally
            {
                // 버튼 활성화
                this.btnMinPointSetting.Enabled = true;
            }
        }

        // 적립 퍼센트 설정 버튼 클릭 이벤트
        private void BtnPercentSetting_Click(object sender, EventArgs e)
        {
            // This button can be clicked only while it is visible, which the layout rules limit to
            // point mode with no fix active. SettingPercentFrom is built with no arguments, so
            // neither the user id nor the mode is passed to it.
            try
            {
                // 버튼 비활성화
                this.btnPercentSetting.Enabled = false;
                
                // 적립 퍼센트 설정 폼 열기
                SettingPercentFrom percentForm = new SettingPercentFrom();
                percentForm.StartPosition = FormStartPosition.CenterParent;
                percentForm.ShowDialog(this);
                percentForm.Dispose();
            }
            catch (Exception ex)
            {
                // 오류 메시지 표시
                using (var alert = new CustomAlertForm($"적립 퍼센트 설정 폼 열기 실패: {ex.Message}", "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                // 버튼 활성화
                this.btnPercentSetting.Enabled = true;
            }
        }

        /// <summary>
        /// 포인트/스탬프 고정/해제 버튼 클릭 이벤트
        /// </summary>
        private void BtnPointFixToggle_Click(object sender, EventArgs e)
        {
            // Toggles fixing on the server. When no fix is active, it first asks for a positive
            // integer. It then gets a token and posts the requested state. Only on a status-true
            // reply does it flip isFixing, relabel, re-lay out and, when fixing starts, earn the
            // fixed value at once through PerformPointSetting. Each early return enables the
            // button again, and the finally block does the same.
            btnPointFixToggle.Enabled = false;
            try
            {
                // 고정 설정 시 고정 값을 입력받아 API 호출
                if (!isFixing)
                {
                    // A value is asked for only when turning fixing on. Releasing a fix skips this
                    // block and reuses whatever value is stored for the current mode.
                    using (var inputForm = new InputForm(!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) ? "고정할 스탬프 개수를 입력하세요:" : "고정할 포인트 값을 입력하세요:"))
                    {
                        // Cancelling the input dialog ends the click: no request is sent and the
                        // stored fixed values stay as they were.
                        if (inputForm.ShowDialog() != DialogResult.OK)
                        {
                            btnPointFixToggle.Enabled = true;
                            return;
                        }
                        
                        int value = 0;
                        // TryParse rejects text that is not a number, decimals, thousands
                        // separators and values outside the int range. value <= 0 also rejects 0
                        // and negatives, so a value stored here is at least 1. For example, "12"
                        // passes, while "0", "-3", "1.5" and "1,000" all show the input error.
                        if (!int.TryParse(inputForm.InputValue, out value) || value <= 0)
                        {
                            using (var alert = new CustomAlertForm("올바른 숫자를 입력해주세요.", "입력 오류"))
                            {
                                alert.ShowDialog();
                            }
                            btnPointFixToggle.Enabled = true;
                            return;
                        }
                        
                        // 적립 상태에 따라 고정 포인트/스탬프 값 저장
                        if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                        {
                            // Stored before any server call, so the field keeps the new number
                            // even if the request below fails. The next attempt to fix asks for a
                            // value again anyway.
                            fixedStampValue = value;
                        }
                        else
                        {
                            fixedPointValue = value;
                        }
                    }
                }
                
                // 1. 토큰 갱신
                string token = RefreshToken();
                // Null covers missing tokens, a failed refresh and an exception during refresh.
                // RefreshToken writes the reason only to the console, so the user sees this one
                // generic message.
                if (string.IsNullOrEmpty(token))
                {
                    using (var alert = new CustomAlertForm("토큰 재발급에 실패했습니다. 다시 시도해주세요.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                    btnPointFixToggle.Enabled = true;
                    return;
                }

                // 2. 포인트 고정 API 호출
                bool newFixingState = !isFixing;
                // newFixingState is only the requested value. isFixing keeps its old value until
                // the server confirms the change.
                string apiUrl = Config.APIDomain + "/set/fixing";
                
                // 고정 설정 시 fixing=true, 해제 시 fixing=false
                int pointToSend = 0;
                // The value sent follows the current mode: fixedStampValue in stamp mode,
                // fixedPointValue otherwise. No conversion happens here, unlike
                // PerformPointSetting, which multiplies stamps by 100.
                if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    pointToSend = fixedStampValue;
                }
                else
                {
                    pointToSend = fixedPointValue;
                }
                
                // Doubled braces are format escapes. bool.ToString() gives "True" or "False",
                // lowered here to the JSON literals. For example, fixing on with 50 gives
                // {"fixing":true,"point":50}, and releasing a fix that was active when the dialog
                // opened gives {"fixing":false,"point":0}.
                string jsonData = string.Format("{{\"fixing\":{0},\"point\":{1}}}", 
                                               newFixingState.ToString().ToLower(), 
                                               pointToSend);
                Console.WriteLine($"포인트 고정 상태 변경 요청: {apiUrl}");
                Console.WriteLine($"요청 데이터: {jsonData}");

                // HTTP 요청 생성
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                
                // ServicePointManager settings are process-wide statics. The TLS 1.2 choice made
                // just above therefore also applies to later requests in the process, including
                // FetchCurrentStatus, which sets no protocol of its own.
                var request = (HttpWebRequest)WebRequest.Create(apiUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                // The token goes in as the whole header value; no scheme prefix is added here.
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000; // 30초 타임아웃
                
                // 요청 데이터 설정
                byte[] data = Encoding.UTF8.GetBytes(jsonData);
                // ContentLength is the UTF-8 byte count, not the string length. It must be set
                // before GetRequestStream, and the write below sends exactly that many bytes.
                request.ContentLength = data.Length;
                
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                string responseJson;
                // GetResponse throws WebException for error statuses such as 401 or 500, so those
                // reach the outer catch with its generic message. The StatusCode check sees only
                // other non-200 replies that come back without an exception.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        using (var alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        btnPointFixToggle.Enabled = true;
                        return;
                    }
                    
                    using (var responseStream = response.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        responseJson = reader.ReadToEnd();
                    }
                }
                
                // JSON 응답 파싱
                Dictionary<string, object> result = ParseJsonResponse(responseJson);
                
                // Malformed JSON makes ParseJsonResponse return an empty dictionary, so it reaches
                // the failure branch instead of throwing. Convert.ToBoolean accepts a JSON
                // true/false or a "true"/"false" string; any other string throws into the outer
                // catch.
                if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                {
                    // 3. 로컬 상태 업데이트
                    isFixing = newFixingState;
                    
                    // 버튼 텍스트 업데이트
                    UpdatePointFixButtonText();
                    
                    // 적립 상태에 따라 UI 업데이트
                    UpdateUIBasedOnEarnState();
                    
                    // 메시지 설정
                    string actionText = string.Empty;
                    if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                    {
                        actionText = "스탬프";
                    }
                    else
                    {
                        actionText = "포인트";
                    }
                    
                    // Built after isFixing has flipped, so the message describes the new state.
                    string successMessage = isFixing ? $"{actionText} 고정이 설정되었습니다." : $"{actionText} 고정이 해제되었습니다.";
                    
                    // 고정 상태인 경우 지정된 포인트/스탬프 적립 처리
                    if (isFixing)
                    {
                        // PerformPointSetting runs before the confirmation alert below and shows
                        // its own alerts, so the user sees the earning result first and the fix
                        // message after it. It gets a token again and sends its own request. If it
                        // fails, the fix the server already accepted stays in place.
                        int fixedValue = 0;
                        if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                        {
                            fixedValue = fixedStampValue;
                        }
                        else
                        {
                            fixedValue = fixedPointValue;
                        }
                        
                        // For example, stamp mode with 3 entered adds the value 3 here, while
                        // PerformPointSetting posts 300 points.
                        successMessage += $"\n고정된 {actionText} 값: {fixedValue}";
                        
                        // 고정 값 자동 적용 처리
                        PerformPointSetting(fixedValue.ToString());
                    }
                    
                    using (var alert = new CustomAlertForm(successMessage, "알림"))
                    {
                        alert.ShowDialog();
                    }
                    
                    // Form2와 상태 동기화
                    NotifyForm2OfStateChange();
                    
                    // 퍼센트 버튼 상태 업데이트 (포인트 모드일 때만)
                    if (string.IsNullOrEmpty(earnState) || earnState.Equals("point", StringComparison.OrdinalIgnoreCase))
                    {
                        // In stamp mode the percent button stays hidden whether or not a fix is
                        // active, so only point mode ties its visibility to isFixing.
                        btnPercentSetting.Visible = !isFixing;
                    }
                }
                else
                {
                    // isFixing, labels and layout stay unchanged. The server's message, if the
                    // reply has one, is added on a new line.
                    string message = "포인트 고정 상태 변경에 실패했습니다.";
                    if (result.ContainsKey("message"))
                    {
                        message += "\n" + result["message"].ToString();
                    }
                    
                    using (var alert = new CustomAlertForm(message, "오류"))
                    {
                        alert.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures, timeouts, WebException for HTTP error statuses and status
                // conversion errors all end here. The button is enabled again in finally.
                using (var alert = new CustomAlertForm("포인트 고정 상태 변경 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                btnPointFixToggle.Enabled = true;
            }
        }

        // 포인트/스탬프 적립 처리
        private void PerformPointSetting(string points)
        {
            // Rejects null, empty and all-zero strings: "0" and "000" become "" once the zeros are
            // removed and are rejected, while "10" keeps "1" and passes. From
            // BtnPointFixToggle_Click the argument is always the text of a positive int, so this
            // check does not trip on that path.
            if (string.IsNullOrEmpty(points) || points.Replace("0", "") == "")
            {
                using (var alert = new CustomAlertForm("적립할 값이 유효하지 않습니다.", "오류"))
                {
                    alert.ShowDialog();
                }
                return;
            }
            
            try
            {
                // 숫자 확인 및 변환
                int amount;
                // Commas are removed first, so "1,000" parses as 1000. int.TryParse accepts a
                // leading sign, so "-5" passes both checks.
                if (!int.TryParse(points.Replace(",", ""), out amount))
                {
                    using (var alert = new CustomAlertForm("올바른 숫자 값이 아닙니다.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                    return;
                }
                
                // 스탬프 모드인 경우 포인트로 변환 (1개당 100으로 환산)
                bool isStampMode = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase);
                // Stamp mode converts to points at 100 per stamp before the request. For example,
                // 3 stamps are posted as {"point":300}, so the request body always carries a point
                // count.
                if (isStampMode)
                {
                    amount *= 100;
                    Console.WriteLine($"스탬프 {points}개를 {amount} 포인트로 변환하여 API 호출");
                }
                
                // 1. 토큰 갱신
                string token = RefreshToken();
                // A second RefreshToken call in the fixing flow. If the token used for the fixing
                // request is still valid it is returned unchanged; otherwise a new pair is
                // requested and stored.
                if (string.IsNullOrEmpty(token))
                {
                    using (var alert = new CustomAlertForm("토큰 재발급에 실패했습니다. 다시 시도해주세요.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                    return;
                }
                
                // 2. API 경로 설정
                string apiPath = "/set/earn-point";
                string apiUrl = Config.APIDomain + apiPath;
                
                // 3. 요청 데이터
                string jsonData = string.Format("{{\"point\":{0}}}", amount);
                // For example, 1500 points in point mode gives the body {"point":1500}.
                Console.WriteLine($"포인트 적립 요청: {apiUrl}");
                Console.WriteLine($"요청 데이터: {jsonData}");
                
                // HTTP 요청
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                
                var request = (HttpWebRequest)WebRequest.Create(apiUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000; // 30초 타임아웃
                
                byte[] data = Encoding.UTF8.GetBytes(jsonData);
                request.ContentLength = data.Length;
                
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                // As in the other requests, GetResponse throws for HTTP error statuses, so those
                // go to the outer catch rather than this status check.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        using (var alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        return;
                    }
                    
                    using (var responseStream = response.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        string responseJson = reader.ReadToEnd();
                        Console.WriteLine("포인트 적립 응답: " + responseJson);
                        
                        // 응답 파싱
                        var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // Parsed directly instead of through ParseJsonResponse, so malformed JSON
                        // throws and is reported by the outer catch, not by the failure branch
                        // below.
                        var result = serializer.Deserialize<Dictionary<string, object>>(responseJson);
                        
                        if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                        {
                            Console.WriteLine("포인트/스탬프 적립 성공: " + points);
                            
                            // 스탬프/포인트 타입에 따른 메시지 설정
                            string actionText = isStampMode ? "스탬프" : "포인트";
                            // The message shows the text that was passed in, for example "3"
                            // stamps, not the converted 300.
                            string successMessage = $"{actionText} {points} 적립이 완료되었습니다.";
                            if (result.ContainsKey("message") && !string.IsNullOrEmpty(result["message"].ToString()))
                            {
                                successMessage += "\n" + result["message"].ToString();
                            }
                            
                            using (var alert = new CustomAlertForm(successMessage, "적립 완료"))
                            {
                                alert.ShowDialog();
                            }
                            
                            // Form2 업데이트
                            foreach (Form form in Application.OpenForms)
                            {
                                // Matches by type name only, so a form class named Form2 in any
                                // namespace qualifies. Only the first match is used, because both
                                // branches break.
                                if (form.GetType().Name == "Form2")
                                {
                                    try
                                    {
                                        // GetCurrentPoint is looked up at any visibility and
                                        // called with no arguments. If several overloads exist,
                                        // GetMethod throws AmbiguousMatchException; a method that
                                        // needs parameters throws when invoked. Both are logged,
                                        // and the loop stops.
                                        var updateMethod = form.GetType().GetMethod("GetCurrentPoint", 
                                            System.Reflection.BindingFlags.Instance | 
                                            System.Reflection.BindingFlags.Public | 
                                            System.Reflection.BindingFlags.NonPublic);
                                        
                                        if (updateMethod != null)
                                        {
                                            updateMethod.Invoke(form, null);
                                            Console.WriteLine("포인트/스탬프 적립 후 정보 갱신 요청");
                                        }
                                        break;
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("포인트/스탬프 정보 갱신 중 오류: " + ex.Message);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The earning is reported as failed, with the server's message added
                            // if the reply has one. Nothing local changes.
                            string message = "포인트 적립에 실패했습니다.";
                            if (result.ContainsKey("message"))
                            {
                                message += "\n" + result["message"].ToString();
                            }
                            
                            using (var alert = new CustomAlertForm(message, "오류"))
                            {
                                alert.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches network, timeout and parsing failures of the earning request. The
                // caller's own success alert still follows this one.
                using (var alert = new CustomAlertForm("포인트 적립 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 적립 상태 변경 버튼 클릭 이벤트
        /// </summary>
        private void BtnEarnStateToggle_Click(object sender, EventArgs e)
        {
            // Asks for confirmation first. All server work is in ConfirmCallback, which runs only
            // if the confirm form calls it. If it is never called, nothing changes and the finally
            // block enables the button again.
            btnEarnStateToggle.Enabled = false;
            try
            {
                // 변경 확인 창 표시
                string currentText = earnState.Equals("point", StringComparison.OrdinalIgnoreCase) ? "포인트" : "스탬프";
                // Any value other than "point" is labelled as stamp here. earnState is not null at
                // this point, because the Load handler's UpdateEarnStateButtonText has normalised
                // it.
                string newText = earnState.Equals("point", StringComparison.OrdinalIgnoreCase) ? "스탬프" : "포인트";
                
                var confirmForm = new PointChangeConfirmForm(currentText, newText);
                // With this form as the owner, the confirm form stays above it.
                confirmForm.Owner = this;
                
                // 확인 버튼 클릭시 호출될 콜백
                confirmForm.ConfirmCallback = () =>
                {
                    // 1. 토큰 갱신
                    string token = RefreshToken();
                    // The callback's early returns enable the button themselves, because the
                    // callback may run while the outer try is still waiting in ShowDialog.
                    if (string.IsNullOrEmpty(token))
                    {
                        using (var alert = new CustomAlertForm("토큰 재발급에 실패했습니다. 다시 시도해주세요.", "오류"))
                        {
                            alert.ShowDialog();
                        }
                        btnEarnStateToggle.Enabled = true;
                        return;
                    }

                    // 2. API 경로 설정 및 요청
                    string newState = earnState.Equals("point", StringComparison.OrdinalIgnoreCase) ? "stamp" : "point";
                    // earnState is read when the callback runs, not when the lambda was created.
                    // "point" in any case asks for "stamp"; any other value asks for "point".
                    string apiUrl = Config.APIDomain + "/set/earn-state";
                    // For example, switching from point mode sends {"earn_state":"stamp"}.
                    string jsonData = string.Format("{{\"earn_state\":\"{0}\"}}", newState);
                    Console.WriteLine($"적립 상태 변경 요청: {apiUrl}");
                    Console.WriteLine($"요청 데이터: {jsonData}");

                    // HTTP 요청
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                    
                    var request = (HttpWebRequest)WebRequest.Create(apiUrl);
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    request.Accept = "application/json";
                    request.Headers.Add("Authorization", token);
                    request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                    request.Timeout = 30000; // 30초 타임아웃
                    
                    byte[] data = Encoding.UTF8.GetBytes(jsonData);
                    request.ContentLength = data.Length;
                    
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    
                    string responseJson;
                    // HTTP error statuses throw here. The callback has no catch of its own, so how
                    // such an exception is handled depends on the confirm form that calls the
                    // callback.
                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            using (var alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                            {
                                alert.ShowDialog();
                            }
                            btnEarnStateToggle.Enabled = true;
                            return;
                        }
                        
                        using (var responseStream = response.GetResponseStream())
                        using (var reader = new StreamReader(responseStream))
                        {
                            responseJson = reader.ReadToEnd();
                        }
                    }
                    
                    // 응답 파싱
                    Dictionary<string, object> result = ParseJsonResponse(responseJson);
                    
                    // A status-true reply does not change earnState directly. FetchCurrentStatus
                    // reads the state again from /my, and the UI changes only from that answer.
                    if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                    {
                        // 상태 조회 요청
                        FetchCurrentStatus(token);
                    }
                    else
                    {
                        string message = "적립 상태 변경에 실패했습니다.";
                        if (result.ContainsKey("message"))
                        {
                            message += "\n" + result["message"].ToString();
                        }
                        
                        using (var alert = new CustomAlertForm(message, "오류"))
                        {
                            alert.ShowDialog();
                        }
                    }
                };
                
                // 모달 대화상자 위치 설정 및 표시
                this.Enabled = false; // 부모 폼 비활성화
                // The handler is attached before ShowDialog, so this form, disabled just above, is
                // enabled again however the confirm form closes.
                confirmForm.FormClosed += (s, args) => { this.Enabled = true; }; // 폼 닫힐 때 부모 폼 활성화
                confirmForm.ShowDialog();
                confirmForm.Dispose();
                
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm("적립 상태 변경 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                // Runs after ShowDialog returns, so the button is enabled again whether the change
                // was confirmed, cancelled or failed.
                btnEarnStateToggle.Enabled = true;
            }
        }

        /// <summary>
        /// 서버에서 현재 상태 정보 조회
        /// </summary>
        private void FetchCurrentStatus(string token)
        {
            // GET /my using the token already used for the change. It sets no TLS options and
            // relies on the process-wide values set by earlier calls. A non-200 reply is only
            // logged; an exception is logged and also shown in an alert.
            try
            {
                // API 경로 설정
                string apiUrl = Config.APIDomain + "/my";
                Console.WriteLine($"현재 상태 요청: {apiUrl}");
                
                // HTTP 요청
                var request = (HttpWebRequest)WebRequest.Create(apiUrl);
                request.Method = "GET";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                request.Timeout = 30000; // 30초 타임아웃
                
                string responseJson;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Console.WriteLine("상태 조회 실패: " + response.StatusCode.ToString());
                        return;
                    }
                    
                    using (var responseStream = response.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        responseJson = reader.ReadToEnd();
                    }
                }
                
                Console.WriteLine("현재 상태 응답: " + responseJson);
                
                // 응답 파싱
                Dictionary<string, object> result = ParseJsonResponse(responseJson);
                
                // Both must hold: status true and an earn_state key. A status-true reply without
                // earn_state changes nothing and shows no message.
                if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                {
                    // 상태 정보 업데이트
                    if (result.ContainsKey("earn_state"))
                    {
                        // 로컬 변수 업데이트
                        earnState = result["earn_state"].ToString();

                        // 버튼 텍스트 업데이트
                        UpdateEarnStateButtonText();
                        
                        // UI 업데이트
                        UpdateUIBasedOnEarnState();
                        
                        // 알림 메시지 표시
                        using (var alert = new CustomAlertForm("적립 상태가 " + (earnState.Equals("point", StringComparison.OrdinalIgnoreCase) ? "포인트" : "스탬프") + "로 변경되었습니다.", "알림"))
                        {
                            // The alert text is built after UpdateEarnStateButtonText. A server
                            // value that is neither "point" nor "stamp" has already been rewritten
                            // to "point" by then, so it is reported as a change to points.
                            alert.ShowDialog();
                        }
                        
                        // Form2와 상태 동기화
                        NotifyForm2OfStateChange();
                    }
                }
                else
                {
                    // 서버에서 값을 받지 못했을 때의 처리
                    Console.WriteLine("상태 조회 실패: 응답에 earn_state 정보가 없습니다.");
                    // 로컬에는 이전 상태 유지
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("상태 조회 중 오류: " + ex.Message);
                // 변경은 이미 받아들여졌을 수 있으므로, 화면의 상태가 최신이 아닐 수 있음을 알린다
                using (var alert = new CustomAlertForm("현재 상태를 불러오지 못했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
        }

        // 적립 상태에 따른 UI 업데이트
        private void UpdateUIBasedOnEarnState()
        {
            // Picks one of three layouts. Stamp mode, and point mode with a fix active, both hide
            // the percent button and move the three lower buttons up to y=125/180/235 in a 320x325
            // form. Point mode without a fix shows it and puts them back at y=180/235/290 in a
            // 320x380 form.
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                // 스탬프 모드: 퍼센트 설정 버튼 숨김
                this.btnPercentSetting.Visible = false;
                // The min-setting label is rewritten here as well, so it follows later mode
                // changes; InitializeComponents set it only once.
                this.btnMinPointSetting.Text = "최소 사용 스탬프 설정";
                
                // 버튼 위치 조정
                this.btnPointFixToggle.Location = new System.Drawing.Point(20, 125);
                this.btnEarnStateToggle.Location = new System.Drawing.Point(20, 180);
                this.btnClose.Location = new System.Drawing.Point(20, 235);
                
                // 폼 크기 조정
                this.Size = new System.Drawing.Size(320, 325);
            }
            else
            {
                // 포인트 모드: isFixing 상태에 따라 UI 업데이트
                this.btnPercentSetting.Visible = !isFixing;
                this.btnMinPointSetting.Text = "최소 사용 포인트 설정";
                
                // Point mode with a fix active uses the same compact positions as stamp mode,
                // because the percent button is hidden in both.
                if (isFixing)
                {
                    // 고정 중일 때는 적립 퍼센트 설정 버튼이 없으므로
                    this.btnPointFixToggle.Location = new System.Drawing.Point(20, 125);
                    this.btnEarnStateToggle.Location = new System.Drawing.Point(20, 180);
                    this.btnClose.Location = new System.Drawing.Point(20, 235);
                    this.Size = new System.Drawing.Size(320, 325);
                }
                else
                {
                    // 일반 설정 모드
                    this.btnPointFixToggle.Location = new System.Drawing.Point(20, 180);
                    this.btnEarnStateToggle.Location = new System.Drawing.Point(20, 235);
                    this.btnClose.Location = new System.Drawing.Point(20, 290);
                    this.Size = new System.Drawing.Size(320, 380);
                }
            }
            
            // 버튼 텍스트 업데이트
            UpdatePointFixButtonText();
        }

        // 토큰 갱신 함수
        private string RefreshToken()
        {
            // Returns the Authorization value to use, or null on any failure: missing tokens, a
            // non-200 reply, a reply without both token keys, or any exception. If
            // Config.IsTokenRefreshNeeded returns false, the current access token is returned
            // without a request. Every caller treats null as the signal to show the token error.
            try
            {
                Console.WriteLine("액세스 토큰 검사 및 필요시 갱신...");
                
                // 토큰이 없으면 오류
                if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
                {
                    Console.WriteLine("토큰 정보가 없어 갱신할 수 없습니다.");
                    // Both tokens must be present, even when the access token alone would still be
                    // valid, because this check comes before the expiry check.
                    return null;
                }
                
                // 먼저 토큰에서 만료 시간을 확인하고 필요한 경우에만 갱신
                if (!Config.IsTokenRefreshNeeded(accessToken))
                {
                    Console.WriteLine("토큰이 유효합니다. 갱신이 필요하지 않습니다.");
                    return accessToken; // 현재 토큰 반환
                }
                
                Console.WriteLine("토큰 갱신이 필요합니다. 갱신을 시도합니다.");
                
                // 서버에 토큰 갱신 요청
                string refreshApiUrl = Config.APIDomain + "/auth/refresh";
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                
                var request = (HttpWebRequest)WebRequest.Create(refreshApiUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                request.Timeout = 30000; // 30초 타임아웃
                
                // 리프레시 토큰 JSON 요청 데이터
                string jsonData = string.Format("{{\"refresh_token\":\"{0}\"}}", 
                                               refreshToken.Replace("\"", "\\\""));
                // Double quotes in the refresh token are escaped with a backslash before it goes
                // into the JSON string; for example, a"b is sent as a\"b.
                byte[] data = Encoding.UTF8.GetBytes(jsonData);
                request.ContentLength = data.Length;
                
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                
                string responseJson;
                // GetResponse throws for HTTP error statuses, and the catch below turns that into
                // a null return like every other failure.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Console.WriteLine("토큰 갱신 실패: " + response.StatusCode.ToString());
                        return null;
                    }
                    
                    using (var responseStream = response.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        responseJson = reader.ReadToEnd();
                    }
                }
                
                // A reply that cannot be parsed becomes an empty dictionary, fails the key check
                // below and leads to a null return.
                Dictionary<string, object> refreshResult = ParseJsonResponse(responseJson);
                
                // 응답의 accessToken과 refreshToken 키 사용
                if (refreshResult.ContainsKey("accessToken") && refreshResult.ContainsKey("refreshToken"))
                {
                    // The keys are camelCase, unlike the snake_case refresh_token in the request.
                    // Both tokens are replaced together, and only when both keys exist; a reply
                    // with just one leaves the old pair in place.
                    string newAccessToken = refreshResult["accessToken"].ToString();
                    string newRefreshToken = refreshResult["refreshToken"].ToString();
                    
                    // 토큰 갱신
                    this.accessToken = newAccessToken;
                    this.refreshToken = newRefreshToken;
                    
                    Console.WriteLine("토큰 갱신 성공");
                    return newAccessToken;
                }
                
                Console.WriteLine("토큰 갱신 실패: 응답에 토큰 정보가 없습니다.");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("토큰 갱신 중 오류: " + ex.Message);
                return null;
            }
        }

        // Form2와 상태 동기화
        private void NotifyForm2OfStateChange()
        {
            // Copies isFixing, earnState and the current mode's fixed value into other open forms
            // by reflection, matching forms by type name. Missing members are skipped without
            // error. The first Form2 and every PointInputForm are updated. An exception anywhere
            // in the Form2 part skips the PointInputForm updates too, because both share this
            // outer try.
            try
            {
                // Form2 찾기
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == "Form2")
                    {
                        // 리플렉션을 사용하여 Form2의 내부 상태값 업데이트
                        var isFixingProperty = form.GetType().GetProperty("IsFixing");
                        // GetProperty with no binding flags finds only public members. If IsFixing
                        // is missing or read-only, the isFixing field of any visibility is used
                        // instead.
                        if (isFixingProperty != null && isFixingProperty.CanWrite)
                        {
                            isFixingProperty.SetValue(form, isFixing, null);
                            Console.WriteLine($"Form2의 IsFixing 속성을 {isFixing}으로 업데이트했습니다.");
                        }
                        else
                        {
                            // 속성이 없으면 필드로 시도
                            var isFixingField = form.GetType().GetField("isFixing", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public | 
                                System.Reflection.BindingFlags.NonPublic);
                            
                            if (isFixingField != null)
                            {
                                isFixingField.SetValue(form, isFixing);
                                Console.WriteLine($"Form2의 isFixing 필드를 {isFixing}으로 업데이트했습니다.");
                            }
                        }
                        
                        // earnState 속성/필드 업데이트 시도
                        var setEarnStateMethod = form.GetType().GetMethod("SetEarnState");
                        // SetEarnState is looked up among public methods only and called with one
                        // string argument. If the method has a different signature, Invoke throws
                        // into the outer catch.
                        if (setEarnStateMethod != null)
                        {
                            // SetEarnState 메서드가 있으면 사용
                            setEarnStateMethod.Invoke(form, new object[] { earnState });
                            Console.WriteLine($"Form2의 SetEarnState 메서드를 호출하여 earnState를 {earnState}로 업데이트했습니다.");
                        }
                        else
                        {
                            // 필드로 직접 업데이트
                            var earnStateField = form.GetType().GetField("earnState", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public | 
                                System.Reflection.BindingFlags.NonPublic);
                            
                            if (earnStateField != null)
                            {
                                earnStateField.SetValue(form, earnState);
                                Console.WriteLine($"Form2의 earnState 필드를 {earnState}로 업데이트했습니다.");
                            }
                        }
                        
                        // 포인트 고정 값 동기화
                        if (isFixing)
                        {
                            // Only the current mode's fixed value is copied, and only while a fix
                            // is active. Releasing a fix leaves the other form's stored value as
                            // it was.
                            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                            {
                                var fixedStampField = form.GetType().GetField("fixedStampValue", 
                                    System.Reflection.BindingFlags.Instance | 
                                    System.Reflection.BindingFlags.Public | 
                                    System.Reflection.BindingFlags.NonPublic);
                                
                                if (fixedStampField != null)
                                {
                                    fixedStampField.SetValue(form, fixedStampValue);
                                    Console.WriteLine($"Form2의 fixedStampValue를 {fixedStampValue}으로 업데이트했습니다.");
                                }
                            }
                            else
                            {
                                var fixedPointField = form.GetType().GetField("fixedPointValue", 
                                    System.Reflection.BindingFlags.Instance | 
                                    System.Reflection.BindingFlags.Public | 
                                    System.Reflection.BindingFlags.NonPublic);
                                
                                if (fixedPointField != null)
                                {
                                    fixedPointField.SetValue(form, fixedPointValue);
                                    Console.WriteLine($"Form2의 fixedPointValue를 {fixedPointValue}으로 업데이트했습니다.");
                                }
                            }
                        }
                        
                        // Stops after the first Form2, so any further Form2 instances are not
                        // updated.
                        break;
                    }
                }
                
                // PointInputForm 업데이트 (두 폼이 모두 열려있는 경우)
                foreach (Form form in Application.OpenForms)
                {
                    // This loop does not break, so every open PointInputForm is updated. Each has
                    // its own try, so one failure does not stop the rest.
                    if (form.GetType().Name == "PointInputForm")
                    {
                        try
                        {
                            // 리플렉션을 사용하여 폼의 필드 값 업데이트
                            var earnStateField = form.GetType().GetField("earnState", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public | 
                                System.Reflection.BindingFlags.NonPublic);
                                
                            if (earnStateField != null)
                            {
                                earnStateField.SetValue(form, earnState);
                                Console.WriteLine($"PointInputForm의 earnState 상태를 {earnState}로 업데이트했습니다.");
                            }
                            
                            var isFixingField = form.GetType().GetField("isFixing", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public | 
                                System.Reflection.BindingFlags.NonPublic);
                                
                            if (isFixingField != null)
                            {
                                isFixingField.SetValue(form, isFixing);
                                Console.WriteLine($"PointInputForm의 isFixing 상태를 {isFixing}으로 업데이트했습니다.");
                            }
                            
                            // 고정값 업데이트
                            if (isFixing)
                            {
                                if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                                {
                                    var fixedStampField = form.GetType().GetField("fixedStampValue", 
                                        System.Reflection.BindingFlags.Instance | 
                                        System.Reflection.BindingFlags.Public | 
                                        System.Reflection.BindingFlags.NonPublic);
                                        
                                    if (fixedStampField != null)
                                    {
                                        fixedStampField.SetValue(form, fixedStampValue);
                                        Console.WriteLine($"PointInputForm의 fixedStampValue를 {fixedStampValue}으로 업데이트했습니다.");
                                    }
                                }
                                else
                                {
                                    var fixedPointField = form.GetType().GetField("fixedPointValue", 
                                        System.Reflection.BindingFlags.Instance | 
                                        System.Reflection.BindingFlags.Public | 
                                        System.Reflection.BindingFlags.NonPublic);
                                        
                                    if (fixedPointField != null)
                                    {
                                        fixedPointField.SetValue(form, fixedPointValue);
                                        Console.WriteLine($"PointInputForm의 fixedPointValue를 {fixedPointValue}으로 업데이트했습니다.");
                                    }
                                }
                            }
                            
                            // titleLabel 업데이트 시도
                            var titleLabelField = form.GetType().GetField("titleLabel", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.Public | 
                                System.Reflection.BindingFlags.NonPublic);
                                
                            if (titleLabelField != null)
                            {
                                // The label is read from the form's field and its Text changed
                                // directly. A field that holds something other than a Label is
                                // skipped by the as-cast.
                                var titleLabel = titleLabelField.GetValue(form) as Label;
                                if (titleLabel != null)
                                {
                                    // 스탬프/포인트 적립 상태에 따른 텍스트 설정
                                    if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                                    {
                                        titleLabel.Text = "적립 스탬프 입력";
                                    }
                                    else
                                    {
                                        titleLabel.Text = "결제 금액 입력";
                                    }
                                    Console.WriteLine($"PointInputForm의 타이틀을 업데이트했습니다.");
                                }
                            }
                            
                            // ValidateInput 메서드 호출 시도 (포인트 입력폼의 상태도 갱신)
                            var validateMethod = form.GetType().GetMethod("ValidateInput", 
                                System.Reflection.BindingFlags.Instance | 
                                System.Reflection.BindingFlags.NonPublic);
                                
                            // ValidateInput is looked up among non-public instance methods only
                            // and called with no arguments. It is called last, so it runs after
                            // earnState, isFixing, the fixed value and the title have been set.
                            if (validateMethod != null)
                            {
                                validateMethod.Invoke(form, null);
                                Console.WriteLine($"PointInputForm의 ValidateInput 메서드를 호출했습니다.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"PointInputForm 상태 업데이트 중 오류: {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logs, so a failure here never interrupts the success alerts the caller has
                // already shown.
                Console.WriteLine($"Form2 상태 업데이트 중 오류: {ex.Message}");
            }
        }

        // JSON 파싱 함수
        private Dictionary<string, object> ParseJsonResponse(string json)
        {
            // Returns an empty dictionary instead of throwing on malformed JSON, so the callers'
            // ContainsKey checks fail and they take their failure branches.
            try
            {
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                return serializer.Deserialize<Dictionary<string, object>>(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine("JSON 파싱 오류: " + ex.Message);
                return new Dictionary<string, object>();
            }
        }

        private void PointSettingsForm_Load_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Disposes the designer container if there is one, then lets the base Form release the
        /// window handle and the child controls.
        /// </summary>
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
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "PointSettingsForm";
            this.Text = "PointSettingsForm";
            this.Load += new System.EventHandler(this.PointSettingsForm_Load_1);
            this.ResumeLayout(false);
        }
    }
}
