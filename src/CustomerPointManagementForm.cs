using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace PointManagement
{
    /// <summary>
    /// 매장 고객 목록 (전화번호, 포인트 또는 스탬프, 최근 날짜). 열 머리글을 누르면
    /// SimpleListViewSorter 로 정렬하고, 같은 열을 다시 누르면 순서를 뒤집는다.
    /// </summary>
    public class CustomerPointManagementForm : Form
    {
        private string accessToken;
        private bool isStamp;
        private ListView listCustomers;
        private SimpleListViewSorter sorter = new SimpleListViewSorter();

        public CustomerPointManagementForm(string mid, string _accessToken, string _refreshToken, string _earnState)
        {
            accessToken = _accessToken;
            isStamp = "stamp".Equals(_earnState, StringComparison.OrdinalIgnoreCase);

            FormBorderStyle = FormBorderStyle.None;
            Size = new Size(420, 460);
            BackColor = Color.White;
            ShowInTaskbar = false;
            TopMost = true;
            Text = "고객 " + (isStamp ? "스탬프" : "포인트") + " 관리";

            Label titleLabel = new Label
            {
                Text = Text,
                Dock = DockStyle.Top,
                Height = 44,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 12, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter
            };

            listCustomers = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                GridLines = true,
                Location = new Point(10, 54),
                Size = new Size(400, 346),
                Font = new Font("맑은 고딕", 9),
                ListViewItemSorter = sorter
            };
            listCustomers.Columns.Add("전화번호", 150);
            listCustomers.Columns.Add(isStamp ? "스탬프" : "포인트", 110, HorizontalAlignment.Right);
            listCustomers.Columns.Add("최근 날짜", 120);
            listCustomers.ColumnClick += ListCustomers_ColumnClick;

            Button btnClose = new Button
            {
                Text = "닫기",
                Size = new Size(120, 36),
                Location = new Point(150, 412),
                FlatStyle = FlatStyle.Flat,
                BackColor = Config.publicColor,
                ForeColor = Color.White,
                Font = new Font("맑은 고딕", 10, FontStyle.Bold)
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) => Close();

            Controls.Add(listCustomers);
            Controls.Add(titleLabel);
            Controls.Add(btnClose);
            Paint += (s, e) => e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            Load += (s, e) => LoadCustomers();
        }

        // 서버에서 고객 목록을 받아 표시
        private void LoadCustomers()
        {
            try
            {
                string response;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.Accept] = "application/json";
                    client.Headers[HttpRequestHeader.Authorization] = accessToken;
                    response = client.DownloadString(Config.APIDomain + "/get/customers");
                }

                var data = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(response);
                if (!data.ContainsKey("status") || !Convert.ToBoolean(data["status"]))
                {
                    throw new InvalidOperationException(data.ContainsKey("message") ? data["message"].ToString() : "응답 오류");
                }

                listCustomers.BeginUpdate();
                listCustomers.Items.Clear();
                foreach (Dictionary<string, object> customer in (ArrayList)data["customers"])
                {
                    int point = Convert.ToInt32(customer["point"]);
                    listCustomers.Items.Add(new ListViewItem(new[]
                    {
                        customer["phone_number"].ToString(),
                        isStamp ? $"{point / 100:#,##0}개" : $"{point:#,##0}P",
                        customer.ContainsKey("date") ? customer["date"].ToString() : "내역 없음"
                    }));
                }
                listCustomers.EndUpdate();
            }
            catch (Exception ex)
            {
                Console.WriteLine("고객 목록 조회 중 오류: " + ex.Message);
                using (var alert = new CustomAlertForm("고객 목록을 가져오지 못했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
            }
        }

        // 같은 열을 다시 누르면 순서를 뒤집고, 새 열은 내림차순부터
        private void ListCustomers_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (sorter.SortColumn == e.Column && sorter.Order == SortOrder.Descending)
            {
                sorter.Order = SortOrder.Ascending;
            }
            else
            {
                sorter.SortColumn = e.Column;
                sorter.Order = SortOrder.Descending;
            }
            listCustomers.Sort();
        }
    }
}
