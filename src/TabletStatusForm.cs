/*
 * Shows a small 80x30 borderless, always-on-top badge with a status text whose trailing dots cycle
 * every half second. A caller can push new values through UpdateStatus. The special closing status
 * shuts the badge, and any other status replaces the text while the animation keeps running. A
 * click anywhere on the badge closes it, and so does Escape. Closing stops and disposes the
 * animation timer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PointManagement
{
    public class TabletStatusForm : Form
    {
        private string userMid;
        private string tabletMid;
        private string status;
        private string accessToken;
        private string refreshToken;
        
        private Timer dotAnimationTimer;
        private int dotCount = 0;
        private string baseStatusText;
        private Label statusLabel;

        /// <summary>
        /// The fields are stored before SetupUI runs because the label's initial text is read from
        /// status.
        /// </summary>
        public TabletStatusForm(string _mid, string _tabletMid, string _status, string _accessToken, string _refreshToken)
        {
            userMid = _mid;
            tabletMid = _tabletMid;
            status = _status;
            accessToken = _accessToken;
            refreshToken = _refreshToken;

            InitializeComponent();
            SetupUI();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TabletStatusForm
            // 
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Size = new Size(80, 30); 
            this.TopMost = true;
            this.Click += new System.EventHandler(this.TabletStatusForm_Click);
            this.ResumeLayout(false);
        }

        private void SetupUI()
        {
            // Panel for better layout control
            Panel mainPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Padding = new Padding(5)
            };
            // The label fills the panel and the panel fills the form, so a click lands on the
            // innermost control. All three share this close handler.
            mainPanel.Click += new System.EventHandler(this.TabletStatusForm_Click);

            // Status label
            statusLabel = new Label
            {
                Text = status ?? "알 수 없음",
                Font = new Font("맑은 고딕", 9, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Config.publicColor,
                Dock = DockStyle.Fill
            };
            statusLabel.Click += new System.EventHandler(this.TabletStatusForm_Click);

            mainPanel.Controls.Add(statusLabel);
            this.Controls.Add(mainPanel);

            StartDotAnimation(statusLabel);
            
            // Handle key events
            this.KeyPreview = true;
            this.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    this.Close();
                }
            };
        }

        private void TabletStatusForm_Click(object sender, EventArgs e)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 태블릿 상태 알림창 클릭으로 닫힘 - MID: {tabletMid}");
            this.Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 태블릿 상태 알림창 표시 - MID: {tabletMid}, Status: {status}");
        }

        // 지속적 상태 업데이트 메서드들
        
        private void StartDotAnimation(Label statusLabel)
        {
            // The text without dots is saved so that each tick rebuilds the label from it rather
            // than appending to dots already shown.
            baseStatusText = statusLabel.Text;
            dotAnimationTimer = new Timer();
            dotAnimationTimer.Interval = 500; // 0.5초마다 점 변화
            dotAnimationTimer.Tick += (sender, e) =>
            {
                // dotCount runs 0→1→2→3→1: for example, (3 % 3) + 1 = 1, so the label shows one,
                // two, then three dots and starts over.
                dotCount = (dotCount % 3) + 1; // 1, 2, 3 순환
                string dots = new string('.', dotCount);
                statusLabel.Text = baseStatusText + dots;
            };
            dotAnimationTimer.Start();
        }

        public void UpdateStatus(string newMid, string newTabletMid, string newStatus, string newAccessToken, string newRefreshToken)
        {
            // 종료 상태인지 확인
            if (newStatus == "-종료-")
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 종료 상태 수신으로 TabletStatusForm 닫힘 - MID: {newTabletMid}");
                this.Close();
                return;
            }
            
            // 새로운 상태 정보 업데이트
            userMid = newMid;
            tabletMid = newTabletMid;
            status = newStatus;
            accessToken = newAccessToken;
            refreshToken = newRefreshToken;
            
            // UI 업데이트
            if (statusLabel != null)
            {
                string newStatusText = newStatus ?? "알 수 없음";
                baseStatusText = newStatusText;
                
                // With dotCount at 0, the label shows one dot now. The next tick computes (0 % 3)
                // + 1 = 1 and keeps one dot, then moves on to two.
                if (dotAnimationTimer != null && dotAnimationTimer.Enabled)
                {
                    // 현재 점들을 제거하고 새 텍스트 설정 후 다시 애니메이션 시작
                    dotCount = 0; // 다음 점 추가를 위해 0으로 리셋
                    statusLabel.Text = baseStatusText + ".";
                }
                else
                {
                    statusLabel.Text = newStatusText;
                }
            }
            
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] 태블릿 상태 알림창 업데이트 - MID: {tabletMid}, Status: {status}");
        }

        /// <summary>
        /// The timer is stopped and disposed here and set to null, which the null check in
        /// UpdateStatus relies on.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // 타이머 정리
            if (dotAnimationTimer != null)
            {
                dotAnimationTimer.Stop();
                dotAnimationTimer.Dispose();
                dotAnimationTimer = null;
            }

            base.OnFormClosed(e);
        }
    }
}
