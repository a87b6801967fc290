#!/usr/bin/env bash
# Builds the game (placeholder content included) if needed and starts it in a real window:
# under Xvfb when there is no display, with OpenAL's null driver when there is no sound device.
set -e
cd "$(dirname "$0")"
dotnet build src/CYLATO.csproj -c Release -nologo -v q
if [ -z "$DISPLAY" ]; then
    Xvfb :99 -screen 0 1280x720x24 -nolisten tcp &
    XVFB_PID=$!
    trap 'kill $XVFB_PID' EXIT
    export DISPLAY=:99
    sleep 1
fi
if [ -z "$ALSOFT_DRIVERS" ] && ! ls /dev/snd/pcm* >/dev/null 2>&1 && [ -z "$PULSE_SERVER" ] && [ ! -S "${XDG_RUNTIME_DIR:-/nonexistent}/pulse/native" ]; then
    export ALSOFT_DRIVERS=null
fi
cd src/bin/Release/net10.0
dotnet CYLATO.dll
