#!/usr/bin/env bash
# Builds the program and runs all tests under Mono. It lays the test cables first: two socat pty
# pairs in $GUART_TEST_DIR, raw-tool/raw-peer (the test is the peer) and dev-tool/dev-peer (the
# board stand-in stubs/device.py is the peer). The modem-control stand-in is preloaded so that
# SerialPort opens the ptys, and the window tests get an X display (Xvfb) if none is set.
set -euo pipefail
cd "$(dirname "$0")/.."
export GUART_TEST_DIR=$(mktemp -d /tmp/guart-test.XXXXXX)
PIDS=""
trap 'kill $PIDS 2>/dev/null || true; rm -rf "$GUART_TEST_DIR"' EXIT
gcc -shared -fPIC -o stubs/modemctl.so stubs/modemctl.c -ldl
for pair in raw dev; do
    socat pty,raw,echo=0,link="$GUART_TEST_DIR/$pair-tool" pty,raw,echo=0,link="$GUART_TEST_DIR/$pair-peer" &
    PIDS="$PIDS $!"
done
while [ ! -e "$GUART_TEST_DIR/raw-peer" ] || [ ! -e "$GUART_TEST_DIR/dev-peer" ]; do sleep 0.1; done
python3 stubs/device.py "$GUART_TEST_DIR/dev-peer" &
PIDS="$PIDS $!"
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :97 -screen 0 1280x800x24 >/dev/null 2>&1 &
    PIDS="$PIDS $!"
    export DISPLAY=:97
fi
export MONO_IOMAP=all
export LD_PRELOAD="$PWD/stubs/modemctl.so"
dotnet test tests/GUart.Tests/GUart.Tests.csproj "$@"
