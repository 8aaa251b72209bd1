#!/bin/bash
# Builds the library and runs every test under Mono, after starting what they need: PostgreSQL with
# the role and database that config/Config.xml names and db/schema.sql loaded, windir pointing at
# config/, and the SQL Server stand-in (stubs/SqlServer) on Config.xml's port, stopped afterwards.
# "bash test.sh example" builds and runs the library's example instead of the tests.
set -euo pipefail
cd "$(dirname "$0")"

pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
sql() { (cd / && runuser -u postgres -- psql -qtAX "$@"); }
[ -n "$(sql -c "select 1 from pg_roles where rolname = 'dralaren'")" ] ||
    sql -c "create role dralaren login password 'Drala-2024'"
[ -n "$(sql -c "select 1 from pg_database where datname = 'dralaren'")" ] ||
    sql -c "create database dralaren owner dralaren"
PGPASSWORD=Drala-2024 PGOPTIONS='-c client_min_messages=warning' psql -h localhost -U dralaren -d dralaren -qX -v ON_ERROR_STOP=1 -f db/schema.sql

# CDAL checks that "$windir\Config.xml" exists, a name holding a backslash here, and then reads
# "$windir/Config.xml": the first is a link to the second.
export windir="$PWD/config"
ln -sfn config/Config.xml "$windir\\Config.xml"

if [ "${1:-}" = example ]; then
    dotnet build examples/Example.csproj -nologo -v q
    mono examples/bin/Debug/net48/Example.exe
else
    dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 localhost 5432 &
    stub=$!
    trap 'kill $stub' EXIT
    until (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null; do kill -0 $stub; sleep 0.2; done
    dotnet test tests/DralaRen.Tests.csproj
fi
