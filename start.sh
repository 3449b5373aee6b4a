#!/usr/bin/env bash
# Builds and serves the site on 127.0.0.1:$PORT (8080 unless set): MariaDB with the project's
# schema (db/nflcito.sql), the SQL Server stand-in (stubs/) on 127.0.0.1:1433,
# fastcgi-mono-server4 and nginx with the config below. Stops what it started when it ends.
# With arguments, runs them as a command once the site answers, then stops: ./start.sh dotnet test tests
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
run=$root/.run
mkdir -p "$run"

pids=()
started_db=
stop() {
    kill "${pids[@]}" 2>/dev/null || true
    wait 2>/dev/null || true
    if [ -n "$started_db" ]; then service mariadb stop >/dev/null || true; fi
}
trap stop EXIT

dotnet build src/NFLcito_WEBAPI.csproj -nologo -v q
dotnet build stubs/TdsStandIn.csproj -nologo -v q

if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
    started_db=1
fi
mariadb < db/nflcito.sql

dotnet stubs/bin/TdsStandIn.dll 1433 > "$run/stand-in.log" 2>&1 &
pids+=($!)

fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$run/fastcgi.log" 2>&1 &
pids+=($!)

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:$PORT;
        root $root/src;
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" -p "$run" &
pids+=($!)

for _ in $(seq 120); do
    curl -sf -o /dev/null "http://127.0.0.1:$PORT/" && break
    sleep 1
done
echo "NFLcito is on http://127.0.0.1:$PORT/"

if [ $# -gt 0 ]; then
    "$@"
else
    wait
fi
