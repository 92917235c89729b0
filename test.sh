#!/bin/bash
# Builds everything, makes a fresh test database and runs the tests in the hosted site.
set -e
cd "$(dirname "$0")"
dotnet build telvatec.SmartEngine.slnx
./setup-db.sh telvatec_test --reset
export MONO_IOMAP=all
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/tests.dll "$@" | tee tests/bin/result.txt
status=${PIPESTATUS[0]}
# The summary as "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' tests/bin/result.txt |
    while read total errors failed skipped; do
        echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
    done
exit $status
