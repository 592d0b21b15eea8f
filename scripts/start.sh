#!/usr/bin/env bash
# 모두 빌드하고, 스텁 서버를 127.0.0.1:5080 에 띄우고, 프로그램을 그 서버로 향하게 해서 실행한다.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
"$top/scripts/build.sh"
STUB_LOG=${STUB_LOG:-/tmp/point-stub.log} source "$top/scripts/stub.sh" 5080
trap 'kill $stub_pid ${xvfb_pid:-} 2>/dev/null || true' EXIT
echo "스텁 서버: $POINT_SERVER (로그인: MID 1001, 비밀번호 shop1001!)"
mono "$top/src/bin/Release/net48/PointManagement.exe"
