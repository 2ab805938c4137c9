#!/bin/bash
# Builds and starts IoT_Web on http://127.0.0.1:8080/ : the SQL Server stand-in (stubs/SqlServer, port 14330,
# databases under data/), the Axxon camera server stand-in (stubs/Axxon, port 8081), fastcgi-mono-server4 (port 9000,
# run inside src/) and nginx. Stop with ./start.sh stop.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
DATA=${IOT_DATA:-$ROOT/data}
mkdir -p run/tmp "$DATA"

stop() {
    for p in run/*.pid; do [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null || true; rm -f "$p"; done
}
if [ "$1" = stop ]; then stop; exit 0; fi
stop

if [ "$1" != nobuild ]; then
    dotnet build -nologo -v q src/IoT_Web.csproj
    dotnet build -nologo -v q stubs/SqlServer/SqlServer.csproj
    dotnet build -nologo -v q stubs/Axxon/Axxon.csproj
fi

wait_port() { for i in $(seq 1 120); do (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

dotnet stubs/SqlServer/bin/SqlServer.dll --port 14330 --data "$DATA" \
    --schema IoT_Usuaris=src/App_Data/Usuaris.sql --schema '*=src/App_Data/Fabrica.sql' > run/sqlserver.log 2>&1 &
echo $! > run/sqlserver.pid
dotnet stubs/Axxon/bin/Axxon.dll --port 8081 > run/axxon.log 2>&1 &
echo $! > run/axxon.pid
(cd src && exec fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:9000) > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
nginx -p "$ROOT" -c server/nginx.conf > run/nginx.log 2>&1 &
echo $! > run/nginx.pid
wait_port 14330; wait_port 9000; wait_port 8080
echo "IoT_Web: http://127.0.0.1:8080/"
