#!/usr/bin/env bash
# Builds and runs X-VOIP on http://127.0.0.1/XVoip (nginx + fastcgi-mono-server4) with its stand-ins (see README).
#   ./xvoip.sh start   build, then start MariaDB, the stand-ins, the site and nginx, serving run/XVoip
#   ./xvoip.sh stop    stop what start started, by process id
#   ./xvoip.sh test    build, start on a fresh copy of the site, run the tests, stop
set -e -o pipefail
cd "$(dirname "$0")"
top=$(pwd)
run=$top/run
sql_user=xvoip sql_password=xvoip
voispeed_user=admin voispeed_password=voispeed installation_id=XV-0001-2026
phones="127.0.0.2=57i 127.0.0.3=53i"

wait_for() { for i in $(seq 1 120); do if eval "$1" >/dev/null 2>&1; then return 0; fi; sleep 0.5; done; echo "timed out: $1" >&2; return 1; }

start() {
    dotnet build XVoip.csproj -nologo -v q
    dotnet build stubs/StandIns -nologo -v q -o "$run/standins"
    mkdir -p "$run/XVoip" "$run/phones" "$run/download" "$run/nginx"
    tar -C XVoip --exclude=App_Code --exclude="*.cs" -cf - . | tar -C "$run/XVoip" --skip-old-files -xf -
    cp -r XVoip/bin/. "$run/XVoip/bin/"
    if [ ! -e "$run/download/lastUpdate.txt" ]; then
        date +%d/%m/%Y > "$run/download/lastUpdate.txt"
        for model in 51i 53i 55i 57i; do echo "Aastra $model firmware" > "$run/download/$model.st"; done
    fi

    # SQL Server stand-in: MariaDB of its own (data in run/db), then the TDS server in front of it
    [ -d "$run/db" ] || mariadb-install-db --no-defaults --datadir="$run/db" --user=root >/dev/null
    mariadbd --no-defaults --datadir="$run/db" --socket="$run/mysqld.sock" --port=3307 --bind-address=127.0.0.1 --skip-name-resolve \
        --user=root >"$run/mariadb.log" 2>&1 & echo $! > "$run/mariadb.pid"
    wait_for "mariadb --no-defaults -S '$run/mysqld.sock' -u root -e 'SELECT 1'"
    mariadb --no-defaults -S "$run/mysqld.sock" -u root <<SQL
CREATE USER IF NOT EXISTS '$sql_user'@'127.0.0.1' IDENTIFIED BY '$sql_password';
GRANT ALL PRIVILEGES ON *.* TO '$sql_user'@'127.0.0.1';
CREATE DATABASE IF NOT EXISTS master;
CREATE OR REPLACE VIEW master.sysdatabases AS SELECT SCHEMA_NAME AS name FROM information_schema.SCHEMATA;
SQL
    args=(--tds 127.0.0.1:1433 "Server=127.0.0.1;Port=3307"
          --voispeed 127.0.0.1:3541 "$voispeed_user" "$voispeed_password" "$installation_id"
          --download 127.0.0.1:3128 "$run/download")
    for phone in $phones; do args+=(--phone "${phone%=*}:80" "${phone#*=}" "$run/phones/${phone%=*}.log"); done
    dotnet "$run/standins/StandIns.dll" "${args[@]}" >"$run/standins.log" 2>&1 & echo $! > "$run/standins.pid"
    wait_for "grep -q ready '$run/standins.log'"

    MONO_IOMAP=all http_proxy=http://127.0.0.1:3128 no_proxy=127.0.0.1,127.0.0.2,127.0.0.3,localhost \
        fastcgi-mono-server4 --socket=tcp:127.0.0.1:9123 --applications=/XVoip:"$run/XVoip/" \
        >"$run/fastcgi.log" 2>&1 & echo $! > "$run/fastcgi.pid"
    cat > "$run/nginx/nginx.conf" <<CONF
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
    access_log $run/nginx/access.log;
    client_body_temp_path $run/nginx;
    fastcgi_temp_path $run/nginx;
    server {
        listen 127.0.0.1:80;
        root $run;
        location / {
            fastcgi_pass 127.0.0.1:9123;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    nginx -p "$run/nginx" -c "$run/nginx/nginx.conf" -g 'daemon off;' >"$run/nginx/nginx.log" 2>&1 & echo $! > "$run/nginx.pid"
    wait_for "curl -sf -o /dev/null http://127.0.0.1/XVoip/aastra/login.aspx"
    echo "X-VOIP: http://127.0.0.1/XVoip/aastra/login.aspx"
}

stop() {
    for pidfile in "$run"/*.pid; do
        [ -e "$pidfile" ] || continue
        kill "$(cat "$pidfile")" 2>/dev/null || true
        rm -f "$pidfile"
    done
    sleep 1
}

case "$1" in
    start) start ;;
    stop) stop ;;
    test)
        stop
        rm -rf "$run"
        start
        status=0
        dotnet test tests -nologo | tee "$run/test.log" || status=$?
        sed -n 's/.* Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' "$run/test.log"
        stop
        exit $status ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
