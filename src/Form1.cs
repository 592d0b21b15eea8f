/*
 * A borderless 380×480 login window that checks a remote update feed while it is being
 * constructed, then on Load builds its controls in code and tries an automatic login. The saved
 * credentials come from a key=value file in AppData or, when that file is absent, from Config's
 * stored credential. Manual and automatic logins both end in BtnLogin_Click, which posts the MID
 * and password as JSON to Config.APIDomain + "/auth/login" and reads status and tokens out of the
 * reply by plain substring search. On success it saves the credentials with the auto-login flag
 * and raises LoginSuccess with the tokens; on failure TranslateErrorMessage feeds a message box
 * and ResetLoginButton re-enables the button. Because the automatic attempt runs inside Load,
 * LoginSuccess subscribers must be attached before the form is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;

namespace PointManagement
{
    public class Form1 : Form
    {
        private WebClient webClient;
        /// <summary>
        /// Set only by the button's Click handler, so it stays null during an automatic login;
        /// ResetLoginButton checks it for null and also resets btnLogin directly.
        /// </summary>
        private Button clickedLoginButton;
        private CheckBox chkAutoLogin;
        private TextBox txtId;
        private TextBox txtPassword;
        private Button btnLogin;
        /// <summary>
        /// Resolves to login.config inside Config.CONFIG_FOLDER under the user's roaming AppData.
        /// SaveAutoLoginConfig creates that folder before writing, and CheckAutoLogin reads,
        /// deletes or backs up this same file.
        /// </summary>
        private string configFilePath = System.IO.Path.Combine(
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Config.CONFIG_FOLDER),
            "login.config");
        /// <summary>
        /// Holds the last password handed to BtnLogin_Click; the local variable of the same name in
        /// CheckAutoLogin is a separate value and does not set this field.
        /// </summary>
        private string savedPassword;
        private CheckBox chkStartWithWindows;
        private System.ComponentModel.IContainer components = null;
       
        // LoginSuccess 이벤트 정의
        public event EventHandler<LoginSuccessEventArgs> LoginSuccess;
       
        // 로그인 성공 이벤트 인자 클래스
        public class LoginSuccessEventArgs : EventArgs
        {
            public string Mid { get; private set; }
            public string AccessToken { get; private set; }
            public string RefreshToken { get; private set; }
            public bool IsFixing { get; private set; }
            public string EarnState { get; private set; }
            public string Password { get; private set; }
           
            /// <summary>
            /// All six values are fixed here, since each setter is private. Password defaults to
            /// null, but both login paths in this form pass the password they used, and both pass
            /// IsFixing as false and EarnState as "point".
            /// </summary>
            public LoginSuccessEventArgs(string mid, string accessToken, string refreshToken, bool isFixing, string earnState, string password = null)
            {
                Mid = mid;
                AccessToken = accessToken;
                RefreshToken = refreshToken;
                IsFixing = isFixing;
                EarnState = earnState;
                Password = password;
            }
        }
       
        /// <summary>
        /// Order matters here: TLS is configured before CheckForUpdates makes its request, and a
        /// required update ends the process inside that call, before the window is ever shown. The
        /// style settings come afterwards, so the final 380×480 Size applies with no border. That
        /// leaves a 380-pixel-wide client area for Form1_Load to centre its controls against.
        /// </summary>
        public Form1()
        {
            InitializeComponentForm1();
            this.Load += new EventHandler(Form1_Load);
            Config.ConfigureTls();
            this.InitializeWebClient();
           
            // 업데이트 확인
            this.CheckForUpdates();
           
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Size = new Size(380, 480);
            this.StartPosition = FormStartPosition.CenterScreen;
           
            // Form에는 닫기 버튼이 없고, FormBorderStyle.None으로 설정
            this.Text = "";
            this.BackColor = Color.White;
        }

        /// <summary>
        /// Builds the whole UI in code, centring each 280-pixel-wide control at (ClientSize.Width −
        /// 280) / 2, which is 50 for the 380-pixel client area. Each control is stacked under the
        /// Bottom of the one before it, so moving or resizing one shifts all those below. Only
        /// after every control exists does it run CheckAutoLogin and CheckStartWithWindows, because
        /// both touch these controls.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            // 아이콘 설정
            try
            {
                // The icon is read from embedded resource bytes; any failure is reported in a
                // message box and the form carries on with its default icon.
                using (var iconStream = new MemoryStream(Properties.Resources.logo2_round))
                {
                    this.Icon = new Icon(iconStream);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("아이콘 로드 실패: " + ex.Message);
            }
           
            // 창을 앞으로 가져와 활성화
            this.WindowState = FormWindowState.Normal;
            this.BringToFront();
            this.Activate();

            // 닫기 버튼 추가 (우측 상단 X 버튼)
            Button btnClose = new Button()
            {
                Size = new Size(30, 30),
                Text = "×",
                Font = new Font("맑은 고딕", 14, FontStyle.Bold),
                BackColor = Color.Transparent,
                ForeColor = Color.Gray,
                FlatStyle = FlatStyle.Flat,
                Location = new Point(ClientSize.Width - 35, 5),
                TextAlign = ContentAlignment.MiddleCenter
            };
            // With no border there is no caption bar, so this flat, borderless button at x = 380 −
            // 35 = 345 is the only built-in way to close the window. The transparent hover and
            // pressed colours keep it from showing a background when touched.
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.FlatAppearance.MouseOverBackColor = Color.Transparent;
            btnClose.FlatAppearance.MouseDownBackColor = Color.Transparent;
            btnClose.Click += (closeSender, closeE) =>
            {
                this.Close(); // 프로그램 종료
            };

            // 로고 이미지 (resources에 추가한 이미지를 로드)
            var logo = new Panel()
            {
                Size = new Size(160, 80),
                BackColor = Color.Transparent
            };
            // Centres the 160-pixel logo panel: (380 − 160) / 2 = 110, placed 40 pixels from the
            // top.
            logo.Location = new Point((this.ClientSize.Width - logo.Width) / 2, 40);

            // resources에 추가한 로고 이미지 사용
            try
            {
                var logoPictureBox = new PictureBox()
                {
                    Size = new Size(160, 80),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Location = new Point(0, 0),
                    Dock = DockStyle.Fill, // 패널을 가득 채움
                    BackColor = Color.Transparent
                };

               
                // resources에 등록한 이미지 사용
                // GDI+ 는 이미지가 살아 있는 동안 원본 스트림을 읽으므로 스트림을 닫지 않는다
                logoPictureBox.Image = Image.FromStream(new MemoryStream(PointManagement.Properties.Resources.logo));
               
                logo.Controls.Add(logoPictureBox);
            }
            catch (Exception)
            {
                // 이미지 로드 실패 시 텍스트로 표시
                var label = new Label()
                {
                    Text = "포인트닥터",
                    Font = new Font("맑은 고딕", 14, FontStyle.Bold),
                    ForeColor = Config.publicColor,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Dock = DockStyle.Fill
                };
                // Any failure reading or decoding the logo resource lands here and fills the same
                // panel with a text label, so the layout below it stays unchanged.
                logo.Controls.Add(label);
            }

            // ID 텍스트박스 (플레이스홀더 있음)
            txtId = new TextBox()
            {
                Size = new Size(280, 30),
                Font = new Font("맑은 고딕", 10),
                Text = "MID를 입력하세요.",  // 플레이스홀더
                ForeColor = Color.Gray,
                Location = new Point((this.ClientSize.Width - 280) / 2, logo.Bottom + 40),
                BorderStyle = BorderStyle.FixedSingle
            };
           
            // 비밀번호 텍스트박스 (플레이스홀더 있음)
            txtPassword = new TextBox()
            {
                Size = new Size(280, 30),
                Font = new Font("맑은 고딕", 10),
                Text = "비밀번호를 입력하세요",
                ForeColor = Color.Gray,
                PasswordChar = '*',
                Location = new Point((this.ClientSize.Width - 280) / 2, txtId.Bottom + 20),
                BorderStyle = BorderStyle.FixedSingle
            };
           
            // 자동로그인 체크박스
            chkAutoLogin = new CheckBox()
            {
                Text = "자동 로그인",
                Font = new Font("맑은 고딕", 9),
                Location = new Point(txtPassword.Left, txtPassword.Bottom + 15),
                AutoSize = true
            };
           
            // 윈도우 시작시 자동실행 체크박스
            chkStartWithWindows = new CheckBox()
            {
                Text = "윈도우 시작시 자동실행",
                Font = new Font("맑은 고딕", 9),
                Location = new Point(txtPassword.Left, chkAutoLogin.Bottom + 8),
                AutoSize = true
            };

            // 로그인 버튼
            btnLogin = new Button()
            {
                Size = new Size(280, 40),
                Text = "로그인",
                Font = new Font("맑은 고딕", 10, FontStyle.Bold),
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Location = new Point((this.ClientSize.Width - 280) / 2, chkStartWithWindows.Bottom + 20)
            };
            btnLogin.FlatAppearance.BorderSize = 0;

            // 이벤트 핸들러 등록
            txtId.Enter += new EventHandler(txtId_Enter);
            // The placeholders work by exact text comparison. Enter clears the placeholder and
            // darkens the colour, while Leave restores it in grey when the box is empty.
            // BtnLogin_Click rejects the same exact strings, so a changed placeholder must be
            // changed in all three places.
            txtId.Leave += new EventHandler(txtId_Leave);
            txtPassword.Enter += new EventHandler(txtPassword_Enter);
            txtPassword.Leave += new EventHandler(txtPassword_Leave);
            btnLogin.Click += new EventHandler(btnLogin_Click);
            // Registered before CheckStartWithWindows runs, which is why that method detaches this
            // handler while it sets the initial checked state.
            chkStartWithWindows.CheckedChanged += new EventHandler(chkStartWithWindows_CheckedChanged);
           
            // 컨트롤 추가
            this.Controls.AddRange(new Control[] { btnClose, logo, txtId, txtPassword, chkAutoLogin, chkStartWithWindows, btnLogin });
           
            // 로그인 상태 확인
            CheckAutoLogin();
            
            // 윈도우 시작시 자동실행 상태 확인
            CheckStartWithWindows();
        }

        // 텍스트박스 포커스 시 텍스트 처리
        private void txtId_Enter(object sender, EventArgs e)
        {
            // Clears the box only while it still shows the placeholder, so text typed earlier or
            // filled in by auto-login is kept.
            if (txtId.Text == "MID를 입력하세요.")
            {
                txtId.Text = "";
                txtId.ForeColor = Color.FromArgb(30, 30, 30);
            }
        }
       
        private void txtId_Leave(object sender, EventArgs e)
        {
            // IsNullOrEmpty treats a box holding only spaces as filled, so the spaces stay and the
            // placeholder is not restored.
            if (string.IsNullOrEmpty(txtId.Text))
            {
                txtId.Text = "MID를 입력하세요.";
                txtId.ForeColor = Color.FromArgb(150, 150, 150);
            }
        }
       
        private void txtPassword_Enter(object sender, EventArgs e)
        {
            // Same exact-text rule as the MID box, using the password placeholder string.
            if (txtPassword.Text == "비밀번호를 입력하세요")
            {
                txtPassword.Text = "";
                txtPassword.ForeColor = Color.FromArgb(30, 30, 30);
            }
        }
       
        private void txtPassword_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPassword.Text))
            {
                txtPassword.Text = "비밀번호를 입력하세요";
                txtPassword.ForeColor = Color.FromArgb(150, 150, 150);
            }
        }
       
        /// <summary>
        /// Disables the button before the request, so a second click cannot start another login
        /// while the synchronous upload runs. Every failure branch of BtnLogin_Click calls
        /// ResetLoginButton to re-enable it; on success the button stays disabled.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            // 버튼 상태 변경
            clickedLoginButton = (Button)sender;
            clickedLoginButton.Enabled = false;
            clickedLoginButton.Text = "로그인 중...";
            clickedLoginButton.BackColor = Color.Gray;
           
            // 로그인 이벤트 핸들러 호출
            BtnLogin_Click(sender, e, txtId.Text, txtPassword.Text);
        }
       
        // 자동 로그인 체크
        private void CheckAutoLogin()
        {
            // Two sources are tried in order: the local login.config if it exists, otherwise
            // Config.GetLoginCredential. In either case, a saved MID and password with the
            // auto-login flag set fill the boxes, disable the button and call BtnLogin_Click
            // directly, so a successful login raises LoginSuccess while the form is still loading.
            // Any exception outside the inner login calls is shown, and only the button is reset.
            try
            {
                // 로그인 상태 설정 파일이 존재하는지 확인
                if (File.Exists(configFilePath))
                {
                    // 파일 크기 확인
                    FileInfo fileInfo = new FileInfo(configFilePath);
                    // An empty file is deleted rather than backed up, so the next start falls
                    // through to Config's stored credential.
                    if (fileInfo.Length == 0)
                    {
                        Console.WriteLine("자동 로그인 설정 파일이 비어 있습니다.");
                        File.Delete(configFilePath);
                        return;
                    }
                   
                    string[] lines = File.ReadAllLines(configFilePath);
                   
                    if (lines.Length == 0)
                    {
                        Console.WriteLine("자동 로그인 설정 파일에 내용이 없습니다.");
                        File.Delete(configFilePath);
                        return;
                    }
                   
                    // 자동 로그인 설정이 있는지 확인
                    Dictionary<string, string> config = new Dictionary<string, string>();
                    bool validFormat = true;
                   
                    // Blank lines are skipped, and every other line is split at its first '='
                    // only, so "password=ab=c" gives key "password" and value "ab=c". A repeated
                    // key keeps its last value, and a single line without '=' marks the whole file
                    // invalid.
                    foreach (string line in lines)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] parts = line.Split(new char[] { '=' }, 2); // 값 안의 '=' 는 값에 남긴다
                            if (parts.Length != 2)
                            {
                                validFormat = false;
                                break;
                            }
                            config[parts[0].Trim()] = parts[1].Trim();
                        }
                    }
                   
                    // 설정 파일 형식이 올바르지 않으면 파일 백업 후 초기화
                    if (!validFormat)
                    {
                        Console.WriteLine("자동 로그인 설정 파일 형식이 올바르지 않습니다.");
                        // A malformed file is copied aside and removed, so on the next start
                        // CheckAutoLogin takes the Config credential branch instead.
                        BackupAndResetConfigFile();
                        return;
                    }
                   
                    // 필수 설정 항목 확인
                    if (!config.ContainsKey("isAutoLogin") || !config.ContainsKey("mid") || !config.ContainsKey("password"))
                    {
                        // All three keys must exist even when auto-login is off; a file missing
                        // any of them is backed up and removed just like a malformed one.
                        Console.WriteLine("자동 로그인 설정 파일에 필수 필드가 누락되었습니다.");
                        BackupAndResetConfigFile();
                        return;
                    }
                   
                    // 자동 로그인 설정이 있으면 자동 로그인 실행
                    if (config["isAutoLogin"] == "1" && !string.IsNullOrEmpty(config["mid"]) && !string.IsNullOrEmpty(config["password"]))
                    {
                        // Auto-login runs only when the flag is exactly "1" and both values are
                        // non-empty; a file saved with "0" leaves the form waiting for a manual
                        // login. The stored value is what SaveAutoLoginConfig wrote through
                        // Config.ProtectCredential, and it passes through
                        // Config.UnprotectCredential before use.
                        string savedMid = config["mid"];
                        string savedPassword = Config.UnprotectCredential(config["password"]);
                       
                        // UI 설정
                        this.chkAutoLogin.Checked = true;
                        // Filling the boxes with non-placeholder text in black means the Enter
                        // handlers will not clear them if the user clicks in.
                        this.txtId.Text = savedMid;
                        this.txtId.ForeColor = Color.Black;
                        this.txtPassword.Text = savedPassword;
                        this.txtPassword.ForeColor = Color.Black;
                       
                        // 로그인 버튼 상태 변경
                        DisableLoginButton("자동 로그인 중...");
                       
                        // 로그인 처리 (약간의 지연 후 실행)
                        Thread.Sleep(500);
                        try
                        {
                            // Called with a null sender because no click happened. BtnLogin_Click
                            // never reads sender, and clickedLoginButton stays null, so
                            // ResetLoginButton falls back to btnLogin.
                            BtnLogin_Click(null, null, savedMid, savedPassword);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("자동 로그인 실행 중 오류: " + ex.Message);
                            MessageBox.Show("자동 로그인 실패: " + ex.Message + "\n계정 정보를 다시 입력해주세요.", "자동 로그인 실패", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // 파일은 유지하고 UI만 초기화 (자동 로그인 설정 그대로 유지)
                            ResetLoginButton();
                        }
                    }
                }
                else
                {
                    // 로컬 설정 파일이 없으면 ProgramData에서 확인
                    string localMid, localPassword;
                    bool isLocalAuto;
                    // Reached only when no local file exists. The three out values come from
                    // Config, and isLocalAuto decides whether a login is attempted at all.
                    bool hasCredential = Config.GetLoginCredential(out localMid, out localPassword, out isLocalAuto);
                   
                    // ProgramData에 정보가 있고 자동 로그인 설정이면
                    if (hasCredential && isLocalAuto)
                    {
                        // 로컬에 설정 파일 생성
                        SaveAutoLoginConfig(localMid, localPassword, true);
                       
                        // UI 설정
                        this.chkAutoLogin.Checked = true;
                        // Same UI fill as the file branch. SaveAutoLoginConfig has already
                        // recreated login.config from these values, so later starts read the local
                        // file instead of Config.
                        this.txtId.Text = localMid;
                        this.txtId.ForeColor = Color.Black;
                        this.txtPassword.Text = localPassword;
                        this.txtPassword.ForeColor = Color.Black;
                       
                        // 로그인 버튼 상태 변경
                        DisableLoginButton("자동 로그인 중...");
                       
                        // 로그인 처리
                        Thread.Sleep(500);
                        try
                        {
                            BtnLogin_Click(null, null, localMid, localPassword);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("자동 로그인 실행 중 오류: " + ex.Message);
                            MessageBox.Show("자동 로그인 실패: " + ex.Message + "\n계정 정보를 다시 입력해주세요.", "자동 로그인 실패", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // 파일은 유지하고 UI만 초기화 (자동 로그인 설정 그대로 유지)
                            ResetLoginButton();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("자동 로그인 설정 확인 중 오류: " + ex.Message);
                MessageBox.Show("자동 로그인 설정 확인 중 오류가 발생했습니다: " + ex.Message, "자동 로그인 오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // 버튼 상태만 초기화
                ResetLoginButton();
            }
        }
       
        // 설정 파일 백업 및 초기화
        private void BackupAndResetConfigFile()
        {
            // The backup sits beside the original, named login.config.backup_ followed by the
            // year, two-digit month and day, an underscore, and two-digit hour, minute and second.
            // The copy overwrites an earlier backup with the same stamp. The original is deleted
            // only after the copy succeeds; if either step throws, the error is only logged and
            // the damaged file may remain for the next start.
            try
            {
                if (File.Exists(configFilePath))
                {
                    // 백업 파일 이름 생성 (현재 날짜와 시간 포함)
                    string backupFilePath = configFilePath + ".backup_" +
                                          DateTime.Now.Year.ToString() +
                                          DateTime.Now.Month.ToString("00") +
                                          DateTime.Now.Day.ToString("00") + "_" +
                                          DateTime.Now.Hour.ToString("00") +
                                          DateTime.Now.Minute.ToString("00") +
                                          DateTime.Now.Second.ToString("00");
                   
                    // 파일 백업
                    File.Copy(configFilePath, backupFilePath, true);
                    Console.WriteLine("손상된 설정 파일을 백업했습니다: " + backupFilePath);
                   
                    // 원본 파일 삭제
                    File.Delete(configFilePath);
                    Console.WriteLine("손상된 설정 파일을 삭제했습니다.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("설정 파일 백업 및 초기화 중 오류: " + ex.Message);
            }
        }
       
        // 자동 로그인 설정 저장
        private void SaveAutoLoginConfig(string mid, string password, bool isAutoLogin)
        {
            // Writes three key=value lines in the format CheckAutoLogin parses: mid, the password
            // after Config.ProtectCredential, and isAutoLogin as "1" or "0". WriteAllText replaces
            // any previous file. The same values, with the password as given, are then passed to
            // Config.SaveLoginCredential, which is the source CheckAutoLogin falls back on when
            // this file is missing.
            try
            {
                // 디렉토리 확인
                string dirPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Config.CONFIG_FOLDER);
                // Creates the AppData folder on first save, since File.WriteAllText does not
                // create missing directories.
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }
               
                // 자동 로그인 설정 저장
                string configContent =
                    "mid=" + mid + Environment.NewLine +
                    "password=" + Config.ProtectCredential(password) + Environment.NewLine +
                    "isAutoLogin=" + (isAutoLogin ? "1" : "0");
               
                File.WriteAllText(configFilePath, configContent);
               
                // ProgramData에도 저장
                Config.SaveLoginCredential(mid, password, isAutoLogin);
            }
            catch (Exception ex)
            {
                Console.WriteLine("자동 로그인 설정 저장 중 오류: " + ex.Message);
                MessageBox.Show("설정 저장 중 오류가 발생했습니다: " + ex.Message, "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Prepares a client carrying a JSON Accept header and a browser-style User-Agent header.
        /// </summary>
        private void InitializeWebClient()
        {
            this.webClient = new WebClient();
            this.webClient.Headers[HttpRequestHeader.Accept] = "application/json";
            this.webClient.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Windows NT 6.1; Win64; x64; rv:47.0)";
        }

        /// <summary>
        /// Single path for both manual and automatic login: it validates the inputs, posts them,
        /// parses the reply, and then either saves the credentials and raises LoginSuccess or shows
        /// an error and resets the button. The request is synchronous, so the UI stops responding
        /// until the server answers or the request fails. LoginSuccess subscribers run inside the
        /// inner try, so an exception from one of them is reported as a login error and re-enables
        /// the button.
        /// </summary>
        private void BtnLogin_Click(object sender, EventArgs e, string mid, string password)
        {
            try
            {
                // 비밀번호를 필드에 저장
                this.savedPassword = password;

                // The placeholder strings count as empty, because an untouched box still contains
                // them.
                if (string.IsNullOrEmpty(mid) || mid == "MID를 입력하세요.")
                {
                    MessageBox.Show("mid를 입력해주세요!");
                    ResetLoginButton();
                    return;
                }
               
                if (string.IsNullOrEmpty(password) || password == "비밀번호를 입력하세요")
                {
                    MessageBox.Show("password를 입력해주세요!");
                    ResetLoginButton();
                    return;
                }
               
                try
                {
                    // TLS 버전 설정
                    Config.ConfigureTls();

                    // 로그인 요청 데이터 생성
                    // 숫자 MID 는 그대로 숫자로, 그 밖의 입력은 JSON 문자열로 보낸다
                    long midNumber;
                    // Example: MID "12345" with password pw"1 gives
                    // {"mid":12345,"password":"pw\"1"}, while MID "ab12" is sent as the string
                    // "ab12". JavaScriptSerializer escapes quotes and backslashes in both values.
                    string postData = "{\"mid\":" + new JavaScriptSerializer().Serialize(long.TryParse(mid, out midNumber) ? (object)midNumber : mid) + ",\"password\":" + new JavaScriptSerializer().Serialize(password) + "}";

                    // WebClient 생성 및 헤더 설정
                    var client = new WebClient();
                    // A fresh client per request carries the JSON Content-Type header this POST
                    // needs.
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers[HttpRequestHeader.Accept] = "application/json";

                    // 로그인 요청 전송
                    string response = client.UploadString(Config.APIDomain + "/auth/login", "POST", postData);
                    client.Dispose();

                    // 응답 처리
                    bool loginSuccess = false;
                    // These defaults hold when the reply is empty or unsuccessful. isFixing and
                    // earnState are never read from the reply and always stay false and "point".
                    string accessToken = null;
                    string refreshToken = null;
                    bool isFixing = false;
                    string earnState = "point";

                    if (!string.IsNullOrEmpty(response))
                    {
                        // 성공 여부 확인
                        loginSuccess = response.Contains("\"status\":true") ||
                                      response.Contains("\"status\":1") ||
                                      response.Contains("\"status\":\"true\"");
                       
                        // Success is detected by substring only: "status":true, "status":1 or
                        // "status":"true", exactly as written with no space after the colon. Any
                        // other spelling counts as failure.
                        if (loginSuccess)
                        {
                            // 토큰 추출
                            int accessTokenIndex = response.IndexOf("\"access_token\":\"");
                            // Each token is the text between the opening quote after its key and
                            // the next double quote. Example:
                            // ..."access_token":"abc.def","refresh_token":"xyz"} gives "abc.def"
                            // and "xyz", while an empty value leaves the token null.
                            if (accessTokenIndex >= 0)
                            {
                                accessTokenIndex += 16; // "access_token":" 길이
                                int accessTokenEndIndex = response.IndexOf("\"", accessTokenIndex);
                                if (accessTokenEndIndex > accessTokenIndex)
                                {
                                    accessToken = response.Substring(accessTokenIndex, accessTokenEndIndex - accessTokenIndex);
                                }
                            }
                           
                            int refreshTokenIndex = response.IndexOf("\"refresh_token\":\"");
                            if (refreshTokenIndex >= 0)
                            {
                                refreshTokenIndex += 17; // "refresh_token":" 길이
                                int refreshTokenEndIndex = response.IndexOf("\"", refreshTokenIndex);
                                if (refreshTokenEndIndex > refreshTokenIndex)
                                {
                                    refreshToken = response.Substring(refreshTokenIndex, refreshTokenEndIndex - refreshTokenIndex);
                                }
                            }
                           
                            // 기타 데이터는 기본값 설정
                            isFixing = false;
                            // These are the values LoginSuccess reports. After this block a login
                            // counts only if both tokens were found. In that case login.config is
                            // rewritten with isAutoLogin set to "1" or "0" from the checkbox, so
                            // unchecking it still stores the MID and password but turns auto-login
                            // off.
                            earnState = "point";
                        }
                    }

                    // 로그인 성공 확인
                    if (loginSuccess && !string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(refreshToken))
                    {
                        // 자동 로그인 설정 확인 및 저장
                        if (this.chkAutoLogin != null && this.chkAutoLogin.Checked)
                        {
                            // 로그인 정보 저장
                            SaveAutoLoginConfig(mid, password, true);
                        }
                        else if (this.chkAutoLogin != null && !chkAutoLogin.Checked)
                        {
                            // 자동 로그인을 해제한 경우 설정 파일 업데이트
                            SaveAutoLoginConfig(mid, password, false);
                        }
                       
                        // 로그인 성공 이벤트 발생, 비밀번호 정보도 전달
                        OnLoginSuccess(new LoginSuccessEventArgs(mid, accessToken, refreshToken, isFixing, earnState, password));
                    }
                    else
                    {
                        // Reached when the status did not match or a token is missing. The
                        // server's "message" text, if present, replaces this generic text before
                        // translation. For example, {"status":false,"message":"Invalid
                        // credentials"} shows the translated invalid-credentials message.
                        string errorMessage = "로그인에 실패했습니다.";
                       
                        // 응답에서 오류 메시지 추출 시도
                        if (!string.IsNullOrEmpty(response))
                        {
                            int messageIndex = response.IndexOf("\"message\":\"");
                            if (messageIndex >= 0)
                            {
                                messageIndex += 11; // "message":" 길이
                                int messageEndIndex = response.IndexOf("\"", messageIndex);
                                if (messageEndIndex > messageIndex)
                                {
                                    errorMessage = response.Substring(messageIndex, messageEndIndex - messageIndex);
                                }
                            }
                        }
                       
                        // 오류 메시지 바로 변환하여 표시
                        errorMessage = TranslateErrorMessage(errorMessage);
                        MessageBox.Show(errorMessage);
                        ResetLoginButton();
                    }
                }
                catch (WebException ex)
                {
                    // 응답 상태 확인
                    HttpWebResponse httpWebResponse = ex.Response as HttpWebResponse;
                    // WebClient throws WebException for HTTP error statuses as well as for
                    // connection failures. Only a 401 response gets the fixed wrong-credentials
                    // text; everything else goes through TranslateErrorMessage.
                    if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        MessageBox.Show("아이디 또는 비밀번호가 틀렸습니다");
                    }
                    else
                    {
                        MessageBox.Show("로그인 중 오류가 발생했습니다: " + TranslateErrorMessage(ex.Message));
                    }
                   
                    ResetLoginButton();
                }
                catch (Exception exception)
                {
                    MessageBox.Show("로그인 중 오류가 발생했습니다: " + TranslateErrorMessage(exception.Message));
                    ResetLoginButton();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("오류 발생: " + TranslateErrorMessage(ex.Message), "오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ResetLoginButton();
            }
        }

        // 오류 메시지를 한국어로 변환
        private string TranslateErrorMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return "알 수 없는 오류가 발생했습니다.";
           
            // 영문 오류 메시지 매핑
            if (message.Contains("Invalid credentials") || message.Contains("invalid credential"))
                return "아이디 또는 비밀번호가 올바르지 않습니다.";
           
            if (message.Contains("network") || message.Contains("Network"))
                return "네트워크 연결 오류가 발생했습니다. 인터넷 연결을 확인해주세요.";
           
            if (message.Contains("timeout") || message.Contains("Timeout"))
                return "서버 응답 시간이 초과되었습니다. 다시 시도해주세요.";
           
            // Needs both words together; "account" alone falls through to the later checks.
            if (message.Contains("account") && message.Contains("locked"))
                return "계정이 잠겼습니다. 관리자에게 문의하세요.";

            if (message.Contains("server") || message.Contains("Server"))
                return "서버 오류가 발생했습니다. 잠시 후 다시 시도해주세요.";
               
            if (message.Contains("undefined") || message.Contains("null"))
                return "알 수 없는 오류가 발생했습니다. 관리자에게 문의하세요.";

            if (message.Contains("authentication") || message.Contains("Authentication"))
                return "인증에 실패했습니다. 아이디와 비밀번호를 확인해주세요.";

            // 누락 항목 메시지에도 필드 이름(password)이 들어가므로 먼저 본다
            if (message.Contains("Required fields") || message.Contains("required field"))
                return "필수 입력 항목이 누락되었습니다.";

            // Any message that still mentions a password after the earlier checks is reported as a
            // wrong password.
            if (message.Contains("password") || message.Contains("Password"))
                return "비밀번호가 올바르지 않습니다.";

            if (message.Contains("not found") || message.Contains("Not Found"))
                return "요청한 정보를 찾을 수 없습니다.";

            if (message.Contains("permission") || message.Contains("Permission"))
                return "해당 작업을 수행할 권한이 없습니다.";

            // 유니코드 이스케이프 시퀀스 처리
            string translated;
            if (message.Contains("\\u"))
            {
                try
                {
                    translated = System.Text.RegularExpressions.Regex.Replace(
                        message,
                        @"\\u([0-9a-fA-F]{4})",
                        match => ((char)Convert.ToInt32(match.Groups[1].Value, 16)).ToString()
                    );
                }
                catch
                {
                    translated = message;
                }
            }
            else
            {
                return message;
            }
           
            return translated;
        }

        // 로그인 성공 이벤트 발생 메서드
        protected virtual void OnLoginSuccess(LoginSuccessEventArgs e)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot make the call fail with a null reference.
            EventHandler<LoginSuccessEventArgs> handler = LoginSuccess;
            if (handler != null)
            {
                handler(this, e);
            }
        }
       
        // 로그인 버튼 비활성화 및 텍스트 변경
        private void DisableLoginButton(string buttonText)
        {
            // Used only for automatic login, where no button was clicked; ResetLoginButton is the
            // matching reset.
            if (this.btnLogin != null)
            {
                this.btnLogin.Enabled = false;
                this.btnLogin.Text = buttonText;
                this.btnLogin.BackColor = Color.Gray;
            }
        }
        
        // 로그인 버튼 상태 초기화
        private void ResetLoginButton()
        {
            // When btnLogin was the clicked button, both blocks update the same control. The
            // second block covers automatic login, where clickedLoginButton is null.
            if (this.clickedLoginButton != null)
            {
                this.clickedLoginButton.Enabled = true;
                this.clickedLoginButton.Text = "로그인";
                this.clickedLoginButton.BackColor = Config.publicColor;
            }
           
            if (this.btnLogin != null)
            {
                this.btnLogin.Enabled = true;
                this.btnLogin.Text = "로그인";
                this.btnLogin.BackColor = Config.publicColor;
            }
        }
       
        // mid와 사업자번호를 기반으로 비밀번호 생성
        public string GetPassword(string _mid, string _businessNo)
        {
            // 파라미터 검증
            if (string.IsNullOrEmpty(_mid) || string.IsNullOrEmpty(_businessNo))
                return "";
               
            // 문자열 조합 (mid + businessNo)
            string inputString = _mid + _businessNo;
           
            // 해시 생성
            StringBuilder result = new StringBuilder();
            // For non-empty inputs the result is always 8 characters from 0–9 and a–z. Each
            // position adds a seed of 37 times the combined length, the character code (65 once
            // the input is shorter than the position) and 11 times the position, then takes the
            // sum mod 36. Example: "12" + "34" gives seed 148, and position 0 is (148 + 49 + 0) %
            // 36 = 17 → 'a' + 7 = 'h'. The full result is "ht5h5gr2".
            int seed = inputString.Length * 37;

            for (int i = 0; i < 8; i++)
            {
                int charCode = (i < inputString.Length) ? (int)inputString[i] : 65; // 'A'의 ASCII 코드 65
                int val = (seed + charCode + i * 11) % 36;
                char ch = (val < 10)
                    ? (char)('0' + val)        // 0~9
                    : (char)('a' + (val - 10)); // a~z

                result.Append(ch);
            }
           
            return result.ToString();
        }

        // 간단한 JSON 값 추출 함수 (System.Runtime.Serialization.Json 없이 구현)
        private string ExtractSimple(string json, string key) {
            // Tries the quoted form first, then the bare form, and returns "" when neither yields
            // text or anything throws. Example: for {"version":"1.2.3","required":true}, key
            // "version" gives "1.2.3" from the first pattern and key "required" gives "true", cut
            // at the closing brace. The key must appear with its quotes and no space around the
            // colon, and its first occurrence in the text is used whatever object it sits in.
            try {
                // 문자열 값: "key":"value" 형식
                string stringPattern = "\"" + key + "\":\"";
                int startIndex = json.IndexOf(stringPattern);
                
                if (startIndex >= 0) {
                    startIndex += stringPattern.Length;
                    int endIndex = json.IndexOf("\"", startIndex);
                    if (endIndex > startIndex) {
                        return json.Substring(startIndex, endIndex - startIndex);
                    }
                }
                
                // 숫자/불리언 값: "key":value 형식
                string valuePattern = "\"" + key + "\":";
                startIndex = json.IndexOf(valuePattern);
                
                if (startIndex >= 0) {
                    startIndex += valuePattern.Length;
                    // 쉼표나 닫는 중괄호까지 추출
                    int endIndex = json.IndexOfAny(new[] { ',', '}' }, startIndex);
                    // A bare value is cut at the next comma or closing brace and trimmed; a value
                    // at the very end, with neither after it, returns "".
                    if (endIndex > startIndex) {
                        return json.Substring(startIndex, endIndex - startIndex).Trim();
                    }
                }
                
                return "";
            } catch {
                return "";
            }
        }

        // 로그인 응답 처리 메서드
        private void ProcessLoginResponse(string responseContent, string mid, string password)
        {
            // Builds a small dictionary from the reply using ExtractSimple and the same status
            // substrings as BtnLogin_Click. It then either saves the credentials with the checkbox
            // state and raises LoginSuccess, or shows the translated server message. An empty
            // reply stops here with a connection error, and a true status without both tokens only
            // shows a warning and resets the button.
            if (string.IsNullOrEmpty(responseContent))
            {
                MessageBox.Show("서버에서 응답이 없습니다. 네트워크 연결을 확인하세요.", "연결 오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ResetLoginButton();
                return;
            }
           
            // 특수 문자 처리를 위해 단순화된 접근 방식 사용
            Dictionary<string, object> responseData = new Dictionary<string, object>();
           
            // 응답에서 핵심 정보만 추출
            // 문자열로 된 JSON에서 필요한 값을 단순히 추출
            if (responseContent.Contains("\"status\":true") ||
                responseContent.Contains("\"status\":1") ||
                responseContent.Contains("\"status\":\"true\""))
            {
                responseData["result"] = true;
            }
            else
            {
                responseData["result"] = false;
            }
           
            // 토큰 추출 (단순화)
            responseData["accessToken"] = ExtractSimple(responseContent, "access_token");
            responseData["refreshToken"] = ExtractSimple(responseContent, "refresh_token");
            // ExtractSimple returns "" rather than null, so a missing message reaches
            // TranslateErrorMessage as empty and produces its unknown-error text.
            responseData["message"] = ExtractSimple(responseContent, "message");
           
            // 기타 정보는 기본값으로 설정
            responseData["isFixing"] = false;
            responseData["earnState"] = "point";
           
            // result 필드가 있는지 확인
            if (!responseData.ContainsKey("result"))
            {
                MessageBox.Show("서버 응답 형식이 올바르지 않습니다.", "데이터 오류", MessageBoxButtons.OK, MessageBoxIcon.Error);
                ResetLoginButton();
                return;
            }
           
            bool result = responseData["result"] is bool ? (bool)responseData["result"] : false;
            string message = responseData["message"] != null ? responseData["message"].ToString() : "";
           
            if (result)
            {
                // 로그인 성공 처리
                string accessToken = responseData["accessToken"] != null ? responseData["accessToken"].ToString() : "";
                string refreshToken = responseData["refreshToken"] != null ? responseData["refreshToken"].ToString() : "";
               
                if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
                {
                    MessageBox.Show("로그인은 성공했으나 인증 토큰이 없습니다.", "인증 오류", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ResetLoginButton();
                    return;
                }
               
                // 기본값 설정
                bool isFixing = responseData["isFixing"] is bool ? (bool)responseData["isFixing"] : false;
                string earnState = responseData["earnState"] != null ? responseData["earnState"].ToString() : "point";
               
                // 자동 로그인 설정 저장
                if (chkAutoLogin != null)
                {
                    // The saved auto-login flag follows the checkbox directly; without a checkbox,
                    // the credentials are saved with auto-login off.
                    SaveAutoLoginConfig(mid, password, chkAutoLogin.Checked);
                }
                else
                {
                    SaveAutoLoginConfig(mid, password, false);
                }
               
                // 비밀번호 정보도 함께 전달
                OnLoginSuccess(new LoginSuccessEventArgs(mid, accessToken, refreshToken, isFixing, earnState, password));
            }
            else
            {
                // 로그인 실패 처리
                message = TranslateErrorMessage(message);
                MessageBox.Show("MID 또는 비밀번호를 다시 확인하세요.\n" + message);
                ResetLoginButton();
            }
        }

        private void InitializeComponentForm1()
        {
            // Sets only the client size and name. Controls are created in Form1_Load instead, and
            // the constructor later resets Size to 380×480 after removing the border, which keeps
            // the client area at that size.
            this.SuspendLayout();

            this.ClientSize = new System.Drawing.Size(380, 480);
            this.Name = "Form1";
            this.ResumeLayout(false);

        }

        private void chkStartWithWindows_CheckedChanged(object sender, EventArgs e)
        {
            // Passes the new checked state to Config.ToggleStartWithWindows, and flips the box
            // back on a false result or an exception. The handler is detached around that flip,
            // because setting Checked raises CheckedChanged again and would call the toggle with
            // the reverted state.
            try
            {
                // Config 클래스의 ToggleStartWithWindows 메서드 호출
                if (!Config.ToggleStartWithWindows(chkStartWithWindows.Checked, true, true))
                {
                    // 실패 시 체크박스 상태 되돌리기
                    chkStartWithWindows.CheckedChanged -= chkStartWithWindows_CheckedChanged;
                    chkStartWithWindows.Checked = !chkStartWithWindows.Checked;
                    chkStartWithWindows.CheckedChanged += chkStartWithWindows_CheckedChanged;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("윈도우 시작 프로그램 설정 중 오류가 발생했습니다: " + ex.Message, "오류", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                
                // 오류 발생 시 체크박스 상태 되돌리기
                chkStartWithWindows.CheckedChanged -= chkStartWithWindows_CheckedChanged;
                chkStartWithWindows.Checked = !chkStartWithWindows.Checked;
                chkStartWithWindows.CheckedChanged += chkStartWithWindows_CheckedChanged;
            }
        }

        private void CheckStartWithWindows()
        {
            // Shows the current setting from Config.IsStartWithWindowsEnabled without changing it.
            // The handler is detached so that setting Checked does not call
            // ToggleStartWithWindows; if the check throws, the box is shown unchecked.
            try
            {
                // Config 클래스의 IsStartWithWindowsEnabled 메서드 호출
                bool isEnabled = Config.IsStartWithWindowsEnabled();
                
                // 체크박스 상태 설정
                chkStartWithWindows.CheckedChanged -= chkStartWithWindows_CheckedChanged;
                chkStartWithWindows.Checked = isEnabled;
                chkStartWithWindows.CheckedChanged += chkStartWithWindows_CheckedChanged;
                
                Console.WriteLine("윈도우 시작 프로그램 상태: " + (isEnabled ? "활성화" : "비활성화"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("윈도우 시작 프로그램 상태 확인 중 오류: " + ex.Message);
                // 오류 발생 시 체크박스는 비활성화 상태로 설정
                chkStartWithWindows.CheckedChanged -= chkStartWithWindows_CheckedChanged;
                chkStartWithWindows.Checked = false;
                chkStartWithWindows.CheckedChanged += chkStartWithWindows_CheckedChanged;
            }
        }

        // 버전체크
        private void CheckForUpdates()
        {
            // Runs synchronously from the constructor, so the window appears only after the update
            // request finishes or fails. The outer catch handles download and extraction errors,
            // and the inner one handles an unparseable server version; both only log.
            try
            {
                // 서버에서 최신 버전 정보 가져오기
                Console.WriteLine("업데이트 확인 시작...");
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                client.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Windows NT 10.0; Win64; x64)";
                string response = client.DownloadString(Config.UpdateURL);
                client.Dispose();

                Console.WriteLine("서버 응답: " + response);

                if (string.IsNullOrEmpty(response))
                {
                    Console.WriteLine("업데이트 서버 응답이 없습니다.");
                    return;
                }

                // 문자열에서 직접 필요한 정보만 추출
                string version = ExtractSimple(response, "version");
                // Each field is read with ExtractSimple, so a missing one comes back as "".
                // "required" may arrive quoted or bare.
                string updateUrl = ExtractSimple(response, "url");
                string msg = ExtractSimple(response, "msg");
                string requiredStr = ExtractSimple(response, "required");

                // required 값 처리 - true/false, "true"/"false", 1/0 등 다양한 형식 처리
                bool required = false;
                if (!string.IsNullOrEmpty(requiredStr))
                {
                    // Only "true" or "1", in any letter case and with surrounding spaces trimmed,
                    // make the update required. "yes", "0" or a missing field leave it optional.
                    requiredStr = requiredStr.ToLower().Trim();
                    required = (requiredStr == "true" || requiredStr == "1");
                }

                Console.WriteLine("서버 버전: " + version);
                Console.WriteLine("업데이트 URL: " + updateUrl);
                Console.WriteLine("업데이트 메시지: " + msg);
                Console.WriteLine("필수 업데이트: " + required);

                if (string.IsNullOrEmpty(version))
                {
                    Console.WriteLine("서버 버전 정보가 없습니다.");
                    return;
                }

                // 현재 프로그램 버전 가져오기
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                Console.WriteLine("현재 프로그램 버전: " + currentVersion.ToString());
               
                // 서버 버전과 비교
                try
                {
                    Version serverVersion = new Version(version);
                    Console.WriteLine("파싱된 서버 버전: " + serverVersion.ToString());
                   
                    int versionComparison = currentVersion.CompareTo(serverVersion);
                    Console.WriteLine("버전 비교 결과 (CompareTo): " + versionComparison);
                    Console.WriteLine("버전 비교 결과 (<): " + (currentVersion < serverVersion ? "업데이트 필요" : "최신 버전"));
                   
                    if (currentVersion < serverVersion)
                    {
                        // 업데이트 알림 메시지 표시
                        string updateMessage = required ?
                            "최신 버전이 아닙니다. 최신 버전을 다운받지 않으시면 사용에 제한이 있습니다." :
                            "최신 버전이 아닙니다. 업데이트를 권장합니다.";
                           
                        // The server's msg, if any, is placed under the standard text, followed by
                        // the download hint.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            updateMessage += "\n\n" + msg;
                        }
                       
                        updateMessage += "\n\ndownload.example/download 에서 다운로드 받으세요";

                        Console.WriteLine("업데이트 알림 메시지 표시: " + updateMessage);
                       
                        if (required)
                        {
                            updateMessage += "\n\n확인 버튼을 누르면 다운로드 페이지로 이동 후 프로그램이 종료됩니다.";
                            Console.WriteLine("필수 업데이트가 필요하여 프로그램을 종료합니다.");
                        }
                       
                        MessageBox.Show(updateMessage, "업데이트 알림", MessageBoxButtons.OK,
                            required ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
                       
                        // 필수 업데이트인 경우 프로그램 종료
                        if (required)
                        {
                            // 다운로드 페이지 열기
                            System.Diagnostics.Process.Start("https://download.example/download");
                           
                            // 1초 대기 후 프로그램 종료 (브라우저가 열릴 시간 확보)
                            System.Threading.Thread.Sleep(1000);
                            // Exits before the constructor returns, so the login window is never
                            // shown and no Load code runs.
                            Environment.Exit(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("버전 파싱 중 오류 발생: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("업데이트 확인 중 오류 발생: " + ex.Message);
                // 서버 연결 실패시 프로그램은 정상 실행
            }
        }

        /// <summary>
        /// Releases the component container when one exists, then lets the base Form dispose its
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets font-based autoscaling on a 7×12 base, a 1087×450 client area, the title "Form1"
        /// and a centred start position, and attaches Form1_Load to Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1087, 450);
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }
    }
}
