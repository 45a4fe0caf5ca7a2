#!/usr/bin/env bash
# Runs the example (example/Program.cs) against the stand-ins: installs and starts MariaDB, loads
# the stand-ins' sample database, starts the stand-ins, writes the encrypted connection file,
# runs one sync pass and stops the stand-ins. Run: bash run-example.sh
set -euo pipefail
cd "$(dirname "$0")"

bash stubs/mariadb.sh stubs/posdb.sql
trap 'bash stubs/standins.sh stop' EXIT
bash stubs/standins.sh start
dotnet build example --nologo -v q >/dev/null
mkdir -p .run/example
dotnet example/bin/Debug/net10.0/Example.dll make-connection-file stubs/settings.env .run/example/connection.txt
dotnet example/bin/Debug/net10.0/Example.dll run stubs/settings.env .run/example/connection.txt
