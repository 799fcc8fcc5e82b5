#!/usr/bin/env bash
# Builds every part, starts what the tests need and runs every test.
# Exits non-zero when the build or any test fails; the last line counts the tests.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all

dotnet build HeatingControl.slnx -nologo -v q -clp:ErrorsOnly || { echo "build failed"; exit 1; }

# Services the tests talk to.
if [ -x stubs/start-web.sh ]; then
    stubs/start-web.sh || { echo "site did not start"; exit 1; }
fi

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
passed=0; failed=0; status=0

count() { # adds a runner's "Total: T, Errors: E, Failed: F" summary to the totals
    local line t e f
    line=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+" "$1" | tail -1)
    t=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/'); e=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
    f=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/'); s=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
    passed=$((passed + ${t:-0} - ${f:-0} - ${s:-0})); failed=$((failed + ${f:-0} + ${e:-0}))
}

for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
    echo "== $dll"
    mono "$runner" "$dll" -parallel none | tee /tmp/xunit-run.log || status=1
    count /tmp/xunit-run.log
done

# The two test programs: MFUnitTestProject ends with its own "N passed, N failed" (none: one failure);
# MFConsoleApplicationTest counts as one test that passes when it exits 0.
echo "== MFUnitTestProject"
mono 004_MFUnitTestProject/bin/Debug/net48/MFUnitTestProject.exe | tee /tmp/mfunit-run.log
line=$(grep -E "^[0-9]+ passed, [0-9]+ failed$" /tmp/mfunit-run.log | tail -1)
p=$(echo "$line" | sed -E 's/ passed.*//'); f=$(echo "$line" | sed -E 's/.* ([0-9]+) failed/\1/')
passed=$((passed + ${p:-0})); failed=$((failed + ${f:-1}))
echo "== MFConsoleApplicationTest"
if mono 005_EmbeddedDevice/bin/Debug/net48/MFConsoleApplicationTest.exe; then passed=$((passed + 1)); else failed=$((failed + 1)); fi

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] || status=1
exit $status
