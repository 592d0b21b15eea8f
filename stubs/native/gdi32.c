/* Windows 의 Gdi32.dll 대역 (Mono 용, libGdi32.so 로 빌드해 프로그램 옆에 둔다).
 * CreateRoundRectRgn: 둥근 사각형을 libgdiplus 영역(GpRegion)으로 돌려준다.
 * Mono 의 Region.FromHrgn 은 libgdiplus 영역을 받아 복사한다.
 * DeleteObject: 그 원본 영역을 지운다. */
typedef void GpPath;
typedef void GpRegion;
typedef struct { int X, Y, Width, Height; } GpRect;

int GdipCreatePath(int fillMode, GpPath **path);
int GdipAddPathArcI(GpPath *path, int x, int y, int width, int height, float startAngle, float sweepAngle);
int GdipClosePathFigure(GpPath *path);
int GdipCreateRegionPath(GpPath *path, GpRegion **region);
int GdipCreateRegionRectI(const GpRect *rect, GpRegion **region);
int GdipDeletePath(GpPath *path);
int GdipDeleteRegion(GpRegion *region);

void *CreateRoundRectRgn(int left, int top, int right, int bottom, int ellipseWidth, int ellipseHeight)
{
    GpRegion *region = 0;
    int w = ellipseWidth < right - left ? ellipseWidth : right - left;
    int h = ellipseHeight < bottom - top ? ellipseHeight : bottom - top;
    if (w <= 0 || h <= 0) {
        GpRect rect = { left, top, right - left, bottom - top };
        GdipCreateRegionRectI(&rect, &region);
        return region;
    }
    GpPath *path = 0;
    GdipCreatePath(0, &path);
    GdipAddPathArcI(path, left, top, w, h, 180, 90);
    GdipAddPathArcI(path, right - w, top, w, h, 270, 90);
    GdipAddPathArcI(path, right - w, bottom - h, w, h, 0, 90);
    GdipAddPathArcI(path, left, bottom - h, w, h, 90, 90);
    GdipClosePathFigure(path);
    GdipCreateRegionPath(path, &region);
    GdipDeletePath(path);
    return region;
}

int DeleteObject(void *object)
{
    return object != 0 && GdipDeleteRegion(object) == 0;
}
