/*
 * Plays the tablet against the stub server while the signed-in main bar listens on its websocket,
 * checking the tablet status bar and the point-use approval window. Tests wait for the socket
 * field to be Open before sending tablet requests. This way the app is connected when they arrive.
 * Balances are read back from the server's customer list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Windows.Forms;
using Xunit;

namespace PointManagement.Tests
{
    public class TabletTests
    {
        // 로그인하고 포인트 서버 웹소켓이 열릴 때까지 기다린다
        private static Form2 SignInConnected()
        {
            Form2 main = Ui.SignIn();
            // The as-cast with ?. lets the wait keep going while socket is still unset, and Pump
            // keeps messages flowing meanwhile.
            Assert.True(Ui.Pump(() => (Ui.Field(main, "socket") as ClientWebSocket)?.State == WebSocketState.Open));
            return main;
        }

        private static void TabletStatus(string status) =>
            Stub.Send("POST", "/tablet/status", "{\"mid\":1001,\"status\":\"" + status + "\",\"phone\":\"01012345678\"}");

        private static string BarText() => ((Label)Ui.Field(Ui.Open<TabletStatusForm>(), "statusLabel")).Text;

        [Fact]
        public void TabletStatusBarShowsUpdatesAndCloses() => Ui.Run(() =>
        {
            Form2 main = SignInConnected();
            TabletStatus("번호 입력 중");
            Assert.True(Ui.Pump(() => Ui.Open<TabletStatusForm>() != null));
            TabletStatusForm bar = Ui.Open<TabletStatusForm>();
            // Single asserts the main bar owns exactly one form, and the tablet bar must sit
            // entirely above it.
            Form statusPanel = main.OwnedForms.Single();
            Assert.True(bar.Bottom <= statusPanel.Top);
            Assert.True(Ui.Pump(() => BarText() == "번호 입력 중.."));

            TabletStatus("적립 확인 중");
            Assert.True(Ui.Pump(() => BarText().StartsWith("적립 확인 중")));
            Assert.Same(bar, Ui.Open<TabletStatusForm>());

            // While tablet status is hidden, a new status must not change the bar text, -종료- must
            // still close the bar, and later statuses must not reopen it.
            main.SetTabletStatusVisible(false);
            TabletStatus("번호 입력 중");
            Ui.Wait(500);
            Assert.StartsWith("적립 확인 중", BarText());
            TabletStatus("-종료-");
            Assert.True(Ui.Pump(() => Ui.Open<TabletStatusForm>() == null));
            TabletStatus("번호 입력 중");
            Ui.Wait(500);
            Assert.Null(Ui.Open<TabletStatusForm>());
        });

        /// <summary>
        /// Reads a customer's point balance from the server's customer list, and Single fails if
        /// the phone is missing or listed twice.
        /// </summary>
        private static int Balance(string phone) =>
            ((ArrayList)Stub.Send("GET", "/api/get/customers", null, Stub.Token()).Value["customers"])
                .Cast<Dictionary<string, object>>().Where(c => (string)c["phone_number"] == phone).Select(c => (int)c["point"]).Single();

        // 태블릿이 사용을 요청하면 승인 창이 뜨고, 누른 버튼대로 처리된 뒤 닫힌다
        private static string AnswerUseRequest(string button)
        {
            Stub.Send("POST", "/tablet/use", "{\"mid\":1001,\"phone_number\":\"01012345678\",\"point\":500}");
            PendingApprovalForm approval = null;
            Assert.True(Ui.Pump(() => (approval = Ui.Open<PendingApprovalForm>()) != null));
            // The text is captured before the click because the window may be disposed afterwards.
            string text = Ui.TextOf(approval);
            Ui.Click(approval, button);
            Assert.True(Ui.Pump(() => approval.IsDisposed || !approval.Visible));
            return text;
        }

        [Fact]
        public void UseRequestIsApprovedOrCancelled() => Ui.Run(() =>
        {
            Form2 main = SignInConnected();
            int before = Balance("01012345678");
            string text = AnswerUseRequest("승인");
            Assert.Contains("500P 사용 요청", text);
            // The window must show the phone number masked rather than in full.
            Assert.Contains("010-***4-5678", text);
            Assert.Equal(before - 500, Balance("01012345678"));

            AnswerUseRequest("사용 취소");
            // Cancelling must leave the balance where the approval left it.
            Assert.Equal(before - 500, Balance("01012345678"));

            // 태블릿 쪽에서 먼저 끝난 요청을 승인하면 서버가 거절하고, 실패했다고 알린다
            string id = (string)Stub.Send("POST", "/tablet/use", "{\"mid\":1001,\"phone_number\":\"01012345678\",\"point\":500}").Value["request_id"];
            PendingApprovalForm approval = null;
            Assert.True(Ui.Pump(() => (approval = Ui.Open<PendingApprovalForm>()) != null));
            // The request is rejected on the server with the owner's token while its approval
            // window is still open, so pressing 승인 afterwards must fail and leave the balance
            // unchanged.
            Stub.Send("POST", "/api/point/reject", "{\"request_id\":\"" + id + "\",\"status\":\"rejected\"}", Stub.Token());
            Ui.Click(approval, "승인");
            Assert.True(Ui.Pump(() => Ui.Dialogs.Exists(d => d.Contains("승인에 실패했습니다"))));
            Assert.Equal(before - 500, Balance("01012345678"));

            // After switching to stamp mode, the same 500 point request is expected to be shown as
            // 5 stamps.
            Stub.Send("POST", "/api/set/earn-state", "{\"earn_state\":\"stamp\"}", Stub.Token());
            main.RefreshStatusInfo();
            Assert.Contains("5개 스탬프 사용 요청", AnswerUseRequest("사용 취소"));
        });
    }
}
