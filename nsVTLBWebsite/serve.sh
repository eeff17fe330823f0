#!/usr/bin/env bash
# Builds the site and serves Default.aspx at http://127.0.0.1:$PORT/ (8080 by default) through
# nginx and fastcgi-mono-server4 (FastCGI on 127.0.0.1:$FASTCGI_PORT, 9000 by default).
# Runs in the foreground; ending it stops both servers.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9000}"

dotnet build nsVTLBWebsite.csproj
SITE="$(mktemp -d)"
chmod 755 "$SITE"
mkdir "$SITE/bin"
cp src/Default.aspx src/Web.config "$SITE"
cp bin/Debug/net48/*.dll "$SITE/bin"
sed -e "s|SITE|$SITE|g" -e "s|FASTCGI_PORT|$FASTCGI_PORT|g" -e "s|PORT|$PORT|g" nginx.conf > "$SITE/nginx.conf"

trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$SITE"' EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 --applications="/:$SITE" --socket="tcp:127.0.0.1:$FASTCGI_PORT" &
nginx -c "$SITE/nginx.conf" &
echo "Serving http://127.0.0.1:$PORT/"
wait
