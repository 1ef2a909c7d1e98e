#!/usr/bin/env bash
# ./run.sh start  builds the site, starts MariaDB, the stand-ins (stubs/*.py) and the site, prints the URL.
# ./run.sh test   does the same, runs every test, and stops what it started.
# ./run.sh stop   stops what start left running.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
RUN="$ROOT/.run"
# DP_PORT_OFFSET moves every port (database, site, stand-ins) so that two checkouts can run side by side.
OFFSET=${DP_PORT_OFFSET:-0}
DB_PORT=$((3317 + OFFSET)) FCGI_PORT=$((9000 + OFFSET)) SITE_PORT=$((8080 + OFFSET))
export DP_PORT_OFFSET=$OFFSET
export DP_DB_CONN="Server=127.0.0.1;Port=$DB_PORT;Database=dpgateway;User ID=dpuser;Password=dppass;Pooling=true"
SITE_URL="http://127.0.0.1:$SITE_PORT/"
DEMO_URL="${SITE_URL}DPGateway/DPHoldingView.aspx?UserId=DEMO01&GroupId=HO&Product=NET.NET%20HT&ManagerId=1"
export MONO_IOMAP=all

wait_for() { for _ in $(seq 1 120); do eval "$1" >/dev/null 2>&1 && return 0; sleep 0.5; done; echo "timed out: $1" >&2; return 1; }

stop() {
  for pidfile in "$RUN"/*.pid; do
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
    rm -f "$pidfile"
  done
  [ -f "$RUN/nginx/nginx.pid" ] && kill "$(cat "$RUN/nginx/nginx.pid")" 2>/dev/null || true
  sleep 1
}

start() {
  stop
  mkdir -p "$RUN/nginx" "$ROOT/web/App_Data/logs"
  dotnet build "$ROOT/DPHoldingView.csproj" -nologo -v q

  # MariaDB: a data folder of the project's own, on its own port.
  if [ ! -d "$RUN/mysql/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$RUN/mysql" --user=root --auth-root-authentication-method=normal --skip-test-db >"$RUN/mysql-install.log" 2>&1
  fi
  mariadbd --no-defaults --datadir="$RUN/mysql" --socket="$RUN/mysql.sock" --port=$DB_PORT --bind-address=127.0.0.1 \
    --user=root --skip-name-resolve --log-error="$RUN/mysql.err" >/dev/null 2>&1 &
  echo $! >"$RUN/mariadb.pid"
  wait_for "mariadb --no-defaults -uroot -S '$RUN/mysql.sock' -e 'select 1'"
  # Seeded addresses name the stand-ins' ports (80xx) and the site's (8080); shift them by the offset.
  for f in "$ROOT"/db/*.sql; do
    perl -pe 's/127\.0\.0\.1:(80\d\d)/"127.0.0.1:".($1+'"$OFFSET"')/ge' "$f" | mariadb --no-defaults -uroot -S "$RUN/mysql.sock"
  done
  # Web.config takes its connection strings from this file, written for this port.
  { echo '<connectionStrings>'
    for name in DPGATEWAY_CONN_STRING WEBADMIN_CONN_STRING PG_CONN_STRING PMS_ODIN_CONN_STRING OM_CONN_STRING OF_CONN_STRING; do
      echo "  <add name=\"$name\" connectionString=\"$DP_DB_CONN\" />"
    done
    echo '</connectionStrings>'; } >"$ROOT/web/connectionStrings.config"

  # Stand-ins for the banks and servers the page talks to.
  for s in "$ROOT"/stubs/*.py; do
    [ -f "$s" ] || continue
    python3 "$s" >"$RUN/$(basename "$s" .py).log" 2>&1 &
    echo $! >"$RUN/$(basename "$s" .py).pid"
  done

  # The site: Mono's ASP.NET over FastCGI, behind nginx.
  fastcgi-mono-server4 --applications=/:"$ROOT/web" --socket=tcp:127.0.0.1:$FCGI_PORT >"$RUN/fastcgi.log" 2>&1 &
  echo $! >"$RUN/fastcgi.pid"
  cat >"$RUN/nginx/nginx.conf" <<CONF
daemon on;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $ROOT/web;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
  nginx -p "$RUN/nginx" -c "$RUN/nginx/nginx.conf"
  wait_for "curl -sf -o /dev/null '${SITE_URL}DPGateway/Error.aspx'"
  for s in "$ROOT"/stubs/*.py; do [ -f "$s" ] && wait_for "grep -q listening '$RUN/$(basename "$s" .py).log'"; done
  curl -s -o /dev/null "$DEMO_URL" || true   # first request compiles the pages
}

case "${1:-}" in
  start)
    start
    echo "Open: $DEMO_URL"
    ;;
  test)
    trap stop EXIT
    start
    out="$RUN/test.log"
    set +e
    DP_SITE_URL="$SITE_URL" dotnet test "$ROOT/tests/DPHoldingView.Tests" -nologo 2>&1 | tee "$out"
    rc=${PIPESTATUS[0]}
    set -e
    summary=$(grep -Eo 'Failed: *[0-9]+, *Passed: *[0-9]+' "$out" | tail -1)
    failed=$(echo "$summary" | grep -Eo 'Failed: *[0-9]+' | grep -Eo '[0-9]+' || echo 0)
    passed=$(echo "$summary" | grep -Eo 'Passed: *[0-9]+' | grep -Eo '[0-9]+' || echo 0)
    echo "${passed:-0} passed, ${failed:-0} failed"
    exit $rc
    ;;
  stop)
    stop
    ;;
  *)
    echo "usage: ./run.sh start|test|stop" >&2
    exit 2
    ;;
esac
