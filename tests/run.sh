#!/bin/bash
# Builds everything and runs all tests under Mono (forms under Xvfb), with HOME and Mono's
# registry in a temp folder. Extra arguments go to the xunit console runner (e.g. -class NAME).
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build DrFone.sln -v q -nologo
packages="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')"
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT
status=0
HOME="$tmp" MONO_REGISTRY_PATH="$tmp/registry" xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow "$@" \
  | tee "$tmp/out.txt" || status=$?
# The runner's totals as one plain line: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$tmp/out.txt" \
  | awk '{ t += $1; e += $2; f += $3; s += $4 } END { print t - e - f - s " passed, " e + f " failed, " s " skipped" }'
exit $status
