#!/usr/bin/env bash
# Starts a local PostgreSQL (PGDATA, default /tmp/expenselogger-pg) if it isn't running, and creates
# the ExpenseLogger database anew from the shipped schema.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=${PGDATA:-/tmp/expenselogger-pg}
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ ! -s "$data/PG_VERSION" ]; then
  mkdir -p "$data"
  [ "$(id -u)" != 0 ] || chown postgres "$data"
  as_pg initdb -D "$data" -U postgres -A trust >/dev/null
fi
as_pg pg_ctl -D "$data" status >/dev/null || as_pg pg_ctl -D "$data" -l "$data/server.log" -o "-h localhost -k /tmp" -w start
PGOPTIONS='-c client_min_messages=warning' psql -h localhost -U postgres -q -c 'DROP DATABASE IF EXISTS expenselogger' -c 'CREATE DATABASE expenselogger'
psql -h localhost -U postgres -q -v ON_ERROR_STOP=1 -d expenselogger -f "$here/001_TORRADORExpenseLoggerTaskHandler/Etc/schema.sql"
