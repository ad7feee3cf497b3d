#!/bin/bash
# Builds every project of the solution, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TunnelClient.slnx -c Release -nologo -v q
# bin/run is the run's own folder: Mono's machine registry (HKLM), the user's DPAPI keys
# (XDG_CONFIG_HOME/.mono/keypairs) and the named pipes (Unix sockets in TMPDIR) live there.
export MONO_REGISTRY_PATH="$PWD/bin/run/registry" XDG_CONFIG_HOME="$PWD/bin/run/config" TMPDIR="$PWD/bin/run/tmp"
# The stand-ins for the Windows commands ipconfig and route come first.
export PATH="$PWD/stubs/commands:$PATH"
rm -rf "$TMPDIR"
mkdir -p "$MONO_REGISTRY_PATH" "$TMPDIR"
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  bin/Release/TunnelClient.Tests.dll -parallel none -noshadow "$@"
