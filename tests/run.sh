#!/bin/bash
# Builds everything and runs all tests under Mono (forms under Xvfb), with HOME and Mono's
# registry in a temp folder. Extra arguments go to the xunit console runner (e.g. -class NAME).
set -e
cd "$(dirname "$0")/.."
dotnet build DrFone.sln -v q -nologo
packages="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')"
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
tmp="$(mktemp -d)"
trap 'rm -rf "$tmp"' EXIT
HOME="$tmp" MONO_REGISTRY_PATH="$tmp/registry" xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow "$@"
