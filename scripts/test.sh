#!/usr/bin/env bash
# 모두 빌드하고, 스텁 서버와 (DISPLAY 가 없으면) Xvfb 를 띄우고, 테스트를 Mono 에서 돌린다.
set -e
top=$(cd "$(dirname "$0")/.." && pwd)
"$top/scripts/build.sh"
source "$top/scripts/stub.sh" 5081
trap 'kill $stub_pid ${xvfb_pid:-} 2>/dev/null || true' EXIT
out=$(mktemp)
set +e
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  "$top/tests/PointManagement.Tests/bin/Release/net48/PointManagement.Tests.dll" -noappdomain -parallel none "$@" | tee "$out"
code=${PIPESTATUS[0]}
set -e
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" | tail -1 |
  { read -r total errors failed skipped; echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed"; }
exit $code
