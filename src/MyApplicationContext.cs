/*
 * An application context that keeps the message loop alive across the login form and the main form
 * that replaces it. The login form is shown first. On LoginSuccess it is closed and a Form2 is
 * built from the event's mid and tokens. The loop ends when Form2 closes, or when the login form
 * closes before any Form2 exists.
 */
using System;
using System.Windows.Forms;

namespace PointManagement
{
    public class MyApplicationContext : ApplicationContext
    {
        private Form1 loginForm;
        private Form2 mainForm;

        public MyApplicationContext()
        {
            loginForm = new Form1();
            loginForm.LoginSuccess += LoginForm_LoginSuccess;
            loginForm.FormClosed += OnFormClosed;
            loginForm.Show();
        }

        private void LoginForm_LoginSuccess(object sender, Form1.LoginSuccessEventArgs e)
        {
            // 로그인 폼 닫기
            loginForm.LoginSuccess -= LoginForm_LoginSuccess;
            // Unhooked before Close so that closing the login form here never reaches OnFormClosed
            // and ends the loop.
            loginForm.FormClosed -= OnFormClosed;
            loginForm.Close();

            // 메인 폼 생성 및 정보 전달
            mainForm = new Form2(e.Mid, e.AccessToken, e.RefreshToken);

            // Form2에 isFixing, EarnState 값 반영 (리플렉션 사용)
            try
            {
                // Both values are applied by reflection, so a missing or read-only IsFixing
                // property, or a missing SetEarnState method, is skipped silently; any other
                // failure is logged.
                var isFixingProp = mainForm.GetType().GetProperty("IsFixing");
                if (isFixingProp != null && isFixingProp.CanWrite)
                {
                    isFixingProp.SetValue(mainForm, e.IsFixing);
                }
                var earnStateMethod = mainForm.GetType().GetMethod("SetEarnState");
                if (earnStateMethod != null)
                {
                    earnStateMethod.Invoke(mainForm, new object[] { e.EarnState });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Form2 속성 설정 중 오류 발생: {ex.Message}");
            }

            mainForm.FormClosed += OnFormClosed;
            mainForm.Show();
        }

        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            if (sender is Form2 || (sender is Form1 && mainForm == null))
            {
                ExitThread();
            }
        }
    }
}
