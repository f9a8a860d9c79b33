#!/usr/bin/env bash
# Builds and runs the tests: makes sure PostgreSQL runs and holds src/schema.sql, starts the
# provider stand-in when nothing answers on its port, runs the xunit tests, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."

cluster=$(pg_lsclusters -h | head -n 1)
if [ -z "$cluster" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -n 1)" main
    cluster=$(pg_lsclusters -h | head -n 1)
fi
read -r version name port status rest <<< "$cluster"
[ "$status" = online ] || pg_ctlcluster "$version" "$name" start
runuser -u postgres -- psql -p "$port" -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'backend'" | grep -q 1 ||
    runuser -u postgres -- psql -p "$port" -c "CREATE ROLE backend LOGIN PASSWORD 'backend'"
runuser -u postgres -- psql -p "$port" -tAc "SELECT 1 FROM pg_database WHERE datname = 'backend'" | grep -q 1 ||
    runuser -u postgres -- psql -p "$port" -c "CREATE DATABASE backend OWNER backend"
PGPASSWORD=backend psql -q -h 127.0.0.1 -p "$port" -U backend -d backend -v ON_ERROR_STOP=1 -f src/schema.sql

started=""
if ! (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; then
    dotnet build stubs/ProviderStandIn -v q -nologo
    dotnet stubs/ProviderStandIn/bin/Debug/net10.0/ProviderStandIn.dll > /tmp/provider-stand-in.log 2>&1 &
    started=$!
    trap 'kill $started' EXIT
    for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.2; done
fi
dotnet test tests/BackEnd.Tests
