/*
 * Shows a borderless, always-on-top keypad dialog where a money amount or a stamp count is typed,
 * and reports the confirmed value through two events before closing. The constructor copies the
 * fixing flag and earn mode from the parent, builds the layout in SetupForm and loads a saved earn
 * percent. When the form is first shown, a worker thread fetches the server's limits and rates,
 * refreshing the JWT first if needed, and hands the results back to the UI thread. The shared
 * earnState and isFixing flags decide limits, labels and the percent conversion throughout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Threading;

namespace PointManagement
{
    /// <summary>
    /// The typed value lives only as comma-formatted text in txtPoints; every handler strips the
    /// commas and parses it again, so the text box is the one source of the current amount.
    /// </summary>
    public class PointInputForm : Form
    {
        /// <summary>
        /// Used to copy IsFixing and the earn mode in the constructor and to anchor the form's
        /// position; null with the parameterless constructor, which makes the form centre itself on
        /// screen.
        /// </summary>
        private Form2 parentForm;
        private string userMid;
        /// <summary>
        /// Sent as the raw Authorization header value; replaced in place when GetValidAccessToken
        /// obtains a new pair.
        /// </summary>
        private string accessToken;
        /// <summary>
        /// Posted to the refresh endpoint; if either token is empty, no request to the server is
        /// made at all.
        /// </summary>
        private string refreshToken;
        private TextBox txtPoints;
        private Label titleLabel;
        private Label errorLabel;
        private Label expectedPointLabel;
        private Label minUsablePointLabel;
        /// <summary>
        /// Earn percent as a whole number (5 means 5%); starts from the saved setting and is
        /// overwritten by earn_percent from the server. Zero turns conversion off, so the confirmed
        /// amount equals the typed one.
        /// </summary>
        private int currentPercent = 0;
        /// <summary>
        /// When true, the typed amount is reported unchanged and the expected-point row is hidden;
        /// copied from the parent before SetupForm runs, so the first layout already reflects it.
        /// </summary>
        private bool isFixing = false;
        private TableLayoutPanel mainPanel;

        /// <summary>
        /// Set only on the UI thread after a successful /my response; together with
        /// lastApiFetchTime it suppresses another fetch for five minutes.
        /// </summary>
        private bool apiDataFetched = false;

        private IContainer components = null;

        /// <summary>
        /// Raised with the final integer (percent-converted points, or stamps times 100) just
        /// before the form closes.
        /// </summary>
        public event EventHandler<PointConfirmedEventArgs> PointConfirmed;

        // 폼2 기존 코드(문자형 이벤트) 또는 다른 곳 호환
        public event Action<string> Confirmed;

        /// <summary>
        /// Compared case-insensitively against "point" and "stamp"; any value other than stamp
        /// follows the point-mode limits and conversion in ConfirmButton_Click.
        /// </summary>
        private string earnState = "point";

        // 최소 사용 포인트
        private int minUsablePoint = 1000;

        /// <summary>
        /// Replaced by min_stamp from the server, and reset to 1 when a successful response lacks
        /// that key.
        /// </summary>
        private int minUsableStamp = 1;

        // API 데이터 마지막 조회 시간 (최소한의 API 호출을 위한 캐싱)
        private DateTime lastApiFetchTime = DateTime.MinValue;

        // 기본 생성자
        public PointInputForm()
        {
            // No parent here, so isFixing and earnState keep their defaults (false, point); the
            // Shown and Activated handlers and the server fetch are not wired in this path.
            SetupForm();
            this.Load += PointInputForm_Load;
            LoadPercentConfig();
        }

        // 매개변수를 받는 생성자
        public PointInputForm(Form2 _parentForm, string _mid, string _accessToken, string _refreshToken)
        {
            // Tokens are held per form instance; a refresh inside this form updates these copies.
            this.parentForm = _parentForm;
            this.userMid = _mid;
            this.accessToken = _accessToken;
            this.refreshToken = _refreshToken;

            // 부모 폼에서 isFixing 값과 earn_state 값 복사
            try
            {
                // Must run before SetupForm, which reads isFixing and earnState to set the title,
                // the expected-point panel's visibility and its row height. If reading them
                // throws, the defaults stay and the form still opens.
                if (parentForm != null)
                {
                    this.isFixing = parentForm.IsFixing;
                    this.earnState = parentForm.GetEarnState();
                    Console.WriteLine($"PointInputForm 초기화: isFixing={isFixing}, earnState={earnState}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Form2 값 가져오기 오류: " + ex.Message);
            }

            SetupForm();

            // Load fires before Shown, so positioning and the fixing alert happen before the
            // bring-to-front and the server fetch.
            this.Load += PointInputForm_Load;
            // Shown gets two handlers; this one is subscribed first, so BringToFront and Activate
            // run before FetchMinRequirements.
            this.Shown += PointInputForm_Shown;
            this.Activated += PointInputForm_Activated;
            // Reads the saved percent into currentPercent; the server's earn_percent, if fetched
            // later, overwrites it.
            LoadPercentConfig();

            // 폼 표시 후 최소 사용 포인트 조회
            this.Shown += (s, e) => FetchMinRequirements();
        }

        // API를 통해 최소 사용 포인트 정보 가져오기
        private void FetchMinRequirements()
        {
            // Two gates come before the request: a successful fetch less than five minutes ago
            // (for example three minutes ago) skips it, and so does the lack of a usable token.
            try
            {
                // 이미 API 데이터를 가져왔으면 건너뜀
                if (apiDataFetched)
                {
                    // 마지막 조회 시간 체크 (5분 이내면 재요청 안함)
                    if ((DateTime.Now - lastApiFetchTime).TotalMinutes < 5)
                    {
                        Console.WriteLine("최근에 API 데이터를 이미 가져왔습니다. 재요청을 건너뜁니다.");
                        return;
                    }
                }

                // Access Token 갱신 확인
                string currentAccessToken = GetValidAccessToken();
                // GetValidAccessToken runs here on the UI thread, so a needed refresh can stall
                // the form for up to its 30-second timeout. Null covers missing tokens, a failed
                // refresh and an unusable response; the fetch is then dropped with only a console
                // log.
                if (string.IsNullOrEmpty(currentAccessToken))
                {
                    Console.WriteLine("유효한 액세스 토큰을 가져올 수 없어 최소 요구사항 정보를 조회할 수 없습니다.");
                    return;
                }

                // 비동기로 API 요청 처리
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        // Runs on a thread-pool thread; no control may be touched here, which is
                        // why every field and UI update happens inside Invoke below.
                        string url = Config.APIDomain + "/my";

                        // TLS 버전 설정
                        System.Net.ServicePointManager.SecurityProtocol =
                            System.Net.SecurityProtocolType.Tls12 |           // TLS 1.2
                            System.Net.SecurityProtocolType.Tls11;            // TLS 1.1

                        // ServicePointManager.SecurityProtocol, set just above, is a process-wide
                        // static, so the assignment applies to every later HTTP request in the
                        // application.
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        request.Method = "GET";
                        request.Accept = "application/json";
                        // The token goes out as the bare header value with no scheme prefix.
                        request.Headers.Add("Authorization", currentAccessToken);
                        request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                        request.Timeout = 30000; // 30초 타임아웃

                        string responseText;

                        // Declared outside the try so the finally block can close it on every
                        // exit, including the early return for a non-OK status.
                        HttpWebResponse response = null;
                        try
                        {
                            response = (HttpWebResponse)request.GetResponse();

                            // HttpWebRequest throws WebException for error statuses, so this
                            // branch covers other non-200 successes such as 204; bodies of thrown
                            // failures are logged in the catch below.
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                Console.WriteLine("API 요청 실패: " + response.StatusCode.ToString());
                                return;
                            }

                            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                            {
                                responseText = reader.ReadToEnd();
                            }
                        }
                        catch (WebException ex)
                        {
                            Console.WriteLine("API 요청 웹 예외: " + ex.Message);
                            if (ex.Response != null)
                            {
                                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                                {
                                    string errorText = reader.ReadToEnd();
                                    Console.WriteLine("에러 응답: " + errorText);
                                }
                            }
                            // Every failure path returns without touching the form, so limits,
                            // percent and flags keep their previous values.
                            return;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("API 응답 처리 중 예외: " + ex.Message);
                            return;
                        }
                        finally
                        {
                            if (response != null)
                                response.Close();
                        }

                        // Reached only after a 200 response whose body was fully read, so
                        // responseText is assigned here.
                        Console.WriteLine("API 응답: " + responseText);

                        var serializer = new JavaScriptSerializer();
                        // Values arrive as boxed objects whose runtime type depends on the JSON,
                        // so each is read through Convert rather than cast. Malformed JSON throws
                        // and is logged by the outer catch; status must be present and convert to
                        // true.
                        Dictionary<string, object> responseData = serializer.Deserialize<Dictionary<string, object>>(responseText);

                        // status가 true이고 데이터가 있는지 확인
                        if (responseData != null && responseData.ContainsKey("status") &&
                            Convert.ToBoolean(responseData["status"]))
                        {
                            // 메인 스레드에서 UI 업데이트
                            this.Invoke((MethodInvoker)delegate {
                                // Invoke runs this on the UI thread and blocks the worker until it
                                // finishes; if the form has already closed, Invoke throws and the
                                // worker's outer catch logs it.
                                try
                                {
                                // 최소 사용 포인트 설정
                                if (responseData.ContainsKey("min_point"))
                                {
                                    // Each key is optional and a missing one keeps the current
                                    // value, except min_stamp, which falls back to 1. A
                                    // non-numeric value throws, skips the remaining updates and
                                    // leaves the cache flags unset.
                                    minUsablePoint = Convert.ToInt32(responseData["min_point"]);
                                    Console.WriteLine("최소 사용 가능 포인트: " + minUsablePoint);
                                }

                                if (responseData.ContainsKey("min_stamp"))
                                {
                                    minUsableStamp = Convert.ToInt32(responseData["min_stamp"]);
                                    Console.WriteLine("최소 사용 가능 스탬프: " + minUsableStamp);
                                }
                                else
                                {
                                    minUsableStamp = 1;
                                }

                                // 현재 적립률 설정
                                if (responseData.ContainsKey("earn_percent"))
                                {
                                    // Overrides the locally saved percent for this form only;
                                    // nothing here writes it back to the saved setting.
                                    currentPercent = Convert.ToInt32(responseData["earn_percent"]);
                                        Console.WriteLine("현재 적립률: " + currentPercent + "%");
                                }

                                // earn_state 정보 가져오기
                                if (responseData.ContainsKey("earn_state"))
                                {
                                    // earnState and isFixing can change here after the layout was
                                    // built, which is why the title, row height and expected-point
                                    // text are recomputed below.
                                    earnState = responseData["earn_state"].ToString();
                                    Console.WriteLine("적립 상태: " + earnState);
                                }

                                // is_fixing 정보 가져오기
                                if (responseData.ContainsKey("is_fixing"))
                                {
                                    isFixing = Convert.ToBoolean(responseData["is_fixing"]);
                                    Console.WriteLine("고정 상태: " + isFixing);
                                }

                                // API 데이터 캐싱 설정
                                apiDataFetched = true;
                                // The cache is marked only after every field above parsed, so a
                                // partial failure is not cached.
                                lastApiFetchTime = DateTime.Now;

                                // Order matters: the panel's visibility is set from the new
                                // earnState and isFixing first, then row 1 is resized so a hidden
                                // panel also gives up its 70 pixels.
                                UpdateMinUsablePointLabel();
                                // 서버의 적립 상태에 맞게 제목과 적립 예정 행 높이도 맞춘다
                                titleLabel.Text = earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase) ? "적립 스탬프 입력" : "결제 금액 입력";
                                UpdateExpectedPointRowHeight(!isFixing && this.earnState.Equals("point", StringComparison.OrdinalIgnoreCase));

                                    // Recomputes the expected points with the new percent for a
                                    // non-zero entry; for example 50,000 typed with earn_percent 3
                                    // now shows 1,500P.
                                    int currentValue = 0;
                                    if (!string.IsNullOrEmpty(txtPoints.Text) && txtPoints.Text != "0" &&
                                        int.TryParse(txtPoints.Text.Replace(",", ""), out currentValue))
                                    {
                                        UpdateExpectedPointLabel(currentValue);
                                    }
                                }
                                catch (Exception uiEx)
                                {
                                    Console.WriteLine("UI 업데이트 중 오류: " + uiEx.Message);
                                }
                            });
                        }
                        else
                        {
                            // A false or missing status leaves every limit and flag at its current
                            // value.
                            Console.WriteLine("API 응답에 필요한 데이터가 없습니다.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("API 요청 중 오류: " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("최소 요구사항 정보 요청 준비 중 오류: " + ex.Message);
            }
        }

        // 유효한 액세스 토큰 가져오기 (갱신이 필요한지 확인하고 필요하면 갱신)
        private string GetValidAccessToken()
        {
            // Returns the current token when its exp claim is more than ten minutes away,
            // otherwise posts the refresh token and swaps both tokens. Every failure returns null
            // instead of throwing, so callers need only a null check.
            try
            {
                // Both tokens are checked up front, so a still-valid access token with an empty
                // refresh token also yields null.
                if (string.IsNullOrEmpty(this.accessToken) || string.IsNullOrEmpty(this.refreshToken))
                {
                    Console.WriteLine("토큰 정보가 없어 갱신할 수 없습니다.");
                    return null;
                }

                // 액세스 토큰이 만료되었는지 확인
                if (!IsTokenRefreshNeeded(this.accessToken))
                {
                    Console.WriteLine("토큰이 유효합니다. 갱신이 필요하지 않습니다.");
                    return this.accessToken;
                }

                // 토큰 갱신 필요
                Console.WriteLine("토큰 갱신이 필요합니다. 갱신을 시도합니다.");

                // 토큰 갱신 API 요청
                string url = Config.APIDomain + "/auth/refresh";

                // TLS 버전 설정
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls12 |           // TLS 1.2
                    System.Net.SecurityProtocolType.Tls11;            // TLS 1.1

                // A synchronous request with a 30-second timeout; because FetchMinRequirements
                // calls this on the UI thread, the form does not respond while it waits.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)";
                request.Timeout = 30000; // 30초 타임아웃

                // JSON 요청 본문 생성
                string postData = string.Format("{{\"refresh_token\":\"{0}\"}}", refreshToken.Replace("\"", "\\\""));
                // The body built above has the shape {"refresh_token":"<token>"}; ContentLength is
                // taken from the UTF-8 byte count and must be set before the request stream is
                // opened.
                byte[] data = Encoding.UTF8.GetBytes(postData);
                request.ContentLength = data.Length;

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                string responseText;

                HttpWebResponse response = null;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();

                    // Same pattern as the /my request: a non-200 status without an exception
                    // returns null, and the finally closes the response on every path.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Console.WriteLine("토큰 갱신 실패: " + response.StatusCode.ToString());
                        return null;
                    }

                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        responseText = reader.ReadToEnd();
                    }
                }
                catch (WebException ex)
                {
                    Console.WriteLine("토큰 갱신 웹 예외: " + ex.Message);
                    if (ex.Response != null)
                    {
                        using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            string errorText = reader.ReadToEnd();
                            Console.WriteLine("토큰 갱신 에러 응답: " + errorText);
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("토큰 갱신 응답 처리 중 예외: " + ex.Message);
                    return null;
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }

                // 응답 처리
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Response keys are camelCase (accessToken, refreshToken), unlike the snake_case
                // key sent; both must be present, or the stored tokens stay unchanged and null is
                // returned.
                Dictionary<string, object> responseData = serializer.Deserialize<Dictionary<string, object>>(responseText);

                if (responseData.ContainsKey("accessToken") && responseData.ContainsKey("refreshToken"))
                {
                    // 새 토큰 저장
                    string newAccessToken = responseData["accessToken"].ToString();
                    string newRefreshToken = responseData["refreshToken"].ToString();

                    // 폼의 토큰 변수 업데이트
                    this.accessToken = newAccessToken;
                    // The refresh token is replaced too, so this form's next refresh sends the new
                    // one.
                    this.refreshToken = newRefreshToken;

                    Console.WriteLine("토큰 갱신 성공");
                    return newAccessToken;
                }
                else
                {
                    Console.WriteLine("토큰 갱신 실패: 응답에 토큰 정보가 없습니다.");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("토큰 갱신 중 오류: " + ex.Message);
                return null;
            }
        }

        // 토큰 갱신 필요 여부 확인
        private bool IsTokenRefreshNeeded(string token)
        {
            // Decodes the JWT payload without checking its signature and reads only exp. Any doubt
            // (empty, not three dot-separated parts, bad Base64, bad JSON, no exp) answers true,
            // so the caller refreshes.
            if (string.IsNullOrEmpty(token)) return true;

            try
            {
                // JWT 토큰의 페이로드 부분 추출
                string[] parts = token.Split('.');
                if (parts.Length != 3)
                {
                    // JWT 형식이 아니면 갱신 필요
                    return true;
                }

                // 페이로드 디코딩 (Base64)
                string base64 = parts[1];
                // JWT segments use the URL-safe Base64 alphabet without padding; mapping - and _
                // back to + and / lets Convert.FromBase64String read it.
                base64 = base64.Replace('-', '+').Replace('_', '/');

                // 패딩 추가
                switch (base64.Length % 4)
                {
                    // Padding restores a multiple of four: a 22-character segment gets "==" and a
                    // 23-character one "=", both reaching 24; a remainder of 1 cannot come from
                    // valid Base64, so it counts as malformed.
                    case 0: break;
                    case 2: base64 += "=="; break;
                    case 3: base64 += "="; break;
                    default: return true; // 잘못된 형식
                }

                byte[] payloadBytes = Convert.FromBase64String(base64);
                string payloadJson = Encoding.UTF8.GetString(payloadBytes);

                // JSON 데이터 파싱
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                Dictionary<string, object> payload = serializer.Deserialize<Dictionary<string, object>>(payloadJson);

                // For example, exp 900 seconds ahead gives 900 < 600, false, and the token is
                // reused; 300 seconds ahead or already past gives true and a refresh.
                if (payload.ContainsKey("exp"))
                {
                    // 만료 시간 확인
                    long exp = Convert.ToInt64(payload["exp"]);

                    // Unix timestamp를 DateTime으로 변환
                    DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // exp is in seconds since the Unix epoch in UTC; using UtcNow keeps the
                    // comparison independent of the local time zone.
                    long currentTimeSeconds = (long)(DateTime.UtcNow - unixEpoch).TotalSeconds;

                    // 1) 이미 만료된 경우
                    // 2) 또는 10분(600초) 이내에 만료될 예정인 경우
                    return (exp - currentTimeSeconds) < 600;
                }

                // exp 클레임이 없으면 갱신 필요
                return true;
            }
            catch
            {
                // 토큰 파싱 실패 시 갱신 필요
                return true;
            }
        }

        private void SetupForm()
        {
            // Builds the whole control tree in code for a fixed 450x550 borderless window, whose
            // border OnPaint draws; layout stays suspended until every row and keypad button is
            // added.
            this.SuspendLayout();

            this.ClientSize = new Size(450, 550);
            this.FormBorderStyle = FormBorderStyle.None;
            // With a manual start position, the form keeps whatever Location
            // PositionFormRelativeToParent assigns in Load.
            this.StartPosition = FormStartPosition.Manual;
            this.Name = "PointInputForm";
            this.BackColor = Color.White;
            // TopMost keeps the keypad above other windows; the Shown and Activated handlers add
            // BringToFront on top of this.
            this.TopMost = true;

            // Children go into rows 0 to 3 (title, expected points, input, keypad);
            // UpdateExpectedPointRowHeight resizes row 1 by index, so this order must be kept.
            mainPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 5,
                ColumnCount = 1,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };

            // 행 높이 조정: 타이틀은 60px, 포인트 표시는 70px, 입력창은 75px
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));  // 타이틀 행
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));  // 적립금 표시 행
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 75F));  // 입력창 + 에러 메시지 행 (넉넉하게)
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));  // 키패드 행

            // 타이틀 레이블
            titleLabel = new Label
            {
                Text = "결제 금액 입력",
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Margin = new Padding(0),  // 여백 제거
                Padding = new Padding(0)  // 패딩 제거
            };

            // 적립 상태에 따라 타이틀 텍스트 변경
            if (!string.IsNullOrEmpty(this.earnState) && this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
            {
                // earnState here already holds the parent's value or the default, because the
                // constructor copies it before calling SetupForm.
                titleLabel.Text = "적립 스탬프 입력";
            }

            // Visible only in point mode with fixing off, the same condition
            // UpdateExpectedPointLabel and the row-height call use, so the three agree at start.
            Panel pointsPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(10, 5, 10, 5),  // 상하 여백 조정
                Padding = new Padding(2),  // 패딩 증가로 높이 확보
                BackColor = Color.White,
                BorderStyle = BorderStyle.None,
                Visible = !isFixing && this.earnState.Equals("point", StringComparison.OrdinalIgnoreCase)
            };

            expectedPointLabel = new Label
            {
                Text = "적립 예정 포인트: 0P | 적립률: 0%",
                Font = new Font("맑은 고딕", 12, FontStyle.Bold),
                ForeColor = Config.publicColor,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                AutoSize = false
            };
            // pointsPanel becomes the label's Parent, and several methods toggle
            // expectedPointLabel.Parent.Visible to show or hide the whole row.
            pointsPanel.Controls.Add(expectedPointLabel);
            
            // minUsablePointLabel 초기화 - 화면에는 표시하지 않음
            minUsablePointLabel = new Label();

            Panel txtPointsPanel = new Panel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0),    // 여백 제거
                Padding = new Padding(0),   // 패딩 제거
                BackColor = Color.White
            };

            txtPoints = new TextBox
            {
                TextAlign = HorizontalAlignment.Center,
                Font = new Font("맑은 고딕", 24, FontStyle.Bold),
                Text = "0",
                BorderStyle = BorderStyle.None,
                BackColor = Color.White,
                Width = 420,
                Height = 45,
                Location = new Point(15, 10)  // 위치 조정
            };
            // ReadOnly blocks typing and pasting, so the keypad handlers are the only way the
            // value changes; clearing the selection on focus keeps the number from showing
            // highlighted.
            txtPoints.ReadOnly = true;
            txtPoints.GotFocus += (s, e) => txtPoints.SelectionLength = 0;
            txtPointsPanel.Controls.Add(txtPoints);
            
            // 텍스트박스의 위치를 계산하여 패널의 중앙에 두기
            txtPoints.Location = new Point(
                txtPoints.Location.X,
                (txtPointsPanel.ClientSize.Height - txtPoints.Height) / 2
            );
            
            // 패널의 리사이즈 이벤트에 핸들러 추가 - 텍스트박스가 항상 중앙에 있도록
            txtPointsPanel.Resize += (s, e) => {
                // The panel's real height is known only after layout, so the centring above uses
                // the pre-layout size and this handler re-centres vertically on every resize;
                // errorLabel is not moved by it.
                txtPoints.Location = new Point(
                    txtPoints.Location.X,
                    (txtPointsPanel.ClientSize.Height - txtPoints.Height) / 2
                );
            };

            // 에러 레이블 - 입력창 아래에 배치
            errorLabel = new Label
            {
                ForeColor = Color.Red,
                Font = new Font("맑은 고딕", 9),
                Visible = false,
                Location = new Point(15, txtPoints.Bottom + 2),  // 입력창 바로 아래에 배치
                Size = new Size(420, 18),
                TextAlign = ContentAlignment.MiddleCenter
            };
            // errorLabel's position is fixed from txtPoints.Bottom at build time and sits in the
            // same 75-pixel row as the input.
            txtPointsPanel.Controls.Add(errorLabel);

            // The six percent rows are all 20F, so the height left after the two 5-pixel
            // separators is split equally, one sixth each.
            TableLayoutPanel keypadPanel = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 8,  // 4행 입력 버튼 + 2행 구분선 + 2행 확인/취소 버튼
                ColumnCount = 3,
                Margin = new Padding(0),
                Padding = new Padding(0),
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None
            };
            
            // 행 스타일 재설정
            keypadPanel.RowStyles.Clear();
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));  // 입력 패드 1행
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));  // 입력 패드 2행
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));  // 입력 패드 3행
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));  // 입력 패드 4행
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));  // 구분선 1
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));  // 확인 버튼
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));  // 구분선 2
            keypadPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));  // 취소 버튼
            
            // 열 스타일 재설정
            keypadPanel.ColumnStyles.Clear();
            for (int col = 0; col < 3; col++)
            {
                keypadPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33F));
            }

            // 공통 라인 색상 - 버튼 사이 라인을 더 부드럽고 단아하게 만듦
            Color lineColor = Color.FromArgb(220, 220, 220); // 부드러운 회색 라인
            
            // 키패드 전체 패널에 배경색 설정하여 라인 색상 표시
            keypadPanel.BackColor = lineColor;
            
            // 숫자 버튼 생성 (1-9) - 화이트 배경, 부드러운 라인
            for (int i = 0; i < 9; i++)
            {
                // The 1-pixel margin lets the light grey panel background show through as grid
                // lines between buttons.
                Button btn = new Button
                {
                    Text = (i + 1).ToString(),
                    Dock = DockStyle.Fill,
                    FlatStyle = FlatStyle.Flat,
                    Font = new Font("맑은 고딕", 21),
                    Margin = new Padding(1),  // 마진 증가로 라인 효과
                    BackColor = Color.White,
                    FlatAppearance = { 
                        BorderSize = 0,
                        BorderColor = lineColor
                    }
                };
                btn.Click += NumberButton_Click;
                // Placement i % 3, i / 3 gives a phone-style grid: i = 4 (label "5") goes to
                // column 1, row 1, and i = 8 (label "9") to column 2, row 2.
                keypadPanel.Controls.Add(btn, (i % 3), i / 3);
            }

            // C, 0, 00 버튼 - C(지움) 버튼은 빨간색, 나머지는 화이트, 부드러운 라인
            Button btnClear = new Button
            {
                Text = "C",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21),
                Margin = new Padding(1),  // 마진 증가로 라인 효과
                BackColor = Color.FromArgb(231, 76, 60),  // 빨간색
                ForeColor = Color.White,
                FlatAppearance = { 
                    BorderSize = 0,
                    BorderColor = lineColor
                }
            };
            btnClear.Click += ClearButton_Click;

            Button btn0 = new Button
            {
                Text = "0",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21),
                Margin = new Padding(1),  // 마진 증가로 라인 효과
                BackColor = Color.White,
                FlatAppearance = { 
                    BorderSize = 0,
                    BorderColor = lineColor
                }
            };
            // Shares NumberButton_Click, which appends the button's Text, so pressing "0" on an
            // entry of 0 keeps it 0.
            btn0.Click += NumberButton_Click;

            Button btnDoubleZero = new Button
            {
                Text = "00",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21),
                Margin = new Padding(1),  // 마진 증가로 라인 효과
                BackColor = Color.White,
                FlatAppearance = { 
                    BorderSize = 0,
                    BorderColor = lineColor
                }
            };
            // Same steps as NumberButton_Click with "00" appended, and an entry of 0 stays 0.
            // Example: 1,234 becomes 123400, shown as 123,400; 99,999,999 plus "00" overflows int,
            // TryParse fails and the press is ignored.
            btnDoubleZero.Click += (s, e) =>
            {
                string currentText = txtPoints.Text.Replace(",", "");
                if (currentText == "0")
                {
                    currentText = "0";
                }
                else
                {
                    currentText += "00";
                }

                int value;
                if (int.TryParse(currentText, out value))
                {
                    // A press that would exceed 99,999 stamps, or 99,999,999 in point mode, is
                    // dropped without a message, so the text keeps its last valid value.
                    bool valid = false;
                    if (!string.IsNullOrEmpty(this.earnState) && this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                    {
                        valid = value <= 99999;
                    }
                    else
                    {
                        valid = value <= 99999999;
                    }

                    if (valid)
                    {
                        txtPoints.Text = value.ToString("#,##0");
                        ValidateInput();
                        UpdateExpectedPointLabel(value); // 입력할 때마다 예상 포인트 업데이트
                    }
                }
            };

            // C, 0 and 00 fill row 3, under the 1 to 9 grid.
            keypadPanel.Controls.Add(btnClear, 0, 3);
            keypadPanel.Controls.Add(btn0, 1, 3);
            keypadPanel.Controls.Add(btnDoubleZero, 2, 3);

            // 버튼 사이에 구분선 추가 - 배경색으로 처리해서 더 부드럽게
            
            // 입력 버튼과 확인 버튼 사이 구분선 (행 4)
            Panel separatorPanel1 = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = lineColor,
                Margin = new Padding(0)
            };
            // The separators and the confirm and cancel buttons each span all three columns.
            keypadPanel.Controls.Add(separatorPanel1, 0, 4);
            keypadPanel.SetColumnSpan(separatorPanel1, 3);

            // 확인 버튼 - 공통 색상 배경
            Button btnConfirm = new Button
            {
                Text = "확인",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21),
                Margin = new Padding(0),
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                FlatAppearance = { 
                    BorderSize = 0,
                    BorderColor = lineColor
                }
            };
            btnConfirm.Click += ConfirmButton_Click;
            keypadPanel.Controls.Add(btnConfirm, 0, 5);
            keypadPanel.SetColumnSpan(btnConfirm, 3);

            // 확인 버튼과 취소 버튼 사이 구분선 (행 6)
            Panel separatorPanel2 = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = lineColor,
                Margin = new Padding(0)
            };
            keypadPanel.Controls.Add(separatorPanel2, 0, 6);
            keypadPanel.SetColumnSpan(separatorPanel2, 3);

            // 취소 버튼
            Button btnCancel = new Button
            {
                Text = "취소",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21),
                Margin = new Padding(0),
                BackColor = Color.FromArgb(231, 76, 60),
                ForeColor = Color.White,
                FlatAppearance = { 
                    BorderSize = 0,
                    BorderColor = lineColor
                }
            };
            btnCancel.Click += CancelButton_Click;
            keypadPanel.Controls.Add(btnCancel, 0, 7);
            keypadPanel.SetColumnSpan(btnCancel, 3);

            mainPanel.Controls.Add(titleLabel, 0, 0);
            mainPanel.Controls.Add(pointsPanel, 0, 1);
            mainPanel.Controls.Add(txtPointsPanel, 0, 2);
            // The keypad row takes all height left after the fixed 60 + 70 + 75 rows: 345 pixels
            // of the 550-pixel client area, or 415 when row 1 is collapsed to 0.
            mainPanel.Controls.Add(keypadPanel, 0, 3);

            // 행 스타일 재설정 (4개 행 사용)
            mainPanel.RowStyles.Clear();
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));  // 타이틀 행
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));  // 적립금 표시 행
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 75F));  // 입력창 + 에러 메시지 행 (넉넉하게)
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));  // 키패드 행

            this.Controls.Add(mainPanel);
            // ResumeLayout(false) defers the pending layout; UpdateExpectedPointRowHeight below
            // calls PerformLayout after it may have collapsed row 1.
            this.ResumeLayout(false);
            
            // 행 높이 완성 후에 적립 예정 패널 크기 업데이트
            UpdateExpectedPointRowHeight(!isFixing && this.earnState.Equals("point", StringComparison.OrdinalIgnoreCase));
            // Both constructors run LoadPercentConfig only after SetupForm, so this first label is
            // built with currentPercent still 0 and reads 0P at 0% until a keypress or server
            // response refreshes it.
            UpdateMinUsablePointLabel(); // 초기 적립 예정 포인트 표시 갱신
        }

        // 적립 예정 포인트 표시 갱신 (minUsablePointLabel은 표시하지 않음)
        private void UpdateMinUsablePointLabel()
        {
            // In stamp mode the whole expected-point panel is hidden and nothing is computed.
            // Otherwise it recomputes from the current text, then sets visibility to !isFixing,
            // overriding what UpdateExpectedPointLabel just set; the row height is handled
            // separately.
            if (expectedPointLabel != null)
            {
                // stamp 모드이면 숨김
                if (this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    if (expectedPointLabel.Parent != null)
                    {
                        expectedPointLabel.Parent.Visible = false;
                    }
                    return;
                }
                
                // 현재 입력값으로 예상 포인트 계산 (UI 업데이트)
                int value = int.TryParse(txtPoints.Text.Replace(",", ""), out value) ? value : 0;
                // An empty or unparsable text counts as 0, which shows 0P.
                UpdateExpectedPointLabel(value);
                
                // 예상 포인트 패널 표시
                if (expectedPointLabel.Parent != null)
                {
                    expectedPointLabel.Parent.Visible = !isFixing; // isFixing이 아닐 때만 표시
                }
            }
        }

        private void PointInputForm_Load(object sender, EventArgs e)
        {
            // Positions the form first; when fixing is on, a modal alert follows before the form
            // appears, with the extra sentence about immediate earning only in point mode.
            PositionFormRelativeToParent();

            // 적립 고정 중일 때 알림 표시
            if (isFixing)
            {
                string message = "포인트/스탬프 고정 중입니다.\n";
                if (!string.IsNullOrEmpty(this.earnState) && this.earnState.Equals("point", StringComparison.OrdinalIgnoreCase))
                {
                    message += "퍼센트 계산 없이 입력한 값이 즉시 적립됩니다.";
                }

                // ShowDialog blocks Load until the alert is closed, so Shown, and with it the
                // server fetch, waits too.
                using (var alertForm = new CustomAlertForm(message, "알림"))
                {
                    alertForm.ShowDialog();
                }
            }
        }

        private void PointInputForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // Activate gives the keypad focus as soon as it appears; errors are only logged,
                // so a failure here never stops the form from showing.
                this.BringToFront();
                this.Activate();
                Console.WriteLine("PointInputForm 표시 - 최상위로 가져오기");
            }
            catch (Exception ex)
            {
                Console.WriteLine("PointInputForm 표시 핸들러 오류: " + ex.Message);
            }
        }

        private void PointInputForm_Activated(object sender, EventArgs e)
        {
            try
            {
                // Runs on every activation, keeping the form in front whenever it regains focus.
                this.BringToFront();
                Console.WriteLine("PointInputForm 활성화 - 최상위로 가져오기");
            }
            catch (Exception ex)
            {
                Console.WriteLine("PointInputForm 활성화 핸들러 오류: " + ex.Message);
            }
        }

        private void PositionFormRelativeToParent()
        {
            // Tries in order: centred above the parent with a 45-pixel gap, centred below with 10,
            // to the right, to the left; then clamps to the working area. Example: parent at (500,
            // 700), 300x100, form 450x550 gives X = 500 - (450 - 300) / 2 = 425 and Y = 700 - 550
            // - 45 = 105.
            if (parentForm != null)
            {
                Point parentLoc = parentForm.Location;
                Size parentSize = parentForm.Size;

                Rectangle workingArea = Screen.FromControl(parentForm).WorkingArea;

                Point newLoc = new Point(
                    parentLoc.X - (this.Width - parentSize.Width) / 2,
                    parentLoc.Y - this.Height - 45
                );

                // Each fallback is tried only when the one before leaves the working area; the
                // left placement is taken without a fit check, and the clamping below pulls any
                // result back on screen.
                if (newLoc.Y < workingArea.Top)
                {
                    newLoc = new Point(
                        parentLoc.X - (this.Width - parentSize.Width) / 2,
                        parentLoc.Y + parentSize.Height + 10
                    );

                    if (newLoc.Y + this.Height > workingArea.Bottom)
                    {
                        newLoc = new Point(
                            parentLoc.X + parentSize.Width + 10,
                            parentLoc.Y
                        );

                        if (newLoc.X + this.Width > workingArea.Right)
                        {
                            newLoc = new Point(
                                parentLoc.X - this.Width - 10,
                                parentLoc.Y
                            );
                        }
                    }
                }

                // Clamping runs for every placement; when the form is larger than the working
                // area, the later Right and Bottom checks win and align it to those edges.
                if (newLoc.X < workingArea.Left)
                    newLoc.X = workingArea.Left;
                if (newLoc.X + this.Width > workingArea.Right)
                    newLoc.X = workingArea.Right - this.Width;

                if (newLoc.Y < workingArea.Top)
                    newLoc.Y = workingArea.Top;
                if (newLoc.Y + this.Height > workingArea.Bottom)
                    newLoc.Y = workingArea.Bottom - this.Height;

                this.Location = newLoc;
            }
            else
            {
                // Without a parent there is nothing to anchor to, so the form falls back to
                // centring on the screen. StartPosition is already applied by Load, so it is
                // centred directly.
                this.CenterToScreen();
            }
        }

        // 저장된 퍼센트 설정 불러오기 (이전 버전의 AppData 파일은 이전 후 삭제)
        private void LoadPercentConfig()
        {
            // The setting from Config wins; only when Config reports none does the method look for
            // the legacy text file in the user's roaming application data folder. Any exception is
            // logged and currentPercent keeps its prior value.
            try
            {
                // 1) 먼저 Config 클래스의 메서드를 사용해 지속형태로 저장된 퍼센트 설정 확인
                int persistedPercent;
                if (Config.GetPercentSetting(out persistedPercent))
                {
                    currentPercent = persistedPercent;
                    return;
                }

                // 2) 이전 파일 기반 설정 확인 (이전 버전과의 호환성 위해)
                string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string rallazaFolder = Path.Combine(appDataFolder, "Rallaza");
                string configFile = Path.Combine(rallazaFolder, "percent_config.txt");

                if (File.Exists(configFile))
                {
                    string[] lines = File.ReadAllLines(configFile);
                    if (lines.Length > 0)
                    {
                        // Only the first line is read as key=value, and the key is ignored:
                        // "percent=5" sets 5, while a line with two = signs or a non-numeric value
                        // is skipped and the file is kept.
                        string[] parts = lines[0].Split('=');
                        if (parts.Length == 2 && int.TryParse(parts[1], out persistedPercent))
                        {
                            currentPercent = persistedPercent;

                            // Config 클래스를 통해 지속형태 저장소에도 저장
                            Config.SavePercentSetting(persistedPercent);

                            // 이전 설정 파일 삭제
                            try
                            {
                                // Deleted after the value is handed to Config.SavePercentSetting;
                                // a failed delete is only logged, and later loads check the Config
                                // setting first.
                                File.Delete(configFile);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("기존 설정 파일 삭제 실패: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("퍼센트 설정 불러오기 실패: " + ex.Message);
                // 오류 발생 시 계속 진행
            }
        }

        private void NumberButton_Click(object sender, EventArgs e)
        {
            // Appends the pressed digit to the comma-free text, replacing a lone 0: 0 then 7 gives
            // 7, and 1,234 then 5 gives 12345, shown as 12,345.
            Button btn = sender as Button;
            if (btn != null)
            {
                string currentText = txtPoints.Text.Replace(",", "");
                if (currentText == "0")
                {
                    currentText = btn.Text;
                }
                else
                {
                    currentText += btn.Text;
                }

                int value;
                if (int.TryParse(currentText, out value))
                {
                    // Stamp entries stop at 99,999 and others at 99,999,999; a digit beyond the
                    // cap is dropped silently, so 99,999 stamps then 1 stays 99,999. Strings that
                    // overflow int fail TryParse and are dropped the same way.
                    bool valid = false;
                    if (!string.IsNullOrEmpty(this.earnState) && this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                    {
                        valid = value <= 99999;
                    }
                    else
                    {
                        valid = value <= 99999999;
                    }

                    if (valid)
                    {
                        txtPoints.Text = value.ToString("#,##0");
                        // ValidateInput reads the text just written, so it must come after the
                        // assignment.
                        ValidateInput();
                        UpdateExpectedPointLabel(value); // 입력할 때마다 예상 포인트 업데이트
                    }
                }
            }
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            // Resets to the same "0" text the form starts with, which ValidateInput and
            // ConfirmButton_Click treat as no entry.
            txtPoints.Text = "0";
            errorLabel.Visible = false;
            UpdateExpectedPointLabel(0); // 초기화 시 예상 포인트도 초기화
        }

        private void ValidateInput()
        {
            // Only toggles the inline error label and never blocks input; ConfirmButton_Click
            // repeats the same checks with message boxes. The literal text "0" counts as no entry,
            // so no error shows.
            if (string.IsNullOrEmpty(txtPoints.Text) || txtPoints.Text == "0")
            {
                errorLabel.Visible = false;
                return;
            }

            int value;
            if (int.TryParse(txtPoints.Text.Replace(",", ""), out value))
            {
                if (!string.IsNullOrEmpty(this.earnState) && this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    if (value < 1)
                    {
                        errorLabel.Text = "최소 1 스탬프 이상 입력해주세요.";
                        errorLabel.Visible = true;
                    }
                    else if (value > 99999)
                    {
                        errorLabel.Text = "최대 99,999 스탬프까지 입력 가능합니다.";
                        errorLabel.Visible = true;
                    }
                    else
                    {
                        errorLabel.Visible = false;
                    }
                    return;
                }

                // The point-mode minimum here is a fixed 1,000: typing 5 shows the error until the
                // entry reaches 1,000.
                if (value < 1000)
                {
                    errorLabel.Text = "최소 1,000원 이상 입력해주세요.";
                    errorLabel.Visible = true;
                }
                else if (value > 99999999)
                {
                    errorLabel.Text = "최대 99,999,999원까지 입력 가능합니다.";
                    errorLabel.Visible = true;
                }
                else
                {
                    errorLabel.Visible = false;
                }
            }
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            // An untouched or cleared entry ("0") gets a mode-specific prompt and the form stays
            // open.
            if (string.IsNullOrEmpty(txtPoints.Text) || txtPoints.Text == "0")
            {
                string emptyMessage = !string.IsNullOrEmpty(this.earnState) && this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)
                    ? "스탬프를 입력해주세요."
                    : "포인트를 입력해주세요.";
                MessageBox.Show(emptyMessage, "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int originalPoint;
            if (int.TryParse(txtPoints.Text.Replace(",", ""), out originalPoint))
            {
                if (!string.IsNullOrEmpty(this.earnState) && this.earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase))
                {
                    if (originalPoint < 1)
                    {
                        MessageBox.Show("최소 1 스탬프 이상 입력해주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (originalPoint > 99999)
                    {
                        MessageBox.Show("최대 99,999 스탬프까지 입력 가능합니다.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // Stamps are reported multiplied by 100: 3 stamps are sent as 300, and the
                    // 99,999 cap keeps the result (9,999,900) within int.
                    originalPoint *= 100;
                }
                else
                {
                    if (originalPoint < 1000)
                    {
                        MessageBox.Show("최소 1,000원 이상 입력해주세요.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (originalPoint > 99999999)
                    {
                        MessageBox.Show("최대 99,999,999원까지 입력 가능합니다.", "알림", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // Conversion applies only with a positive percent and fixing off; with fixing
                    // on or a percent of 0, the typed amount itself is reported. Example: 50,000
                    // at 3% reports 1,500.
                    if (currentPercent > 0 && !isFixing && originalPoint > 0)
                    {
                        originalPoint = CalculatePointWithPercent(originalPoint);
                    }
                }

                // Both events carry the same number, one as int and one as a comma-grouped string;
                // handlers run before Close is called.
                string formattedValue = originalPoint.ToString("#,##0");

                // 새 방식 이벤트 (int 기반)
                PointConfirmed?.Invoke(this, new PointConfirmedEventArgs(originalPoint));
                // 폼2 호환 이벤트 (문자열 기반)
                Confirmed?.Invoke(formattedValue);
                // Close runs even with no handler attached, in which case the value goes nowhere.
                this.Close();
            }
        }

        private int CalculatePointWithPercent(int originalPoint)
        {
            // Multiplies by percent / 100 in decimal and rounds with Math.Round's default banker's
            // rounding: 12,345 at 3% is 370.35, giving 370, and 1,050 at 5% is 52.5, giving 52,
            // the nearest even.
            if (originalPoint == 0) return 0;

            decimal percentValue = (decimal)currentPercent / 100m;
            int calculatedPoint = (int)Math.Round(originalPoint * percentValue);
            return calculatedPoint;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Closes without raising either event, so subscribers hear nothing for a cancelled
            // entry.
            this.Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // With no system border, a 1-pixel grey frame is drawn; Width - 1 and Height - 1 keep
            // the right and bottom lines inside the drawable area.
            using (Pen pen = new Pen(Color.Gray, 1))
            {
                e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        private void UpdateExpectedPointLabel(int amount)
        {
            // Shows the label only in point mode with fixing off, with the same figure
            // ConfirmButton_Click will report; at percent 0 it shows the raw amount, such as
            // 20,000P at 0%. It needs SetupForm to have run, since it uses the label's parent
            // panel.
            if (!isFixing && this.earnState.Equals("point", StringComparison.OrdinalIgnoreCase))
            {
                int expectedPoint = amount;
                if (currentPercent > 0)
                {
                    expectedPoint = CalculatePointWithPercent(amount);
                }
                expectedPointLabel.Text = string.Format("적립 예정 포인트: {0:#,##0}P | 적립률: {1}%", expectedPoint, currentPercent);
                expectedPointLabel.Parent.Visible = true;
            }
            else
            {
                // 포인트 모드가 아니면 숨김
                expectedPointLabel.Parent.Visible = false;
            }
        }
        
        private void UpdateExpectedPointRowHeight(bool show)
        {
            // Replaces row 1's style rather than editing it, then forces layout so the keypad row
            // grows or shrinks at once: 70 pixels when shown, 0 when hidden. The guard skips the
            // call until the layout exists.
            if (mainPanel != null && mainPanel.RowStyles.Count > 1)
            {
                if (show)
                {
                    // 표시: 70px
                    mainPanel.RowStyles[1] = new RowStyle(SizeType.Absolute, 70F);
                }
                else
                {
                    // 숨기기: 높이 0
                    mainPanel.RowStyles[1] = new RowStyle(SizeType.Absolute, 0F);
                }
                mainPanel.PerformLayout();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only when assigned; base.Dispose then releases the child
            // controls built in SetupForm.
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
            // PointInputForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "PointInputForm";
            this.Text = "PointInputForm";
            this.Load += new System.EventHandler(this.PointInputForm_Load);
            this.ResumeLayout(false);

        }
    }
}
