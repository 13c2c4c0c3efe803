#!/usr/bin/env bash
# Starts the tool under Mono against the board stand-in: a socat pty pair is the cable, the tool's
# end linked at $GUART_PORT (default /dev/ttyUSB9, where the port list shows it), the other end
# driven by stubs/device.py. Needs an X display.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${GUART_PORT:-/dev/ttyUSB9}
DEVICE=/tmp/guart-device
SOCAT=""
BOARD=""
trap 'kill $SOCAT $BOARD 2>/dev/null || true' EXIT
gcc -shared -fPIC -o stubs/modemctl.so stubs/modemctl.c -ldl
dotnet build src/GUart.csproj -c Release -v q -nologo
socat pty,raw,echo=0,link="$PORT" pty,raw,echo=0,link="$DEVICE" &
SOCAT=$!
while [ ! -e "$PORT" ] || [ ! -e "$DEVICE" ]; do sleep 0.1; done
python3 stubs/device.py "$DEVICE" &
BOARD=$!
MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/modemctl.so" mono src/bin/Release/net48/GUart.exe
