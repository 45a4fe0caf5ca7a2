#!/usr/bin/env bash
# Installs and starts MariaDB with the tests' data and the stand-ins' sample database, starts the
# stand-ins, builds the library, runs every test and stops the stand-ins. Run: bash test.sh
set -euo pipefail
cd "$(dirname "$0")"

bash stubs/mariadb.sh tests/data/mysql.sql stubs/posdb.sql
trap 'bash stubs/standins.sh stop' EXIT
bash stubs/standins.sh start

dotnet build tests --nologo -v q
set +e
dotnet test tests --no-build --nologo 2>&1 | tee .test-output
status=${PIPESTATUS[0]}
set -e
# One plain closing line: "tests: N passed, N failed".
line=$(grep -E "^(Passed|Failed)!" .test-output | tail -n 1 || true)
rm -f .test-output
passed=$(sed -E 's/.*Passed: *([0-9]+).*/\1/' <<<"$line")
failed=$(sed -E 's/.*Failed: *([0-9]+),.*/\1/' <<<"$line")
echo "tests: ${passed:-0} passed, ${failed:-0} failed"
exit "$status"
