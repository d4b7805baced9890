#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:$WEB_PORT/MainPage.aspx: builds it and the database stand-in (stubs/TdsServer),
# starts the stand-in on $DB_PORT (it runs Database.sql), Mono's FastCGI server and nginx; Ctrl+C stops all three.
# RUN_DIR holds the served copy of the site (its Web.config pointed at $DB_PORT), the database file, socket and logs.
# SKIP_BUILD=1 serves what was built before.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
tds="$here/../../stubs/TdsServer"
WEB_PORT=${WEB_PORT:-8080} DB_PORT=${DB_PORT:-14330} RUN_DIR=${RUN_DIR:-/tmp/TestProject}
if [ -z "${SKIP_BUILD:-}" ]; then
  dotnet build "$here/TestProject.csproj" && dotnet build "$tds/TdsServer.csproj"
fi
rm -rf "$RUN_DIR/site" "$RUN_DIR/fcgi.sock" && mkdir -p "$RUN_DIR/site" "$RUN_DIR/tmp"
cp -r "$here"/{bin,Management,Global.asax} "$here"/*.aspx "$RUN_DIR/site/"
sed "s/127\.0\.0\.1,[0-9]*/127.0.0.1,$DB_PORT/" "$here/Web.config" > "$RUN_DIR/site/Web.config"
cat > "$RUN_DIR/nginx.conf" <<CONF
$( [ "$(id -u)" = 0 ] && echo 'user root;' )
daemon off;
worker_processes 1;
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/nginx.log;
events {}
http {
  access_log off;
  client_body_temp_path $RUN_DIR/tmp; proxy_temp_path $RUN_DIR/tmp; fastcgi_temp_path $RUN_DIR/tmp;
  uwsgi_temp_path $RUN_DIR/tmp; scgi_temp_path $RUN_DIR/tmp;
  server {
    listen 127.0.0.1:$WEB_PORT;
    root $RUN_DIR/site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$RUN_DIR/fcgi.sock;
    }
  }
}
CONF
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM
dotnet "$tds/bin/TdsServer.dll" "$DB_PORT" "$here/Database.sql" "$RUN_DIR/TestDB.sqlite" & pids+=($!)
fastcgi-mono-server4 --applications=/:"$RUN_DIR/site" --socket=unix:"$RUN_DIR/fcgi.sock" & pids+=($!)
nginx -p "$RUN_DIR" -c "$RUN_DIR/nginx.conf" & pids+=($!)
echo "TestProject: http://127.0.0.1:$WEB_PORT/MainPage.aspx"
wait -n
