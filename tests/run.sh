#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono, after starting what they need from stubs/.
# The last line reads "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
. stubs/servicios.sh || { echo "0 passed, 1 failed"; exit 1; }
dotnet build BackEnd.slnx -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
runner=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
mono "$runner" tests/bin/Debug/Tests.dll -noshadow -parallel none -xml "$RUN/resultado.xml" "$@"
rc=$?
pasadas=$(grep -o 'passed="[0-9]*"' "$RUN/resultado.xml" | head -1 | tr -dc 0-9)
fallidas=$(grep -o 'failed="[0-9]*"' "$RUN/resultado.xml" | head -1 | tr -dc 0-9)
echo "${pasadas:-0} passed, ${fallidas:-1} failed"
exit $rc
