#!/usr/bin/env bash
# 깨끗한 Debian 머신에 없는 것을 설치한다: Mono(net48 실행), libgdiplus, Xvfb, 한글 글꼴.
set -e
need=()
command -v mono >/dev/null || need+=(mono-complete)
[ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/x86_64-linux-gnu/libgdiplus.so.0 ] || need+=(libgdiplus)
command -v Xvfb >/dev/null || need+=(xvfb)
fc-list 2>/dev/null | grep -qi nanum || need+=(fonts-nanum)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
