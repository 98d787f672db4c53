#!/usr/bin/env bash
# Starts what the services need, after a build (bash run-tests.sh installs and builds):
# PostgreSQL with a fresh database "lansara" holding every service's Schema.sql, the SQL Server
# stand-in (stubs/SqlServer) on 127.0.0.1:14330, and the web host on http://127.0.0.1:8090/ :
# /account/AccountManager.asmx, /ads/Banners.asmx, /storage/ColdStorageWebService.asmx
# (fastcgi-mono-server4 behind nginx). Running it again restarts them.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
run=/tmp/lansara-services
mkdir -p "$run"
chmod 755 "$run"
touch "$run/postgres.log"
chown postgres "$run/postgres.log"

for pidfile in "$run"/*.pid; do
	[ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
	rm -f "$pidfile"
done

pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
if [ ! -f "$run/pgdata/PG_VERSION" ]; then
	mkdir -p "$run/pgdata"
	chown postgres "$run/pgdata"
	runuser -u postgres -- "$pgbin/initdb" -D "$run/pgdata" -U postgres --auth=trust >/dev/null
fi
runuser -u postgres -- "$pgbin/pg_ctl" -D "$run/pgdata" -l "$run/postgres.log" -w \
	-o "-p 54329 -k $run/pgdata -c listen_addresses=127.0.0.1" status >/dev/null 2>&1 ||
	runuser -u postgres -- "$pgbin/pg_ctl" -D "$run/pgdata" -l "$run/postgres.log" -w \
		-o "-p 54329 -k $run/pgdata -c listen_addresses=127.0.0.1" start >/dev/null
export PGOPTIONS="-c client_min_messages=warning"
psql="psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 54329 -U postgres"
$psql -d postgres -c "drop database if exists lansara with (force)" -c "create database lansara"
for schema in */Schema.sql; do
	$psql -d lansara -f "$schema"
done

dotnet build -v q stubs/SqlServer >/dev/null
nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 \
	"Host=127.0.0.1;Port=54329;Username=postgres;Database=lansara" >"$run/sqlserver.log" 2>&1 &
echo $! >"$run/sqlserver.pid"

export MONO_IOMAP=all
nohup fastcgi-mono-server4 --socket=tcp:127.0.0.1:9090 \
	--applications="/account:$root/Lansara.Security.WebServices,/ads:$root/Lansara.AdService,/storage:$root/Lansara.ColdStorageService" \
	>"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"

cat >"$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
	access_log off;
	client_max_body_size 64m;
	server {
		listen 127.0.0.1:8090;
		root $root;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:9090;
		}
	}
}
CONF
nginx -c "$run/nginx.conf"

for port in 14330 8090; do
	for i in $(seq 1 60); do
		(exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
		sleep 0.5
	done
done
echo "services started: http://127.0.0.1:8090/"
