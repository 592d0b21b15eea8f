/*
 * Shows a borderless, always-on-top pop-up menu for the point/stamp app. It lays out category
 * labels and rounded buttons, opens the settings, customer, social-account and options dialogs,
 * and shows a QR code for the owner site. Every server call follows one pattern: RefreshToken
 * supplies a token, an HttpWebRequest sends JSON, and ParseJsonResponse turns the reply into a
 * dictionary that is checked for a true "status". The fields earnState and isFixing drive the
 * button captions and are pushed into other open forms by reflection after a change. A
 * SuppressDeactivate flag is raised at construction and at Load and cleared by one-shot timers, so
 * the focus loss right after opening does not close the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Text;
using System.Net;
using System.Web.Script.Serialization;
using System.Drawing.Imaging;
using System.Reflection;

namespace PointManagement
{
    /// <summary>
    /// The constructor builds every control itself through InitializeMenuComponents, so layout and
    /// event wiring changes belong in that method.
    /// </summary>
    public class MenuForm : Form
    {
        /// <summary>
        /// Category headers made by CreateCategoryLabel. Their tops at y 36, 148 and 260 line up
        /// with the separators MenuForm_Paint draws at 148 and 260.
        /// </summary>
        private Label lblPointSettings;
        private Label lblCustomerAccess;
        private Label lblSystemSettings;
        private Button btnCurrentStatus;
        /// <summary>
        /// Several methods rewrite btnPointManagement.Text: UpdatePointFixButtonText,
        /// UpdateEarnStateButtonText and UpdateUIBasedOnEarnState. Whichever ran last decides the
        /// caption the user sees. The toggle handlers also disable this button while their request
        /// runs.
        /// </summary>
        private Button btnPointManagement;
        private Button btnCustomerPointManagement;
        private Button btnCustomerSite;
        private Button btnOptions;
        private Button btnExit;
        private Button btnSocialAccount;

        /// <summary>
        /// userMid and both tokens are handed to each child dialog. RefreshToken replaces both
        /// token fields when the server issues a new pair, so dialogs opened afterwards receive the
        /// newest tokens.
        /// </summary>
        private string userMid;
        private string accessToken;
        private string refreshToken;
        private string configFilePath;
        /// <summary>
        /// Whether the point/stamp value is fixed. It changes locally only after /set/fixing
        /// reports success, and is then copied into Form2 and PointInputForm.
        /// </summary>
        private bool isFixing;
        /// <summary>
        /// Compared case-insensitively against "point" and "stamp". UpdateEarnStateButtonText
        /// replaces null, empty or any other value with "point".
        /// </summary>
        private string earnState;
        /// <summary>
        /// One-shot timer started by the constructor. Its callback disposes it and clears this
        /// field after running once, whether or not the UI update succeeded.
        /// </summary>
        private System.Threading.Timer suppressDeactivateTimer; // 명확하게 System.Threading.Timer 사용
        /// <summary>
        /// Kept so that FetchAndShowQRCode can close a QR window left from an earlier click before
        /// it builds a new one.
        /// </summary>
        private Form qrCodeForm;
        private PictureBox qrCodePictureBox;
        private Panel statusPanel;
        private Label lblStatusTitle;
        private Label lblStatusType;
        private Label lblStatusValue;
        private IContainer components;

        // P/Invoke: CreateRoundRectRgn for graphics
        [DllImport("Gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn(
            int nLeftRect, int nTopRect, int nRightRect, int nBottomRect,
            int nWidthEllipse, int nHeightEllipse);

        // 외부에서 SuppressDeactivate 값을 변경할 수 있도록 속성 추가
        public bool SuppressDeactivate { get; set; }

        // 색상 스킴 상수
        private readonly Color primaryColor = Color.FromArgb(64, 86, 161);    
        /// <summary>
        /// secondaryColor is the hover colour of every styled button and the browser button's
        /// background. accentColor marks the exit and QR-save buttons.
        /// </summary>
        private readonly Color secondaryColor = Color.FromArgb(72, 149, 239);  
        private readonly Color accentColor = Color.FromArgb(255, 107, 107);     
        private readonly Color backgroundColor = Color.FromArgb(245, 246, 250); 
        private readonly Color textColor = Color.FromArgb(50, 50, 50);        

        /// <summary>
        /// The fields are assigned before InitializeMenuComponents because the button captions read
        /// earnState while the controls are created. Example: with _earnState "stamp" the first two
        /// buttons start as "스탬프 관리" and "고객 스탬프 관리".
        /// </summary>
        public MenuForm(string mid, string _accessToken = null, string _refreshToken = null, bool _isFixing = false, string _earnState = "point")
        {
            userMid = mid;
            accessToken = _accessToken;
            refreshToken = _refreshToken;
            isFixing = _isFixing;
            earnState = _earnState;
            
            // 초기 earnState 값 로그 추가
            Console.WriteLine($"MenuForm 생성자: earnState 초기값 = '{earnState}'");

            // 설정 파일 경로 초기화
            string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Config.CONFIG_FOLDER);
            // The folder sits under the roaming application data directory, with the name taken
            // from Config.CONFIG_FOLDER.
            configFilePath = Path.Combine(appDataPath, "login.config");

            // 디렉토리 확인
            try 
            {
                // If creating the folder fails, the error is only logged and the form still opens.
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                    Console.WriteLine($"RallazaApp 디렉토리 생성됨: {appDataPath}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"디렉토리 생성 중 오류: {ex.Message}");
            }

            // Builds all controls and hooks Deactivate, Paint and FormClosing. SuppressDeactivate
            // therefore has to be raised right after this, before any activation change can reach
            // the handler.
            InitializeMenuComponents();

            // 생성과 동시에 Deactivate 이벤트 억제 (Form2에서 넘어온 직후 자동 숨김 방지)
            SuppressDeactivate = true;

            // 일정 시간 후 Deactivate 이벤트 억제 해제
            suppressDeactivateTimer = new System.Threading.Timer(state => 
            {
                // Runs on a thread-pool thread once, 300 ms after construction, because the period
                // is Timeout.Infinite. Invoke marshals the flag change onto the UI thread. If the
                // window handle does not exist yet or is gone, Invoke throws, the catch logs it,
                // and finally still disposes the timer.
                try 
                {
                    // 현재 폼이 아직 유효한지 확인
                    this.Invoke(new MethodInvoker(() => 
                    {
                        if (!this.IsDisposed)
                        {
                            SuppressDeactivate = false;
                            Console.WriteLine("MenuForm의 Deactivate 이벤트 억제 타이머에 의해 자동 해제됨");
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"억제 해제 타이머 처리 중 오류: {ex.Message}");
                }
                finally
                {
                    // 타이머 리소스 정리
                    suppressDeactivateTimer?.Dispose();
                    suppressDeactivateTimer = null;
                }
            }, null, 300, Timeout.Infinite);  // 300ms 지연

            // 폼 로드 이벤트 추가
            Load += MenuForm_Load;
            
            // 폼이 화면에 표시될 때 이벤트 추가
            Shown += MenuForm_Shown;
        }

        // 타이머가 울리기 전에 수거되지 않도록 필드로 잡아 둔다
        private System.Threading.Timer initialUpdateTimer;

        /// <summary>
        /// Clears the suppression 500 ms after the form is first shown, then focuses and activates
        /// the menu. The constructor's 300 ms timer may have cleared the flag already, but
        /// MenuForm_Load raises it again. So this timer is the one that finally lets Deactivate
        /// close the menu.
        /// </summary>
        private void MenuForm_Shown(object sender, EventArgs e)
        {
            Console.WriteLine("MenuForm이 화면에 표시됨 (Shown 이벤트)");
            
            // 폼이 실제로 표시된 후 Deactivate 억제를 해제하고 포커스 설정 (한번만 실행)
            initialUpdateTimer = new System.Threading.Timer(state =>
            {
                try
                {
                    // Invoke blocks the pool thread until the UI work finishes. It throws if the
                    // handle has been destroyed, and the catch below logs that.
                    Invoke(new MethodInvoker(() =>
                    {
                        // Visible is checked as well, so a menu hidden in the meantime (for
                        // example by FormClosing) is not pulled back to the front by Activate.
                        if (!IsDisposed && Visible)
                        {
                            SuppressDeactivate = false;
                            Console.WriteLine("MenuForm의 Deactivate 이벤트 억제 타이머로 해제됨");
                            // Focus and Activate give this TopMost menu the input focus, so a
                            // later click elsewhere raises Deactivate and closes it.
                            Focus();
                            Activate();
                        }
                    }));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"타이머 콜백 처리 중 오류: {ex.Message}");
                }
                finally
                {
                    // 타이머 리소스 정리
                    initialUpdateTimer?.Dispose();
                }
            }, null, 500, Timeout.Infinite);
        }

        /// <summary>
        /// Runs the three caption updates in this order. UpdateEarnStateButtonText and its call to
        /// UpdateUIBasedOnEarnState also write btnPointManagement.Text, so after Load that button
        /// reads "포인트 설정" or "스탬프 설정". This call is also where an empty or unknown earnState is
        /// reset to "point" before any click can read it.
        /// </summary>
        private void MenuForm_Load(object sender, EventArgs e)
        {
            Console.WriteLine("MenuForm 로드됨");
            
            // earnState 값 확인 및 로그 출력
            Console.WriteLine($"MenuForm_Load: earnState = '{earnState}'");
            
            // 포인트 고정 버튼 텍스트 업데이트
            UpdatePointFixButtonText();
            
            // 로드 완료 시에 earn-state 버튼 텍스트 다시 한번 확인
            UpdateEarnStateButtonText();
            
            // 고객 포인트 관리 버튼 텍스트 업데이트
            UpdateCustomerPointButtonText();
            
            this.BringToFront();
            Activate();
            
            // 부모 폼 확인
            if (Owner != null)
            {
                Console.WriteLine($"MenuForm의 Owner: {Owner.Name}");
            }
            else
            {
                Console.WriteLine("MenuForm에 Owner가 지정되지 않음");
            }
            
            // 폼 로드 직후 Deactivate 이벤트 억제 설정
            SuppressDeactivate = true;
        }

        // 버튼과 라벨 텍스트 업데이트 메서드
        private void UpdatePointFixButtonText()
        {
            // 현재 earnState에 맞춰 포인트 또는 스탬프 텍스트 설정
            string stateText = "포인트";
            
            // earnState가 stamp인 경우 스탬프로 표시
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                // Example: earnState "STAMP" with isFixing true gives "스탬프 고정 해제". Null or "point"
                // with isFixing false gives "포인트 고정 설정".
                stateText = "스탬프";
            }
            
            // 버튼 텍스트는 고정 상태에 따라 "포인트/스탬프 고정 설정" 또는 "포인트/스탬프 고정 해제"로 표시
            btnPointManagement.Text = isFixing ? $"{stateText} 고정 해제" : $"{stateText} 고정 설정";
            Console.WriteLine($"포인트 고정 버튼 텍스트 업데이트: 현재 상태 '{earnState}', 고정상태 '{isFixing}', 텍스트 '{btnPointManagement.Text}'");
        }

        /// <summary>
        /// Normalises earnState first. An empty or unrecognised value is overwritten with "point",
        /// so code running after this call always finds a non-null earnState to call Equals on.
        /// </summary>
        private void UpdateEarnStateButtonText()
        {
            // 적립 상태 토글 버튼 텍스트 설정
            string buttonText;
            
            if (string.IsNullOrEmpty(earnState))
            {
                earnState = "point";  // 기본값 설정
                buttonText = "포인트 → 스탬프로 변경";
                Console.WriteLine("earnState가 비어있어 기본값(point)으로 설정");
            }
            else if (earnState.Equals("point", StringComparison.OrdinalIgnoreCase))
            {
                buttonText = "포인트 → 스탬프로 변경";
            }
            else if (earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                buttonText = "스탬프 → 포인트로 변경";
            }
            else
            {
                earnState = "point";  // 알 수 없는 값이면 기본값으로 설정
                buttonText = "포인트 → 스탬프로 변경";
                Console.WriteLine($"알 수 없는 earnState 값: '{earnState}', 기본값(point)으로 재설정");
            }
            
            // The toggle caption written here is replaced at once by UpdateUIBasedOnEarnState
            // below, which sets the settings caption instead.
            btnPointManagement.Text = buttonText;
            Console.WriteLine($"적립 상태 버튼 텍스트 업데이트: 현재 상태 '{earnState}', 텍스트 '{buttonText}'");
            
            // 변경 후 UI 업데이트
            UpdateUIBasedOnEarnState();
        }
        
        // earnState에 따라 UI 변경
        private void UpdateUIBasedOnEarnState()
        {
            // 포인트 또는 스탬프 관리 버튼 텍스트 업데이트
            if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                // Only "stamp" in any letter case gives the stamp caption. Every other value,
                // including null, gives the point caption.
                btnPointManagement.Text = "스탬프 설정";
            }
            else
            {
                btnPointManagement.Text = "포인트 설정";
            }
        }

        // 적립 상태 토글 버튼 클릭 이벤트 핸들러
        private void BtnEarnStateToggle_Click(object sender, EventArgs e)
        {
            // The button stays disabled for the whole request. The finally block re-enables it on
            // every path, including the early returns that also re-enable it themselves.
            btnPointManagement.Enabled = false; // 버튼 비활성화로 중복 클릭 방지
            
            try
            {
                // 토큰 재발급
                string refreshedToken = RefreshToken();
                // RefreshToken returns null for every kind of failure (no refresh token, non-OK
                // status, missing fields, exception), so this one check covers all of them.
                if (string.IsNullOrEmpty(refreshedToken))
                {
                    using (var alert = new CustomAlertForm("토큰 재발급에 실패했습니다. 다시 시도해주세요.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                    btnPointManagement.Enabled = true;
                    return;
                }
                
                // 새로운 earnState 값 계산 (point 또는 stamp)
                string newEarnState = earnState.Equals("point", StringComparison.OrdinalIgnoreCase) ? "stamp" : "point";
                
                // 요청 URL 및 데이터 준비
                string apiUrl = Config.APIDomain + "/set/earn-state";
                // The JSON is written by hand. newEarnState is one of two literals without quotes
                // or backslashes. Example: earnState "point" sends {"earn_state":"stamp"}; any
                // other value, including "stamp", sends "point".
                string requestData = $"{{\"earn_state\":\"{newEarnState}\"}}";
                
                Console.WriteLine("적립 상태 변경 요청: " + apiUrl);
                Console.WriteLine("요청 데이터: " + requestData);
                
                // ServicePointManager 보안 프로토콜 설정
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                
                // HTTP 요청 준비
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                // The token goes into the Authorization header as-is, with no scheme prefix, the
                // same way as in the other requests in this class.
                request.Headers.Add("Authorization", refreshedToken);
                
                // 사용자 에이전트와 타임아웃 설정
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                // The 30000 ms limit applies to both GetRequestStream and GetResponse. A timeout
                // arrives as a WebException and ends in the catch below.
                request.Timeout = 30000;
                
                // 요청 본문 작성
                byte[] bytes = Encoding.UTF8.GetBytes(requestData);
                // ContentLength must be the UTF-8 byte count, not the string length, and it must
                // be set before GetRequestStream is called.
                request.ContentLength = bytes.Length;
                
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                
                // 응답 처리
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // HTTP 상태 코드 확인
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // Reached only for a success status other than 200, such as 204.
                        // HttpWebRequest.GetResponse throws a WebException for 4xx and 5xx, so
                        // those end in the catch with the exception message.
                        using (var alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        btnPointManagement.Enabled = true;
                        return;
                    }
                    
                    // 응답 내용 읽기
                    string responseContent;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseContent = reader.ReadToEnd();
                    }
                    
                    // JSON 파싱
                    var result = ParseJsonResponse(responseContent);
                    
                    // 결과 확인
                    if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                    {
                        // 성공 시 현재 상태 다시 조회
                        FetchCurrentStatus(refreshedToken);
                    }
                    else
                    {
                        // Taken when "status" is missing or false. That includes replies that were
                        // not valid JSON, because ParseJsonResponse then returns an empty
                        // dictionary. A server "message" is appended on a new line.
                        string errorMessage = "적립 상태 변경에 실패했습니다.";
                        if (result.ContainsKey("message"))
                        {
                            errorMessage += "\n" + result["message"].ToString();
                        }
                        using (var alert = new CustomAlertForm(errorMessage, "오류"))
                        {
                            alert.ShowDialog();
                        }
                    }
                }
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
                // 버튼 다시 활성화
                btnPointManagement.Enabled = true;
            }
        }
        
        /// <summary>
        /// After a successful change, reads /my with the same token. It takes the returned
        /// earn_state as the new earnState instead of assuming the requested value, refreshes the
        /// captions, tells the user and notifies other forms. Every failure here is only logged,
        /// because the caller's change has already succeeded on the server.
        /// </summary>
        private void FetchCurrentStatus(string token)
        {
            try
            {
                string statusUrl = Config.APIDomain + "/my";
                Console.WriteLine("현재 상태 요청: " + statusUrl);
                
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(statusUrl);
                request.Method = "GET";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                request.Timeout = 30000;
                
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine("상태 조회 실패: " + response.StatusCode.ToString());
                        return;
                    }
                    
                    string responseContent;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseContent = reader.ReadToEnd();
                    }
                    
                    Console.WriteLine("현재 상태 응답: " + responseContent);
                    
                    // JSON 파싱
                    var result = ParseJsonResponse(responseContent);
                    
                    if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                    {
                        // 상태 조회 성공
                        if (result.ContainsKey("earn_state"))
                        {
                            // The server value is stored as returned. UpdateEarnStateButtonText
                            // then falls back to "point" if it is neither "point" nor "stamp".
                            earnState = result["earn_state"].ToString();
                            UpdateEarnStateButtonText();
                            
                            // 변경 완료 후 메시지
                            using (var alert = new CustomAlertForm($"적립 상태가 {(earnState.Equals("point", StringComparison.OrdinalIgnoreCase) ? "포인트" : "스탬프")}로 변경되었습니다.", "알림"))
                            {
                                alert.ShowDialog();
                            }
                            
                            // Form2에 상태 변경 알림
                            NotifyForm2OfStateChange();
                        }
                    }
                    else
                    {
                        Console.WriteLine("상태 조회 실패: 응답에 earn_state 정보가 없습니다.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("상태 조회 중 오류: " + ex.Message);
            }
        }

        /// <summary>
        /// Finds other forms by runtime type name and drives them through reflection. Renaming
        /// Form2, PointInputForm or any member looked up here therefore stops the updates without
        /// an error, because a missing member is simply skipped. Both loops share one try, so an
        /// exception while updating Form2 also skips the PointInputForm pass.
        /// </summary>
        private void NotifyForm2OfStateChange()
        {
            try
            {
                // Form2 인스턴스 찾기
                foreach (Form form in Application.OpenForms)
                {
                    // Only the first Form2 found is updated; the break at the end of this block
                    // leaves the loop.
                    if (form.GetType().Name == "Form2")
                    {
                        // Form2의 상태 업데이트 메서드 호출
                        Console.WriteLine("Form2를 찾았습니다. 상태 변경 알림 시작...");
                        Console.WriteLine($"MenuForm 현재 상태: isFixing={isFixing}, earnState={earnState}");
                            
                        // 1. 먼저 현재 설정된 값에 맞게 Form2 상태 직접 업데이트
                        MethodInfo update_method = form.GetType().GetMethod("UpdateStatusLabelsWithCurrentState", 
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (update_method != null)
                        {
                            update_method.Invoke(form, null);
                            Console.WriteLine("Form2의 현재 상태로 레이블 미리 업데이트");
                        }
                            
                        // 2. 그 다음 서버에서 최신 정보 가져오도록 갱신 요청
                        MethodInfo refreshMethod = form.GetType().GetMethod("RefreshStatusInfo");
                        if (refreshMethod != null)
                        {
                            refreshMethod.Invoke(form, null);
                            Console.WriteLine("Form2의 상태 정보 새로고침 메서드 호출됨");
                        }
                            
                        // Form2의 isFixing 속성을 직접 업데이트 - 공개 속성으로 가정
                        PropertyInfo isFixingProp = form.GetType().GetProperty("IsFixing");
                        // A writable IsFixing property is preferred. Only when it is missing or
                        // read-only is the isFixing field written directly, which skips whatever
                        // the property setter would do.
                        if (isFixingProp != null && isFixingProp.CanWrite)
                        {
                            isFixingProp.SetValue(form, isFixing, null);
                            Console.WriteLine($"Form2의 IsFixing 속성을 {isFixing}으로 업데이트");
                        }
                        else
                        {
                            // 필드로 접근
                            FieldInfo isFixingField = form.GetType().GetField("isFixing", 
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                            if (isFixingField != null)
                            {
                                isFixingField.SetValue(form, isFixing);
                                Console.WriteLine($"Form2의 isFixing 필드를 {isFixing}으로 업데이트");
                            }
                        }
                            
                        // Form2의 earnState 업데이트
                        MethodInfo setEarnStateMethod = form.GetType().GetMethod("SetEarnState");
                        if (setEarnStateMethod != null)
                        {
                            // Invoked with one argument, so SetEarnState must take a single
                            // parameter that accepts a string, or Invoke throws.
                            setEarnStateMethod.Invoke(form, new object[] { earnState });
                            Console.WriteLine($"Form2의 earnState를 {earnState}로 업데이트");
                        }
                            
                        // 3. UI 스레드에서 실행 (백그라운드에서 완료되면 다시 업데이트)
                        form.BeginInvoke(new Action(() => {
                            // Runs later on Form2's UI thread, after the messages already queued
                            // there. The labels are therefore refreshed a second time once the
                            // synchronous calls above, and whatever they posted, have been
                            // processed.
                            try
                            {
                                MethodInfo update_method2 = form.GetType().GetMethod("UpdateStatusLabelsWithCurrentState", 
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                if (update_method2 != null)
                                {
                                    update_method2.Invoke(form, null);
                                    Console.WriteLine("Form2의 상태 레이블 다시 업데이트");
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine($"UI 스레드에서 상태 업데이트 중 오류: {ex.Message}");
                            }
                        }));
                            
                        break;
                    }
                }
                
                // PointInputForm 인스턴스 찾기 (상태 업데이트를 위해)
                foreach (Form form in Application.OpenForms)
                {
                    // Unlike Form2, every open PointInputForm is updated. UpdateFixingState(bool)
                    // is preferred. Only when it is missing are the isFixing and earnState fields
                    // written, so when the method exists earnState is not passed at all.
                    if (form.GetType().Name == "PointInputForm")
                    {
                        // PointInputForm의 UpdateFixingState 메서드 호출
                        try
                        {
                            MethodInfo updateState = form.GetType().GetMethod("UpdateFixingState");
                            if (updateState != null)
                            {
                                updateState.Invoke(form, new object[] { isFixing });
                                Console.WriteLine("PointInputForm 상태 업데이트 메서드 호출됨");
                            }
                            else
                            {
                                // UpdateFixingState 메서드가 없는 경우 필드 직접 업데이트
                                FieldInfo fixingField = form.GetType().GetField("isFixing", 
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                if (fixingField != null)
                                {
                                    fixingField.SetValue(form, isFixing);
                                    Console.WriteLine($"PointInputForm의 isFixing 필드를 {isFixing}으로 업데이트했습니다.");
                                }
                                    
                                // earnState 필드가 있으면 업데이트
                                FieldInfo earnStateField = form.GetType().GetField("earnState", 
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                if (earnStateField != null)
                                {
                                    earnStateField.SetValue(form, earnState);
                                    Console.WriteLine($"PointInputForm의 earnState 필드를 {earnState}로 업데이트했습니다.");
                                }
                            }
                        }
                        catch (Exception formEx)
                        {
                            // Each PointInputForm has its own catch, so one failing form does not
                            // stop the others from being updated.
                            Console.WriteLine($"PointInputForm 상태 업데이트 중 오류: {formEx.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Form2 상태 업데이트 중 오류: {ex.Message}");
            }
        }

        /// <summary>
        /// Follows the same rule as InitializeMenuComponents: "stamp" in any case gives "고객 스탬프
        /// 관리", anything else gives "고객 포인트 관리".
        /// </summary>
        private void UpdateCustomerPointButtonText()
        {
            // 고객 포인트/스탬프 관리 버튼 텍스트 업데이트
            string pointText = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) 
                ? "스탬프" : "포인트";
                
            btnCustomerPointManagement.Text = $"고객 {pointText} 관리";
            Console.WriteLine($"고객 포인트 관리 버튼 텍스트 업데이트: '{btnCustomerPointManagement.Text}'");
        }

        // 카테고리 라벨 생성 메서드
        private Label CreateCategoryLabel(string text, int x, int y)
        {
            // A fixed 160x20 box, the same width as the buttons, so the text lines up with them at
            // x = 8. AutoSize is off, so longer text is clipped instead of widening the label.
            return new Label
            {
                Text = text,
                AutoSize = false,
                Size = new Size(160, 20),
                Location = new Point(x, y),
                ForeColor = primaryColor,
                Font = new Font("맑은 고딕", 8F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft
            };
        }

        // 포인트 고정 설정 버튼 클릭 핸들러
        private void BtnPointFixToggle_Click(object sender, EventArgs e)
        {
            // Setting a fix asks for confirmation first; releasing it goes straight to the server.
            // In the setting path, ApplyPointFixSetting is attached to the settings form's
            // FormClosed event, so the request is sent when that form closes. The finally block
            // runs only after the whole modal chain has returned.
            btnPointManagement.Enabled = false; // 버튼 비활성화로 중복 클릭 방지
            
            try
            {
                // earnState에 따른 단위 표시 수정
                string pointType = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) 
                    ? "스탬프" : "포인트";
                
                // isFixing false means this click turns a fix on.
                if (!isFixing)
                {
                    // 고정을 설정하려는 경우에만 확인 폼 표시
                    var confirmForm = new PointFixConfirmForm(pointType);
                    
                    // 콜백 함수 설정
                    confirmForm.ConfirmCallback = () => {
                        // PointSettingsForm 열기
                        var settingsForm = new PointSettingsForm(userMid, accessToken, refreshToken, isFixing, earnState);
                        settingsForm.StartPosition = FormStartPosition.CenterParent;
                        settingsForm.FormClosed += (s, args) => 
                        {
                            // 설정 폼이 닫힌 후 고정 상태 적용
                            ApplyPointFixSetting();
                        };
                        // ShowDialog blocks until the settings form closes. FormClosed and its
                        // server request therefore finish before the confirm callback returns.
                        settingsForm.ShowDialog();
                    };
                    
                    // 확인 폼 표시
                    confirmForm.ShowDialog();
                }
                else
                {
                    // 고정 해제 시에는 바로 적용
                    ApplyPointFixSetting();
                }
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm("포인트 고정 상태 변경 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                btnPointManagement.Enabled = true; // 버튼 다시 활성화
            }
        }

        /// <summary>
        /// Sends the opposite of the current isFixing to /set/fixing and flips the local flag only
        /// after the server reports success. A failed request leaves the flag and the caption
        /// unchanged. Errors are shown to the user, not rethrown.
        /// </summary>
        private void ApplyPointFixSetting()
        {
            try
            {
                // 서버로 POST 요청 보내기
                string apiUrl = Config.APIDomain + "/set/fixing";
                
                // 토큰 재발급
                string refreshedToken = RefreshToken();
                if (string.IsNullOrEmpty(refreshedToken))
                {
                    using (var alert = new CustomAlertForm("토큰 재발급에 실패했습니다. 다시 시도해주세요.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                    return;
                }
                
                // 요청 데이터 준비 - 변경될 고정 상태
                bool newFixingState = !isFixing;
                
                // 고정값 설정
                int fixingValue = 0;
                
                // earnState에 따라 고정값 설정
                if (!string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    // 스탬프 모드일 경우 고정값 1로 설정
                    fixingValue = 1;
                }
                else
                {
                    // 포인트 모드일 경우 고정값 100으로 설정
                    fixingValue = 100;
                }
                
                // Example: isFixing false in stamp mode sends {"fixing":true,"point":1}; in point
                // mode it sends {"fixing":true,"point":100}. bool.ToString() returns "True" or
                // "False", hence ToLower to produce JSON literals.
                string requestData = $"{{\"fixing\":{newFixingState.ToString().ToLower()},\"point\":{fixingValue}}}";
                
                Console.WriteLine("포인트 고정 상태 변경 요청: " + apiUrl);
                Console.WriteLine("요청 데이터: " + requestData);
                
                // ServicePointManager 보안 프로토콜 설정
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                
                // HTTP 요청 준비
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", refreshedToken);
                
                // 사용자 에이전트와 타임아웃 설정
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                request.Timeout = 30000;
                
                // 요청 본문 작성
                byte[] bytes = Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = bytes.Length;
                
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                
                // 응답 처리
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // HTTP 상태 코드 확인
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        using (var alert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류"))
                        {
                            alert.ShowDialog();
                        }
                        return;
                    }
                    
                    // 응답 내용 읽기
                    string responseContent;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseContent = reader.ReadToEnd();
                    }
                    
                    // JSON 파싱
                    var result = ParseJsonResponse(responseContent);
                    
                    // 결과 확인
                    if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                    {
                        // 상태 변경 성공 시 로컬에 저장
                        isFixing = newFixingState;
                        
                        // 버튼 텍스트 업데이트
                        UpdatePointFixButtonText();
                        
                        // 변경 완료 후 메시지
                        string statusText = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) ? "스탬프" : "포인트";
                        // isFixing already holds the new value here, so the message reports the
                        // fix as set when it was just turned on.
                        using (var alert = new CustomAlertForm(isFixing ? statusText + " 고정이 설정되었습니다." : statusText + " 고정이 해제되었습니다.", "알림"))
                        {
                            alert.ShowDialog();
                        }
                        
                        // Form2에 상태 변경 알림
                        NotifyForm2OfStateChange();
                    }
                    else
                    {
                        string errorMessage = "포인트 고정 상태 변경에 실패했습니다.";
                        if (result.ContainsKey("message"))
                        {
                            errorMessage += "\n" + result["message"].ToString();
                        }
                        using (var alert = new CustomAlertForm(errorMessage, "오류"))
                        {
                            alert.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm("포인트 고정 상태 변경 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
        }

        // 토큰 재발급 메서드
        private string RefreshToken()
        {
            // Returns a usable access token, or null. When Config.IsTokenRefreshNeeded says no
            // refresh is needed, the current accessToken comes back without a network call.
            // Otherwise /auth/refresh is posted, and both tokens are replaced only when the reply
            // carries both. A non-OK status, missing fields or any exception returns null and
            // leaves the stored tokens as they were.
            try
            {
                Console.WriteLine("액세스 토큰 검사 및 필요시 갱신...");
                
                // 갱신 요청에는 리프레시 토큰만 있으면 되므로, 액세스 토큰이 비어 있어도 갱신한다
                if (string.IsNullOrEmpty(refreshToken))
                {
                    Console.WriteLine("토큰 정보가 없어 갱신할 수 없습니다.");
                    return null;
                }
                
                // 토큰 만료 확인 및 갱신 필요 여부 확인
                bool isRefreshNeeded = Config.IsTokenRefreshNeeded(accessToken);
                
                // 갱신이 필요하지 않으면 현재 토큰 그대로 반환
                if (!isRefreshNeeded)
                {
                    Console.WriteLine("토큰이 유효합니다. 갱신이 필요하지 않습니다.");
                    return accessToken;
                }
                
                Console.WriteLine("토큰 갱신이 필요합니다. 갱신을 시도합니다.");
                
                string refreshUrl = Config.APIDomain + "/auth/refresh";
                
                // ServicePointManager 보안 프로토콜 설정
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                
                // HTTP 요청 준비 - 타임아웃, 사용자 에이전트 등 설정
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(refreshUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                request.Timeout = 30000; // 30초 타임아웃

                // 요청 본문 작성
                string requestData = "{\"refresh_token\":\"" + refreshToken.Replace("\"", "\\\"") + "\"}";
                byte[] bytes = Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = bytes.Length;

                // 요청 보내기
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                // 응답 받기
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // HTTP 상태 코드 확인
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine("토큰 갱신 실패: " + response.StatusCode.ToString());
                        return null;
                    }

                    // 응답 내용 읽기
                    string responseContent;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseContent = reader.ReadToEnd();
                    }

                    // JSON 파싱
                    var result = ParseJsonResponse(responseContent);

                    // 토큰 갱신 성공 확인
                    if (result.ContainsKey("accessToken") && result.ContainsKey("refreshToken"))
                    {
                        // Both keys must be present before either field is written, so accessToken
                        // and refreshToken are always replaced together.
                        string newAccessToken = result["accessToken"].ToString();
                        string newRefreshToken = result["refreshToken"].ToString();
                        
                        // 토큰 정보 업데이트 - 메모리에만 저장
                        accessToken = newAccessToken;
                        refreshToken = newRefreshToken;
                        
                        Console.WriteLine("토큰 갱신 성공");
                        return newAccessToken;
                    }
                    else
                    {
                        Console.WriteLine("토큰 갱신 실패: 응답에 토큰 정보가 없습니다.");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("토큰 갱신 중 오류: " + ex.Message);
                return null;
            }
        }

        // JSON 응답 파싱
        private Dictionary<string, object> ParseJsonResponse(string json)
        {
            // Deserialises a top-level JSON object into a string-keyed dictionary. Any parse
            // failure, such as malformed text or a top-level array, returns an empty dictionary.
            // Callers' ContainsKey checks then fail and they take their error branch instead of
            // catching an exception.
            try
            {
                // JavaScriptSerializer를 사용하여 JSON 파싱
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                return serializer.Deserialize<Dictionary<string, object>>(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine("JSON 파싱 오류: " + ex.Message);
                return new Dictionary<string, object>();
            }
        }

        // 간편한 버튼 생성 함수
        private Button CreateStyledButton(string text, int x, int y)
        {
            // Every menu button is 160x36. At x = 8 it ends at 168, which is where
            // MenuForm_Paint's separators end.
            Button btn = new Button
            {
                Text = text,
                Size = new Size(160, 36),
                Location = new Point(x, y),
                FlatStyle = FlatStyle.Flat,
                BackColor = primaryColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 8F, FontStyle.Bold),
                Cursor = Cursors.Hand, 
                TextAlign = ContentAlignment.MiddleCenter
            };
            btn.FlatAppearance.BorderSize = 0;
            // btnExit overrides this hover colour later. The rounded region set next uses the
            // button's size at this moment (160x36, 8-pixel corner ellipses), so a button resized
            // later keeps the old shape until Region is set again.
            btn.FlatAppearance.MouseOverBackColor = secondaryColor;
            
            // 모서리가 둥근 버튼 만들기
            btn.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, btn.Width, btn.Height, 8, 8));
            
            return btn;
        }

        // 폼 그리기 이벤트
        private void MenuForm_Paint(object sender, PaintEventArgs e)
        {
            // 메뉴 타이틀 그리기
            using (Font titleFont = new Font("맑은 고딕", 14 * 0.8F, FontStyle.Bold)) // 20% 축소
            using (SolidBrush titleBrush = new SolidBrush(textColor))
            {
                // The title is drawn at 11.2 pt (14 × 0.8) at (8, 12), above the first separator
                // at y = 32. The X button sits at the right end of the same strip.
                e.Graphics.DrawString("메뉴", titleFont, titleBrush, new Point(8, 12));
            }
            
            // 구분선 그리기
            using (Pen separatorPen = new Pen(Color.FromArgb(200, 200, 200), 1))
            {
                // With the form 176 wide, all three lines run from x 8 to 168. The lines at y 148
                // and 260 coincide with the tops of the second and third category labels.
                e.Graphics.DrawLine(separatorPen, 8, 32, this.Width - 8, 32);
                e.Graphics.DrawLine(separatorPen, 8, 148, 168, 148); // 포인트 설정과 사장님 사이트 사이 구분선
                e.Graphics.DrawLine(separatorPen, 8, 260, 168, 260); // 사장님 사이트와 시스템 설정 사이 구분선
            }
        }

        // 사장님 사이트 버튼 클릭 이벤트 핸들러 (QR 코드 표시)
        private void BtnCustomerSite_Click(object sender, EventArgs e)
        {
            // 버튼 비활성화로 중복 클릭 방지
            btnCustomerSite.Enabled = false;
            
            // The button stays disabled until the QR dialog closes, because FetchAndShowQRCode
            // shows it modally and returns only afterwards.
            try
            {
                // 토큰을 포함한 사장님 사이트 URL 생성
                string visitUrl = BuildUrlWithParameters();
                
                // Only the part before '?' is logged, which keeps the access_token query out of
                // the console.
                Console.WriteLine($"사장님 사이트 URL: {visitUrl.Split('?')[0]}");
                FetchAndShowQRCode(visitUrl, "사장님 사이트");
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm($"QR 코드 생성 실패: {ex.Message}", "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                btnCustomerSite.Enabled = true;
            }
        }

        // QR 코드 표시 폼
        private void ShowQRCodeForm(Image qrImage, string url, string title = "사장님 사이트")
        {
            // Builds a 280x360 fixed dialog around the 240x240 image and shows it modally. The
            // three 80-wide buttons sit in one row at y 304, at x 20, 100 and 180. The form is
            // disposed once ShowDialog returns; the image belongs to the caller, which disposes it
            // afterwards.
            try
            {
                // QR 코드를 표시할 폼 생성
                qrCodeForm = new Form
                {
                    Text = $"{title} QR 코드",
                    Size = new Size(280, 360),
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    StartPosition = FormStartPosition.CenterScreen,
                    MaximizeBox = false,
                    MinimizeBox = false
                };

                // QR 코드 이미지를 표시할 PictureBox
                qrCodePictureBox = new PictureBox
                {
                    Size = new Size(240, 240),
                    Location = new Point(20, 16),
                    Image = qrImage,
                    SizeMode = PictureBoxSizeMode.StretchImage,
                    BorderStyle = BorderStyle.FixedSingle
                };

                // URL 설명 레이블
                var urlLabel = new Label
                {
                    Text = $"스마트폰으로 QR 코드를 스캔하면\n{title}로 이동합니다.",
                    Location = new Point(20, 264),
                    Size = new Size(240, 32),
                    Font = new Font("맑은 고딕", 8F),
                    TextAlign = ContentAlignment.MiddleCenter
                };

                // 닫기 버튼
                var closeButton = new Button
                {
                    Text = "닫기",
                    Location = new Point(100, 304),
                    Size = new Size(80, 24),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = primaryColor,
                    ForeColor = Color.White
                };
                // Closes through the qrCodeForm field, which still refers to this dialog while it
                // is open.
                closeButton.Click += (s, args) => qrCodeForm.Close();

                // 브라우저에서 열기 버튼
                var openInBrowserButton = new Button
                {
                    Text = "브라우저로 열기",
                    Location = new Point(20, 304),
                    Size = new Size(80, 24),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = secondaryColor,
                    ForeColor = Color.White
                };
                openInBrowserButton.Click += (s, args) => {
                    try
                    {
                        // UseShellExecute hands the URL to the default browser. The full URL is
                        // opened, including any access_token query.
                        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"URL 열기 실패: {ex.Message}", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };

                // QR 저장 버튼
                var saveQrButton = new Button
                {
                    Text = "QR 저장",
                    Location = new Point(180, 304),
                    Size = new Size(80, 24),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = accentColor,
                    ForeColor = Color.White
                };
                // SaveQRCodeImage takes a Bitmap. Image.FromStream returns one for raster data
                // such as the PNG from the QR service.
                saveQrButton.Click += (s, args) => 
                {
                    // QR 코드 이미지 저장 기능
                    SaveQRCodeImage((Bitmap)qrImage, title);
                };

                qrCodeForm.Controls.Add(qrCodePictureBox);
                qrCodeForm.Controls.Add(urlLabel);
                qrCodeForm.Controls.Add(closeButton);
                qrCodeForm.Controls.Add(openInBrowserButton);
                qrCodeForm.Controls.Add(saveQrButton);

                // Blocks until the dialog is closed. Dispose then frees the dialog and its child
                // controls, because a form shown with ShowDialog is not disposed by closing it.
                qrCodeForm.ShowDialog();
                qrCodeForm.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("QR 코드 폼 표시 중 오류: " + ex.Message);
                using (var alert = new CustomAlertForm("QR 코드 표시 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
        }

        // QR 코드 이미지 저장 기능
        private void SaveQRCodeImage(Bitmap qrCodeBitmap, string title = "고객사이트")
        {
            // The default name is the title with spaces removed. Example: "사장님 사이트" gives
            // "사장님사이트_QR코드", and DefaultExt adds .png when no extension is typed. The format
            // follows the extension: .jpg or .jpeg writes JPEG, and anything else, including names
            // chosen under the all-files filter, writes PNG data.
            try
            {
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.Filter = "PNG 이미지|*.png|JPEG 이미지|*.jpg|모든 파일|*.*";
                    saveFileDialog.Title = "QR 코드 저장";
                    saveFileDialog.DefaultExt = "png";
                    saveFileDialog.FileName = title.Replace(" ", "") + "_QR코드";
                    
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // 파일 확장자에 따라 저장 형식 결정
                        string extension = Path.GetExtension(saveFileDialog.FileName).ToLower();
                        if (extension == ".jpg" || extension == ".jpeg")
                        {
                            qrCodeBitmap.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        else
                        {
                            qrCodeBitmap.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        
                        MessageBox.Show("QR 코드가 저장되었습니다.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"이미지 저장 중 오류: {ex.Message}", "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // 프로그램 종료 버튼 클릭 이벤트 핸들러
        private void BtnExit_Click(object sender, EventArgs e)
        {
            // Application.Exit closes the open forms, which reaches MenuForm_FormClosing with
            // CloseReason.ApplicationExitCall, and there the close is allowed. If the confirmation
            // or the exit throws, the error is shown and the process is ended with
            // Environment.Exit(0) anyway.
            try
            {
                // 사용자 확인 메시지 표시
                DialogResult result = MessageBox.Show("정말 프로그램을 종료하시겠습니까?", "종료 확인", 
                                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
                if (result == DialogResult.Yes)
                {
                    Console.WriteLine("사용자가 프로그램 종료 확인함");
                    // 애플리케이션 종료
                    Application.Exit();
                }
                else
                {
                    Console.WriteLine("사용자가 프로그램 종료 취소함");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"종료 처리 중 예외 발생: {ex.Message}");
                MessageBox.Show($"종료 처리 중 오류가 발생했습니다: {ex.Message}", "오류", 
                              MessageBoxButtons.OK, MessageBoxIcon.Error);
                
                try
                {
                    // 강제 종료 시도
                    Environment.Exit(0);
                }
                catch 
                {
                    // 마지막 수단으로 Application.Exit() 사용
                    Application.Exit();
                }
            }
        }

        // 폼 닫힘 이벤트 처리
        private void MenuForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close (UserClosing) becomes a hide unless some Form2 is open, in which case
            // the form really closes. Application exit, Windows shutdown and Task Manager always
            // close it. For other reasons, such as FormOwnerClosing, e.Cancel is left as Windows
            // Forms set it. The in-form X button does not come through here directly; it calls
            // MenuFormStateManager.CloseCurrentMenuForm.
            Console.WriteLine("MenuForm 종료 중...");
            
            try
            {
                // 폼이 닫히는 이유 로깅
                Console.WriteLine($"MenuForm 종료 이유: {e.CloseReason}");

                // 사용자가 X 버튼을 클릭하여 폼이 닫히는 경우 (CloseReason.UserClosing)
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    // 프로그램 전체를 종료하지 않도록 취소
                    bool isForm2Open = false;
                    // Form2 is matched by type name, as in NotifyForm2OfStateChange; any open
                    // instance counts.
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.GetType().Name == "Form2")
                        {
                            isForm2Open = true;
                            break;
                        }
                    }

                    if (!isForm2Open)
                    {
                        Console.WriteLine("사용자가 MenuForm을 직접 닫음 - 폼을 숨기고 종료 방지");
                        // Cancelling and hiding keeps this instance and its fields alive, so it
                        // can be shown again without being rebuilt.
                        e.Cancel = true; // 폼 종료 취소
                        this.Hide(); // 폼 숨기기
                    }
                    else
                    {
                        // 메인 폼(Form2)에서 폼을 닫는 경우에만 종료 허용
                        Console.WriteLine("Form2에서 MenuForm을 닫음 - 실제 종료 허용");
                        e.Cancel = false;  // 폼 종료 허용
                    }
                }
                
                // 애플리케이션 완전 종료 시
                if (e.CloseReason == CloseReason.ApplicationExitCall || 
                    e.CloseReason == CloseReason.WindowsShutDown ||
                    e.CloseReason == CloseReason.TaskManagerClosing)
                {
                    Console.WriteLine($"시스템에 의한 종료: {e.CloseReason} - 폼 종료 허용");
                    // 폼이 종료되도록 허용
                    e.Cancel = false;
                }
            }
            catch (Exception ex)
            {
                // If this handler itself throws, the close goes ahead.
                Console.WriteLine($"MenuForm_FormClosing 중 예외 발생: {ex.Message}");
                // 예외 발생 시 기본 동작 허용
                e.Cancel = false;
            }
        }

        // 애플리케이션 종료 이벤트 처리
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            // The handler unsubscribes itself before cleanup, so a second ApplicationExit cannot
            // call it again. CleanupResources unsubscribes too, and removing a handler that is not
            // attached has no effect.
            try
            {
                Console.WriteLine("애플리케이션 종료 중...");
                
                // 폼 리소스 정리
                Application.ApplicationExit -= Application_ApplicationExit;
                CleanupResources();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"애플리케이션 종료 이벤트 처리 중 오류: {ex.Message}");
            }
        }

        // 리소스 정리 메서드
        private void CleanupResources()
        {
            // Returns early once the form is disposed. Otherwise it only detaches the
            // ApplicationExit handler and logs.
            try
            {
                // 이미 정리된 경우 건너뛰기
                if (this.IsDisposed)
                    return;

                // 이벤트 핸들러 해제
                Application.ApplicationExit -= Application_ApplicationExit;
                
                Console.WriteLine("MenuForm 리소스 정리 완료");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"MenuForm 리소스 정리 중 오류: {ex.Message}");
            }
        }

        // Deactivate 이벤트 핸들러
        private void MenuForm_Deactivate(object sender, EventArgs e)
        {
            // SuppressDeactivate이 true면 이벤트 무시 (특별한 상황에서만 설정)
            if (SuppressDeactivate)
            {
                // The flag is true from construction, and again from Load until the Shown timer
                // clears it, or whenever it is set through the public property. While it is true,
                // losing activation is ignored.
                Console.WriteLine("MenuForm Deactivate 이벤트 억제됨");
                return;
            }
            
            // 폼이 비활성화되고 포커스가 없으면 숨김
            if (!ContainsFocus && !Focused)
            {
                // The menu closes only if neither the form nor any child control holds focus.
                Console.WriteLine("MenuForm 외부 클릭 감지 - 폼 숨김");
                HideForm();
            }
        }

        // 폼 숨기기 메서드
        private void HideForm()
        {
            // BeginInvoke defers the close until the current event has finished, instead of
            // closing from inside the Deactivate handler. IsDisposed is checked again when the
            // delegate runs because the form may be gone by then. The close goes through
            // MenuFormStateManager, the same path the X button and the dialog buttons use.
            this.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    Console.WriteLine($"MenuForm Hide 호출 시작 - Visible: {Visible}, IsDisposed: {IsDisposed}");
                    
                    if (!IsDisposed)
                    {
                        // MenuFormStateManager를 통해 폼을 닫음
                        MenuFormStateManager.CloseCurrentMenuForm();
                        
                        Console.WriteLine("MenuForm이 MenuFormStateManager를 통해 닫혔습니다.");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"MenuForm 숨기는 중 오류: {ex.Message}");
                }
            }));
        }

        /// <summary>
        /// Size must be set before the X button and the Region are created, because both read Width
        /// and Height: the X lands at 176 − 28 = 148, and the region is 176x368 with 12-pixel
        /// corners. Buttons are 36 high with 8-pixel gaps: 60 and 104, then 172 and 216, then 280
        /// and 324. The last ends at 324 + 36 = 360, leaving 8 pixels above the bottom edge.
        /// </summary>
        private void InitializeMenuComponents()
        {
            // 폼 설정
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.BackColor = backgroundColor;
            this.Size = new Size(176, 368);
            
            // 타이틀바 대신 사용할 X 버튼
            Button btnClose = new Button
            {
                Text = "X",
                Size = new Size(24, 24),
                Location = new Point(this.Width - 28, 4),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.Transparent,
                ForeColor = textColor,
                Cursor = Cursors.Hand
            };
            btnClose.FlatAppearance.BorderSize = 0;
            // The X button does not call Close. It goes through
            // MenuFormStateManager.CloseCurrentMenuForm, the same path HideForm and the dialog
            // buttons use.
            btnClose.Click += (s, e) => 
            {
                Console.WriteLine("닫기 버튼 클릭됨");
                MenuFormStateManager.CloseCurrentMenuForm();
            };
            this.Controls.Add(btnClose);
            
            // 폼 모서리를 둥글게 설정
            this.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 12, 12));

            // 라벨 및 버튼 간격 조정 - 전체적으로 위로 올리고 카테고리 관계에 맞게 배치
            
            // 포인트 설정 카테고리
            lblPointSettings = CreateCategoryLabel("포인트 설정", 8, 36);
            this.Controls.Add(lblPointSettings);
            
            // earnState에 따라 텍스트 설정
            string statusText = !string.IsNullOrEmpty(earnState) && earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) 
                ? "스탬프" : "포인트";
            
            // 포인트 관리 버튼
            btnPointManagement = CreateStyledButton(statusText + " 관리", 8, 60);
            btnPointManagement.Click += BtnPointManagement_Click;
            
            // 고객 포인트 관리 버튼
            btnCustomerPointManagement = CreateStyledButton("고객 " + statusText + " 관리", 8, 104);
            btnCustomerPointManagement.Click += BtnCustomerPointManagement_Click;
            
            // 고객 사이트 카테고리
            lblCustomerAccess = CreateCategoryLabel("사장님 사이트", 8, 148);
            this.Controls.Add(lblCustomerAccess);
            
            // 사장님 사이트 버튼
            btnCustomerSite = CreateStyledButton("사장님 사이트 QR", 8, 172);
            btnCustomerSite.Click += BtnCustomerSite_Click;
            
            // 소셜 계정 수정 버튼 (사장님 사이트와 시스템 설정 사이에 위치)
            btnSocialAccount = CreateStyledButton("소셜 계정 수정", 8, 216);
            btnSocialAccount.Click += BtnSocialAccount_Click;
            
            // 시스템 설정 카테고리
            lblSystemSettings = CreateCategoryLabel("시스템 설정", 8, 260);
            this.Controls.Add(lblSystemSettings);
            
            // 옵션 버튼
            btnOptions = CreateStyledButton("옵션", 8, 280);
            btnOptions.Click += BtnOptions_Click;
            
            // 프로그램 종료 버튼
            btnExit = CreateStyledButton("프로그램 종료", 8, 324);
            // The exit button is drawn in accentColor with a darker red on hover, which sets it
            // apart from the other buttons.
            btnExit.BackColor = accentColor;
            btnExit.FlatAppearance.MouseOverBackColor = Color.FromArgb(220, 80, 80);
            btnExit.Click += BtnExit_Click;
            
            // 컨트롤 추가
            Controls.Add(btnPointManagement);
            Controls.Add(btnCustomerPointManagement);
            Controls.Add(btnCustomerSite);
            Controls.Add(btnOptions);
            Controls.Add(btnSocialAccount);
            Controls.Add(btnExit);

            // 이벤트 핸들러 추가
            this.Deactivate += MenuForm_Deactivate;
            
            // 폼 페인트 이벤트 핸들러
            this.Paint += MenuForm_Paint;
            
            // 폼 닫힘 이벤트 핸들러 추가
            this.FormClosing += MenuForm_FormClosing;
        }

        // 포인트 설정 버튼 클릭 이벤트 핸들러
        private void BtnPointManagement_Click(object sender, EventArgs e)
        {
            // Opens PointSettingsNewForm with the current identifier, tokens, isFixing and
            // earnState, waits for it modally, then closes the menu. ShowDialogOnScreen disposes
            // the dialog, so nothing it changed is read back here.
            btnPointManagement.Enabled = false; // 버튼 비활성화로 중복 클릭 방지
            
            try
            {
                // 개선된 UI의 포인트 관리 폼 열기
                var settingsForm = new PointSettingsNewForm(userMid, accessToken, refreshToken, isFixing, earnState);
                settingsForm.StartPosition = FormStartPosition.CenterParent;
                ShowDialogOnScreen(settingsForm);
                
                // MenuFormStateManager를 통해 MenuForm 닫기
                MenuFormStateManager.CloseCurrentMenuForm();
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm($"포인트 관리 폼 열기 실패: {ex.Message}", "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                btnPointManagement.Enabled = true; // 버튼 다시 활성화
            }
        }

        // 고객 포인트 관리 버튼 클릭 이벤트 핸들러
        private void BtnCustomerPointManagement_Click(object sender, EventArgs e)
        {
            // Same open, wait and close sequence as the point settings button. It passes earnState
            // but not isFixing.
            btnCustomerPointManagement.Enabled = false; // 버튼 비활성화로 중복 클릭 방지
            
            try
            {
                // 고객 포인트 관리 폼 열기
                var customerPointForm = new CustomerPointManagementForm(userMid, accessToken, refreshToken, earnState);
                customerPointForm.StartPosition = FormStartPosition.CenterParent;
                ShowDialogOnScreen(customerPointForm);
                
                // MenuFormStateManager를 통해 MenuForm 닫기
                MenuFormStateManager.CloseCurrentMenuForm();
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm($"고객 포인트 관리 폼 열기 실패: {ex.Message}", "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                btnCustomerPointManagement.Enabled = true; // 버튼 다시 활성화
            }
        }
        
        private void BtnSocialAccount_Click(object sender, EventArgs e)
        {
            // Only userMid is passed, with null as the second argument; this dialog gets no token
            // from the menu.
            btnSocialAccount.Enabled = false; // 버튼 비활성화로 중복 클릭 방지
            
            try
            {
                // 소셜 계정 설정 폼 열기
                var socialAccountForm = new SettingSocialAccount(userMid, null);
                socialAccountForm.StartPosition = FormStartPosition.CenterParent;
                ShowDialogOnScreen(socialAccountForm);
                
                // MenuFormStateManager를 통해 MenuForm 닫기
                MenuFormStateManager.CloseCurrentMenuForm();
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm($"소셜 계정 설정 폼 열기 실패: {ex.Message}", "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                btnSocialAccount.Enabled = true; // 버튼 다시 활성화
            }
        }
        
        private void BtnOptions_Click(object sender, EventArgs e)
        {
            // Passes the identifier and both tokens, but neither the point/stamp state nor
            // isFixing.
            btnOptions.Enabled = false; // 버튼 비활성화로 중복 클릭 방지
            
            try
            {
                // 옵션 설정 폼 열기
                var optionsForm = new OptionsForm(userMid, accessToken, refreshToken);
                optionsForm.StartPosition = FormStartPosition.CenterParent;
                ShowDialogOnScreen(optionsForm);
                
                // MenuFormStateManager를 통해 MenuForm 닫기
                MenuFormStateManager.CloseCurrentMenuForm();
            }
            catch (Exception ex)
            {
                using (var alert = new CustomAlertForm($"옵션 설정 폼 열기 실패: {ex.Message}", "오류"))
                {
                    alert.ShowDialog();
                }
            }
            finally
            {
                btnOptions.Enabled = true; // 버튼 다시 활성화
            }
        }

        // 메뉴 가운데에 연 창을 Windows 처럼 화면 작업 영역 안으로 옮겨 모달로 띄운다 (Mono 는 Load 뒤에 가운데에 두기만 한다)
        private void ShowDialogOnScreen(Form form)
        {
            // After the dialog is shown, moves it into the working area of the screen that holds
            // the menu. Example: area (0,0)–(1920,1040), dialog 400x300 at (1700, −50): x = max(0,
            // min(1700, 1520)) = 1520 and y = max(0, min(−50, 740)) = 0. The menu is the owner,
            // and the dialog is disposed when ShowDialog returns, so callers must not touch it
            // afterwards.
            form.Shown += (s, e) =>
            {
                Rectangle area = Screen.FromControl(this).WorkingArea;
                form.Location = new Point(Math.Max(area.Left, Math.Min(form.Left, area.Right - form.Width)),
                                          Math.Max(area.Top, Math.Min(form.Top, area.Bottom - form.Height)));
            };
            using (form) form.ShowDialog(this); // ShowDialog 로 연 창은 닫아도 해제되지 않는다
        }

        // URL 생성 헬퍼 메서드
        private string BuildUrlWithParameters()
        {
            // 현재 토큰 사용
            string userAccessToken = Config.IsTokenRefreshNeeded(accessToken) ? null : accessToken;
            
            // 토큰이 없거나 만료되었으면 재발급 시도
            if (string.IsNullOrEmpty(userAccessToken))
            {
                // Refreshes only when Config.IsTokenRefreshNeeded rejects the current token;
                // RefreshToken checks the same condition again before posting. The token is passed
                // through Uri.EscapeDataString so characters such as '+' or '/' keep their meaning
                // in the query.
                userAccessToken = RefreshToken();
                
                // 토큰 재발급에 실패하면 기본 URL 반환
                if (string.IsNullOrEmpty(userAccessToken))
                {
                    Console.WriteLine("토큰 재발급 실패");
                    // On failure the QR code still points to /visit, only without the token query.
                    return Config.APIDomain + "/visit";
                }
            }
            
            // URL에 토큰 전송
            return Config.APIDomain + "/visit?access_token=" + Uri.EscapeDataString(userAccessToken);
        }

        // QR 이미지 조회 및 표시 로직을 별도 메서드로 분리
        private void FetchAndShowQRCode(string targetUrl, string title = "사장님 사이트")
        {
            // Closes any QR dialog left from before, downloads the PNG from the QR service and
            // shows it modally. The image is disposed only after ShowQRCodeForm returns, so the
            // save button still works on a live bitmap. A null download result becomes an alert,
            // not an exception.
            try
            {
                // 이전 QR 폼이 있으면 닫기
                if (qrCodeForm != null && !qrCodeForm.IsDisposed)
                {
                    qrCodeForm.Close();
                    qrCodeForm.Dispose();
                }

                // The ?. covers only a null targetUrl. Split on a URL without '?' returns the
                // whole string.
                Console.WriteLine("QR 코드 생성 URL: " + targetUrl?.Split('?')[0]);

                // 새로운 API URL 형식
                string qrApiUrl = PrepareQrApiUrl(targetUrl);

                // PNG 이미지를 다운로드하고 표시
                Image qrImage = DownloadQrImage(qrApiUrl);

                if (qrImage != null)
                {
                    // QR 코드 표시
                    ShowQRCodeForm(qrImage, targetUrl, title);
                    qrImage.Dispose();
                }
                else
                {
                    using (var alert = new CustomAlertForm("QR 코드 이미지를 가져오는데 실패했습니다.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("QR 코드 처리 중 오류 발생: " + ex.Message);
                using (var alert = new CustomAlertForm($"QR 코드를 생성하는 중 오류가 발생했습니다: {ex.Message}", "오류"))
                {
                    alert.ShowDialog();
                }
            }
        }

        // QR 코드 API URL 준비 메서드
        private string PrepareQrApiUrl(string targetUrl)
        {
            StringBuilder encodedUrl = new StringBuilder();
            foreach (char ch in targetUrl)
            {
                // 알파벳 대소문자와 숫자, 일부 특수문자는 인코딩하지 않음
                if ((ch >= 'a' && ch <= 'z') || 
                    (ch >= 'A' && ch <= 'Z') || 
                    (ch >= '0' && ch <= '9') || 
                    ch == '-' || ch == '_' || ch == '.' || ch == '~')
                {
                    encodedUrl.Append(ch);
                }
                // 공백은 + 대신 %20으로 인코딩 (API 호환성을 위해)
                else if (ch == ' ')
                {
                    encodedUrl.Append("%20");
                }
                else
                {
                    // 그 외 문자는 문자 코드를 16진수로 인코딩
                    encodedUrl.Append('%');
                    encodedUrl.Append(((int)ch).ToString("X2"));
                }
            }

            // Config.QRServerDomain plus a fixed path; the encoded URL is the only query
            // parameter.
            string baseApiUrl = Config.QRServerDomain + "/api/generate/qr?url=";
            
            // 최종 API URL 구성 - 추가 매개변수 없이 URL만 전달
            return baseApiUrl + encodedUrl;
        }

        // QR 이미지 다운로드 메서드 (WebClient 사용)
        private Image DownloadQrImage(string apiUrl)
        {
            // Loads the whole response into memory and decodes it as an image. Any failure,
            // including a body that is not an image (Image.FromStream then throws
            // ArgumentException), returns null. For a WebException that carries an error response,
            // the response body is logged first.
            try
            {
                using (WebClientWithTimeout client = new WebClientWithTimeout())
                {
                    client.Timeout = 30000; // 30초 타임아웃
                    client.Headers.Add("User-Agent", "Mozilla/4.0");
                    
                    // 인증 헤더 추가 (필요시)
                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        // When a token is held, it is sent raw to the QR service as well, without
                        // being refreshed first.
                        client.Headers.Add("Authorization", accessToken);
                    }

                    byte[] imageData = client.DownloadData(apiUrl);

                    // GDI+ 는 이미지가 살아 있는 동안 원본 스트림을 읽으므로 스트림을 닫지 않는다
                    return Image.FromStream(new MemoryStream(imageData));
                }
            }
            catch (WebException webEx)
            {
                Console.WriteLine($"QR 이미지 다운로드 실패: {webEx.Message}");
                if (webEx.Response != null)
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(webEx.Response.GetResponseStream()))
                        {
                            string responseText = reader.ReadToEnd();
                            Console.WriteLine($"오류 응답: {responseText}");
                        }
                    }
                    catch { }
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"일반 예외 발생: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Follows the usual pattern: components are disposed only when disposing is true, then the
        /// base Form cleanup runs.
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
        /// This method subscribes MenuForm_Load, which the constructor also does, so with both in
        /// effect Load would run twice. It also sets an 800x450 client area, unlike the 176x368
        /// menu size.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(7F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Name = "MenuForm";
            this.Text = "MenuForm";
            this.Load += MenuForm_Load;
            this.ResumeLayout(false);
        }

        // 타임아웃을 지원하는 WebClient
        public class WebClientWithTimeout : WebClient
        {
            /// <summary>
            /// The timeout in milliseconds is copied onto every request this client creates.
            /// WebClient has no timeout setting of its own, and its requests otherwise use the
            /// 100-second default.
            /// </summary>
            public int Timeout { get; set; } = 30000; // 기본 타임아웃 30초

            /// <summary>
            /// Overrides the factory WebClient calls for each download, so the Timeout set on the
            /// client reaches DownloadData.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest request = base.GetWebRequest(uri);
                if (request != null)
                {
                    request.Timeout = Timeout;
                }
                return request;
            }
        }
    }
}
