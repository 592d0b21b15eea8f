/*
 * Covers startup and sign-in through Form1: the sign-in window, refused credentials, auto sign-in,
 * the start-with-Windows checkbox and the update notice. Each test creates a MyApplicationContext,
 * which is expected to show Form1 or, with saved credentials, to open the main bar directly.
 * Ui.Reset has removed the config folder beforehand, so each test starts without saved login.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PointManagement.Tests
{
    public class SignInTests
    {
        [Fact]
        public void StartShowsSignInWindowWithLogo() => Ui.Run(() =>
        {
            new MyApplicationContext();
            Form1 login = Ui.Open<Form1>();
            Assert.NotNull(login);
            Assert.NotNull(Ui.Find<PictureBox>(login, p => p.Image != null));
            // The wait gives any startup message box time to appear, which Ui would close and
            // record, so an empty Dialogs list means none was shown.
            Ui.Wait(300);
            Assert.Empty(Ui.Dialogs);
        });

        [Fact]
        public void SignInOpensMainBarAndClosesSignInWindow() => Ui.Run(() =>
        {
            Assert.NotNull(Ui.SignIn());
            Assert.Null(Ui.Open<Form1>());
        });

        [Fact]
        public void WrongPasswordAndEmptyMidAreRefused() => Ui.Run(() =>
        {
            new MyApplicationContext();
            Form1 login = Ui.Open<Form1>();
            ((TextBox)Ui.Field(login, "txtId")).Text = "1001";
            ((TextBox)Ui.Field(login, "txtPassword")).Text = "wrong";
            Ui.Click(login, "로그인");
            Assert.Contains(Ui.Dialogs, d => d.Contains("아이디 또는 비밀번호가 틀렸습니다"));

            // 숫자가 아닌 MID 도 요청을 깨지 않고 틀린 계정으로 거절된다
            Ui.Dialogs.Clear();
            ((TextBox)Ui.Field(login, "txtId")).Text = "1001a";
            ((TextBox)Ui.Field(login, "txtPassword")).Text = Stub.Password;
            Ui.Click(login, "로그인");
            Assert.Contains(Ui.Dialogs, d => d.Contains("아이디 또는 비밀번호가 틀렸습니다"));

            ((TextBox)Ui.Field(login, "txtId")).Text = "";
            Ui.Click(login, "로그인");
            Assert.Contains(Ui.Dialogs, d => d.Contains("mid를 입력해주세요!"));
            Assert.True(login.Visible);
            Assert.Null(Ui.Open<Form2>());
        });

        // 자동 로그인: login.config 로, 그것이 없으면 Config 의 자격 증명 파일로 다음 시작에 로그인한다
        [Fact]
        public void AutoSignInUsesEitherCredentialFile() => Ui.Run(() =>
        {
            Ui.SignIn(autoLogin: true);
            Ui.CloseAll();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Config.CONFIG_FOLDER);
            // login.config is read as plain text and must not contain the password, even though
            // the next start signs in from it.
            Assert.DoesNotContain(Stub.Password, File.ReadAllText(Path.Combine(folder, "login.config")));
            new MyApplicationContext();
            Assert.True(Ui.Pump(() => Ui.Open<Form2>() != null));
            Ui.CloseAll();

            File.Delete(Path.Combine(folder, "login.config"));
            new MyApplicationContext();
            Assert.True(Ui.Pump(() => Ui.Open<Form2>() != null));
        });

        [Fact]
        public void StartWithWindowsIsWrittenAndReadBack() => Ui.Run(() =>
        {
            new MyApplicationContext();
            ((CheckBox)Ui.Field(Ui.Open<Form1>(), "chkStartWithWindows")).Checked = true;
            Assert.True(Config.IsStartWithWindowsEnabled());
            Assert.Contains(Ui.Dialogs, d => d.Contains("자동 실행이 설정되었습니다"));
            Ui.CloseAll();

            new MyApplicationContext();
            Assert.True(((CheckBox)Ui.Field(Ui.Open<Form1>(), "chkStartWithWindows")).Checked);
        });

        [Fact]
        public void UpdateNoticeOnlyForNewerVersion() => Ui.Run(() =>
        {
            // Form1's constructor is expected to check for updates against POINT_SERVER, and with
            // the stub's answer no notice may appear.
            new Form1().Dispose();
            Assert.Empty(Ui.Dialogs);

            // Binding to port 0 makes the OS choose a free loopback port, which is read and
            // released so the HttpListener below can use it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string stub = Environment.GetEnvironmentVariable("POINT_SERVER");
            using (var server = new HttpListener())
            {
                server.Prefixes.Add($"http://127.0.0.1:{port}/");
                server.Start();
                server.BeginGetContext(ar =>
                {
                    HttpListenerContext ctx = server.EndGetContext(ar);
                    byte[] body = Encoding.UTF8.GetBytes("{\"version\":\"9.0.0.0\",\"url\":\"x\",\"msg\":\"새 기능\",\"required\":false}");
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }, null);
                // POINT_SERVER is redirected only while the Form1 constructor runs and is restored
                // in finally, so Ui.Reset and later tests still reach the stub.
                Environment.SetEnvironmentVariable("POINT_SERVER", $"http://127.0.0.1:{port}");
                try { new Form1().Dispose(); }
                finally { Environment.SetEnvironmentVariable("POINT_SERVER", stub); }
            }
            Assert.Contains(Ui.Dialogs, d => d.Contains("최신 버전이 아닙니다") && d.Contains("새 기능"));
        });
    }
}
