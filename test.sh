#!/usr/bin/env bash
# Builds everything and runs every xunit test under Mono and Xvfb; prints "N passed, N failed" last.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build NorreZo.sln -nologo -v q
runner="$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe"
dlls=$(ls tests/*/bin/Debug/*.Tests.dll)
set +e
xvfb-run -a mono "$runner" $dlls -noshadow -parallel none | tee /tmp/xunit-$$.log
rc=${PIPESTATUS[0]}
set -e
awk '/Total: +[0-9]+, Errors/ {gsub(",",""); t+=$3; e+=$5; f+=$7; s+=$9} END {printf "%d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s}' /tmp/xunit-$$.log
rm -f /tmp/xunit-$$.log
exit $rc
