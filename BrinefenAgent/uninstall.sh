#!/bin/sh
# Uninstalls the Brinefen agent: stops the running `brinefenAgent service` and removes the agent's
# root folder (settings with device.json, data, logs). `install` places it at the environment's
# UninstallScriptPath with ROOT set to that environment's root folder; the agent starts it through
# systemd-run once the backend no longer reports the device as active.
# --force: a service still running 10 s after SIGTERM is killed, and the folder removed anyway.
ROOT="/opt/BrinefenMSP"
SERVICE='brinefenAgent[^ ]* service'

pkill -TERM -f "$SERVICE"
waited=0
while pgrep -f "$SERVICE" >/dev/null; do
    if [ "$waited" -ge 10 ]; then
        if [ "$1" != "--force" ]; then
            echo "The brinefenAgent service did not stop; nothing removed (--force kills it)" >&2
            exit 1
        fi
        pkill -KILL -f "$SERVICE"
        break
    fi
    sleep 1
    waited=$((waited + 1))
done

rm -rf "$ROOT"
echo "Brinefen agent removed from $ROOT"
