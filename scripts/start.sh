#!/bin/bash
# Builds and starts Back end on http://127.0.0.1:$PORT (default 8080): MariaDB (if not running),
# the database schema, a local SMTP server (mail lands in $RUN_DIR/mail), fastcgi-mono-server4 and nginx.
# Stays in the foreground; Ctrl-C or a TERM ends everything that it started.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9000}"
SMTP_PORT=2525
RUN_DIR="${RUN_DIR:-/tmp/belnenix-run}"
PIDS=()
STARTED_DB=

stop() {
    trap - EXIT INT TERM
    [ ${#PIDS[@]} -gt 0 ] && kill "${PIDS[@]}" 2>/dev/null || true
    [ -n "$STARTED_DB" ] && mysqladmin shutdown 2>/dev/null || true
    wait 2>/dev/null || true
}
trap stop EXIT
trap 'exit 0' INT TERM

dotnet build "$ROOT/src/Belnenix.csproj" -nologo -v q

rm -rf "$RUN_DIR" && mkdir -p "$RUN_DIR"

if ! mysqladmin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    mysqld_safe >"$RUN_DIR/mysqld.log" 2>&1 &
    STARTED_DB=1
    for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql <<'SQL'
CREATE DATABASE IF NOT EXISTS belnenix CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
CREATE USER IF NOT EXISTS 'belnenix'@'localhost' IDENTIFIED BY 'belnenix';
CREATE USER IF NOT EXISTS 'belnenix'@'127.0.0.1' IDENTIFIED BY 'belnenix';
GRANT ALL ON belnenix.* TO 'belnenix'@'localhost';
GRANT ALL ON belnenix.* TO 'belnenix'@'127.0.0.1';
SQL
mysql belnenix <"$ROOT/db/schema.sql"

/usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$RUN_DIR/mail" >"$RUN_DIR/smtp.log" 2>&1 &
PIDS+=($!)

fastcgi-mono-server4 "/applications=/:$ROOT/src" "/socket=tcp:127.0.0.1:$FASTCGI_PORT" >"$RUN_DIR/fastcgi.log" 2>&1 &
PIDS+=($!)

mkdir -p "$RUN_DIR/nginx"
cat >"$RUN_DIR/nginx.conf" <<CONF
daemon off;
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN_DIR/nginx/body;
    fastcgi_temp_path $RUN_DIR/nginx/fastcgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF
nginx -c "$RUN_DIR/nginx.conf" &
PIDS+=($!)

echo "Back end: http://127.0.0.1:$PORT/ (mail: $RUN_DIR/mail)"
wait
