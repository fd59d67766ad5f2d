#!/bin/sh
# Stops what ./start.sh started, by the process ids it recorded in $OBNOLIX_RUN (default .run/).
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="${OBNOLIX_RUN:-$ROOT/.run}"

stop_pid() {
    if [ -f "$1" ]; then
        pid=$(cat "$1")
        if kill "$pid" 2>/dev/null; then
            i=0
            while kill -0 "$pid" 2>/dev/null && [ $i -lt 100 ]; do
                sleep 0.1
                i=$((i + 1))
            done
            kill -9 "$pid" 2>/dev/null || true
        fi
        rm -f "$1"
    fi
}

stop_pid "$RUN/nginx.pid"
stop_pid "$RUN/fastcgi.pid"
rm -f "$RUN/fastcgi.sock"
stop_pid "$RUN/license.pid"
stop_pid "$RUN/dashboard.pid"
stop_pid "$RUN/smtp.pid"

OBNOLIX_RUN="$RUN" "$ROOT/directory.sh" stop
OBNOLIX_RUN="$RUN" "$ROOT/database.sh" stop

echo "Stopped."
