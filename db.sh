#!/usr/bin/env bash
# Makes sure PostgreSQL runs and that the role and the database of Web.config's LocalDB (exam/exam) exist.
# With "fresh" the database is dropped and made anew (the tests do this).
set -e
read -r ver cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$ver" "$cluster" start 2>/dev/null || true
until pg_isready -h 127.0.0.1 -q; do sleep 1; done
sql() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtAc \"$1\""; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname='exam'")" = 1 ] || sql "CREATE ROLE exam LOGIN PASSWORD 'exam' CREATEDB"
[ "${1:-}" = fresh ] && sql "DROP DATABASE IF EXISTS exam WITH (FORCE)"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname='exam'")" = 1 ] || sql "CREATE DATABASE exam OWNER exam"
