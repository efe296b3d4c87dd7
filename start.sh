#!/usr/bin/env bash
# Builds, prepares the database and serves the site on http://127.0.0.1:8080/ (nginx in front of fastcgi-mono-server4).
set -e
cd "$(dirname "$0")"
root=$(pwd)
bash db.sh
dotnet build src/Web.csproj -nologo -v q
mkdir -p .run
cat > .run/nginx.conf <<CONF
pid $root/.run/nginx.pid;
error_log $root/.run/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        charset utf-8;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
[ -f .run/nginx.pid ] && kill "$(cat .run/nginx.pid)" 2>/dev/null && sleep 1
nginx -c "$root/.run/nginx.conf"
trap 'kill "$(cat "$root/.run/nginx.pid")" 2>/dev/null' EXIT
export MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$root/src/" /socket=tcp:127.0.0.1:9000
