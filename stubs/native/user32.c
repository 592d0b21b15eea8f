/* Windows 의 user32.dll 대역 (Mono 용, libuser32.so 로 빌드해 프로그램 옆에 둔다).
 * 창 끌기 코드가 부르는 ReleaseCapture 와 SendMessage 만: X11 에서는 아무 창도 움직이지 않고,
 * 머리글을 눌러도 예외가 나지 않게 한다. */
int ReleaseCapture(void)
{
    return 1;
}

long SendMessage(void *hWnd, int msg, int wParam, int lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}
