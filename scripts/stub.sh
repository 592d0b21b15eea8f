#!/usr/bin/env bash
# 스텁 서버를 127.0.0.1:$1 에서 띄우고 준비될 때까지 기다린다 (build.sh 뒤에 source 로 부른다).
port=$1
dotnet "$top/stubs/PointServer/bin/Release/net10.0/PointServer.dll" --urls "http://127.0.0.1:$port" > "${STUB_LOG:-/dev/null}" 2>&1 &
stub_pid=$!
for _ in $(seq 50); do
  curl -s -o /dev/null "http://127.0.0.1:$port/ota/pos-windows" && break
  sleep 0.2
done
export POINT_SERVER="http://127.0.0.1:$port"
if [ -z "$DISPLAY" ]; then
  Xvfb :77 -screen 0 1920x1080x24 >/dev/null 2>&1 &
  xvfb_pid=$!
  export DISPLAY=:77
  sleep 1
fi
export MONO_IOMAP=all
