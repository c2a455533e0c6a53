#!/usr/bin/env bash
# Starts a local PostgreSQL (PGDATA, default /tmp/expenselogger-pg) if none answers on localhost, and creates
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
if ! pg_isready -q -h localhost; then
  rm -f "$data/postmaster.pid"  # left by a server that was killed, its PID maybe in use by another process now
  # TCP only: no socket lock file in /tmp that a server of an earlier machine could have left behind
  as_pg pg_ctl -D "$data" -l "$data/server.log" -o "-h localhost -k ''" -w start || { tail -5 "$data/server.log"; exit 1; }
fi
PGOPTIONS='-c client_min_messages=warning' psql -h localhost -U postgres -q -c 'DROP DATABASE IF EXISTS expenselogger' -c 'CREATE DATABASE expenselogger'
psql -h localhost -U postgres -q -v ON_ERROR_STOP=1 -d expenselogger -f "$here/001_TORRADORExpenseLoggerTaskHandler/Etc/schema.sql"
