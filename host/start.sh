#!/bin/sh
# Builds the site and serves it on http://127.0.0.1:${PORT:-8080}/Default.aspx until Ctrl+C:
# mono-fastcgi-server4 on 127.0.0.1:PORT+1 behind nginx on 127.0.0.1:PORT.
PORT=${PORT:-8080}
site=$(cd "$(dirname "$0")/../src/app/Deployment/WebSite17" && pwd)
dotnet build -v q "$site" || exit 1
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$PORT;
        root $site;
        location / {
            include /etc/nginx/fastcgi.conf;
            fastcgi_pass 127.0.0.1:$((PORT + 1));
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((PORT + 1)) &
exec nginx -c "$run/nginx.conf"
