#!/usr/bin/env bash
# Starts the stand-in server and the launcher against it, in a virtual display when there is none.
# The launcher's cache folder is the user's (~/.config/Flax); arguments go to the launcher.
set -e
cd "$(dirname "$0")"
[ -f stubs/Backend/bin/Debug/net48/Backend.exe ] || dotnet build FlaxClient.slnx -nologo -v q
port=${FLAX_STUB_PORT:-8585}
mono stubs/Backend/bin/Debug/net48/Backend.exe "$port" > /dev/null &
backend=$!
trap 'kill $backend 2>/dev/null' EXIT
export FLAX_BACKEND_URL=http://127.0.0.1:$port FLAX_FRONTEND_URL=http://127.0.0.1:$port/store
export FLAX_GITHUB_API_URL=http://127.0.0.1:$port FLAX_SAMPLES_URL=http://127.0.0.1:$port/files/samples.zip MONO_IOMAP=all
cd src/bin/Debug/net48
# A launcher that updated itself restarts as a new process: wait for it too
run='mono FlaxClient.exe "$@"; while pgrep -f "$PWD/FlaxClient.exe" > /dev/null; do sleep 1; done'
if [ -z "$DISPLAY" ]; then xvfb-run -a -s "-screen 0 1600x900x24" bash -c "$run" launcher "$@"; else bash -c "$run" launcher "$@"; fi
