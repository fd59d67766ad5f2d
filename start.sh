#!/bin/sh
# Starts the program on this machine and prints its address:
#   nginx (HTTPS on 127.0.0.1:$OBNOLIX_PORT, default 8443, self-signed certificate made on first run;
#   plain HTTP on $OBNOLIX_HTTP_PORT, default 8080, where the RequireHttps actions refuse)
#   in front of fastcgi-mono-server4, which runs the web application of ObnoLix.
# Build first (dotnet build BackEnd.slnx). Stop with ./stop.sh. Run files, logs and the
# certificate are kept in $OBNOLIX_RUN (default .run/ beside this script).
set -e

ROOT=$(cd "$(dirname "$0")" && pwd)
WEB="$ROOT/ObnoLix"
RUN="${OBNOLIX_RUN:-$ROOT/.run}"
PORT="${OBNOLIX_PORT:-8443}"
HTTP_PORT="${OBNOLIX_HTTP_PORT:-8080}"
ADDRESS="https://127.0.0.1:$PORT/"

alive() {
    [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null
}

if [ ! -f "$WEB/bin/ObnoLix.dll" ]; then
    echo "$WEB/bin/ObnoLix.dll is missing: build first (dotnet build BackEnd.slnx)" >&2
    exit 1
fi

if alive "$RUN/fastcgi.pid" || alive "$RUN/nginx.pid"; then
    echo "Already running (./stop.sh stops it): $ADDRESS"
    exit 0
fi

# The host: Debian's nginx and fastcgi-mono-server4 (and openssl, curl), installed when missing.
missing=""
command -v nginx >/dev/null 2>&1 || missing="$missing nginx"
command -v fastcgi-mono-server4 >/dev/null 2>&1 || missing="$missing mono-fastcgi-server4"
command -v openssl >/dev/null 2>&1 || missing="$missing openssl"
command -v curl >/dev/null 2>&1 || missing="$missing curl"
command -v cc >/dev/null 2>&1 || missing="$missing gcc libc6-dev"
if [ -n "$missing" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get install -y $missing || { apt-get update && apt-get install -y $missing; }
fi

mkdir -p "$RUN/tmp"

# The kernel32 stand-in (GetTimeZoneInformation from this machine's zone): bin/ObnoLix.dll.config
# maps "kernel32.dll" to libkernel32.so, found through LD_LIBRARY_PATH (the application runs
# shadow-copied).
mkdir -p "$ROOT/stubs/Kernel32/bin"
cc -shared -fPIC -O2 -o "$ROOT/stubs/Kernel32/bin/libkernel32.so" "$ROOT/stubs/Kernel32/kernel32.c"

# PostgreSQL in place of SQL Server (database.sh); the SQL Server stand-in finds it through
# SQLSTANDIN_PGPORT.
export SQLSTANDIN_PGPORT="${SQLSTANDIN_PGPORT:-55432}"
OBNOLIX_RUN="$RUN" "$ROOT/database.sh" start

# The database server writes the backups into the web application's Backup folder (the Backup
# function runs pg_dump), as SQL Server did: its user, postgres, may write there.
mkdir -p "$WEB/Backup"
chown postgres "$WEB/Backup"

# Debian's slapd in place of Active Directory (directory.sh: the group ObnoLixUsers with two users)
# on 127.0.0.1:$OBNOLIX_LDAP_PORT (default 8389); ADDomain in Configuration.xml, when it names a
# directory on 127.0.0.1, is pointed at it.
export OBNOLIX_LDAP_PORT="${OBNOLIX_LDAP_PORT:-8389}"
OBNOLIX_RUN="$RUN" "$ROOT/directory.sh" start || echo "The directory (slapd) did not start; directory synchronization fails." >&2
sed -i "s#<ADDomain>127\.0\.0\.1:[0-9]*</ADDomain>#<ADDomain>127.0.0.1:$OBNOLIX_LDAP_PORT</ADDomain>#" "$WEB/Configuration.xml"

# Stand-ins of the licence server (always refuses) and the dashboard server, on 127.0.0.1. The
# licence server's port (OBNOLIX_LICENSE_PORT, default 8091) is the one SiteLicenseIP in
# Configuration.xml names; a dashboard added with Url 127.0.0.1:8092 (OBNOLIX_DASHBOARD_PORT)
# reaches the dashboard stand-in, which keeps what it gets in $RUN/dashboard.
if ! alive "$RUN/license.pid"; then
    nohup mono "$ROOT/stubs/LicenseServer/bin/Debug/LicenseServer.exe" "${OBNOLIX_LICENSE_PORT:-8091}" > "$RUN/license.log" 2>&1 &
    echo $! > "$RUN/license.pid"
fi
if ! alive "$RUN/dashboard.pid"; then
    mkdir -p "$RUN/dashboard"
    nohup mono "$ROOT/stubs/DashboardServer/bin/Debug/DashboardServer.exe" "${OBNOLIX_DASHBOARD_PORT:-8092}" "$RUN/dashboard" > "$RUN/dashboard.log" 2>&1 &
    echo $! > "$RUN/dashboard.pid"
fi

# A mail sink in place of the SMTP server (stubs/SmtpSink): an SMTP configuration of 127.0.0.1 and
# $OBNOLIX_SMTP_PORT (default 2525) delivers each e-mail as a file into $RUN/mail.
if ! alive "$RUN/smtp.pid"; then
    mkdir -p "$RUN/mail"
    nohup mono "$ROOT/stubs/SmtpSink/bin/Debug/SmtpSink.exe" "${OBNOLIX_SMTP_PORT:-2525}" "$RUN/mail" > "$RUN/smtp.log" 2>&1 &
    echo $! > "$RUN/smtp.pid"
fi

# Self-signed certificate for 127.0.0.1 and localhost, made once.
if [ ! -f "$RUN/server.crt" ] || [ ! -f "$RUN/server.key" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 \
        -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
        -keyout "$RUN/server.key" -out "$RUN/server.crt" 2>/dev/null
    chmod 600 "$RUN/server.key"
fi

# The web application: ASP.NET on Mono, reached by nginx through a unix socket.
rm -f "$RUN/fastcgi.sock"
LD_LIBRARY_PATH="$ROOT/stubs/Kernel32/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" \
    nohup fastcgi-mono-server4 --applications="/:$WEB" --socket=unix --filename="$RUN/fastcgi.sock" \
    --logfile="$RUN/fastcgi.log" --loglevels=Standard > "$RUN/fastcgi.out" 2>&1 &
echo $! > "$RUN/fastcgi.pid"

i=0
while [ ! -S "$RUN/fastcgi.sock" ]; do
    i=$((i + 1))
    if [ $i -gt 300 ] || ! alive "$RUN/fastcgi.pid"; then
        echo "fastcgi-mono-server4 did not start; see $RUN/fastcgi.out and $RUN/fastcgi.log" >&2
        exit 1
    fi
    sleep 0.1
done

# nginx: TLS on 127.0.0.1, everything passed to the application. HTTPS "on" (TLS requests only) makes ASP.NET see
# the request as https (RequireHttps). Workers run as root to reach the root-owned socket. nginx waits
# for an answer as long as ASP.NET lets a request run (httpRuntime executionTimeout, 110 s).
cat > "$RUN/nginx.conf" <<CONF
user root;
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 256; }
http {
    access_log $RUN/access.log;
    client_body_temp_path $RUN/tmp/body;
    proxy_temp_path $RUN/tmp/proxy;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    uwsgi_temp_path $RUN/tmp/uwsgi;
    scgi_temp_path $RUN/tmp/scgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:$PORT ssl;
        listen 127.0.0.1:$HTTP_PORT;
        server_name 127.0.0.1 localhost;
        ssl_certificate $RUN/server.crt;
        ssl_certificate_key $RUN/server.key;
        location / {
            fastcgi_pass unix:$RUN/fastcgi.sock;
            fastcgi_read_timeout 110s;
            fastcgi_param QUERY_STRING \$query_string;
            fastcgi_param REQUEST_METHOD \$request_method;
            fastcgi_param CONTENT_TYPE \$content_type;
            fastcgi_param CONTENT_LENGTH \$content_length;
            fastcgi_param SCRIPT_NAME \$fastcgi_script_name;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_param REQUEST_URI \$request_uri;
            fastcgi_param DOCUMENT_URI \$document_uri;
            fastcgi_param DOCUMENT_ROOT \$document_root;
            fastcgi_param SERVER_PROTOCOL \$server_protocol;
            fastcgi_param REQUEST_SCHEME \$scheme;
            fastcgi_param HTTPS \$https if_not_empty;
            fastcgi_param GATEWAY_INTERFACE CGI/1.1;
            fastcgi_param SERVER_SOFTWARE nginx/\$nginx_version;
            fastcgi_param REMOTE_ADDR \$remote_addr;
            fastcgi_param REMOTE_PORT \$remote_port;
            fastcgi_param SERVER_ADDR \$server_addr;
            fastcgi_param SERVER_PORT \$server_port;
            fastcgi_param SERVER_NAME \$server_name;
        }
    }
}
CONF
nginx -p "$RUN" -e "$RUN/error.log" -c "$RUN/nginx.conf"

# The first request starts the application (Application_Start).
i=0
until curl -ks -o /dev/null "${ADDRESS}static/Index.html"; do
    i=$((i + 1))
    if [ $i -gt 60 ]; then
        echo "No answer from $ADDRESS; see $RUN/error.log and $RUN/fastcgi.log" >&2
        exit 1
    fi
    sleep 1
done
echo "$ADDRESS"
