#!/bin/sh
# Stand-in for the agent's backend servers, for running the agent on this machine; not the real service.
# Sets up and starts it (run as root):
#   1. maps the stand-in's host names to 127.0.0.1 in /etc/hosts (one marked line, replaced on each run);
#   2. makes a self-signed certificate for those names (kept in $STANDIN_DIR, made once);
#   3. makes the agent trust it: installs it in the system store (update-ca-certificates), which .NET on
#      Linux and curl both read;
#   4. runs the app: TLS on 127.0.0.1:443 for every name, plain HTTP on 127.0.0.1:8480 (control surface).
# Usage: stubs/BackendStandIn/start.sh [device-options.json]   (default: device-options.json beside this script)
# To undo: delete the "# brinefen stand-in" line in /etc/hosts,
#   rm /usr/local/share/ca-certificates/brinefen-standin.crt && update-ca-certificates --fresh
set -eu

HERE=$(cd "$(dirname "$0")" && pwd)
OPTIONS=$(realpath "${1:-$HERE/device-options.json}")
STANDIN_DIR=${STANDIN_DIR:-$HOME/.brinefen-standin}
NAMES="rmm.brinefen.test admin.brinefen.test shop1.brinefen.test rt.brinefen.test files.brinefen.test logs.brinefen.test updates.brinefen.test chat.brinefen.test"
MARK="# brinefen stand-in"

# 1. /etc/hosts, rewritten in place (it may be a bind mount, which cannot be replaced by a rename).
grep -v "$MARK\$" /etc/hosts > /tmp/hosts.brinefen-standin || true
echo "127.0.0.1 $NAMES $MARK" >> /tmp/hosts.brinefen-standin
cat /tmp/hosts.brinefen-standin > /etc/hosts
rm -f /tmp/hosts.brinefen-standin

# 2. Certificate: one self-signed certificate naming every host.
mkdir -p "$STANDIN_DIR"
CERT="$STANDIN_DIR/standin.crt"
KEY="$STANDIN_DIR/standin.key"
SAN=$(printf 'DNS:%s,' $NAMES)DNS:localhost,IP:127.0.0.1
if [ ! -s "$CERT" ] || ! openssl x509 -in "$CERT" -noout -checkend 86400 >/dev/null 2>&1 \
   || [ "$(cat "$STANDIN_DIR/san" 2>/dev/null)" != "$SAN" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 825 \
        -subj "/CN=Brinefen backend stand-in" -addext "subjectAltName=$SAN" \
        -addext "extendedKeyUsage=serverAuth" -keyout "$KEY" -out "$CERT" 2>/dev/null
    chmod 600 "$KEY"
    echo "$SAN" > "$STANDIN_DIR/san"
fi

# 3. Trust: the system store (/etc/ssl/certs), read by .NET's certificate checks and by curl.
if ! cmp -s "$CERT" /usr/local/share/ca-certificates/brinefen-standin.crt; then
    cp "$CERT" /usr/local/share/ca-certificates/brinefen-standin.crt
    update-ca-certificates >/dev/null 2>&1 || { echo "update-ca-certificates failed" >&2; exit 1; }
fi

# 4. The app.
export STANDIN_CERT="$CERT" STANDIN_KEY="$KEY"
export STANDIN_HTTPS_PORT="${STANDIN_HTTPS_PORT:-443}" STANDIN_HTTP_PORT="${STANDIN_HTTP_PORT:-8480}"
exec dotnet run --project "$HERE" -- "$OPTIONS"
