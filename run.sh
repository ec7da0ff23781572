#!/usr/bin/env bash
# ./run.sh test  : installs the Debian packages that are missing, builds everything and runs all tests.
# ./run.sh start : builds the web application when needed and serves it on http://localhost:$PORT/
#                  (PORT defaults to 8080) with mono-fastcgi-server4 behind nginx, until stopped.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
need=()
for p in mono-devel mono-fastcgi-server4 nginx-light; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
command -v npm >/dev/null || need+=(npm)
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq && apt-get install -y -qq "${need[@]}"
fi
case "${1:-}" in
  test) dotnet test ZensaVel.PortalEngine.slnx ;;
  start)
    web="$PWD/ZensaVel.PortalEngine/src/PortalEngineWeb"
    port="${PORT:-8080}"; fcgi=$((port + 1000)); run="$PWD/.run/$port"
    dotnet build -nologo -v q "$web/PortalEngineWeb.csproj"
    [ -d "$web/node_modules/tinymce" ] || (cd "$web" && npm ci --no-audit --no-fund)
    mkdir -p "$run"
    cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body; fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy; uwsgi_temp_path $run/uwsgi; scgi_temp_path $run/scgi;
  client_max_body_size 64m;
  server {
    listen 127.0.0.1:$port;
    root $web;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
    mkdir -p "$run/tmp"
    PORT="$port" TMPDIR="$run/tmp" fastcgi-mono-server4 /applications=/:"$web/" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
    trap 'kill $! 2>/dev/null' EXIT
    echo "Serving on http://localhost:$port/ (sign in at /signin.ashx)"
    nginx -c "$run/nginx.conf" -p "$run"
    ;;
  *) echo "usage: $0 test|start" >&2; exit 2 ;;
esac
