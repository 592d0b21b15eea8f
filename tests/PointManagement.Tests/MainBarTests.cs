/*
 * Checks the main bar's status text and its two ways of earning: keypad entry and the quick-earn
 * panel. Each result is verified by what the stub server holds for a tablet to claim.
 * Stub.ClaimEarn is called once before each earning test to drain any leftover pending amount, so
 * the later claim sees only what this test sent.
 */
using System.Windows.Forms;
using Xunit;

namespace PointManagement.Tests
{
    public class MainBarTests
    {
        private static string Status(Form2 main) => ((Label)Ui.Field(main, "statusLabel")).Text;

        [Fact]
        public void StatusPanelShowsShopSettings() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            Assert.True(Ui.Pump(() => Status(main) == "현재 포인트 · 최소 사용 1,000P"), Status(main));
            Assert.True(main.IsStatusPanelVisible());
        });

        private static PointInputForm OpenKeypad(Form2 main)
        {
            Ui.Click(main, "적립");
            PointInputForm input = null;
            Assert.True(Ui.Pump(() => (input = Ui.Open<PointInputForm>()) != null));
            // 서버의 적립률(3%)이 올 때까지 기다린다
            Assert.True(Ui.Pump(() => ((Label)Ui.Field(input, "expectedPointLabel")).Text.Contains("적립률: 3%")));
            return input;
        }

        [Fact]
        public void EarningSendsPercentOfAmountAndRefusesBelowMinimum() => Ui.Run(() =>
        {
            Stub.ClaimEarn();
            Form2 main = Ui.SignIn();
            PointInputForm input = OpenKeypad(main);
            // Keys 1, 5, 0, 00 enter 15000, and 3% of that is the 450P that must then be claimable
            // under 01012345678.
            foreach (string key in new[] { "1", "5", "0", "00", "확인" }) Ui.Click(input, key);
            Assert.True(Ui.Pump(() => Ui.Dialogs.Exists(d => d.Contains("450P 적립 요청이 완료되었습니다."))));
            Assert.Equal(450, Stub.ClaimEarn("01012345678"));

            input = OpenKeypad(main);
            // Keys 5 and 00 enter 500, which is under the 1,000 minimum, so nothing may reach the
            // server and the next claim must return 0.
            foreach (string key in new[] { "5", "00", "확인" }) Ui.Click(input, key);
            Assert.Contains(Ui.Dialogs, d => d.Contains("최소 1,000원 이상 입력해주세요."));
            Assert.Equal(0, Stub.ClaimEarn());
        });

        [Fact]
        public void QuickEarnPanelSendsArrowAndTypedValues() => Ui.Run(() =>
        {
            Stub.ClaimEarn();
            Form2 main = Ui.SignIn();
            Ui.Click(main, "간편");
            AccumulateSettingsForm panel = Ui.Open<AccumulateSettingsForm>();
            // Two up-arrow presses are expected to set 20, the amount the claim must then return.
            Ui.Click(panel, "▲");
            Ui.Click(panel, "▲");
            Ui.Click(panel, "적립");
            Assert.True(Ui.Pump(() => panel.IsDisposed || !panel.Visible));
            Assert.Equal(20, Stub.ClaimEarn());

            Ui.Click(main, "간편");
            panel = Ui.Open<AccumulateSettingsForm>();
            Ui.Click(panel, "0P");
            PointInputForm input = Ui.Open<PointInputForm>();
            foreach (string key in new[] { "1", "5", "00", "확인" }) Ui.Click(input, key);
            // 요청은 백그라운드에서 가고, 그동안 버튼은 잠긴다
            Assert.False(panel.IsDisposed || Ui.Find<Button>(panel, b => b.Text == "▲").Enabled);
            Assert.True(Ui.Pump(() => panel.IsDisposed || !panel.Visible));
            Assert.Equal(1500, Stub.ClaimEarn());
        });
    }
}
