#!/usr/bin/env bash
# Starts the web site: PostgreSQL (database, schema and seed made when missing), fastcgi-mono-server4 on
# 127.0.0.1:9000 and nginx on 127.0.0.1:8080. What already runs is left as it is. Returns once the
# login page answers. Build the site first (dotnet build HeatingControl.slnx). Logs: /tmp/heating-web/logs.
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
site=$(cd "$stubs/../006_WebManagement" && pwd)
run=/tmp/heating-web
export MONO_IOMAP=all
db=remotecontrol   # database, role and password, as in Web.config

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# PostgreSQL
pg_lsclusters -h | grep -q '^15 *main ' || pg_createcluster 15 main
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
for i in $(seq 60); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
pgsql() { runuser -u postgres -- psql -q -X -v ON_ERROR_STOP=1 "$@"; }
if [ -z "$(pgsql -tAc "SELECT 1 FROM pg_roles WHERE rolname = '$db'")" ]; then
    pgsql -c "CREATE ROLE $db LOGIN PASSWORD '$db'"
fi
if [ -z "$(pgsql -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
    runuser -u postgres -- createdb -O "$db" -E UTF8 -T template0 "$db"
fi
export PGPASSWORD=$db
userpsql() { psql -q -X -v ON_ERROR_STOP=1 -h 127.0.0.1 -U "$db" -d "$db" "$@"; }
if [ "$(userpsql -tAc "SELECT to_regclass('\"Device\"') IS NULL")" = t ]; then
    userpsql -1 -f "$site/schema.sql" -f "$stubs/seed.sql"
fi

mkdir -p "$run/logs" "$run/temp"
chmod 777 "$run/temp"
ln -sfn "$site" "$run/site"

# fastcgi-mono-server4
if ! listening 9000; then
    setsid nohup fastcgi-mono-server4 "/applications=/:$site" /socket=tcp:127.0.0.1:9000 \
        </dev/null >"$run/logs/fastcgi.log" 2>&1 &
fi

# nginx
if ! listening 8080; then
    nginx -p "$run/" -c "$stubs/nginx.conf" </dev/null >"$run/logs/nginx.log" 2>&1
fi

# The first request compiles the page: wait for the login page.
status() { timeout 60 bash -c 'exec 3<>/dev/tcp/127.0.0.1/8080 &&
    printf "GET /Login.aspx HTTP/1.0\r\nHost: 127.0.0.1:8080\r\n\r\n" >&3 && head -1 <&3' 2>/dev/null || true; }
for i in $(seq 180); do
    line=$(status)
    case "$line" in "HTTP/1."?" 200"*) exit 0 ;; esac
    sleep 1
done
echo "start-web.sh: the login page did not answer (last: $line); see $run/logs" >&2
exit 1
