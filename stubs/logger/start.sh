#!/usr/bin/env bash
# Starts BrineVel with its stand-ins: builds what is missing (the program, the pty shim), starts
# the logger stand-in (USB on a loopback port, the GSM modem linked as COM1 in the program's
# folder), runs the program under Mono and stops the stand-in when the program ends.
# Usage: stubs/logger/start.sh [CONTENT.json]   (default: stubs/logger/sample.json)
set -eu
root=$(cd "$(dirname "$0")/../.." && pwd)
here="$root/stubs/logger"
bin="$root/src/bin/Debug/net48"
content=$(realpath "${1:-$here/sample.json}")
[ -f "$bin/BrineVel.exe" ] || dotnet build "$root/src/BrineVel.csproj"
[ -f "$here/ptyshim.so" ] || gcc -shared -fPIC -o "$here/ptyshim.so" "$here/ptyshim.c" -ldl
cd "$bin"
out=$(mktemp)
python3 "$here/logger.py" "$content" --com COM1 > "$out" &
logger=$!
trap 'kill $logger 2>/dev/null; rm -f "$out"' EXIT
until grep -q ready "$out"; do
    kill -0 $logger 2>/dev/null || { echo "the logger stand-in did not start" >&2; exit 1; }
    sleep 0.2
done
port=$(sed -n 's/.*usb=\([0-9]*\).*/\1/p' "$out")
MONO_IOMAP=all LD_PRELOAD="$here/ptyshim.so" USB_DEVICE_ADDRESS="127.0.0.1:$port" mono BrineVel.exe
