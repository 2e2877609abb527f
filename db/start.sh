#!/usr/bin/env bash
# Starts PostgreSQL 15 on loopback and loads db/schema.sql, then any SQL files given, into the database "hotels"; does nothing that is already done.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -qq && apt-get install -y -qq postgresql-15 >/dev/null
fi
pg_lsclusters -h | grep -q '^15 main' || pg_createcluster 15 main
pg_lsclusters -h | grep -q '^15 main .* online' || pg_ctlcluster 15 main start
as_postgres() { runuser -u postgres -- psql -qtAX "$@"; }
[ "$(as_postgres -c "SELECT 1 FROM pg_roles WHERE rolname = 'backend'")" = 1 ] ||
    as_postgres -c "CREATE ROLE backend LOGIN PASSWORD 'backend'"
[ "$(as_postgres -c "SELECT 1 FROM pg_database WHERE datname = 'hotels'")" = 1 ] ||
    as_postgres -c "CREATE DATABASE hotels OWNER backend"
PGPASSWORD=backend PGOPTIONS="-c client_min_messages=warning" psql -qX -v ON_ERROR_STOP=1 -h 127.0.0.1 -U backend -d hotels -f schema.sql "${@/#/-f}"
