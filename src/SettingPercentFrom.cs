/*
 * Shows a borderless keypad dialog for choosing a whole percentage from 1 to 100, and sends the
 * chosen value to the server. The constructor builds the controls, then fills the entry box from
 * the server, a cached setting or an older text file, in that order of preference. When shown, the
 * form places itself beside an open form whose type name is Form2 or AccumulateSettingsForm. The
 * keypad handlers edit only txtPercent's text, which BtnSave_Click later parses, checks and posts.
 * Both network paths read the Authorization token from an open Form2's accessToken field by
 * reflection, and a successful save calls that form's GetCurrentPoint before closing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Collections.Generic;

namespace PointManagement {
    public class SettingPercentFrom : Form {
        /// <summary>
        /// Holds the percentage as text and is the only state the keypad, loader and save handler
        /// share; the text "0" means nothing has been entered, so the next digit replaces it.
        /// </summary>
        private TextBox txtPercent;
        /// <summary>
        /// Older key=value file that LoadPercentConfig reads only as its last fallback, then copies
        /// into Config and deletes.
        /// </summary>
        private string percentConfigPath;
        
        public SettingPercentFrom() {
            // Must be set before LoadPercentConfig runs on the next lines, since its last fallback
            // reads this path.
            string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rallaza");
            percentConfigPath = Path.Combine(appDataFolder, "percent_config.txt");
            
            // Order matters: LoadPercentConfig writes into txtPercent, which stays null until
            // InitializeUI creates it.
            InitializeUI();
            LoadPercentConfig();
            
            // 폼이 표시되기 전에 Form2의 위치에 맞게 설정
            this.Load += new EventHandler(SettingPercentFrom_Load);
        }
        
        // 폼 로드 시 Form2의 위치에 맞게 설정
        private void SettingPercentFrom_Load(object sender, EventArgs e) {
            // Placing the form on Load rather than in the constructor uses the parent form's
            // position at the moment this form appears.
            PositionRelativeToForm2();
        }
        
        // Form2 설정 폼(AccumulateSettingsForm) 또는 Form2의 위치에 맞게 이 폼의 위치 설정
        public void PositionRelativeToForm2() {
            // Form2 찾기
            Form parentForm = null;
            // Takes the first open form whose runtime type name matches either string exactly; if
            // none matches, the else branch centres the form on screen.
            foreach (Form f in Application.OpenForms) {
                if (f.GetType().Name == "Form2" || f.GetType().Name == "AccumulateSettingsForm") {
                    parentForm = f;
                    break;
                }
            }
            
            // Candidates are tried in order: above, below, right, then left, and the result is
            // clamped to the screen. Example: parent at (100, 600) and 400x300, this form 450x500:
            // X = 100 - (450 - 400) / 2 = 75 and Y = 600 - 500 - 10 = 90, which fits above.
            if (parentForm != null) {
                // Form2의 위치 가져오기
                Point parentLocation = parentForm.Location;
                
                // Form2의 화면 영역 가져오기
                Rectangle workingArea = Screen.FromControl(parentForm).WorkingArea;
                
                // Form2의 상단에 위치시키기
                Point newLocation = new Point(
                    parentLocation.X - (this.Width - parentForm.Width) / 2, 
                    parentLocation.Y - this.Height - 10
                );
                
                // 화면 밖으로 나가는 경우 조정
                if (newLocation.Y < workingArea.Top) {
                    // 화면 밖으로 벗어나는 경우 Form2 아래에 위치시키기
                    newLocation = new Point(
                        parentLocation.X - (this.Width - parentForm.Width) / 2,
                        parentLocation.Y + parentForm.Height + 10
                    );
                    
                    // 아래에도 공간이 없으면 옆에 위치시키기
                    if (newLocation.Y + this.Height > workingArea.Bottom) {
                        // Reached only when neither above nor below fits; the form is placed to
                        // the right with its top aligned to the parent's top.
                        newLocation = new Point(
                            parentLocation.X + parentForm.Width + 10,
                            parentLocation.Y
                        );
                        
                        // 오른쪽에도 공간이 없으면 왼쪽에 위치시키기
                        if (newLocation.X + this.Width > workingArea.Right) {
                            // The left candidate is not checked against the left edge here; the
                            // clamps below pull it back inside.
                            newLocation = new Point(
                                parentLocation.X - this.Width - 10,
                                parentLocation.Y
                            );
                        }
                    }
                }
                
                // 화면 경계 체크
                if (newLocation.X < workingArea.Left) {
                    // These clamps apply to whichever candidate was chosen. When this form is
                    // wider or taller than the working area, the Right and Bottom clamps run last
                    // and decide the final position.
                    newLocation.X = workingArea.Left;
                }
                if (newLocation.X + this.Width > workingArea.Right) {
                    newLocation.X = workingArea.Right - this.Width;
                }
                if (newLocation.Y < workingArea.Top) {
                    newLocation.Y = workingArea.Top;
                }
                if (newLocation.Y + this.Height > workingArea.Bottom) {
                    newLocation.Y = workingArea.Bottom - this.Height;
                }
                
                // 위치 설정
                this.Location = newLocation;
            } else {
                // Form2를 찾을 수 없는 경우 화면 중앙에 배치 (Load 에서는 StartPosition 이 이미 적용되었으므로 바로 옮긴다)
                this.CenterToScreen();
            }
        }
        
        /// <summary>
        /// Builds three rows: a 60-pixel title, a 75-pixel entry row and the keypad in the
        /// remaining height. With the 500-pixel client height the keypad gets 500 - 60 - 75 = 365
        /// pixels, about 73 per keypad row.
        /// </summary>
        private void InitializeUI() {
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackColor = Color.White;
            // Turning off automatic scaling keeps the hard-coded pixel sizes in step with each
            // other: the 420-pixel box inside the 450-pixel client width.
            this.AutoScaleMode = AutoScaleMode.None;
            // Manual start position lets the Location assigned in the Load handler stand.
            this.StartPosition = FormStartPosition.Manual;  // 위치를 수동으로 설정

            // 전체 화면을 구성하는 테이블 레이아웃 패널
            var mainLayout = new TableLayoutPanel() {
                Dock = DockStyle.Fill,
                RowCount = 3,
                ColumnCount = 1,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 60));  // 타이틀
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 75));  // 입력값 표시
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));  // 숫자 패드 (나머지 공간)

            // 1. 타이틀 라벨
            var titleLabel = new Label() {
                Text = "포인트 퍼센트 설정",
                Font = new Font("맑은 고딕", 18, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Margin = new Padding(0),
                Padding = new Padding(0)
            };
            
            // 2. 입력값 표시 텍스트박스와 % 기호
            txtPercent = new TextBox() {
                Dock = DockStyle.Fill,
                TextAlign = HorizontalAlignment.Center,
                Font = new Font("맑은 고딕", 24, FontStyle.Bold),
                Text = "0",
                Margin = new Padding(10, 0, 10, 0),
                BorderStyle = BorderStyle.None
            };
            
            // 입력창과 % 기호를 담을 패널
            var txtPercentPanel = new Panel() {
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                Padding = new Padding(0),
                BackColor = Color.White
            };
            
            // 텍스트박스 위치 직접 지정
            txtPercent.Dock = DockStyle.None;
            // The box is placed by hand rather than docked, so that the % label can sit at its
            // right. It spans x 15 to 435 in the panel.
            txtPercent.AutoSize = false;
            txtPercent.Width = 420;
            txtPercent.Height = 45;
            txtPercent.Location = new Point(15, 10);  // 패널 내에서의 위치
            
            // 텍스트 선택 문제 해결을 위해 Enabled 속성 대신 ReadOnly 사용
            txtPercent.BackColor = Color.White;
            // ReadOnly blocks keyboard typing, so the text changes only through the keypad
            // handlers and LoadPercentConfig.
            txtPercent.ReadOnly = true;
            // Clears any selection when focus arrives, so no highlighted text appears in the
            // read-only box.
            txtPercent.GotFocus += (s, e) => {
                // 포커스를 받을 때 텍스트 선택 방지
                txtPercent.SelectionLength = 0;
            };
            
            // % 기호를 포함한 레이블
            var lblPercentSign = new Label() {
                Text = "%",
                Font = new Font("맑은 고딕", 24, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(txtPercent.Right + 5, txtPercent.Top)
            };
            
            // 텍스트박스와 % 기호를 패널에 추가
            txtPercentPanel.Controls.Add(txtPercent);
            // The label's position was computed from txtPercent.Right when the label was created
            // (435 + 5 = 440), so the box's width and location had to be set first.
            txtPercentPanel.Controls.Add(lblPercentSign);
            
            // 3. 숫자 패드
            var numberPad = new TableLayoutPanel() {
                Dock = DockStyle.Fill,
                RowCount = 5,  // 확인 버튼 행 포함
                ColumnCount = 3,
                Margin = new Padding(0),
                Padding = new Padding(0),
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None
            };
            
            // 행과 열 스타일 명시적 설정 - 균등하게 분배되도록 함
            numberPad.RowStyles.Clear();
            // 모든 행의 높이를 20%로 설정 (5행에 확인 버튼 추가)
            for (int i = 0; i < 4; i++) {
                // Four rows for the digits, C and 0, plus the fifth added next for the confirm
                // button; each of the five rows gets 20 percent.
                numberPad.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            }
            numberPad.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            
            numberPad.ColumnStyles.Clear();
            // 3개 컬럼에 각각 33.33% 할당
            for (int i = 0; i < 3; i++) {
                // Three equal columns, so each digit button takes a third of the keypad width.
                numberPad.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33F));
            }
            
            // 배경색을 약간 어둡게 하여 숫자 패드 영역을 구분
            var padColor = Color.FromArgb(220, 220, 220);
            numberPad.BackColor = padColor;
            
            // 숫자 버튼 생성
            for (int i = 0; i < 9; i++) {
                // Maps index i to digit i + 1, column i % 3 and row i / 3. For example, i = 4
                // gives "5" in column 1, row 1, so rows 0 to 2 read 1-2-3, 4-5-6 and 7-8-9.
                var btn = new Button() {
                    Text = (i + 1).ToString(),
                    Dock = DockStyle.Fill,
                    FlatStyle = FlatStyle.Flat,
                    Font = new Font("맑은 고딕", 21, FontStyle.Regular),
                    Margin = new Padding(1),
                    BackColor = Color.White,
                    FlatAppearance = { BorderSize = 0, BorderColor = padColor }
                };
                // Every digit button shares NumberButton_Click, which uses the button's Text as
                // the digit to add.
                btn.Click += NumberButton_Click;
                numberPad.Controls.Add(btn, i % 3, i / 3);
            }
            
            // C 버튼 (취소/지우기) - 하단 왼쪽에 배치
            var clearBtn = new Button() {
                Text = "C",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21, FontStyle.Regular),
                Margin = new Padding(1),
                BackColor = Color.FromArgb(231, 76, 60),
                ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0, BorderColor = padColor }
            };
            clearBtn.Click += ClearButton_Click;
            // Row 3 holds C in column 0 and 0 in column 1; column 2 of that row has no button.
            numberPad.Controls.Add(clearBtn, 0, 3);
            
            // 0 버튼 - 하단 중앙에 배치
            var zeroBtn = new Button() {
                Text = "0",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21, FontStyle.Regular),
                Margin = new Padding(1),
                BackColor = Color.White,
                FlatAppearance = { BorderSize = 0, BorderColor = padColor }
            };
            zeroBtn.Click += NumberButton_Click;
            // Pressing 0 while the box shows "0" replaces "0" with "0", so the text never gets a
            // leading zero.
            numberPad.Controls.Add(zeroBtn, 1, 3);
            
            // 확인 버튼
            var okBtn = new Button() {
                Text = "확인",
                Dock = DockStyle.Fill,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("맑은 고딕", 21, FontStyle.Regular),
                Margin = new Padding(1),
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                FlatAppearance = { BorderSize = 0, BorderColor = padColor }
            };
            okBtn.Click += BtnSave_Click;
            numberPad.Controls.Add(okBtn, 0, 4);
            // Spanning all three columns makes the confirm button the full width of row 4.
            numberPad.SetColumnSpan(okBtn, 3); // 가로로 3칸 차지
            
            // 전체 레이아웃에 컨트롤 추가
            mainLayout.Controls.Add(titleLabel, 0, 0);
            mainLayout.Controls.Add(txtPercentPanel, 0, 1);
            mainLayout.Controls.Add(numberPad, 0, 2);
            
            // 폼에 컨트롤들 추가
            this.Controls.Add(mainLayout);
            
            // 폼 크기 설정
            this.ClientSize = new Size(450, 500);
            
            // TextBox를 중앙에 배치하도록 이벤트 핸들러 설정
            txtPercentPanel.Resize += (sender, args) => {
                // Centres the box vertically whenever the panel resizes. With the 75-pixel row and
                // 45-pixel box it moves to y = (75 - 45) / 2 = 15, and the % label is centred
                // against the box.
                txtPercent.Location = new Point(txtPercent.Location.X, 
                                               (txtPercentPanel.ClientSize.Height - txtPercent.Height) / 2);
                lblPercentSign.Location = new Point(txtPercent.Right + 5, 
                                                   txtPercent.Top + (txtPercent.Height - lblPercentSign.Height) / 2);
            };
        }

        /// <summary>
        /// Builds the number one digit at a time and caps it at 100. "0" is replaced outright.
        /// Otherwise the digit is appended only if the result parses and is at most 100: "10" + "0"
        /// gives "100", but "100" + "5" is rejected and "100" stays.
        /// </summary>
        private void NumberButton_Click(object sender, EventArgs e) {
            var btn = sender as Button;
            if (btn != null) {
                // 첫 숫자는 대체, 이후는 추가
                if (txtPercent.Text == "0") {
                    txtPercent.Text = btn.Text;
                } else {
                    string test = txtPercent.Text + btn.Text;
                    int val;
                    // Rejected input leaves the text unchanged and gives no feedback.
                    if (int.TryParse(test, out val) && val <= 100) {
                        txtPercent.Text = test;
                    }
                }
            }
        }

        private void ClearButton_Click(object sender, EventArgs e) {
            // Resetting to "0" puts the box back into the replace-on-next-digit state, and
            // BtnSave_Click rejects it as an unset value.
            txtPercent.Text = "0";
        }

        /// <summary>
        /// Tries the sources in order: the server GET, then Config.GetPercentSetting, then the
        /// older file. Each success returns early, so later sources are not read. Any exception
        /// that reaches the outer catch is only logged, and the box keeps whatever was set, "0" by
        /// default.
        /// </summary>
        private void LoadPercentConfig() {
            try {
                // Form2에서 토큰을 가져오기 - 리플렉션을 사용하여 비공개 필드에 접근
                string token = null;
                
                // 현재 열려있는 모든 폼을 검색해 Form2 찾기
                foreach (Form f in Application.OpenForms) {
                    // Only the exact type name Form2 is searched for the token, unlike
                    // positioning, which also accepts AccumulateSettingsForm. The loop stops at
                    // the first Form2 whether or not the field exists.
                    if (f.GetType().Name == "Form2") {
                        try {
                            // 리플렉션을 사용하여 비공개 필드에 접근
                            FieldInfo fieldInfo = f.GetType().GetField("accessToken", 
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                
                            if (fieldInfo != null) {
                                // If the field holds something other than a string, "as" yields
                                // null, and the server step is skipped in favour of the local
                                // sources.
                                token = fieldInfo.GetValue(f) as string;
                                Console.WriteLine("Form2에서 accessToken을 가져왔습니다.");
                            }
                            break;
                        } catch (Exception ex) {
                            Console.WriteLine("Form2에서 accessToken 가져오기 실패: " + ex.Message);
                            break;
                        }
                    }
                }
                
                if (!string.IsNullOrEmpty(token)) {
                    // API에서 퍼센트 가져오기 시도
                    string url = Config.APIDomain + "/get/earn-percent";
                    
                    try {
                        // TLS 보안 설정
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                        
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        request.Method = "GET";
                        request.Accept = "application/json";
                        // The token is sent as the raw Authorization header value; no scheme
                        // prefix is added here.
                        request.Headers.Add("Authorization", token);
                        request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                        // A timeout after 10 seconds, or an HTTP error status, makes GetResponse
                        // throw WebException. The catch below logs it and falls through to the
                        // local cache.
                        request.Timeout = 10000;
                        
                        string responseText;
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                            // Success codes other than 200, which GetResponse does not throw for,
                            // are turned into an exception so that the same fallback path is
                            // taken.
                            if (response.StatusCode != HttpStatusCode.OK) {
                                Console.WriteLine("서버 오류: " + response.StatusCode.ToString());
                                throw new Exception("서버에서 정보를 가져올 수 없습니다.");
                            }
                            
                            using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
                                responseText = reader.ReadToEnd();
                            }
                        }
                        
                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // JavaScriptSerializer turns a JSON object into string keys with boxed
                        // values. A JSON integer comes back as an int, which Convert.ToInt32
                        // accepts directly.
                        var result = serializer.Deserialize<Dictionary<string, object>>(responseText);
                        
                        // Both a truthy "status" and a non-null "percent" are required; otherwise
                        // the method logs and falls through to the local cache.
                        if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]) && 
                            result.ContainsKey("percent") && result["percent"] != null) {
                            // The server value is shown and cached as returned, without the 1 to
                            // 100 check that saving applies.
                            int percent = Convert.ToInt32(result["percent"]);
                            this.txtPercent.Text = percent.ToString();
                            // 설정 파일에도 저장
                            Config.SavePercentSetting(percent);
                            // Returning here skips both local fallbacks.
                            return;
                        } else {
                            Console.WriteLine("API 응답에서 퍼센트 정보를 찾을 수 없습니다.");
                        }
                    } catch (Exception ex) {
                        Console.WriteLine("API 호출 중 오류: " + ex.Message);
                    }
                }
                
                // 로컬 설정 파일에서 불러오기
                Console.WriteLine("로컬 캐시에서 퍼센트 정보 가져오기");
                int savedPercent;
                // A stored setting from Config ends the method before the older file is read.
                if (Config.GetPercentSetting(out savedPercent)) {
                    this.txtPercent.Text = savedPercent.ToString();
                    return;
                }
                
                // 한번의 사용 후 기존 설정 파일 삭제
                if (File.Exists(percentConfigPath)) {
                    string[] lines = File.ReadAllLines(percentConfigPath);
                    if (lines.Length > 0) {
                        string[] parts = lines[0].Split('=');
                        if (parts.Length == 2) {
                            int percent;
                            if (int.TryParse(parts[1], out percent)) {
                                this.txtPercent.Text = percent.ToString();
                                
                                // 중앙 설정으로 이동
                                Config.SavePercentSetting(percent);
                                
                                // 기존 설정 파일 삭제
                                try {
                                    File.Delete(percentConfigPath);
                                } catch (Exception ex) {
                                    Console.WriteLine("기존 설정 파일 삭제 실패: " + ex.Message);
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // Covers file and parsing errors outside the inner catches. The form still opens,
                // showing whatever value was set so far.
                Console.WriteLine("설정 불러오기 실패: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Checks the value, gets the token, posts the percentage and reads the JSON status. On
        /// success it caches the value, shows a message, asks Form2 to refresh and closes. Every
        /// failure shows an alert and leaves the form open for another try.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e) {
            try {
                // 입력된 값 검증
                int percent;
                // Rejects the cleared state "0" as well as anything outside 1 to 100. The keypad
                // cannot produce more than 100, so "0" is the case this check catches in practice.
                if (!int.TryParse(txtPercent.Text, out percent) || percent <= 0 || percent > 100) {
                    using (var percentAlert = new CustomAlertForm("1에서 100 사이의 올바른 퍼센트 값을 입력해주세요.", "입력 오류")) {
                        percentAlert.ShowDialog();
                    }
                    return;
                }
                
                // Form2에서 토큰을 가져오기
                string token = null;
                
                foreach (Form f in Application.OpenForms) {
                    if (f.GetType().Name == "Form2") {
                        try {
                            // 리플렉션을 사용하여 비공개 필드에 접근
                            FieldInfo fieldInfo = f.GetType().GetField("accessToken", 
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                
                            if (fieldInfo != null) {
                                token = fieldInfo.GetValue(f) as string;
                                Console.WriteLine("Form2에서 accessToken을 가져왔습니다.");
                            }
                            break;
                        } catch (Exception ex) {
                            Console.WriteLine("Form2에서 accessToken 가져오기 실패: " + ex.Message);
                            break;
                        }
                    }
                }
                
                if (string.IsNullOrEmpty(token)) {
                    using (var tokenAlert = new CustomAlertForm("인증 토큰을 찾을 수 없습니다.", "오류")) {
                        tokenAlert.ShowDialog();
                    }
                    return;
                }
                
                // 요청 URL과 본문
                string url = Config.APIDomain + "/set/earn-percent";
                // Doubled braces are literal braces in string.Format; percent 15 gives
                // {"percent":15}.
                string requestData = string.Format("{{\"percent\":{0}}}", percent);
                
                Console.WriteLine("적립 퍼센트 설정 요청: " + url);
                Console.WriteLine("요청 데이터: " + requestData);
                
                // TLS 보안 설정
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                
                // HTTP 요청 생성
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Accept = "application/json";
                request.Headers.Add("Authorization", token);
                request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; Trident/7.0; rv:11.0) like Gecko";
                // The POST allows 30 seconds, compared with 10 seconds for the GET in
                // LoadPercentConfig.
                request.Timeout = 30000;
                
                // 요청 데이터 작성
                byte[] data = Encoding.UTF8.GetBytes(requestData);
                // ContentLength is the UTF-8 byte count of the body: 14 bytes for {"percent":15}.
                request.ContentLength = data.Length;
                
                using (Stream stream = request.GetRequestStream()) {
                    stream.Write(data, 0, data.Length);
                }
                
                // 응답 처리
                string responseText;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                    // Only success codes other than 200 reach this alert; error statuses make
                    // GetResponse throw and land in the outer catch.
                    if (response.StatusCode != HttpStatusCode.OK) {
                        using (var errorAlert = new CustomAlertForm("서버 오류: " + response.StatusCode.ToString(), "오류")) {
                            errorAlert.ShowDialog();
                        }
                        return;
                    }
                    
                    using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
                        responseText = reader.ReadToEnd();
                    }
                }
                
                // JSON 응답 파싱
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var result = serializer.Deserialize<Dictionary<string, object>>(responseText);
                
                // The value is saved to Config only after the server confirms, so a rejected
                // request leaves the cached percentage unchanged.
                if (result.ContainsKey("status") && Convert.ToBoolean(result["status"])) {
                    // 성공 메시지 표시
                    Config.SavePercentSetting(percent);
                    
                    string message = "적립 퍼센트가 " + percent.ToString() + "%로 설정되었습니다.";
                    
                    // 서버에서 반환한 메시지가 있으면 추가
                    if (result.ContainsKey("message") && result["message"] != null && !string.IsNullOrEmpty(result["message"].ToString())) {
                        // A non-empty server message is appended on its own line below the
                        // confirmation text.
                        message += "\n" + result["message"].ToString();
                    }
                    
                    using (var successAlert = new CustomAlertForm(message, "알림")) {
                        successAlert.ShowDialog();
                    }
                    
                    // Form2의 포인트/스탬프 정보 갱신
                    foreach (Form f in Application.OpenForms) {
                        // Calls Form2's GetCurrentPoint by reflection with no arguments. A missing
                        // method is skipped silently, and an exception from the lookup or the call
                        // is only logged, so the save still counts as done.
                        if (f.GetType().Name == "Form2") {
                            try {
                                // 리플렉션을 사용하여 GetCurrentPoint 메서드에 접근
                                MethodInfo methodInfo = f.GetType().GetMethod("GetCurrentPoint", 
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                
                                if (methodInfo != null) {
                                    methodInfo.Invoke(f, null);
                                    Console.WriteLine("적립 퍼센트 변경 후 포인트/스탬프 정보 갱신 요청");
                                }
                            } catch (Exception ex) {
                                Console.WriteLine("포인트/스탬프 정보 갱신 중 오류: " + ex.Message);
                            }
                            break;
                        }
                    }
                    
                    // Closing happens only on the success path; every failure branch leaves the
                    // dialog open.
                    this.Close();
                } else {
                    string errorMessage = "적립 퍼센트 설정에 실패했습니다.";
                    // The server's message, if present, is added even when it is empty, unlike the
                    // success path.
                    if (result.ContainsKey("message") && result["message"] != null) {
                        errorMessage += "\n" + result["message"].ToString();
                    }
                    
                    using (var errorAlert = new CustomAlertForm(errorMessage, "오류")) {
                        errorAlert.ShowDialog();
                    }
                }
            }
            catch (Exception ex) {
                // Catches network failures, HTTP error statuses thrown by GetResponse and JSON
                // parse errors, and shows the exception text in an alert.
                using (var exceptionAlert = new CustomAlertForm("설정 저장 실패: " + ex.Message, "오류")) {
                    exceptionAlert.ShowDialog();
                }
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes components only when it was created; base.Dispose then releases the form and
        /// its child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // SettingPercentFrom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "SettingPercentFrom";
            this.Text = "SettingPercentFrom";
            this.Load += new System.EventHandler(this.SettingPercentFrom_Load);
            this.ResumeLayout(false);
        }
    }
}
