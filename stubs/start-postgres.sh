#!/usr/bin/env bash
# SQL Server stand-in: starts a throwaway PostgreSQL on localhost when none answers there, so the
# tests and the example have a database server (SQL Server cannot run on these machines).
set -eu
if pg_isready -q -h localhost; then
  exit 0
fi
bin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | tail -n 1)
if [ -z "$bin" ] || [ ! -x "$bin/pg_ctl" ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
  bin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
  # The package may start a cluster of its own, which asks for passwords: stop it.
  service postgresql stop >/dev/null 2>&1 || true
fi
data=$(mktemp -d)
chown postgres "$data"
runuser -u postgres -- "$bin/initdb" -D "$data/db" -U postgres --auth=trust >/dev/null
runuser -u postgres -- "$bin/pg_ctl" -D "$data/db" -l "$data/log" -w \
  -o "-c listen_addresses=localhost -c unix_socket_directories=$data" start
