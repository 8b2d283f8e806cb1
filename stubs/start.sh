#!/usr/bin/env bash
# Starts UpdateGM with its stand-ins: builds what is missing, links a socat pty pair as
# /dev/ttyUSB<N> (the program's end) to the device stand-in, and runs UpdateGM.exe under the
# launcher with UpdateForm.exe's stand-in beside it. `start.sh loader`: the device starts in its
# loader. When the program closes, the processes started here are ended by their ids.
set -eu
cd "$(dirname "$0")"
out=Launcher/bin/Debug/net48
dotnet build Launcher -v q -nologo
n=0; while [ -e /dev/ttyUSB$n ]; do n=$((n + 1)); done
tmp=$(mktemp -d)
socat pty,raw,echo=0,link=/dev/ttyUSB$n pty,raw,echo=0,link="$tmp/device" & socat_pid=$!
trap 'kill $device_pid $socat_pid 2>/dev/null; rm -rf "$tmp"' EXIT
while [ ! -e "$tmp/device" ]; do sleep 0.1; done
mono $out/Device.exe "$tmp/device" ${1:-} & device_pid=$!
echo "Adapter: /dev/ttyUSB$n"
cd $out
MONO_IOMAP=all MONO_CFG_DIR="$PWD" LD_PRELOAD="$PWD/modemlines.so" mono Launcher.exe
