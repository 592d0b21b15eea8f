using System;
using System.Runtime.InteropServices;

namespace PointManagement
{
    // 테두리 없는 폼을 끌어 옮기기 위한 user32 함수와, 다 쓴 영역 핸들을 지우는 gdi32 함수
    internal static class NativeMethods
    {
        [DllImport("Gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        // Region.FromHrgn 은 복사본을 만들므로, 복사한 뒤 원본 영역 핸들은 지운다
        public static System.Drawing.Region RegionFromHrgn(IntPtr hrgn)
        {
            System.Drawing.Region region = System.Drawing.Region.FromHrgn(hrgn);
            DeleteObject(hrgn);
            return region;
        }

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
