/*
 * Receives raw WebSocket text and parses it as a JSON object. On the owning form's UI thread, it
 * either drives a single floating TabletStatusForm or passes a legacy point request to an approval
 * callback supplied by the caller. ProcessMessage is the only entry point and runs all work
 * through BeginInvoke on the constructor's form, so every Application.OpenForms scan and window
 * change happens on that form's thread. Messages with non-empty mid and status take the tablet
 * path, which reads tokens out of the form by reflection and then creates, updates or closes the
 * status window. Messages with request_id, point and a phone_number key take the approval path,
 * anything else is only logged, and errors end as console output.
 */
using System;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace PointManagement
{
    public class WebSocketSync
    {
        /// <summary>
        /// Target for BeginInvoke; the tablet path also casts it to Form2 and reads that form's
        /// non-public fields.
        /// </summary>
        private Form form;
        /// <summary>
        /// Called with request_id, phone_number and point, in that order, as the strings read from
        /// the message.
        /// </summary>
        private Action<string, string, string> handleApprovalAction;

        public WebSocketSync(Form form, Action<string, string, string> handleApproval)
        {
            this.form = form;
            this.handleApprovalAction = handleApproval;
        }

        public void ProcessMessage(string message)
        {
            // BeginInvoke queues the lambda on the form's UI thread and returns at once, so a
            // caller on a socket thread is not blocked and never sees exceptions raised while the
            // message is handled.
            form.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    // 웹소켓 메시지 수신 로그
                    Console.WriteLine("웹소켓 메시지 수신됨!");
                    // Logs the length, then either the first 50 characters plus an ellipsis or the
                    // whole text when it has 50 characters or fewer.
                    Console.WriteLine("메시지 길이: " + (message != null ? message.Length.ToString() : "null"));
                    
                    // 메시지 미리보기
                    if (message != null && message.Length > 50)
                    {
                        Console.WriteLine("메시지 내용 미리보기: " + message.Substring(0, 50) + "...");
                    }
                    else
                    {
                        Console.WriteLine("메시지 전체 내용: " + message);
                    }
                    
                    // 빈 메시지 확인
                    if (string.IsNullOrEmpty(message))
                    {
                        Console.WriteLine("===============================================");
                        Console.WriteLine("경고: 빈 메시지가 수신되었습니다.");
                        Console.WriteLine("===============================================");
                        // Null or empty text stops here. The next check also drops any message
                        // whose text contains PING, PONG or "?bad MASK" anywhere, including a JSON
                        // payload that merely holds one of those substrings.
                        return;
                    }
                    
                    // WebSocket 헬스체크 메시지 무시
                    if (message != null && (message.Contains("PING") || message.Contains("PONG") || message.Contains("?bad MASK")))
                    {
                        // 헬스체크 메시지는 무시하고 리턴
                        return;
                    }
                    
                    // The payload must be a JSON object; an array, a scalar or malformed text
                    // throws and lands in the outer catch at the end.
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Dictionary<string, object> jsonObj = serializer.Deserialize<Dictionary<string, object>>(message);

                    // 새로운 웹소켓 구조: action = "tablet_status", mid, status, phone
                    string mid = jsonObj.ContainsKey("mid") ? jsonObj["mid"].ToString() : null;
                    // A missing key leaves the value null, and for phone a JSON null does too.
                    // Numbers arrive as numeric objects, so ToString yields their text, e.g.
                    // "mid": 1024 becomes "1024".
                    string phone = jsonObj.ContainsKey("phone") ? jsonObj["phone"]?.ToString() : null;
                    string status = jsonObj.ContainsKey("status") ? jsonObj["status"].ToString() : null;

                    // 기존 구조도 유지 (하위 호환성)
                    string reqID = jsonObj.ContainsKey("request_id") ? jsonObj["request_id"].ToString() : null;
                    // Legacy keys; phone_number is kept even when empty, because the legacy branch
                    // only requires the key to be present.
                    string phoneNumber = jsonObj.ContainsKey("phone_number") ? jsonObj["phone_number"].ToString() : null;
                    string pointStr = jsonObj.ContainsKey("point") ? jsonObj["point"].ToString() : null;

                    // 디버깅용 상세 로그
                    Console.WriteLine("JSON 파싱 결과:");
                    Console.WriteLine("새 구조 - mid: " + (mid ?? "null") + ", phone: " + (phone ?? "null") + ", status: " + (status ?? "null"));
                    Console.WriteLine("기존 구조 - request_id: " + (reqID ?? "null") + ", phone_number: " + (phoneNumber ?? "null") + ", point: " + (pointStr ?? "null"));

                    // 새로운 웹소켓 구조 처리 조건: mid와 status가 존재하면 TabletStatusForm 처리
                    if (!string.IsNullOrEmpty(mid) && !string.IsNullOrEmpty(status))
                    {
                        // The tablet branch is tested first, so a message carrying both sets of
                        // keys is treated as a tablet status update and the approval callback is
                        // not called.
                        Console.WriteLine("새 구조 웹소켓 요청 감지됨 -> TabletStatusForm 처리");
                        Console.WriteLine("MID: " + mid + ", Status: " + status + ", Phone: " + (phone ?? "null"));
                        
                        // Errors in the tablet path are logged here with their own prefix and do
                        // not reach the outer handler.
                        try
                        {
                            // Form2 인스턴스에서 필요한 정보 가져오기
                            Form2 form2 = form as Form2;
                            
                            // 태블릿 상태 표시 설정이 비활성화된 경우, 표시하지 않음
                            if (!form2.IsTabletStatusVisible() && status != "-종료-")
                            {
                                // With status display turned off, every tablet message is dropped
                                // except "-종료-", so a window that is already open can still be
                                // closed.
                                Console.WriteLine("태블릿 상태 표시가 OFF로 설정되어 TabletStatusForm을 표시하지 않습니다.");
                                return;
                            }
                            
                            // Tokens and userMid are read from Form2's non-public instance fields
                            // by reflection; a missing field or a non-string value becomes an
                            // empty string.
                            if (form2 != null)
                            {
                                // Form2에서 필요한 정보 가져오기 (리플렉션 사용)
                                var accessTokenField = form2.GetType().GetField("accessToken", BindingFlags.NonPublic | BindingFlags.Instance);
                                var refreshTokenField = form2.GetType().GetField("refreshToken", BindingFlags.NonPublic | BindingFlags.Instance);
                                var userMidField = form2.GetType().GetField("userMid", BindingFlags.NonPublic | BindingFlags.Instance);
                                
                                string accessToken = accessTokenField?.GetValue(form2) as string ?? "";
                                string refreshToken = refreshTokenField?.GetValue(form2) as string ?? "";
                                string userMid = userMidField?.GetValue(form2) as string ?? "";

                                // 태블릿 상태 폼을 표시할 위치 계산 (W/L/H/∨ 버튼들의 왼쪽 끝)
                                int buttonAreaWidth = 40; // 기본값
                                int minimizeButtonWidth = 40; // 기본값
                                
                                // 설정 폼과 미니마이즈 버튼의 실제 폭을 찾기
                                foreach (Form openForm in Application.OpenForms)
                                {
                                    // Each open form's direct controls are scanned. A form holding
                                    // a Button named settingsButton replaces the 40-pixel default
                                    // of buttonAreaWidth with that form's width, minimizeButton
                                    // does the same for minimizeButtonWidth, and a later match
                                    // overwrites an earlier one. Controls nested inside containers
                                    // are not searched.
                                    foreach (Control control in openForm.Controls)
                                    {
                                        if (control is Button && control.Name == "settingsButton")
                                        {
                                            buttonAreaWidth = openForm.Width;
                                        }
                                        else if (control is Button && control.Name == "minimizeButton")
                                        {
                                            minimizeButtonWidth = openForm.Width;
                                        }
                                    }
                                }
                                
                                // 기존 TabletStatusForm 찾기
                                TabletStatusForm existingForm = null;
                                // Only the first TabletStatusForm in OpenForms is used, so each
                                // message updates or closes at most one window.
                                foreach (Form openForm in Application.OpenForms)
                                {
                                    if (openForm is TabletStatusForm)
                                    {
                                        existingForm = openForm as TabletStatusForm;
                                        break;
                                    }
                                }
                                
                                // status가 '-종료-'이면 폼을 닫고 종료
                                if (status == "-종료-")
                                {
                                    // A closing status removes the window if one is open and never
                                    // creates a new one.
                                    if (existingForm != null)
                                    {
                                        existingForm.Close();
                                        Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] 종료 상태로 인해 TabletStatusForm 닫힘");
                                    }
                                    return;
                                }
                                
                                // 기존 폼이 있으면 상태만 업데이트
                                if (existingForm != null)
                                {
                                    // An open window is refreshed in place and keeps its current
                                    // size and position; the layout below runs only when a window
                                    // is created.
                                    existingForm.UpdateStatus(userMid, mid, status, accessToken, refreshToken);
                                    Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] 기존 TabletStatusForm 업데이트됨");
                                }
                                else
                                {
                                    // 기존 폼이 없으면 새로 생성
                                    // TabletStatusForm의 전체 폭을 미니마이저 버튼까지로 설정
                                    int totalWidth = buttonAreaWidth + minimizeButtonWidth;
                                    // Width spans Form2 plus both button forms, e.g. Form2 300
                                    // wide with both defaults of 40 gives 300 + 80 = 380, by 30
                                    // high.
                                    int tabletStatusWidth = form2.Width + totalWidth;
                                    int tabletStatusHeight = 30; // 더 작은 높이로 설정
                                
                                    TabletStatusForm statusForm = new TabletStatusForm(userMid, mid, status, accessToken, refreshToken);
                                    statusForm.Size = new Size(tabletStatusWidth, tabletStatusHeight);
                                    
                                    // Anchor search: the first open form whose direct controls
                                    // include a Label mentioning current or fixed points or
                                    // stamps.
                                    Form pointStampForm = null;
                                    
                                    // 포인트나 스탬프 표시 폼을 찾기
                                    foreach (Form openForm in Application.OpenForms)
                                    {
                                        foreach (Control control in openForm.Controls)
                                        {
                                            if (control is Label)
                                            {
                                                Label lbl = control as Label;
                                                if (lbl.Text.Contains("현재 포인트") || 
                                                    lbl.Text.Contains("현재 스탬프") || 
                                                    lbl.Text.Contains("고정 포인트") || 
                                                    lbl.Text.Contains("고정 스탬프"))
                                                {
                                                    pointStampForm = openForm;
                                                    // This break only leaves the control loop; the check
                                                    // after it stops the form loop as well.
                                                    break;
                                                }
                                            }
                                        }
                                        if (pointStampForm != null) break;
                                    }
                                    
                                    Point tabletStatusPos;
                                    
                                    // 포인트/스탬프 표시 폼이 있으면 그 위에, 없으면 form2 위에 배치
                                    if (pointStampForm != null && pointStampForm.Visible)
                                    {
                                        // Sits 3 pixels above the anchor form, aligned to its left
                                        // edge. A hidden anchor counts as absent, and the window
                                        // then goes 10 pixels above Form2, e.g. Form2 at (100,
                                        // 500) gives (100, 460).
                                        tabletStatusPos = new Point(
                                            pointStampForm.Location.X, 
                                            pointStampForm.Location.Y - tabletStatusHeight - 3
                                        );
                                    }
                                    else
                                    {
                                        tabletStatusPos = new Point(
                                            form2.Location.X, 
                                            form2.Location.Y - tabletStatusHeight - 10
                                        );
                                    }
                                    
                                    // 화면 경계 확인
                                    Screen currentScreen = Screen.FromControl(form2);
                                    // Clamps the position to the working area of the screen
                                    // holding Form2. X is pulled in from the left or right edge,
                                    // e.g. X 1700 with width 380 and a right edge of 1920 becomes
                                    // 1540; vertically, only the top edge is checked.
                                    Rectangle workingArea = currentScreen.WorkingArea;
                                
                                    // 화면 왼쪽 경계 확인
                                    if (tabletStatusPos.X < workingArea.Left)
                                    {
                                        tabletStatusPos.X = workingArea.Left;
                                    }
                                    // 화면 오른쪽 경계 확인
                                    else if (tabletStatusPos.X + statusForm.Width > workingArea.Right)
                                    {
                                        tabletStatusPos.X = workingArea.Right - statusForm.Width;
                                    }
                                    
                                    // 화면 상단 경계 확인
                                    if (tabletStatusPos.Y < workingArea.Top)
                                    {
                                        tabletStatusPos.Y = workingArea.Top;
                                    }
                                    
                                    // A manual start position makes Show use the computed Location
                                    // rather than one chosen by the system.
                                    statusForm.StartPosition = FormStartPosition.Manual;
                                    statusForm.Location = tabletStatusPos;
                                    statusForm.Show();
                                    
                                    // ✅ 콘솔 디버깅
                                    Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] 새 TabletStatusForm 생성됨");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("TabletStatusForm 생성 중 오류: " + ex.Message);
                        }
                    }
                    // 기존 웹소켓 요청 처리 조건: request_id, point가 존재하고 phone_number 키가 있는 경우 (빈 문자열 허용)
                    else if (!string.IsNullOrEmpty(reqID) && !string.IsNullOrEmpty(pointStr) && phoneNumber != null)
                    {
                        Console.WriteLine("기존 구조 웹소켓 요청 감지됨 -> PendingApprovalForm 표시");
                        Console.WriteLine("RequestID: " + reqID + ", Point: " + pointStr + ", PhoneNumber: '" + phoneNumber + "'");
                        
                        // 기존 요청이 있으면 TabletStatusForm 닫기
                        TabletStatusForm existingForm = null;
                        // Any open tablet status window is closed before the approval callback is
                        // invoked.
                        foreach (Form openForm in Application.OpenForms)
                        {
                            if (openForm is TabletStatusForm)
                            {
                                existingForm = openForm as TabletStatusForm;
                                break;
                            }
                        }
                        
                        if (existingForm != null)
                        {
                            existingForm.Close();
                            Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] 기존 구조 요청으로 인해 TabletStatusForm 닫힘");
                        }
                        
                        // The callback runs on the UI thread inside the outer try, so its
                        // exceptions are logged below instead of propagating.
                        handleApprovalAction(reqID, phoneNumber, pointStr);
                    }
                    else
                    {
                        // 어느 조건에도 맞지 않는 경우에도 로그를 남김 (디버깅용)
                        Console.WriteLine("처리할 수 없는 웹소켓 요청 데이터:");
                        // Logs which individual conditions held, to show why neither branch
                        // matched.
                        Console.WriteLine("새 구조 조건 - mid: " + (!string.IsNullOrEmpty(mid)) + ", status: " + (!string.IsNullOrEmpty(status)));
                        Console.WriteLine("기존 구조 조건 - request_id: " + (!string.IsNullOrEmpty(reqID)) + ", point: " + (!string.IsNullOrEmpty(pointStr)) + ", phone_number exists: " + (phoneNumber != null));
                        Console.WriteLine("어떤 폼도 표시하지 않습니다.");
                    }
                }
                catch (Exception ex)
                {
                    // Catches parse failures and errors from the legacy path or its callback. The
                    // message and one level of inner exception are printed, and handling of this
                    // message ends.
                    Console.WriteLine("===============================================");
                    Console.WriteLine("메시지 처리 중 오류 발생: " + ex.Message);
                    if (ex.InnerException != null)
                    {
                        Console.WriteLine("내부 오류: " + ex.InnerException.Message);
                    }
                    Console.WriteLine("===============================================");
                }
            }));
        }
    }
}
