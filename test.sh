#!/usr/bin/env bash
# Builds everything and runs every test: the SQL Server stand-in is started on port 1433 with a
# fresh data folder, the tests run under Xvfb, and the stand-in is stopped.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build example
dotnet build stubs/SqlServer
export SQLSERVER_DATA="$PWD/.testdata"
rm -rf "$SQLSERVER_DATA"
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "$SQLSERVER_DATA" sa 'Sample#1' &
trap "kill $!" EXIT
for i in $(seq 50); do (echo > /dev/tcp/localhost/1433) 2>/dev/null && break; sleep 0.2; done
timeout 900 xvfb-run -a dotnet test tests
