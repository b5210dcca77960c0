#!/usr/bin/env bash
# Builds and starts the site: PostgreSQL (database crm loaded from db/ when new), the SQL Server
# stand-in, fastcgi-mono-server4 and nginx. Prints the address to open.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD RUN=/tmp/crm-run PGBIN=/usr/lib/postgresql/15/bin
mkdir -p $RUN /tmp/crm-aspnet /tmp/crm-sqlfiles src/Documents
chmod 777 /tmp/crm-sqlfiles
for p in $RUN/*.pid; do [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null || true; done
[ -d $RUN/pg ] || { install -d -o postgres $RUN/pg; su postgres -c "$PGBIN/initdb -A trust -U postgres -D $RUN/pg" >/dev/null; }
su postgres -c "$PGBIN/pg_ctl -D $RUN/pg -o '-p 5433 -k /tmp -c listen_addresses=127.0.0.1' -l $RUN/pg/log -w start" >/dev/null 2>&1 || true
PSQL="psql -h 127.0.0.1 -p 5433 -U postgres -q"
if [ -z "$($PSQL -tAc "select 1 from pg_database where datname = 'crm'")" ]; then
    $PSQL -c "create database crm" && $PSQL -d crm -v ON_ERROR_STOP=1 -f db/schema.sql
fi
dotnet build stubs/SqlServer -o $RUN/tds -nologo > $RUN/build.log || { cat $RUN/build.log; exit 1; }
dotnet build src -nologo > $RUN/build.log || { cat $RUN/build.log; exit 1; }
(TDS_PORT=14330 nohup dotnet $RUN/tds/SqlServer.dll > $RUN/tds.log 2>&1 & echo $! > $RUN/tds.pid)
(nohup fastcgi-mono-server4 /applications=/:$ROOT/src/ /socket=tcp:127.0.0.1:9000 > $RUN/fastcgi.log 2>&1 & echo $! > $RUN/fastcgi.pid)
sed -e "s#@RUN@#$RUN#g" -e "s#@SRC@#$ROOT/src#g" host/nginx.conf > $RUN/nginx.conf
nginx -c $RUN/nginx.conf
for i in $(seq 90); do curl -sf -o /dev/null http://127.0.0.1:8080/signin.axd && break; [ $i = 90 ] && { cat $RUN/fastcgi.log; exit 1; }; sleep 1; done
echo "Site running: open http://127.0.0.1:8080/signin.axd?user=1&ReturnUrl=frmProductDetails.aspx"
