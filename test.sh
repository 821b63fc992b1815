#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, in a virtual display when there is none.
set -e
cd "$(dirname "$0")"
dotnet build FlaxClient.slnx -nologo -v q
out=tests/FlaxClient.Tests/bin/Debug/net48
rm -rf "${TMPDIR:-/tmp}/flax-tests" "${TMPDIR:-/tmp}"/flax-launcher-*
export HOME=$(mktemp -d) MONO_IOMAP=all
run=(mono "$out/xunit.console.exe" "$out/FlaxClient.Tests.dll" -noappdomain -parallel none -xml "$HOME/results.xml" "$@")
status=0
if [ -z "$DISPLAY" ]; then xvfb-run -a -s "-screen 0 1600x900x24" "${run[@]}" || status=$?; else "${run[@]}" || status=$?; fi
if [ -f "$HOME/results.xml" ]; then
  total=$(grep -o 'total="[0-9]*"' "$HOME/results.xml" | head -1 | tr -dc 0-9)
  failed=$(grep -o 'failed="[0-9]*"' "$HOME/results.xml" | head -1 | tr -dc 0-9)
  skipped=$(grep -o 'skipped="[0-9]*"' "$HOME/results.xml" | head -1 | tr -dc 0-9)
  echo "$((total - failed - skipped)) passed, $failed failed"
fi
exit $status
