#!/usr/bin/env bash
# Stand-in for the program's SQL Server database: starts Debian's PostgreSQL 15 on 127.0.0.1:5432 (run as root),
# creates the database named in Servicios.Fachada/appsettings.json if it is missing and loads esquema.sql and datos.sql.
set -euo pipefail
cd "$(dirname "$0")"
pg_lsclusters -h | grep -q '^15 main' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
como_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
como_postgres -c "ALTER USER postgres PASSWORD 'postgres'"
if [ -z "$(como_postgres -tAc "SELECT 1 FROM pg_database WHERE datname = 'backend'")" ]; then
    como_postgres -c "CREATE DATABASE backend"
    cat esquema.sql datos.sql | como_postgres -d backend
fi
