#!/bin/bash
# Builds the solution and runs every test assembly under Mono with xunit's console runner.
set -o pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build backend.slnx -nologo -v q || exit 1
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
mono "$runner" tests/*/bin/Debug/net48/*.Tests.dll -parallel none | tee /tmp/xunit-run.log
status=$?
awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Failed:") f += $(i+1); if ($i == "Errors:") f += $(i+1) } }
     END { print t - f " passed, " f " failed" }' /tmp/xunit-run.log
exit $status
