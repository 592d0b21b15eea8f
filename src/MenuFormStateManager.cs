/*
 * Tracks at most one open MenuForm for the whole process, so callers can open, close or toggle it
 * without creating duplicates. All state lives in two static fields guarded by one lock. Because
 * C# monitors are reentrant, the public methods can call each other while already holding that
 * lock. OpenMenuForm subscribes to the form's closing events, so a form closed by the user clears
 * the state. The getters also reset the state lazily whenever they find the tracked form disposed.
 */
using System;
using System.Windows.Forms;

namespace PointManagement
{
    public static class MenuFormStateManager
    {
        // 메뉴폼 상태를 추적하는 정적 변수들
        private static MenuForm currentMenuForm = null;
        /// <summary>
        /// Set true only by OpenMenuForm. IsMenuFormOpen still reports false whenever the tracked
        /// form is null or disposed, so OpenMenuForm(null) never reads as open.
        /// </summary>
        private static bool isMenuFormOpen = false;
        /// <summary>
        /// The single monitor for every read and write of the two fields. Reentrancy lets
        /// ToggleMenuForm call IsMenuFormOpen, CloseCurrentMenuForm and OpenMenuForm while it holds
        /// the lock.
        /// </summary>
        private static readonly object lockObject = new object();

        // 현재 메뉴폼이 열려있는지 확인하는 프로퍼티
        public static bool IsMenuFormOpen
        {
            get
            {
                lock (lockObject)
                {
                    // 폼이 없거나 이미 해제되었다면 상태 초기화
                    if (currentMenuForm == null || currentMenuForm.IsDisposed)
                    {
                        isMenuFormOpen = false;
                        currentMenuForm = null;
                    }
                    return isMenuFormOpen;
                }
            }
        }

        // 현재 메뉴폼 인스턴스를 가져오는 프로퍼티
        public static MenuForm CurrentMenuForm
        {
            get
            {
                lock (lockObject)
                {
                    // 이미 해제된 폼이라면 상태 초기화
                    if (currentMenuForm != null && currentMenuForm.IsDisposed)
                    {
                        currentMenuForm = null;
                        isMenuFormOpen = false;
                    }
                    return currentMenuForm;
                }
            }
        }

        // 메뉴폼 상태 업데이트
        public static void OpenMenuForm(MenuForm menuForm)
        {
            lock (lockObject)
            {
                // 기존 메뉴폼이 열려있다면 닫기
                CloseCurrentMenuForm();

                // CloseCurrentMenuForm has already unhooked and closed the previous form, so the
                // new one replaces it instead of existing alongside it.
                currentMenuForm = menuForm;
                isMenuFormOpen = true;

                // 메뉴폼이 닫힐 때 상태 업데이트
                if (currentMenuForm != null)
                {
                    // These subscriptions let a close that does not go through this class, such as
                    // the user closing the window, clear the tracked state through
                    // MenuForm_FormClosed.
                    currentMenuForm.FormClosed += MenuForm_FormClosed;
                    currentMenuForm.FormClosing += MenuForm_FormClosing;
                }

                Console.WriteLine("[MenuFormStateManager] 메뉴폼 열림 - 상태 업데이트됨");
            }
        }

        // 현재 메뉴폼 닫기
        public static void CloseCurrentMenuForm()
        {
            lock (lockObject)
            {
                if (currentMenuForm != null && !currentMenuForm.IsDisposed)
                {
                    try
                    {
                        // 이벤트 핸들러 제거
                        currentMenuForm.FormClosed -= MenuForm_FormClosed;
                        currentMenuForm.FormClosing -= MenuForm_FormClosing;

                        // The handlers are detached first so that this Close does not re-enter
                        // MenuForm_FormClosed. The fields are cleared below either way.
                        currentMenuForm.Close();
                        Console.WriteLine("[MenuFormStateManager] 기존 메뉴폼 닫음");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[MenuFormStateManager] 메뉴폼 닫기 중 오류: {ex.Message}");
                    }
                }

                // This runs even when Close threw or the form was already disposed, so after this
                // call the manager reports no open form.
                currentMenuForm = null;
                isMenuFormOpen = false;
                Console.WriteLine("[MenuFormStateManager] 메뉴폼 상태 초기화됨");
            }
        }

        // 메뉴폼 토글 (열려있으면 닫고, 닫혀있으면 열기)
        public static bool ToggleMenuForm(Func<MenuForm> createMenuFormFunc)
        {
            lock (lockObject)
            {
                // Reading through the property means a disposed form counts as closed and is
                // cleared before the branch is chosen.
                if (IsMenuFormOpen)
                {
                    // 열려있으면 닫기
                    CloseCurrentMenuForm();
                    return false; // false는 닫혔음을 의미
                }
                else
                {
                    // 닫혀있으면 열기
                    try
                    {
                        // The factory runs under the lock. If it or Show throws, the exception is
                        // logged and the method returns false; a null result also falls through to
                        // false.
                        MenuForm newMenuForm = createMenuFormFunc();
                        if (newMenuForm != null)
                        {
                            // The form is registered before Show, so its closing handlers are
                            // attached before it appears.
                            OpenMenuForm(newMenuForm);
                            newMenuForm.Show();
                            return true; // true는 열렸음을 의미
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[MenuFormStateManager] 메뉴폼 생성 중 오류: {ex.Message}");
                    }
                }
                // Reached when the factory returned null or threw. The caller cannot tell this
                // false apart from the false that means "closed".
                return false;
            }
        }

        // 메뉴폼 닫힘 이벤트 핸들러
        private static void MenuForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            lock (lockObject)
            {
                // Ignores events from any form other than the one currently tracked.
                if (sender == currentMenuForm)
                {
                    currentMenuForm = null;
                    isMenuFormOpen = false;
                    Console.WriteLine("[MenuFormStateManager] 메뉴폼 닫힘 이벤트 - 상태 업데이트됨");
                }
            }
        }

        // 메뉴폼 닫히는 중 이벤트 핸들러
        private static void MenuForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            lock (lockObject)
            {
                // Only logs and never cancels the close; the state is cleared later, in
                // FormClosed.
                if (sender == currentMenuForm)
                {
                    Console.WriteLine("[MenuFormStateManager] 메뉴폼 닫히는 중...");
                }
            }
        }

        // 강제로 상태 초기화 (예외 상황 대비)
        public static void ForceReset()
        {
            lock (lockObject)
            {
                Console.WriteLine("[MenuFormStateManager] 강제 상태 초기화");
                // Drops the reference without closing the form or detaching its handlers. A form
                // still on screen stays open, and its later FormClosed is ignored because the
                // sender no longer matches.
                currentMenuForm = null;
                isMenuFormOpen = false;
            }
        }

        // 현재 상태 확인
        public static void PrintCurrentState()
        {
            lock (lockObject)
            {
                Console.WriteLine($"[MenuFormStateManager] 현재 상태:");
                Console.WriteLine($"  - isMenuFormOpen: {isMenuFormOpen}");
                // Prints "disposed" when a reference is still held but the form is gone, a state
                // that the getters would otherwise clear silently.
                Console.WriteLine($"  - currentMenuForm: {(currentMenuForm == null ? "null" : (currentMenuForm.IsDisposed ? "disposed" : "active"))}");
            }
        }
    }
}
