#!/usr/bin/env bash
# Builds and starts the stand-ins (stubs/StandIns) in the background, or stops them:
#   bash stubs/standins.sh start | stop
# Their output goes to .run/standins.log at the repository's root.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p .run
pidfile=.run/standins.pid
case "${1:-}" in
    start)
        [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
        dotnet build stubs/StandIns --nologo -v q >/dev/null
        nohup dotnet stubs/StandIns/bin/Debug/net10.0/StandIns.dll stubs/settings.env >.run/standins.log 2>&1 &
        echo $! >"$pidfile"
        for _ in $(seq 60); do grep -q "stand-ins ready" .run/standins.log && exit 0; sleep 0.5; done
        cat .run/standins.log; exit 1
        ;;
    stop)
        [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
        rm -f "$pidfile"
        ;;
    *) echo "usage: $0 start|stop"; exit 2 ;;
esac
