#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:$PORT/ (default 8080): builds, lays out the site in $SITE_DIR
# (default .site/), creates the database when it is absent, starts fastcgi-mono-server4 and nginx
# in the background, and installs the module. "./start.sh stop" stops both. Data and uploaded files
# stay across restarts.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
SITE=${SITE_DIR:-$ROOT/.site}
RUN=$SITE/App_Data/run
DB_NAME=${DB_NAME:-dnnportal}
DB_USER=${DB_USER:-dnnportal}
DB_PASSWORD=${DB_PASSWORD:-dnnportal}
MODULE=$SITE/DesktopModules/DNNPortal-Download

stop() {
  for name in nginx fastcgi; do
    if [ -f "$RUN/$name.pid" ]; then kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true; rm -f "$RUN/$name.pid"; fi
  done
}
stop
[ "${1:-}" = stop ] && exit 0

dotnet build "$ROOT/src/RALTERIX.DNNPortal.Download.SqlDataProvider" -nologo -v q
mkdir -p "$SITE/bin" "$MODULE" "$SITE/Portals/0" "$RUN/tmp"
cp -r "$ROOT"/stubs/DotNetNuke/site/. "$SITE/"
cp "$ROOT"/src/RALTERIX.DNNPortal.Download.SqlDataProvider/bin/Debug/net48/*.dll "$SITE/bin/"
(cd "$ROOT/src/RALTERIX.DNNPortal.Download" && cp -r *.ascx *.dnn App_LocalResources Templates images MailTemplates "$MODULE/" &&
  for page in *.aspx; do [ -e "$page" ] && cp "$page" "$MODULE/"; done; true)
cp "$ROOT"/src/RALTERIX.DNNPortal.Download.SqlDataProvider/*.SqlDataProvider "$MODULE/"
sed -i "s|@CONNECTION_STRING@|Host=127.0.0.1;Port=5432;Database=$DB_NAME;Username=$DB_USER;Password=$DB_PASSWORD|" "$SITE/web.config"

# PostgreSQL on this machine: the role and the database when they are absent, then the host's tables.
pg_lsclusters -h | grep -q online || pg_ctlcluster "$(pg_lsclusters -h | awk 'NR==1{print $1}')" main start
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = '$DB_USER'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE $DB_USER LOGIN PASSWORD '$DB_PASSWORD'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$DB_NAME'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE DATABASE $DB_NAME OWNER $DB_USER\""
PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=$DB_PASSWORD psql -h 127.0.0.1 -U "$DB_USER" -d "$DB_NAME" -qX -v ON_ERROR_STOP=1 -f "$ROOT/stubs/DotNetNuke/Host.sql" >/dev/null

cat > "$RUN/nginx.conf" <<NGINX
pid $RUN/nginx.pid;
$([ "$(id -u)" = 0 ] && echo "user root root;") # started by root: the workers run as root too, so they can write their temp files in a clone in a private folder
error_log $RUN/nginx-error.log;
events {}
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    location = / { return 302 /Default.aspx; }
    location / {
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
NGINX
nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" < /dev/null > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx.conf"

for i in $(seq 1 120); do
  curl -fs -o /dev/null "http://127.0.0.1:$PORT/Login.aspx" && break
  sleep 1
done
curl -fsS "http://127.0.0.1:$PORT/Install.aspx"
echo "The site is up on http://127.0.0.1:$PORT/"
