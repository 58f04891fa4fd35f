#!/usr/bin/env bash
# Starts the printer stand-in (stubs/printer) on a pseudo-terminal linked as ttyACM0 in
# $SERIAL_DEV_DIR, with the Mifare 1K tag of stubs/printer/tag1k.bin, then the service tool beside
# it; the stand-in stops when the tool closes. Without a display the tool runs under Xvfb.
set -eu
cd "$(dirname "$0")/.."
export SERIAL_DEV_DIR="${SERIAL_DEV_DIR:-/tmp/sprn-ttys}"
mkdir -p "$SERIAL_DEV_DIR"
dotnet build -nologo -v q sprntool/sprntool.csproj
dotnet build -nologo -v q stubs/printer/sprnprinter.csproj
mono stubs/printer/bin/Debug/net48/sprnprinter.exe "$SERIAL_DEV_DIR/ttyACM0" stubs/printer/tag1k.bin &
printer=$!
trap 'kill $printer 2>/dev/null' EXIT
while [ ! -e "$SERIAL_DEV_DIR/ttyACM0" ]; do sleep 0.2; done
if [ -n "${DISPLAY:-}" ]; then
    mono sprntool/bin/Debug/net48/sprntool.exe "$@"
else
    xvfb-run -a mono sprntool/bin/Debug/net48/sprntool.exe "$@"
fi
