#!/bin/bash
# Starts the stand-ins (StandIns.exe: device-management server, Hub, gateway) and the service
# (BradaDor.exe under mono-service) in the run folder bin/run, the service's working directory,
# with Mono's registry, the DPAPI keys and the temporary folder (IPC sockets, pipes) there.
# Ctrl-C or SIGTERM stops both: mono-service hands SIGTERM to the service's OnStop.
set -euo pipefail
cd "$(dirname "$0")"
BIN="$PWD/bin/Release"
RUN="$PWD/bin/run"
export MONO_REGISTRY_PATH="$RUN/registry" XDG_CONFIG_HOME="$RUN/config" TMPDIR="$RUN/tmp"
# The stand-ins for the Windows commands ipconfig and route come first.
export PATH="$PWD/stubs/commands:$PATH"
unset MONO_IOMAP
mkdir -p "$MONO_REGISTRY_PATH" "$XDG_CONFIG_HOME" "$TMPDIR"
cd "$RUN"
env --default-signal=INT mono "$BIN/StandIns.exe" &
STANDINS=$!
mono-service --debug -l:"$RUN/BradaDor.lock" "$BIN/BradaDor.exe" &
SERVICE=$!
trap 'kill -TERM "$SERVICE" 2>/dev/null || true' INT TERM
wait "$SERVICE" || wait "$SERVICE" || true
kill -INT "$STANDINS" 2>/dev/null || true
wait "$STANDINS" || true
