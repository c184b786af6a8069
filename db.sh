#!/usr/bin/env bash
# Starts a PostgreSQL on this machine (127.0.0.1:5432) when none answers there, installing it from
# Debian's packages when absent, and creates the database $1 (default accesscontrol) from the
# access-control library's schema when it does not exist; with "fresh" as $2 it is made anew.
set -e
cd "$(dirname "$0")"
DB=${1:-accesscontrol}
if ! ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1; then
	apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql >/dev/null
fi
BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
export PGHOST=127.0.0.1 PGPORT=5432 PGUSER=postgres PGPASSWORD=postgres
if ! "$BIN/pg_isready" -q; then
	# A new folder and socket place each start: a server of an earlier run, out of this network's
	# reach or stopped without a shutdown, may still hold the lock of an older one.
	DATA=$(mktemp -d /var/tmp/accesscontrol-pg.XXXXXX) && chown postgres "$DATA"
	su postgres -c "$BIN/initdb -D $DATA -A trust -U postgres" >/dev/null
	su postgres -c "$BIN/pg_ctl -D $DATA -l $DATA/log -o '-p 5432 -k $DATA -c listen_addresses=127.0.0.1' -w start" >/dev/null
fi
# A server that was already running may ask for a password: give the postgres user the one above.
"$BIN/psql" -d postgres -c '' 2>/dev/null || su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""
[ "$2" = fresh ] && "$BIN/dropdb" --if-exists "$DB"
if "$BIN/createdb" "$DB" 2>/dev/null; then
	"$BIN/psql" -q -v ON_ERROR_STOP=1 -d "$DB" -f 001_AccessControl/src/Lorlatec/Security/AccessControl/schema.sql
fi
