/*
 * Exercises the menu window opened from the main bar: opening and closing it, point settings,
 * social account settings, option toggles and program exit. Each dialog-driven test sets
 * Ui.OnDialog to fill the expected modal through its private fields. It then opens that modal from
 * the menu and reads the outcome back from the stub server, the main bar or the config files.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PointManagement.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Open returns null when no visible menu exists, so NotNull fails here with a clear
        /// assertion instead of a null dereference later.
        /// </summary>
        private static MenuForm OpenMenu(Form2 main)
        {
            Ui.Click(main, "메뉴");
            MenuForm menu = Ui.Open<MenuForm>();
            Assert.NotNull(menu);
            return menu;
        }

        private static string Status(Form2 main) => ((Label)Ui.Field(main, "statusLabel")).Text;

        [Fact]
        public void MenuTogglesFromBarAndClosesFromXAndOnDeactivate() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            OpenMenu(main);
            // A second click on the bar's 메뉴 button while the menu is open must close it, and Pump
            // waits until no visible menu remains.
            Ui.Click(main, "메뉴");
            Assert.True(Ui.Pump(() => Ui.Open<MenuForm>() == null));

            Ui.Click(OpenMenu(main), "X");
            Assert.True(Ui.Pump(() => Ui.Open<MenuForm>() == null));

            MenuForm menu = OpenMenu(main);
            // The test waits for SuppressDeactivate to turn false before raising OnDeactivate, so
            // the menu is in the state where deactivation is expected to close it.
            Assert.True(Ui.Pump(() => !menu.SuppressDeactivate));
            var other = new Form();
            other.Show();
            other.Activate();
            // Xvfb 에는 창 관리자가 없어 활성 창이 바뀌어도 Deactivate 가 오지 않으므로 직접 올린다
            Ui.Call(menu, "OnDeactivate", EventArgs.Empty);
            Assert.True(Ui.Pump(() => Ui.Open<MenuForm>() == null));
        });

        // 포인트 설정 창에서 값을 넣고 확인을 누른다
        private static void SavePointSettings(Form2 main, bool stamp, bool fixing, string fixedValue, string percent, string minimum)
        {
            Ui.OnDialog = f =>
            {
                if (!(f is PointSettingsNewForm settings)) return false;
                // The short pump lets the settings window finish showing before its bounds are
                // compared with the screen's working area.
                Ui.Wait(200);
                Assert.True(Screen.PrimaryScreen.WorkingArea.Contains(settings.Bounds), $"화면 밖: {settings.Bounds}");
                ((RadioButton)Ui.Field(settings, stamp ? "rbModeStamp" : "rbModePoint")).Checked = true;
                ((RadioButton)Ui.Field(settings, fixing ? "rbFixYes" : "rbFixNo")).Checked = true;
                ((TextBox)Ui.Field(settings, "txtFixedValue")).Text = fixedValue;
                ((TextBox)Ui.Field(settings, "txtPercent")).Text = percent;
                ((TextBox)Ui.Field(settings, "txtMinUsableValue")).Text = minimum;
                ((Button)Ui.Field(settings, "btnConfirm")).PerformClick();
                // When btnConfirm refuses the input, for example a minimum that is not a multiple
                // of 1000, the window stays open. Its warning box is a nested modal that Ui
                // records by default. Closing the window here lets the menu's click return.
                if (!settings.IsDisposed) settings.Close();
                return true;
            };
            ((Button)Ui.Field(OpenMenu(main), "btnPointManagement")).PerformClick();
            Ui.OnDialog = null;
        }

        [Fact]
        public void PointSettingsAreSavedAndShownOnTheBar() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            SavePointSettings(main, stamp: false, fixing: false, fixedValue: "100", percent: "5", minimum: "2000");
            var my = Stub.My();
            // Point mode with 5% and a 2000 minimum must be stored as entered and shown on the bar
            // with a thousands separator.
            Assert.Equal(("point", false, 5, 2000), ((string)my["earn_state"], (bool)my["is_fixing"], (int)my["earn_percent"], (int)my["min_point"]));
            Assert.Equal("현재 포인트 · 최소 사용 2,000P", Status(main));

            SavePointSettings(main, stamp: true, fixing: true, fixedValue: "2", percent: "5", minimum: "1");
            my = Stub.My();
            // In stamp mode with fixing on, 2 stamps are expected to be stored on the server as
            // point 200.
            Assert.Equal(("stamp", true, 200), ((string)my["earn_state"], (bool)my["is_fixing"], (int)my["point"]));
            Assert.StartsWith("고정 스탬프 2개", Status(main));
            Assert.Equal("스탬프", Ui.Find<Button>(main, b => b.Name == "earnButton").Text);
        });

        [Fact]
        public void PointMinimumMustBeThousands() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            SavePointSettings(main, stamp: false, fixing: false, fixedValue: "100", percent: "5", minimum: "2500");
            Assert.Contains(Ui.Dialogs, d => d.Contains("최소 사용 포인트는 1000단위로 입력해주세요."));
            // Because 2500 is refused, the server keeps ResetShop's 1000 minimum, and the percent
            // also staying at 3 shows the form's 5% was not saved either.
            Assert.Equal(1000, (int)Stub.My()["min_point"]);
            Assert.Equal(3, (int)Stub.My()["earn_percent"]);
        });

        [Fact]
        public void SocialAccountSavesRoleFieldsAndRefusesEmptyKey() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            Ui.OnDialog = f =>
            {
                if (!(f is SettingSocialAccount account)) return false;
                ((ComboBox)Ui.Field(account, "cmbAccountType")).SelectedIndex = 0;
                ((TextBox)Ui.Field(account, "txtId")).Text = "shop_naver";
                ((TextBox)Ui.Field(account, "txtPw")).Text = "naver-pw";
                Ui.Click(account, "확인");
                return true;
            };
            Ui.Click(OpenMenu(main), "소셜 계정 수정");
            Assert.Contains(Ui.Dialogs, d => d.Contains("네이버 정보가 성공적으로 저장되었습니다."));

            Ui.OnDialog = f =>
            {
                if (!(f is SettingSocialAccount account)) return false;
                ((ComboBox)Ui.Field(account, "cmbAccountType")).SelectedIndex = 3;
                ((TextBox)Ui.Field(account, "txtApiKey")).Text = "";
                ((TextBox)Ui.Field(account, "txtApiSecret")).Text = "secret";
                Ui.Click(account, "확인");
                Assert.False(account.IsDisposed);
                account.Close();
                return true;
            };
            Ui.Click(OpenMenu(main), "소셜 계정 수정");
            Assert.Contains(Ui.Dialogs, d => d.Contains("API Key를 입력해주세요."));
        });

        [Fact]
        public void OptionsTogglesDoWhatTheySay() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            // This is the same AppData folder that Ui.Reset deletes before each test, so
            // login.config starts absent.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Config.CONFIG_FOLDER);
            Ui.OnDialog = f =>
            {
                if (!(f is OptionsForm options)) return false;
                // This local helper clicks a toggle button and returns it, so its new caption can
                // be checked.
                Button Toggle(string name) { var b = (Button)Ui.Field(options, name); b.PerformClick(); return b; }

                // Turning auto login on must store mid and password where LoadAutoLogin reads
                // them, and must mark login.config with isAutoLogin=1.
                Assert.Equal("자동 로그인: 켜짐", Toggle("btnAutoLoginToggle").Text);
                Assert.True(Config.LoadAutoLogin(out string mid, out string password));
                Assert.Equal(("1001", Stub.Password), (mid, password));
                Assert.Contains("isAutoLogin=1", File.ReadAllText(Path.Combine(folder, "login.config")));
                Toggle("btnAutoLoginToggle");
                // With login.config gone, the next press is expected to ask for a password in a
                // message box, which Ui closes and records. Auto login then stays off, and the
                // message is asserted after the options window closes.
                File.Delete(Path.Combine(folder, "login.config"));
                Assert.Equal("자동 로그인: 꺼짐", Toggle("btnAutoLoginToggle").Text);
                Assert.False(Config.LoadAutoLogin(out mid, out password));

                Toggle("btnStatusPanelToggle");
                Assert.False(main.IsStatusPanelVisible());
                Toggle("btnStatusPanelToggle");
                Assert.True(main.IsStatusPanelVisible());

                Toggle("btnTabletStatusToggle");
                Assert.False(main.IsTabletStatusVisible());

                Toggle("btnStartWithWindowsToggle");
                Assert.True(Config.IsStartWithWindowsEnabled());
                Toggle("btnStartWithWindowsToggle");
                Assert.False(Config.IsStartWithWindowsEnabled());
                Ui.Click(options, "확인");
                return true;
            };
            Ui.Click(OpenMenu(main), "옵션");
            Assert.Contains(Ui.Dialogs, d => d.Contains("자동 로그인 설정을 위해서는 비밀번호가 필요합니다"));
        });

        [Fact]
        public void ExitAsksAndYesEndsProgram() => Ui.Run(() =>
        {
            Form2 main = Ui.SignIn();
            Ui.OnDialog = f =>
            {
                Ui.Dialogs.Add(Ui.TextOf(f));
                // Setting DialogResult to Yes closes the confirmation with that answer, and Pump
                // then waits until no visible main bar remains.
                f.DialogResult = DialogResult.Yes;
                return true;
            };
            Ui.Click(OpenMenu(main), "프로그램 종료");
            Assert.Contains(Ui.Dialogs, d => d.Contains("정말 프로그램을 종료하시겠습니까?"));
            Assert.True(Ui.Pump(() => Ui.Open<Form2>() == null));
        });
    }
}
