#!/usr/bin/env bash
# 프로그램, 스텁 서버, 테스트를 빌드하고 Mono 레지스트리에 Run 키를 만든다.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
"$top/scripts/install.sh"
dotnet build "$top/tests/PointManagement.Tests/PointManagement.Tests.csproj" -c Release -nologo -v q
dotnet build "$top/stubs/PointServer/PointServer.csproj" -c Release -nologo -v q
# Windows 에는 늘 있는 HKCU\...\CurrentVersion\Run 키가 Mono 레지스트리에는 없다
csharp -e 'Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();'
# Windows API 대역 (stubs/native): 프로그램 옆에 libGdi32.so, libuser32.so 로 둔다
for dir in "$top/src/bin/Release/net48" "$top/tests/PointManagement.Tests/bin/Release/net48"; do
  gcc -shared -fPIC -o "$dir/libGdi32.so" "$top/stubs/native/gdi32.c" -lgdiplus
  gcc -shared -fPIC -o "$dir/libuser32.so" "$top/stubs/native/user32.c"
done
