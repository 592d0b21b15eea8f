/*
 * Shows a fixed-size dialog where the user picks one of five account types, enters that type's
 * credentials, and posts them as JSON to the server's /set/api endpoint. The combo box index is
 * turned into a role string by GetSelectedRole, and UpdateUIForSelectedType, ValidateInputs and
 * SaveAccount each switch on that same string to decide which fields are shown, checked and sent.
 * An access token comes from the constructor or, failing that, from an open form found by
 * reflection. The confirm button stays disabled while a save is in progress and is re-enabled on
 * every failure path. On success the dialog closes with DialogResult.OK.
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

namespace PointManagement
{
    /// <summary>
    /// Modal dialog for one account's credentials. Callers read DialogResult, which is OK only
    /// after the server reports success and Cancel when the cancel button is used.
    /// </summary>
    public class SettingSocialAccount : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblAccountType;
        private System.Windows.Forms.ComboBox cmbAccountType;
        private System.Windows.Forms.Label lblId;
        private System.Windows.Forms.TextBox txtId;
        private System.Windows.Forms.Label lblPw;
        private System.Windows.Forms.TextBox txtPw;
        private System.Windows.Forms.Label lblCustomerId;
        private System.Windows.Forms.TextBox txtCustomerId;
        private System.Windows.Forms.Label lblApiKey;
        private System.Windows.Forms.TextBox txtApiKey;
        private System.Windows.Forms.Label lblApiSecret;
        private System.Windows.Forms.TextBox txtApiSecret;
        private System.Windows.Forms.Button btnConfirm;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Shared palette for the title, confirm button and form background. The fields are
        /// readonly, so the look is fixed per instance.
        /// </summary>
        private readonly System.Drawing.Color primaryColor = System.Drawing.Color.FromArgb(64, 86, 161);
        private readonly System.Drawing.Color secondaryColor = System.Drawing.Color.FromArgb(72, 149, 239);
        private readonly System.Drawing.Color backgroundColor = System.Drawing.Color.FromArgb(245, 246, 250);
        private readonly System.Drawing.Color textColor = System.Drawing.Color.FromArgb(50, 50, 50);

        // 현재 사용자의 mid
        private string userMid;
        /// <summary>
        /// Optional token from the caller. When set, GetOrRefreshAccessToken returns it as is and
        /// skips the open-form lookup.
        /// </summary>
        private string accessToken;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// InitializeComponent must run first, because InitializeCustomUI then overrides the
        /// designer's size and caption. The Resize handler is attached last, so button placement
        /// during construction comes only from the explicit AdjustButtonPositions calls.
        /// </summary>
        public SettingSocialAccount(string mid, string _accessToken = null)
        {
            this.userMid = mid;
            this.accessToken = _accessToken;
            InitializeComponent();
            InitializeCustomUI();

            // Form이 리사이징될 때 버튼 위치 조정
            this.Resize += new EventHandler(SettingSocialAccount_Resize);
        }

        // UI 초기화
        private void InitializeCustomUI()
        {
            // 폼 설정
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            // Builds every control in code rather than in the designer. The 400x550 size set here
            // is only a starting value, because UpdateUIForSelectedType resizes the form for the
            // selected type before the dialog is shown.
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Size = new System.Drawing.Size(400, 550);
            this.Text = "소셜/API 계정 설정";
            this.BackColor = this.backgroundColor;

            // 제목 라벨
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblTitle.Text = "소셜/API 계정 설정";
            this.lblTitle.Font = new Font("맑은 고딕", 14, FontStyle.Bold);
            this.lblTitle.ForeColor = this.primaryColor;
            this.lblTitle.Size = new System.Drawing.Size(350, 30);
            this.lblTitle.Location = new System.Drawing.Point(25, 20);

            // 계정 유형 라벨
            this.lblAccountType = new System.Windows.Forms.Label();
            this.lblAccountType.Text = "계정 유형:";
            this.lblAccountType.Font = new Font("맑은 고딕", 10F);
            this.lblAccountType.ForeColor = this.textColor;
            this.lblAccountType.Size = new System.Drawing.Size(120, 20);
            this.lblAccountType.Location = new System.Drawing.Point(25, 70);

            // 계정 유형 콤보박스
            this.cmbAccountType = new System.Windows.Forms.ComboBox();
            this.cmbAccountType.Size = new System.Drawing.Size(350, 25);
            this.cmbAccountType.Location = new System.Drawing.Point(25, 95);
            this.cmbAccountType.Font = new Font("맑은 고딕", 10F);
            // DropDownList stops free typing, so SelectedIndex is always one of the five positions
            // that GetSelectedRole maps, or -1.
            this.cmbAccountType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAccountType.Items.Add("네이버");
            this.cmbAccountType.Items.Add("당근마켓");
            this.cmbAccountType.Items.Add("네이버 검색광고");
            this.cmbAccountType.Items.Add("메타 광고");
            this.cmbAccountType.Items.Add("유튜브 광고");
            // SelectedIndex is set before the handler is attached. Attaching it first would fire
            // UpdateUIForSelectedType while lblId and the other labels and text boxes are still
            // null.
            this.cmbAccountType.SelectedIndex = 0;
            this.cmbAccountType.SelectedIndexChanged += new EventHandler(CmbAccountType_SelectedIndexChanged);

            // ID 레이블
            this.lblId = new System.Windows.Forms.Label();
            this.lblId.Text = "아이디:";
            this.lblId.Font = new Font("맑은 고딕", 10F);
            this.lblId.ForeColor = this.textColor;
            this.lblId.Size = new System.Drawing.Size(120, 20);
            this.lblId.Location = new System.Drawing.Point(25, 130);

            // ID 텍스트박스
            this.txtId = new System.Windows.Forms.TextBox();
            this.txtId.Size = new System.Drawing.Size(350, 25);
            this.txtId.Location = new System.Drawing.Point(25, 155);
            this.txtId.Font = new Font("맑은 고딕", 10F);

            // 비밀번호 레이블
            this.lblPw = new System.Windows.Forms.Label();
            this.lblPw.Text = "비밀번호:";
            this.lblPw.Font = new Font("맑은 고딕", 10F);
            this.lblPw.ForeColor = this.textColor;
            this.lblPw.Size = new System.Drawing.Size(120, 20);
            this.lblPw.Location = new System.Drawing.Point(25, 190);

            // 비밀번호 텍스트박스
            this.txtPw = new System.Windows.Forms.TextBox();
            this.txtPw.Size = new System.Drawing.Size(350, 25);
            this.txtPw.Location = new System.Drawing.Point(25, 215);
            this.txtPw.Font = new Font("맑은 고딕", 10F);
            // Only the on-screen text is masked. txtPw.Text still holds the plain password that
            // SaveAccount sends.
            this.txtPw.PasswordChar = '●';

            // 고객 ID 레이블 (네이버 검색광고용)
            this.lblCustomerId = new System.Windows.Forms.Label();
            this.lblCustomerId.Text = "네이버 고객 ID:";
            this.lblCustomerId.Font = new Font("맑은 고딕", 10F);
            this.lblCustomerId.ForeColor = this.textColor;
            this.lblCustomerId.Size = new System.Drawing.Size(120, 20);
            this.lblCustomerId.Location = new System.Drawing.Point(25, 250);
            // The customer ID row starts hidden at its default position. UpdateUIForSelectedType
            // moves it up to y=130/155 when its account type is chosen.
            this.lblCustomerId.Visible = false;

            // 고객 ID 텍스트박스 (네이버 검색광고용)
            this.txtCustomerId = new System.Windows.Forms.TextBox();
            this.txtCustomerId.Size = new System.Drawing.Size(350, 25);
            this.txtCustomerId.Location = new System.Drawing.Point(25, 275);
            this.txtCustomerId.Font = new Font("맑은 고딕", 10F);
            this.txtCustomerId.Visible = false;

            // API Key 레이블 (광고용)
            this.lblApiKey = new System.Windows.Forms.Label();
            this.lblApiKey.Text = "API Key:";
            this.lblApiKey.Font = new Font("맑은 고딕", 10F);
            this.lblApiKey.ForeColor = this.textColor;
            this.lblApiKey.Size = new System.Drawing.Size(120, 20);
            this.lblApiKey.Location = new System.Drawing.Point(25, 310);
            this.lblApiKey.Visible = false;

            // API Key 텍스트박스 (광고용)
            this.txtApiKey = new System.Windows.Forms.TextBox();
            this.txtApiKey.Size = new System.Drawing.Size(350, 25);
            this.txtApiKey.Location = new System.Drawing.Point(25, 335);
            this.txtApiKey.Font = new Font("맑은 고딕", 10F);
            this.txtApiKey.Visible = false;

            // API Secret 레이블 (광고용)
            this.lblApiSecret = new System.Windows.Forms.Label();
            this.lblApiSecret.Text = "API Secret:";
            this.lblApiSecret.Font = new Font("맑은 고딕", 10F);
            this.lblApiSecret.ForeColor = this.textColor;
            this.lblApiSecret.Size = new System.Drawing.Size(120, 20);
            this.lblApiSecret.Location = new System.Drawing.Point(25, 370);
            this.lblApiSecret.Visible = false;

            // API Secret 텍스트박스 (광고용)
            this.txtApiSecret = new System.Windows.Forms.TextBox();
            this.txtApiSecret.Size = new System.Drawing.Size(350, 25);
            this.txtApiSecret.Location = new System.Drawing.Point(25, 395);
            this.txtApiSecret.Font = new Font("맑은 고딕", 10F);
            this.txtApiSecret.Visible = false;

            // 확인 버튼
            this.btnConfirm = new System.Windows.Forms.Button();
            this.btnConfirm.Text = "확인";
            this.btnConfirm.Size = new System.Drawing.Size(150, 35);
            // This position is temporary. AdjustButtonPositions recomputes the Y coordinate from
            // the client height whenever the layout changes.
            this.btnConfirm.Location = new System.Drawing.Point(45, 430);
            this.btnConfirm.BackColor = this.primaryColor;
            this.btnConfirm.ForeColor = System.Drawing.Color.White;
            this.btnConfirm.FlatStyle = FlatStyle.Flat;
            this.btnConfirm.FlatAppearance.BorderSize = 0;
            this.btnConfirm.Font = new Font("맑은 고딕", 10F);
            this.btnConfirm.Click += new EventHandler(BtnConfirm_Click);

            // 취소 버튼
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnCancel.Text = "취소";
            this.btnCancel.Size = new System.Drawing.Size(150, 35);
            this.btnCancel.Location = new System.Drawing.Point(205, 430);
            this.btnCancel.BackColor = System.Drawing.Color.Silver;
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.FlatStyle = FlatStyle.Flat;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.Font = new Font("맑은 고딕", 10F);
            this.btnCancel.Click += new EventHandler(BtnCancel_Click);

            // 컨트롤 추가
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblAccountType);
            this.Controls.Add(this.cmbAccountType);
            this.Controls.Add(this.lblId);
            this.Controls.Add(this.txtId);
            this.Controls.Add(this.lblPw);
            this.Controls.Add(this.txtPw);
            this.Controls.Add(this.lblCustomerId);
            this.Controls.Add(this.txtCustomerId);
            this.Controls.Add(this.lblApiKey);
            this.Controls.Add(this.txtApiKey);
            this.Controls.Add(this.lblApiSecret);
            this.Controls.Add(this.txtApiSecret);
            this.Controls.Add(this.btnConfirm);
            this.Controls.Add(this.btnCancel);

            // 필드 표시/숨김 초기화
            UpdateUIForSelectedType();

            // 버튼 위치 조정
            AdjustButtonPositions();
        }

        // 콤보박스 선택 변경 시
        private void CmbAccountType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The layout follows the new selection straight away. Values already typed into hidden
            // boxes are kept, not cleared.
            UpdateUIForSelectedType();
        }

        // 선택된 계정 유형에 따라 UI 업데이트
        private void UpdateUIForSelectedType()
        {
            // 기본 필드 표시
            this.lblId.Visible = true;
            // Visibility is reset to the ID/password layout on each call, so fields shown for the
            // previous type do not stay on screen.
            this.txtId.Visible = true;
            this.lblPw.Visible = true;
            this.txtPw.Visible = true;

            // 고급 필드 숨기기
            this.lblCustomerId.Visible = false;
            this.txtCustomerId.Visible = false;
            this.lblApiKey.Visible = false;
            this.txtApiKey.Visible = false;
            this.lblApiSecret.Visible = false;
            this.txtApiSecret.Visible = false;

            // 선택된 계정 유형에 따라 필드 활성화
            String role = GetSelectedRole();

            // Cases match the role strings from GetSelectedRole, not the combo item text. For
            // index 1 and index 4 those differ from the displayed items.
            switch (role)
            {
                case "네이버":
                    this.lblId.Text = "네이버 ID:";
                    this.lblPw.Text = "네이버 PW:";
                    // Each case sets its own form height. Setting Size raises Resize, which also
                    // repositions the buttons once the constructor has attached that handler.
                    this.Size = new System.Drawing.Size(400, 400);
                    break;

                case "당근":
                    this.lblId.Text = "당근 ID:";
                    this.lblPw.Text = "당근 PW:";
                    this.Size = new System.Drawing.Size(400, 400);
                    break;

                case "네이버 검색광고":
                    this.lblId.Visible = false;
                    this.txtId.Visible = false;
                    this.lblPw.Visible = false;
                    this.txtPw.Visible = false;

                    this.lblCustomerId.Visible = true;
                    this.txtCustomerId.Visible = true;
                    // The three API rows are moved up into the slots the hidden ID/password rows
                    // use (y=130, 190, 250). The form is 50 px taller here than for the other
                    // types to fit the third row.
                    this.lblCustomerId.Location = new System.Drawing.Point(25, 130);
                    this.txtCustomerId.Location = new System.Drawing.Point(25, 155);

                    this.lblApiKey.Visible = true;
                    this.txtApiKey.Visible = true;
                    this.lblApiKey.Location = new System.Drawing.Point(25, 190);
                    this.txtApiKey.Location = new System.Drawing.Point(25, 215);

                    this.lblApiSecret.Visible = true;
                    this.txtApiSecret.Visible = true;
                    this.lblApiSecret.Location = new System.Drawing.Point(25, 250);
                    this.txtApiSecret.Location = new System.Drawing.Point(25, 275);
                    this.Size = new System.Drawing.Size(400, 450);
                    break;

                case "메타 광고":
                    this.lblId.Visible = false;
                    this.txtId.Visible = false;
                    this.lblPw.Visible = false;
                    this.txtPw.Visible = false;

                    this.lblApiKey.Visible = true;
                    this.txtApiKey.Visible = true;
                    this.lblApiSecret.Visible = true;
                    this.txtApiSecret.Visible = true;

                    // The key and secret rows take the first two slots because the customer ID row
                    // stays hidden for this type.
                    this.lblApiKey.Location = new System.Drawing.Point(25, 130);
                    this.txtApiKey.Location = new System.Drawing.Point(25, 155);
                    this.lblApiSecret.Location = new System.Drawing.Point(25, 190);
                    this.txtApiSecret.Location = new System.Drawing.Point(25, 215);
                    this.Size = new System.Drawing.Size(400, 400);
                    break;

                case "유튜브":
                    this.lblId.Visible = false;
                    this.txtId.Visible = false;
                    this.lblPw.Visible = false;
                    this.txtPw.Visible = false;

                    this.lblApiKey.Visible = true;
                    this.txtApiKey.Visible = true;
                    this.lblApiSecret.Visible = true;
                    this.txtApiSecret.Visible = true;

                    this.lblApiKey.Location = new System.Drawing.Point(25, 130);
                    this.txtApiKey.Location = new System.Drawing.Point(25, 155);
                    this.lblApiSecret.Location = new System.Drawing.Point(25, 190);
                    this.txtApiSecret.Location = new System.Drawing.Point(25, 215);
                    this.Size = new System.Drawing.Size(400, 400);
                    break;
            }

            // 버튼 위치 조정
            AdjustButtonPositions();
        }

        // 선택된 콤보박스 값을 요청용 역할 문자열로 변환
        private String GetSelectedRole()
        {
            // Maps the combo position to the role string sent in the request and used by every
            // switch. Any index outside 0..4, such as -1 with no selection, falls back to the
            // index 0 role.
            switch (this.cmbAccountType.SelectedIndex)
            {
                case 0: return "네이버";
                case 1: return "당근";
                case 2: return "네이버 검색광고";
                case 3: return "메타 광고";
                case 4: return "유튜브";
                default: return "네이버";
            }
        }

        // 확인 버튼 클릭 시
        private void BtnConfirm_Click(object sender, EventArgs e)
        {
            // The button is disabled first to block a second submit while the request runs.
            // Success closes the form, and every other outcome re-enables it.
            this.btnConfirm.Enabled = false;

            try
            {
                // The role is read once here so that validation uses the same selection.
                // SaveAccount reads it again itself.
                String role = GetSelectedRole();

                // 유효성 검사
                if (ValidateInputs(role))
                {
                    // 설정 저장 프로세스
                    SaveAccount();
                }
                else
                {
                    // ValidateInputs has already shown its message and moved focus, so only the
                    // button needs restoring here.
                    this.btnConfirm.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions raised outside SaveAccount, which handles its own errors.
                using (CustomAlertForm alert = new CustomAlertForm("계정 설정 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                this.btnConfirm.Enabled = true;
            }
        }

        // 입력값 유효성 검사
        private Boolean ValidateInputs(String role)
        {
            // Checks only the fields that the selected type shows, in screen order. It stops at
            // the first empty one, alerts the user and focuses that box.
            switch (role)
            {
                case "네이버":
                case "당근":
                    // Values are trimmed before the check, so a box holding only spaces counts as
                    // empty.
                    if (String.IsNullOrEmpty(this.txtId.Text.Trim()))
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("아이디를 입력해주세요.", "입력 오류"))
                        {
                            alert.ShowDialog();
                        }
                        this.txtId.Focus();
                        return false;
                    }

                    if (String.IsNullOrEmpty(this.txtPw.Text.Trim()))
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("비밀번호를 입력해주세요.", "입력 오류"))
                        {
                            alert.ShowDialog();
                        }
                        this.txtPw.Focus();
                        return false;
                    }
                    break;

                case "네이버 검색광고":
                    if (String.IsNullOrEmpty(this.txtCustomerId.Text.Trim()))
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("고객 ID를 입력해주세요.", "입력 오류"))
                        {
                            alert.ShowDialog();
                        }
                        this.txtCustomerId.Focus();
                        return false;
                    }

                    if (String.IsNullOrEmpty(this.txtApiKey.Text.Trim()))
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("API Key를 입력해주세요.", "입력 오류"))
                        {
                            alert.ShowDialog();
                        }
                        this.txtApiKey.Focus();
                        return false;
                    }

                    if (String.IsNullOrEmpty(this.txtApiSecret.Text.Trim()))
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("API Secret을 입력해주세요.", "입력 오류"))
                        {
                            alert.ShowDialog();
                        }
                        this.txtApiSecret.Focus();
                        return false;
                    }
                    break;

                case "메타 광고":
                case "유튜브":
                    if (String.IsNullOrEmpty(this.txtApiKey.Text.Trim()))
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("API Key를 입력해주세요.", "입력 오류"))
                        {
                            alert.ShowDialog();
                        }
                        this.txtApiKey.Focus();
                        return false;
                    }

                    if (String.IsNullOrEmpty(this.txtApiSecret.Text.Trim()))
                    {
                        using (CustomAlertForm alert = new CustomAlertForm("API Secret을 입력해주세요.", "입력 오류"))
                        {
                            alert.ShowDialog();
                        }
                        this.txtApiSecret.Focus();
                        return false;
                    }
                    break;
            }

            // A role with no matching case passes validation with no checks.
            return true;
        }

        // 계정 저장 요청
        private void SaveAccount()
        {
            // Every failure inside is turned into an alert and a re-enabled button, so this method
            // does not let exceptions reach BtnConfirm_Click.
            try
            {
                // TLS 설정
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // 액세스 토큰 가져오기
                String currentToken = GetOrRefreshAccessToken();

                // A null or empty token aborts before any request is built or sent.
                if (String.IsNullOrEmpty(currentToken))
                {
                    using (CustomAlertForm alert = new CustomAlertForm("인증 토큰을 가져올 수 없습니다. 다시 시도해주세요.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                    this.btnConfirm.Enabled = true;
                    return;
                }

                // API 엔드포인트 설정
                String API_ENDPOINT = Config.APIDomain + "/set/api";

                // 선택된 계정 유형
                String role = GetSelectedRole();

                // 요청 데이터 구성
                StringBuilder jsonBuilder = new StringBuilder();
                jsonBuilder.Append("{");
                // The JSON is assembled by hand, and ToJsonString quotes and escapes each value.
                // The key set depends on the role: id/pw, customer_id/api_key/api_secret, or
                // api_key/api_secret.
                jsonBuilder.Append("\"role\":" + ToJsonString(role));

                switch (role)
                {
                    case "네이버":
                    case "당근":
                        // The sent values are trimmed, so leading or trailing spaces in a password
                        // are dropped too.
                        jsonBuilder.Append(",\"id\":" + ToJsonString(this.txtId.Text.Trim()));
                        jsonBuilder.Append(",\"pw\":" + ToJsonString(this.txtPw.Text.Trim()));
                        break;

                    case "네이버 검색광고":
                        jsonBuilder.Append(",\"customer_id\":" + ToJsonString(this.txtCustomerId.Text.Trim()));
                        jsonBuilder.Append(",\"api_key\":" + ToJsonString(this.txtApiKey.Text.Trim()));
                        jsonBuilder.Append(",\"api_secret\":" + ToJsonString(this.txtApiSecret.Text.Trim()));
                        break;

                    case "메타 광고":
                    case "유튜브":
                        jsonBuilder.Append(",\"api_key\":" + ToJsonString(this.txtApiKey.Text.Trim()));
                        jsonBuilder.Append(",\"api_secret\":" + ToJsonString(this.txtApiSecret.Text.Trim()));
                        break;
                }

                jsonBuilder.Append("}");
                String postData = jsonBuilder.ToString();

                // 디버깅용 로그 추가
                Console.WriteLine("요청 데이터: role=" + role);

                // HTTP 요청 생성
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(API_ENDPOINT);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Accept = "application/json";
                // The token is sent as the whole Authorization header value, with no scheme prefix
                // added here.
                request.Headers.Add("Authorization", currentToken);
                // The value is in milliseconds, so 30000 means 30 seconds.
                request.Timeout = 30000; // 30초 타임아웃

                // ContentLength must be the UTF-8 byte count, not the character count. For
                // example, three Hangul characters are 3 chars but 9 bytes.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bytes.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                // HttpWebRequest throws a WebException for non-success status codes, so those
                // responses go to HandleWebException instead of this block.
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        String responseContent = reader.ReadToEnd();

                        // 디버깅용 로그 추가
                        Console.WriteLine("응답: " + responseContent);

                        // 간단한 JSON 파싱
                        Dictionary<String, Object> result = ParseJsonResponse(responseContent);

                        // Success needs a "status" key that Convert.ToBoolean reads as true, such
                        // as JSON true or the string "true". A string it cannot parse throws and
                        // ends up in the general catch.
                        if (result.ContainsKey("status") && Convert.ToBoolean(result["status"]))
                        {
                            using (CustomAlertForm alert = new CustomAlertForm(role + " 정보가 성공적으로 저장되었습니다.", "성공"))
                            {
                                alert.ShowDialog();
                            }
                            // DialogResult is set before Close so the caller can tell a saved
                            // account from a cancelled one.
                            this.DialogResult = System.Windows.Forms.DialogResult.OK;
                            this.Close();
                        }
                        else
                        {
                            String errorMessage = "계정 정보 저장에 실패했습니다.";
                            if (result.ContainsKey("message"))
                            {
                                // Any server "message" is added under the generic failure text. An
                                // unparseable body yields an empty dictionary, so only the generic
                                // text appears.
                                errorMessage += "\n" + result["message"].ToString();
                            }
                            using (CustomAlertForm alert = new CustomAlertForm(errorMessage, "오류"))
                            {
                                alert.ShowDialog();
                            }
                            this.btnConfirm.Enabled = true;
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                // HandleWebException only shows the alert, so the button is restored here.
                HandleWebException(webEx);
                this.btnConfirm.Enabled = true;
            }
            catch (Exception ex)
            {
                using (CustomAlertForm alert = new CustomAlertForm("계정 설정 중 오류가 발생했습니다: " + ex.Message, "오류"))
                {
                    alert.ShowDialog();
                }
                this.btnConfirm.Enabled = true;
            }
        }

        // JSON 문자열 값으로 변환 (따옴표 포함, 특수문자 이스케이프)
        private String ToJsonString(String value)
        {
            // Produces a quoted, escaped JSON literal. For example, a"b becomes "a\"b", and null
            // becomes "" (two quote characters).
            return new JavaScriptSerializer().Serialize(value ?? String.Empty);
        }

        // 액세스 토큰 가져오기/갱신
        private String GetOrRefreshAccessToken()
        {
            // 이미 전달받은 토큰이 있으면 사용
            if (!String.IsNullOrEmpty(this.accessToken))
            {
                // A caller-supplied token wins and is never refreshed here.
                return this.accessToken;
            }

            // 폼에서 토큰 가져오기 시도
            FormCollection openForms = Application.OpenForms;
            foreach (Form openForm in openForms)
            {
                // The match is on the short type name, ignoring namespace. Only the first matching
                // form is tried, because both paths below break out of the loop.
                if (openForm.GetType().Name == "Form2")
                {
                    try
                    {
                        // 리플렉션으로 RefreshToken 메서드 호출
                        Type formType = openForm.GetType();
                        // Public and non-public instance members are both searched, so a private
                        // RefreshToken is found too.
                        MethodInfo refreshMethod = formType.GetMethod("RefreshToken",
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                        if (refreshMethod != null)
                        {
                            // The method is invoked with no arguments and its result is cast to
                            // string. A method needing parameters, or returning something else,
                            // throws and is caught below. The returned token is not stored in
                            // accessToken, so each confirm looks it up again.
                            return (String)refreshMethod.Invoke(openForm, null);
                        }
                        else
                        {
                            // accessToken 필드 접근 시도
                            FieldInfo accessTokenField = formType.GetField("accessToken",
                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                            // This fallback is tried only when RefreshToken does not exist. A null
                            // or empty field value falls through to the break and null.
                            if (accessTokenField != null)
                            {
                                String token = accessTokenField.GetValue(openForm) as String;
                                if (!String.IsNullOrEmpty(token))
                                {
                                    return token;
                                }
                            }
                        }
                        // Stops after the first matching form even when no token was found.
                        break;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("토큰 가져오기 오류: " + ex.Message);
                        break;
                    }
                }
            }

            // A null result makes SaveAccount show its token error.
            return null;
        }

        // JSON 응답 간단 파싱
        private Dictionary<String, Object> ParseJsonResponse(String json)
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // Values come back as the serializer's own types, such as bool, int, string or
                // nested dictionaries.
                return serializer.Deserialize<Dictionary<String, Object>>(json);
            }
            catch (Exception ex)
            {
                Console.WriteLine("JSON 파싱 오류: " + ex.Message);
                // Malformed JSON yields an empty dictionary, which SaveAccount treats as a failed
                // save.
                return new Dictionary<String, Object>();
            }
        }

        // 웹 예외 처리
        private void HandleWebException(WebException webEx)
        {
            // A non-null Response means the server answered with an error status. A null one
            // covers cases with no HTTP reply, such as connection failures or timeouts.
            if (webEx.Response != null)
            {
                HttpWebResponse errorResponse = (HttpWebResponse)webEx.Response;

                // 404 and 401 get fixed messages. Any other status shows its code name followed by
                // the response body.
                if (errorResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    using (CustomAlertForm alert = new CustomAlertForm("요청한 API를 찾을 수 없습니다.", "오류"))
                    {
                        alert.ShowDialog();
                    }
                }
                else if (errorResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    using (CustomAlertForm alert = new CustomAlertForm("인증이 필요합니다. 다시 로그인해주세요.", "인증 오류"))
                    {
                        alert.ShowDialog();
                    }
                }
                else
                {
                    // Reading the body is best-effort. If it fails, only the status code name is
                    // shown.
                    String errorMessage = "서버 오류가 발생했습니다: " + errorResponse.StatusCode.ToString();
                    try
                    {
                        using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                        {
                            errorMessage += "\n" + reader.ReadToEnd();
                        }
                    }
                    catch { }

                    using (CustomAlertForm alert = new CustomAlertForm(errorMessage, "오류"))
                    {
                        alert.ShowDialog();
                    }
                }
                // Runs for all three status branches, after the alert has been closed.
                errorResponse.Close(); // 오류 응답도 닫아야 연결이 돌아간다
            }
            else
            {
                // webEx.Message is shown so the user sees why no connection was made.
                using (CustomAlertForm alert = new CustomAlertForm("서버에 연결할 수 없습니다: " + webEx.Message, "네트워크 오류"))
                {
                    alert.ShowDialog();
                }
            }
        }

        // 취소 버튼 클릭 시
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Marks the dialog as cancelled so callers can tell this apart from a successful save.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        // 폼 로드 완료 후
        private void SettingSocialAccount_Load(object sender, EventArgs e)
        {
            // 첫 번째 입력 필드에 포커스
            this.txtId.Focus();
        }

        // 폼 리사이징 시 버튼 위치 조정
        private void SettingSocialAccount_Resize(object sender, EventArgs e)
        {
            // Keeps the buttons anchored to the bottom whenever the form size changes, including
            // the resizes done by UpdateUIForSelectedType.
            AdjustButtonPositions();
        }

        // 버튼 위치 조정
        private void AdjustButtonPositions()
        {
            // Places the buttons so their bottom edge sits 40 px above the client area's bottom.
            // For example, a client height of 400 gives btnY = 400 - 35 - 40 = 325.
            int btnY = this.ClientSize.Height - this.btnConfirm.Height - 40;
            this.btnConfirm.Location = new System.Drawing.Point(45, btnY);
            this.btnCancel.Location = new System.Drawing.Point(205, btnY);
        }

        // 컴포넌트 리소스 정리
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only when disposing is true and it is non-null.
            // Base disposal always runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer setup. The 800x450 client size set here is replaced by InitializeCustomUI, and
        /// the Load handler that focuses the first field is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SettingSocialAccount
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Name = "SettingSocialAccount";
            this.Text = "SettingSocialAccount";
            this.Load += new System.EventHandler(this.SettingSocialAccount_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
