/*
 * A borderless, rounded, topmost settings popup with four toggle buttons and a confirm button.
 * Each toggle acts as soon as it is clicked. Auto-login is saved both through Config and to a
 * key=value login.config file in the roaming app-data folder. Status-panel and tablet-status
 * visibility are applied to the first open Form2, and start-with-Windows goes through Config. Each
 * button's label and color reflect the state read in the constructor, then the state re-read or
 * recomputed after each click. Auto-login reads prefer login.config and fall back to
 * Config.GetLoginCredential.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PointManagement
{
    public class OptionsForm : Form
    {
        private string userMid;
        private string accessToken;
        private string refreshToken;
        /// <summary>
        /// Points at login.config inside Config.CONFIG_FOLDER under the roaming application-data
        /// folder. The directory is created on the first save, not here.
        /// </summary>
        private string configFilePath;
        private Button btnAutoLoginToggle;
        private Button btnStatusPanelToggle;
        private Button btnTabletStatusToggle;
        private Button btnStartWithWindowsToggle;
        private Button btnConfirm;

        /// <summary>
        /// A GDI call that returns a rounded-rectangle region handle; InitializeComponents turns it
        /// into the form's Region.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        private readonly Color primaryColor = Color.FromArgb(64, 86, 161);
        /// <summary>
        /// The background of a toggle in its on state; the off state uses the gray (150,150,150)
        /// that CreateToggleButton also starts with.
        /// </summary>
        private readonly Color secondaryColor = Color.FromArgb(72, 149, 239);
        private readonly Color accentColor = Color.FromArgb(255, 107, 107);
        private readonly Color backgroundColor = Color.FromArgb(245, 246, 250);
        private readonly Color textColor = Color.FromArgb(50, 50, 50);

        public OptionsForm(string mid, string _accessToken = null, string _refreshToken = null)
        {
            this.userMid = mid;
            this.accessToken = _accessToken;
            this.refreshToken = _refreshToken;

            // 설정 파일 경로 초기화
            string roamingPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Config.CONFIG_FOLDER
            );
            configFilePath = Path.Combine(roamingPath, "login.config");
            
            InitializeComponents();
            // Must run after InitializeComponents, because it writes to the buttons. It replaces
            // the placeholder ON/OFF labels with the real states.
            InitializeButtonStates();
            
            // 폼 로드 이벤트 핸들러 추가
            this.Load += OptionsForm_Load_Handler;
            this.FormClosed += OptionsForm_FormClosed;
            this.Activated += OptionsForm_Activated;
            this.Shown += OptionsForm_Shown;
        }

        private void InitializeComponents()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = new Size(180, 250);
            this.StartPosition = FormStartPosition.CenterParent;
            this.BackColor = backgroundColor;
            this.TopMost = true;
            // The region is computed once from the 180x250 size with 15-pixel corner ellipses, so
            // it does not follow a later resize.
            this.Region = NativeMethods.RegionFromHrgn(CreateRoundRectRgn(0, 0, this.Width, this.Height, 15, 15));

            // 자동 로그인 토글 버튼
            btnAutoLoginToggle = CreateToggleButton("자동 로그인: OFF", 10, 20);
            btnAutoLoginToggle.Click += BtnAutoLoginToggle_Click;
            this.Controls.Add(btnAutoLoginToggle);

            // 상태 정보 패널 토글 버튼
            btnStatusPanelToggle = CreateToggleButton("상태 정보: ON", 10, 60);
            btnStatusPanelToggle.Click += BtnStatusPanelToggle_Click;
            this.Controls.Add(btnStatusPanelToggle);
            
            // 태블릿 상태 토글 버튼
            btnTabletStatusToggle = CreateToggleButton("태블릿 상태: ON", 10, 100);
            btnTabletStatusToggle.Click += BtnTabletStatusToggle_Click;
            this.Controls.Add(btnTabletStatusToggle);
            
            // 윈도우 시작 토글 버튼
            btnStartWithWindowsToggle = CreateToggleButton("윈도우 시작: OFF", 10, 140);
            btnStartWithWindowsToggle.Click += BtnStartWithWindowsToggle_Click;
            this.Controls.Add(btnStartWithWindowsToggle);

            // 확인 버튼
            btnConfirm = new Button
            {
                Text = "확인",
                Size = new Size(80, 30),
                Location = new Point(50, 190),
                FlatStyle = FlatStyle.Flat,
                BackColor = primaryColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 9F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            // Removes the flat border so the confirm button matches the toggles, which set the
            // same value in their initializer.
            btnConfirm.FlatAppearance.BorderSize = 0;
            btnConfirm.Click += BtnConfirm_Click;
            this.Controls.Add(btnConfirm);
        }

        /// <summary>
        /// The shared factory for the four toggles: each is 160x35 at the given point, flat and
        /// borderless. Each stays gray until an Update...ButtonText call colors it. With y values
        /// 20, 60, 100 and 140, the toggles leave a 5-pixel gap above the confirm button at 190.
        /// </summary>
        private Button CreateToggleButton(string text, int x, int y)
        {
            return new Button
            {
                Text = text,
                Size = new Size(160, 35),
                Location = new Point(x, y),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(150, 150, 150),  // 회색으로 시작
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 9F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                TextAlign = ContentAlignment.MiddleCenter,
                FlatAppearance = { BorderSize = 0 }
            };
        }

        /// <summary>
        /// Auto-login comes from the stored settings, the two display toggles from the first open
        /// Form2, and start-with-Windows from Config. An exception is logged and leaves every
        /// toggle after it with its placeholder label.
        /// </summary>
        private void InitializeButtonStates()
        {
            try
            {
                // 자동 로그인 상태 확인
                bool isAutoLogin = IsAutoLoginEnabled();
                UpdateAutoLoginButtonText(isAutoLogin);

                // 상태 정보 패널 상태 확인
                Form2 mainForm = null;
                // The same search as FindForm2: the first Form2 in Application.OpenForms wins.
                foreach (Form form in Application.OpenForms)
                {
                    if (form is Form2)
                    {
                        mainForm = (Form2)form;
                        break;
                    }
                }

                if (mainForm != null)
                {
                    bool isStatusPanelVisible = mainForm.IsStatusPanelVisible();
                    UpdateStatusPanelButtonText(isStatusPanelVisible);
                    
                    // 태블릿 상태 표시 상태 확인
                    bool isTabletStatusVisible = mainForm.IsTabletStatusVisible();
                    UpdateTabletStatusButtonText(isTabletStatusVisible);
                }
                else
                {
                    // With no Form2 open, both display toggles show "on" as a default rather than
                    // a state that was read.
                    UpdateStatusPanelButtonText(true);
                    UpdateTabletStatusButtonText(true);
                }
                
                // 윈도우 시작 프로그램 상태 확인
                bool isStartWithWindows = Config.IsStartWithWindowsEnabled();
                UpdateStartWithWindowsButtonText(isStartWithWindows);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"버튼 상태 초기화 중 오류: {ex.Message}");
            }
        }

        private void BtnAutoLoginToggle_Click(object sender, EventArgs e)
        {
            try
            {
                // The target is the opposite of the stored state. For example, isAutoLogin=1 in
                // login.config gives false, so this click turns auto-login off.
                bool isEnabled = !IsAutoLoginEnabled();
                
                // Enabling requires a stored password. Without one the user is asked to log in
                // again, and nothing is written.
                if (isEnabled && string.IsNullOrEmpty(GetStoredPassword()))
                {
                    using (CustomAlertForm alert = new CustomAlertForm("자동 로그인 설정을 위해서는 비밀번호가 필요합니다. 다시 로그인해주세요.", "알림"))
                    {
                        alert.ShowDialog();
                    }
                    return;
                }

                SaveAutoLoginSetting(isEnabled);
                // 파일 쓰기가 실패했을 수 있으므로 저장된 상태를 다시 읽어 보여 준다
                UpdateAutoLoginButtonText(IsAutoLoginEnabled());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"자동 로그인 토글 중 오류: {ex.Message}");
            }
        }

        private void BtnStatusPanelToggle_Click(object sender, EventArgs e)
        {
            try
            {
                Form2 mainForm = FindForm2();
                // When no Form2 is open the click does nothing, and the button keeps its label.
                if (mainForm != null)
                {
                    // 상태 패널 표시 여부 변경
                    bool newState = !mainForm.IsStatusPanelVisible();
                    mainForm.SetStatusPanelVisible(newState);
                    
                    // 버튼 텍스트 업데이트
                    UpdateStatusPanelButtonText(newState);
                    
                    // 옵션폼이 다시 최상위로 오도록 함
                    if (newState)
                    {
                        // 상태 패널이 켜졌다면 옵션폼을 다시 최상위로
                        var timer = new System.Windows.Forms.Timer();
                        // A one-shot 100 ms timer ticks on the UI thread after the newly shown
                        // panel has appeared, then raises this form above it. The tick stops and
                        // disposes the timer, so it fires once.
                        timer.Interval = 100;
                        timer.Tick += (s, args) => 
                        {
                            this.BringToFront();
                            this.Activate();
                            timer.Stop();
                            timer.Dispose();
                        };
                        timer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"상태 패널 토글 중 오류: {ex.Message}");
            }
        }
        
        private void BtnTabletStatusToggle_Click(object sender, EventArgs e)
        {
            try
            {
                Form2 mainForm = FindForm2();
                if (mainForm != null)
                {
                    // 태블릿 상태 표시 여부 변경
                    bool newState = !mainForm.IsTabletStatusVisible();
                    // Unlike the status-panel toggle, showing the tablet status does not re-raise
                    // this form.
                    mainForm.SetTabletStatusVisible(newState);
                    
                    // 버튼 텍스트 업데이트
                    UpdateTabletStatusButtonText(newState);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"태블릿 상태 토글 중 오류: {ex.Message}");
            }
        }
        
        private void BtnStartWithWindowsToggle_Click(object sender, EventArgs e)
        {
            try
            {
                // The label changes only when Config.SetStartWithWindows reports success. On
                // failure an alert asks for administrator rights, and the label keeps the old
                // state.
                bool isEnabled = !Config.IsStartWithWindowsEnabled();
                
                // 윈도우 시작 프로그램 설정 변경
                if (Config.SetStartWithWindows(isEnabled))
                {
                    // 버튼 텍스트 업데이트
                    UpdateStartWithWindowsButtonText(isEnabled);
                }
                else
                {
                    using (CustomAlertForm alert = new CustomAlertForm("윈도우 시작 프로그램 설정에 실패했습니다.\n관리자 권한으로 실행해주세요.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"윈도우 시작 프로그램 토글 중 오류: {ex.Message}");
            }
        }

        // 확인 버튼 클릭 이벤트 핸들러
        private void BtnConfirm_Click(object sender, EventArgs e)
        {
            // DialogResult is set before Close so a ShowDialog caller sees OK. The toggles are
            // already applied, so closing any other way keeps them too.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Writes the flag through Config and to login.config. Enabling with no stored password
        /// writes nothing. Disabling writes even with a null password, and login.config then gets
        /// no password line.
        /// </summary>
        private void SaveAutoLoginSetting(bool isEnabled)
        {
            string password = GetStoredPassword();
            
            if (isEnabled && !string.IsNullOrEmpty(password))
            {
                // Config 클래스를 통해 설정 저장
                Config.SaveLoginCredential(userMid, password, true);
                // 기존 파일 형식도 유지 (다른 코드와의 호환성)
                SaveToConfigFile(userMid, password, true);
            }
            else if (!isEnabled)
            {
                // Config 클래스를 통해 설정 저장
                Config.SaveLoginCredential(userMid, password, false);
                // 기존 파일 형식도 유지 (다른 코드와의 호환성)
                SaveToConfigFile(userMid, password, false);
            }
        }

        /// <summary>
        /// Maps a state to an on/off label and to secondaryColor or gray. The other three Update
        /// methods follow the same pattern.
        /// </summary>
        private void UpdateAutoLoginButtonText(bool isEnabled)
        {
            btnAutoLoginToggle.Text = isEnabled ? "자동 로그인: 켜짐" : "자동 로그인: 꺼짐";
            btnAutoLoginToggle.BackColor = isEnabled ? secondaryColor : Color.FromArgb(150, 150, 150);
        }

        private void UpdateStatusPanelButtonText(bool isVisible)
        {
            btnStatusPanelToggle.Text = isVisible ? "상태 정보: 켜짐" : "상태 정보: 꺼짐";
            btnStatusPanelToggle.BackColor = isVisible ? secondaryColor : Color.FromArgb(150, 150, 150);
        }

        private void UpdateTabletStatusButtonText(bool isVisible)
        {
            btnTabletStatusToggle.Text = isVisible ? "태블릿 상태: 켜짐" : "태블릿 상태: 꺼짐";
            btnTabletStatusToggle.BackColor = isVisible ? secondaryColor : Color.FromArgb(150, 150, 150);
        }
        
        private void UpdateStartWithWindowsButtonText(bool isEnabled)
        {
            btnStartWithWindowsToggle.Text = isEnabled ? "윈도우 시작: 켜짐" : "윈도우 시작: 꺼짐";
            btnStartWithWindowsToggle.BackColor = isEnabled ? secondaryColor : Color.FromArgb(150, 150, 150);
        }

        /// <summary>
        /// Returns the first Form2 in Application.OpenForms, or null when none is open.
        /// </summary>
        private Form2 FindForm2()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form is Form2)
                {
                    return (Form2)form;
                }
            }
            return null;
        }

        /// <summary>
        /// A login.config line with the key isAutoLogin wins, and only the value 1 means on:
        /// "isAutoLogin = 1" is true after trimming, "isAutoLogin=true" is false. Without such a
        /// line it falls back to Config.GetLoginCredential. Errors and a failed lookup both give
        /// false.
        /// </summary>
        private bool IsAutoLoginEnabled()
        {
            try
            {
                // 먼저 기존 파일 경로에서 확인
                if (File.Exists(configFilePath))
                {
                    string[] lines = File.ReadAllLines(configFilePath);
                    foreach (string line in lines)
                    {
                        // A plain split, so a line containing more than one '=' yields more than
                        // two parts and is skipped.
                        string[] parts = line.Split('=');
                        if (parts.Length == 2 && parts[0].Trim() == "isAutoLogin")
                        {
                            return parts[1].Trim() == "1";
                        }
                    }
                }
                
                // Config 클래스 이용하여 다시 확인
                string mid, pwd;
                bool isAutoLogin;
                if (Config.GetLoginCredential(out mid, out pwd, out isAutoLogin))
                {
                    return isAutoLogin;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"자동 로그인 상태 확인 중 오류: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Uses the same lookup order as IsAutoLoginEnabled. The login.config value is passed
        /// through Config.UnprotectCredential, while the Config fallback returns its password as
        /// given. Returns null on error or when neither source has one.
        /// </summary>
        private string GetStoredPassword()
        {
            try
            {
                // 먼저 기존 파일 경로에서 확인
                if (File.Exists(configFilePath))
                {
                    string[] lines = File.ReadAllLines(configFilePath);
                    foreach (string line in lines)
                    {
                        string[] parts = line.Split(new char[] { '=' }, 2); // 보호된 값은 '=' 로 끝날 수 있다
                        if (parts.Length == 2 && parts[0].Trim() == "password")
                        {
                            return Config.UnprotectCredential(parts[1].Trim());
                        }
                    }
                }
                
                // Config 클래스 이용하여 다시 확인
                string mid, pwd;
                bool isAutoLogin;
                if (Config.GetLoginCredential(out mid, out pwd, out isAutoLogin))
                {
                    return pwd;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"저장된 비밀번호 가져오기 중 오류: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Rewrites the whole file with mid, an optional protected password, and isAutoLogin as 1
        /// or 0, one key=value per line. Any other keys in the file are lost. Failures are logged,
        /// not thrown.
        /// </summary>
        private void SaveToConfigFile(string mid, string password, bool isAutoLogin)
        {
            try
            {
                // 디렉토리가 없으면 생성
                string directoryPath = Path.GetDirectoryName(configFilePath);
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // 설정 파일에 저장
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine($"mid={mid}");
                if (!string.IsNullOrEmpty(password))
                {
                    sb.AppendLine($"password={Config.ProtectCredential(password)}");
                }
                sb.AppendLine($"isAutoLogin={(isAutoLogin ? "1" : "0")}");

                File.WriteAllText(configFilePath, sb.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine($"설정 파일 저장 중 오류: {ex.Message}");
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // OptionsForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "OptionsForm";
            this.Load += new System.EventHandler(this.OptionsForm_Load);
            this.ResumeLayout(false);
        }
        
        private void OptionsForm_Load(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Load, Shown and Activated each bring the form to the front. Load and Shown also activate
        /// it, while Activated only raises it, since the form is already active then.
        /// </summary>
        private void OptionsForm_Load_Handler(object sender, EventArgs e)
        {
            try
            {
                // 폼 로드 시 최상위로 가져오기
                this.BringToFront();
                this.Activate();
                
                Console.WriteLine("옵션 폼 열림 - 최상위로 가져오기");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"옵션 폼 로드 핸들러 오류: {ex.Message}");
            }
        }
        
        private void OptionsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                Console.WriteLine("옵션 폼 닫힘");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"옵션 폼 닫힘 핸들러 오류: {ex.Message}");
            }
        }
        
        private void OptionsForm_Activated(object sender, EventArgs e)
        {
            try
            {
                // 폼이 활성화될 때 최상위로 가져오기
                this.BringToFront();
                Console.WriteLine("옵션 폼 활성화 - 최상위로 가져오기");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"옵션 폼 활성화 핸들러 오류: {ex.Message}");
            }
        }
        
        private void OptionsForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // 폼이 표시된 후 최상위로 가져오기
                this.BringToFront();
                this.Activate();
                Console.WriteLine("옵션 폼 표시 - 최상위로 가져오기");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"옵션 폼 표시 핸들러 오류: {ex.Message}");
            }
        }
    }
}
