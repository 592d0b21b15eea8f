using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace PointManagement
{
    /// <summary>
    /// 로그인 후 화면 오른쪽 아래에 떠 있는 메인 바. 적립 버튼, 간편 적립 버튼, 상태 패널을 가진다.
    /// 다른 폼들이 필드 이름으로(리플렉션) 읽고 쓰므로 필드 이름을 바꾸지 않는다.
    /// </summary>
    public class Form2 : Form
    {
        private string userMid;
        private string accessToken;
        private string refreshToken;
        private string earnState = "point";
        private bool isFixing = false;
        private int fixedPointValue = 0;
        private int fixedStampValue = 0;
        private int minUsePoint = 0;
        private bool tabletStatusVisible = true;

        private Button btnEarn;
        private MouseTransparentForm statusPanel;
        private Label statusLabel;
        private ClientWebSocket socket;

        public bool IsFixing
        {
            get { return isFixing; }
            set { isFixing = value; }
        }

        public Form2(string mid, string accessToken, string refreshToken)
        {
            this.userMid = mid;
            this.accessToken = accessToken;
            this.refreshToken = refreshToken;

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            Size = new Size(250, 48);
            Text = "포인트 관리";

            // 적립 버튼
            btnEarn = new Button
            {
                Name = "earnButton",
                Text = "적립",
                Location = new Point(0, 0),
                Size = new Size(140, 48),
                FlatStyle = FlatStyle.Flat,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 14, FontStyle.Bold)
            };
            btnEarn.FlatAppearance.BorderSize = 0;
            btnEarn.Click += BtnEarn_Click;

            // 간편 적립 버튼 (AccumulateSettingsForm)
            Button btnQuick = CreateSmallButton("quickEarnButton", "간편", 140);
            btnQuick.Click += BtnQuick_Click;

            // 메뉴 버튼 (누를 때마다 메뉴를 열고 닫는다)
            Button btnMenu = CreateSmallButton("menuButton", "메뉴", 195);
            btnMenu.Click += (s, e) => MenuFormStateManager.ToggleMenuForm(() =>
                new MenuForm(userMid, accessToken, refreshToken, isFixing, earnState) { Location = new Point(Left - 182, Bottom - 368) });

            Controls.Add(btnEarn);
            Controls.Add(btnQuick);
            Controls.Add(btnMenu);

            // 상태 패널 (바 바로 위, 클릭 통과)
            statusPanel = new MouseTransparentForm
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                ShowInTaskbar = false,
                TopMost = true,
                BackColor = Color.White,
                Size = new Size(Width, 26)
            };
            statusLabel = new Label
            {
                Dock = DockStyle.Fill,
                Font = new Font("맑은 고딕", 9, FontStyle.Bold),
                ForeColor = Config.publicColor,
                TextAlign = ContentAlignment.MiddleCenter
            };
            statusPanel.Controls.Add(statusLabel);
            UpdateStatusLabelsWithCurrentState();

            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(workingArea.Right - Width - 10, workingArea.Bottom - Height - 10);

            Shown += (s, e) =>
            {
                statusPanel.Owner = this;
                statusPanel.Location = new Point(Left, Top - statusPanel.Height - 3);
                statusPanel.Show();
                RefreshStatusInfo();
                ListenToPointServer();
            };
            FormClosed += (s, e) => socket?.Abort();
        }

        // 바 오른쪽의 작은 흰 버튼
        private Button CreateSmallButton(string name, string text, int x)
        {
            Button button = new Button
            {
                Name = name,
                Text = text,
                Location = new Point(x, 0),
                Size = new Size(55, 48),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.White,
                ForeColor = Config.publicColor,
                Font = new Font("맑은 고딕", 10, FontStyle.Bold)
            };
            button.FlatAppearance.BorderSize = 0;
            return button;
        }

        public string GetEarnState()
        {
            return earnState;
        }

        public void SetEarnState(string state)
        {
            earnState = string.IsNullOrEmpty(state) ? "point" : state;
            UpdateStatusLabelsWithCurrentState();
        }

        public bool IsStatusPanelVisible()
        {
            return statusPanel.Visible;
        }

        public void SetStatusPanelVisible(bool visible)
        {
            statusPanel.Visible = visible;
        }

        public bool IsTabletStatusVisible()
        {
            return tabletStatusVisible;
        }

        public void SetTabletStatusVisible(bool visible)
        {
            tabletStatusVisible = visible;
        }

        // 서버(/my)에서 적립 설정을 받아 필드와 레이블 갱신
        public void RefreshStatusInfo()
        {
            try
            {
                Dictionary<string, object> data = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Request("GET", "/my", null));
                if (data == null || !data.ContainsKey("status") || !Convert.ToBoolean(data["status"]))
                {
                    Console.WriteLine("상태 정보를 가져오지 못했습니다.");
                    return;
                }

                earnState = data["earn_state"].ToString();
                isFixing = Convert.ToBoolean(data["is_fixing"]);
                fixedPointValue = Convert.ToInt32(data["point"]);
                fixedStampValue = fixedPointValue / 100;
                minUsePoint = Convert.ToInt32(data["min_point"]);
                UpdateStatusLabelsWithCurrentState();
            }
            catch (Exception ex)
            {
                Console.WriteLine("상태 정보 조회 중 오류: " + ex.Message);
            }
        }

        // 필드 값으로 버튼과 상태 레이블 갱신
        public void UpdateStatusLabelsWithCurrentState()
        {
            bool isStamp = earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase);
            btnEarn.Text = isStamp ? "스탬프" : "적립";

            string mode;
            if (isStamp)
            {
                mode = isFixing ? $"고정 스탬프 {fixedStampValue}개" : "현재 스탬프";
                statusLabel.Text = $"{mode} · 최소 사용 {minUsePoint / 100:#,##0}개";
            }
            else
            {
                mode = isFixing ? $"고정 포인트 {fixedPointValue:#,##0}P" : "현재 포인트";
                statusLabel.Text = $"{mode} · 최소 사용 {minUsePoint:#,##0}P";
            }
        }

        private void BtnEarn_Click(object sender, EventArgs e)
        {
            PointInputForm inputForm = new PointInputForm(this, userMid, accessToken, refreshToken);
            inputForm.PointConfirmed += (s, args) => SendEarnPoint(args.Points);
            inputForm.Show();
        }

        private void BtnQuick_Click(object sender, EventArgs e)
        {
            AccumulateSettingsForm settingsForm = new AccumulateSettingsForm(userMid);
            settingsForm.StartPosition = FormStartPosition.Manual;
            settingsForm.Location = new Point(Right - 240, Top - 200 - statusPanel.Height - 6);
            settingsForm.TopMost = true;
            settingsForm.Show();
        }

        // 적립 예정 포인트를 서버에 등록 (태블릿이 가져감)
        private void SendEarnPoint(int points)
        {
            string message;
            try
            {
                string response = Request("POST", "/set/earn-point", "{\"point\":" + points + "}");
                Dictionary<string, object> data = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(response);
                if (data != null && data.ContainsKey("status") && Convert.ToBoolean(data["status"]))
                {
                    message = earnState.Equals("stamp", StringComparison.OrdinalIgnoreCase)
                        ? $"스탬프 {points / 100:#,##0}개 적립 요청이 완료되었습니다."
                        : $"{points:#,##0}P 적립 요청이 완료되었습니다.";
                }
                else
                {
                    message = "적립 요청에 실패했습니다." + (data != null && data.ContainsKey("message") ? "\n" + data["message"] : "");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("적립 요청 중 오류: " + ex.Message);
                message = "적립 요청 중 오류가 발생했습니다: " + ex.Message;
            }

            using (var alert = new CustomAlertForm(message, "알림"))
            {
                alert.ShowDialog();
            }
        }

        // 포인트 서버 웹소켓: 태블릿 상태와 포인트 사용 요청을 받아 WebSocketSync 에 넘긴다
        private async void ListenToPointServer()
        {
            WebSocketSync sync = new WebSocketSync(this, (requestId, phoneNumber, points) =>
                new PendingApprovalForm(userMid, requestId, phoneNumber, points, accessToken, refreshToken).Show());
            try
            {
                socket = new ClientWebSocket();
                socket.Options.SetRequestHeader("Authorization", accessToken);
                string url = Config.PointServerDomain.Replace("https://", "wss://").Replace("http://", "ws://") + "/ws?mid=" + userMid;
                await socket.ConnectAsync(new Uri(url), CancellationToken.None);

                byte[] buffer = new byte[8192];
                while (socket.State == WebSocketState.Open)
                {
                    using (MemoryStream message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            break;
                        }
                        sync.ProcessMessage(Encoding.UTF8.GetString(message.ToArray()));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("웹소켓 연결 오류: " + ex.Message);
            }
        }

        private string Request(string method, string path, string body)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.Accept] = "application/json";
                client.Headers[HttpRequestHeader.Authorization] = accessToken;
                if (body == null)
                {
                    return client.DownloadString(Config.APIDomain + path);
                }
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(Config.APIDomain + path, method, body);
            }
        }
    }
}
