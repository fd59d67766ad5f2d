#!/bin/sh
# The database server that stands in for SQL Server: PostgreSQL (Debian's postgresql and
# postgresql-contrib, installed when missing) in a cluster of its own in $OBNOLIX_RUN/pg (default
# .run/pg), on 127.0.0.1:$SQLSTANDIN_PGPORT (default 55432) only, with trust for local connections
# and a superuser role named after the user that runs the program (SQL Server's "Integrated
# Security"). Used by start.sh and stop.sh:
#   ./database.sh start | stop
set -e
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="${OBNOLIX_RUN:-$ROOT/.run}"
PORT="${SQLSTANDIN_PGPORT:-55432}"
DATA="$RUN/pg"

if [ "$1" = "stop" ]; then
    if [ -f "$DATA/postmaster.pid" ]; then
        runuser -u postgres -- "$(ls -d /usr/lib/postgresql/*/bin | tail -1)/pg_ctl" -D "$DATA" -m fast -w stop > /dev/null
    fi
    exit 0
fi

if ! ls /usr/lib/postgresql/*/bin/initdb > /dev/null 2>&1 || [ ! -d /usr/share/postgresql ] || ! ls /usr/share/postgresql/*/extension/citext.control > /dev/null 2>&1; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get install -y postgresql postgresql-contrib || { apt-get update && apt-get install -y postgresql postgresql-contrib; }
fi
BIN=$(ls -d /usr/lib/postgresql/*/bin | tail -1)

mkdir -p "$RUN"
if [ ! -f "$DATA/PG_VERSION" ]; then
    mkdir -p "$DATA"
    chown postgres "$DATA"
    runuser -u postgres -- "$BIN/initdb" -D "$DATA" -A trust -U postgres > "$RUN/initdb.log"
fi
if ! runuser -u postgres -- "$BIN/pg_ctl" -D "$DATA" status > /dev/null 2>&1; then
    # No JIT: the Entity Framework's queries over the port and equipment hierarchies are cheap
    # to run but estimated so costly that compiling them took seconds.
    runuser -u postgres -- "$BIN/pg_ctl" -D "$DATA" -l "$DATA/server.log" -w \
        -o "-p $PORT -c listen_addresses=127.0.0.1 -c unix_socket_directories='' -c jit=off" start > /dev/null
fi
ROLE="${SQLSTANDIN_PGUSER:-$(id -un)}"
"$BIN/psql" -h 127.0.0.1 -p "$PORT" -U postgres -d postgres -tAq \
    -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = '$ROLE') THEN CREATE ROLE \"$ROLE\" SUPERUSER LOGIN; END IF; END \$\$;"
