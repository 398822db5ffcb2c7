#!/usr/bin/env bash
# Builds the site, prepares PostgreSQL and serves the site through fastcgi-mono-server4 behind nginx.
#   ./run.sh start   serves http://127.0.0.1:8080/ until stopped (Ctrl-C)
#   ./run.sh test    serves it on 127.0.0.1:8090, runs the tests against it, then stops it
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
mode=${1:-start}
if [ "$mode" = test ]; then port=8090; fcgi=9091; else port=8080; fcgi=9090; fi
run=$root/.run/$mode

dotnet build src/SoldeNor.csproj -nologo -v q

# PostgreSQL: start the cluster, create the role and database when missing, apply the schema.
pg_ctlcluster "$(ls /etc/postgresql | tail -n 1)" main start 2>/dev/null || true
as_postgres() { su postgres -c "psql -tAc \"$1\""; }
[ "$(as_postgres "select 1 from pg_roles where rolname = 'soldenor'")" = 1 ] ||
  as_postgres "create role soldenor login password 'soldenor'"
[ "$(as_postgres "select 1 from pg_database where datname = 'soldenor'")" = 1 ] ||
  as_postgres "create database soldenor owner soldenor"
PGOPTIONS='-c client_min_messages=warning' PGPASSWORD=soldenor psql -h 127.0.0.1 -U soldenor -d soldenor -q -v ON_ERROR_STOP=1 -f db/schema.sql

rm -rf "$run" && mkdir -p "$run/tmp"
sed "s/PORT/$port/; s/FASTCGI/127.0.0.1:$fcgi/" nginx.conf > "$run/nginx.conf"
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
fcgi_pid=$!
nginx -p "$run" -c "$run/nginx.conf" &
nginx_pid=$!
trap 'kill $nginx_pid $fcgi_pid 2>/dev/null; wait 2>/dev/null' EXIT
# The first request compiles the application: wait until the home page answers.
for _ in $(seq 120); do
  [ "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/")" = 200 ] && break
  sleep 1
done
echo "site: http://127.0.0.1:$port/"

if [ "$mode" = test ]; then
  SITE_URL="http://127.0.0.1:$port/" dotnet test tests/SoldeNor.Tests.csproj -nologo
else
  wait $fcgi_pid
fi
