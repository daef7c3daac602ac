#!/usr/bin/env bash
# Builds every part of the solution, then runs every test assembly under tests/ with xunit's console runner on Mono.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Dms.slnx -v q -nologo
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
status=0
log=$(mktemp)
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
  mono "$runner" "$dll" -parallel none 2>&1 | tee -a "$log" || status=1
done
# One closing line for all assemblies: "N passed, N failed".
grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" |
  awk -F'[:,] *' '{t+=$2; e+=$4; f+=$6; s+=$8} END {printf "%d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s}'
rm -f "$log"
exit $status
