#!/usr/bin/env bash
# Brings up the PostgreSQL server the back office and its tests use: installs Debian's
# postgresql when it is missing, starts a cluster on localhost:5432 and makes sure the
# role and the two databases named in src/appsettings.json exist.
set -euo pipefail
PGUSER_NAME=brabetia
PGPASS=brabetia
if ! ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq && apt-get install -y -qq postgresql >/dev/null
fi
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
DATA=${PGDATA_DIR:-/var/lib/postgresql/brabetia}
run() { if [ "$(id -u)" = 0 ]; then su postgres -c "$*"; else bash -c "$*"; fi; }
if ! "$BIN/pg_isready" -q -h localhost -p 5432 && [ ! -s "$DATA/PG_VERSION" ]; then
  mkdir -p "$DATA"; [ "$(id -u)" = 0 ] && chown postgres:postgres "$DATA"
  run "$BIN/initdb -D $DATA -A trust -U postgres" >/dev/null
fi
# A server already answering on 5432 (e.g. the cluster Debian's package starts) is used as it is.
if ! "$BIN/pg_isready" -q -h localhost -p 5432 && ! run "$BIN/pg_ctl -D $DATA status" >/dev/null 2>&1; then
  mkdir -p /var/run/postgresql; [ "$(id -u)" = 0 ] && chown postgres:postgres /var/run/postgresql
  run "$BIN/pg_ctl -D $DATA -l $DATA/server.log -o '-p 5432 -k /var/run/postgresql -c listen_addresses=localhost' -w start" >/dev/null
fi
psql() { run "$BIN/psql -h /var/run/postgresql -p 5432 -U postgres -tAq -c \"$1\""; }
[ "$(psql "select 1 from pg_roles where rolname='$PGUSER_NAME'")" = 1 ] ||
  psql "create role $PGUSER_NAME login createdb password '$PGPASS'"
for db in brabetia brabetia_test; do
  [ "$(psql "select 1 from pg_database where datname='$db'")" = 1 ] ||
    psql "create database $db owner $PGUSER_NAME"
done
echo "PostgreSQL is up on localhost:5432"
