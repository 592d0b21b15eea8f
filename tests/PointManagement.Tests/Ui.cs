/*
 * Runs each test body on one long-lived STA thread that owns all forms, and answers the modal
 * windows that would otherwise block it. Run queues the body with Reset before it and CloseAll
 * plus Reset after it. A WinForms timer on that thread calls HandleDialogs, which passes each new
 * visible modal once to OnDialog or else records its text in Dialogs and closes it. A handler
 * exception is kept in handlerError, and Run reports it in place of the body's own error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using PointManagement;

namespace PointManagement.Tests
{
    // 테스트 도우미: 모든 UI 작업을 한 스레드에서 돌리고, 모달 창을 닫으며 그 글을 모은다.
    public static class Ui
    {
        /// <summary>
        /// This queue holds the test bodies consumed by the UI thread, and it also serves as the
        /// lock guarding thread creation.
        /// </summary>
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static Thread thread;

        // 닫은 모달 창들의 글 (제목, 메시지, 버튼)
        public static readonly List<string> Dialogs = new List<string>();

        // 모달 창이 뜨면 부르는 처리기: true를 돌려주면 그 창은 처리기가 맡은 것으로 본다
        public static Func<Form, bool> OnDialog;

        public static void Run(Action body)
        {
            lock (queue)
            {
                // The thread is created once and reused by every later Run, so forms and the timer
                // stay on the same thread across tests.
                if (thread == null)
                {
                    thread = new Thread(Loop) { IsBackground = true };
                    // The apartment state must be set before Start, and WinForms with its file
                    // dialogs needs STA.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }
            }
            Exception error = null;
            var done = new ManualResetEventSlim();
            queue.Add(() =>
            {
                Reset();
                try { body(); }
                catch (Exception ex) { error = ex; }
                finally { CloseAll(); error = handlerError ?? error; Reset(); done.Set(); }
            });
            // Run waits at most 90 seconds, and after a timeout the UI thread may still be busy,
            // so the next Run queues behind it.
            if (!done.Wait(90000)) throw new TimeoutException("UI 작업이 끝나지 않았습니다.");
            // Rethrowing through ExceptionDispatchInfo keeps the original stack trace in the test
            // report.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void Loop()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) => HandleDialogs();
            timer.Start();
            // Timer ticks are delivered only while messages are pumped, by Pump, DoEvents or a
            // modal's own loop. This is how a dialog opened inside a blocking ShowDialog still
            // gets answered.
            foreach (Action action in queue.GetConsumingEnumerable()) action();
        }

        private static readonly HashSet<Form> seen = new HashSet<Form>();
        private static Exception handlerError;

        // 모달 창마다 처리를 한 번 메시지로 보낸다: 처리 중에 또 모달 창이 떠도 타이머가 계속 돈다
        private static void HandleDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !seen.Contains(f)).ToList())
            {
                // The form is marked before posting, so the next tick does not post it again while
                // the handler is queued or running.
                seen.Add(form);
                form.BeginInvoke(new MethodInvoker(() =>
                {
                    try
                    {
                        if (OnDialog != null && OnDialog(form)) return;
                        Dialogs.Add(TextOf(form));
                        form.Close();
                    }
                    catch (Exception ex)
                    {
                        // Only the first handler exception is kept, and closing the form lets the
                        // blocked ShowDialog return so the test can finish.
                        handlerError = handlerError ?? ex;
                        form.Close();
                    }
                }));
            }
        }

        // 창의 모든 글 (메시지 박스는 글을 필드에 갖고 있다)
        public static string TextOf(Control root)
        {
            var parts = new List<string> { root.Text };
            // Only non-public instance string fields declared on the exact runtime type are read,
            // not inherited ones. Null and empty parts are dropped before joining with spaces.
            parts.AddRange(root.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(root)));
            parts.AddRange(root.Controls.Cast<Control>().Select(TextOf));
            return string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        // 조건이 맞을 때까지 메시지를 처리하며 기다린다 (기본 15초)
        public static bool Pump(Func<bool> until, int timeoutMs = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (until()) return true;
                Thread.Sleep(20);
            }
            // One last check after the deadline means a condition that became true during the
            // final sleep still counts.
            return until();
        }

        public static void Wait(int ms) => Pump(() => false, ms);

        public static T Open<T>() where T : Form =>
            Application.OpenForms.OfType<T>().FirstOrDefault(f => !f.IsDisposed && f.Visible);

        public static T Find<T>(Control root, Func<T, bool> match) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                // The search is depth-first: a control is matched before its children are
                // searched, and the first match in control order wins.
                if (child is T hit && match(hit)) return hit;
                T inner = Find(child, match);
                if (inner != null) return inner;
            }
            return null;
        }

        public static void Click(Control root, string text)
        {
            Button button = Find<Button>(root, b => b.Text == text);
            if (button == null) throw new InvalidOperationException("버튼 없음: " + text);
            button.PerformClick();
        }

        /// <summary>
        /// The field is looked up on the runtime type by name, and a wrong name makes GetField
        /// return null and this call throw NullReferenceException.
        /// </summary>
        public static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public static object Call(object target, string name, params object[] args) =>
            target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        // 로그인 창에서 로그인하고 메인 바(Form2)를 돌려준다
        public static Form2 SignIn(bool autoLogin = false)
        {
            new MyApplicationContext();
            Form1 login = Open<Form1>();
            ((TextBox)Field(login, "txtId")).Text = "1001";
            ((TextBox)Field(login, "txtPassword")).Text = Stub.Password;
            ((CheckBox)Field(login, "chkAutoLogin")).Checked = autoLogin;
            Click(login, "로그인");
            Form2 main = null;
            if (!Pump(() => (main = Open<Form2>()) != null)) throw new InvalidOperationException("메인 바가 열리지 않았습니다.");
            return main;
        }

        private static void Reset()
        {
            Dialogs.Clear();
            seen.Clear();
            handlerError = null;
            OnDialog = null;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Config.CONFIG_FOLDER);
            // Removing the whole config folder clears saved login and settings, so no test starts
            // with a previous test's auto sign-in.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Config.SetStartWithWindows(false);
            Stub.ResetShop();
        }

        public static void CloseAll()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
                form.Dispose();
            }
            // The short pump after closing lets pending close and dispose messages run before the
            // next step.
            Wait(100);
        }
    }
}
