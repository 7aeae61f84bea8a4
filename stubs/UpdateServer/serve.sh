#!/bin/sh
# Starts the stand-in update server (serve.py: the files under www/ on http://127.0.0.1:18080/)
# in the background, waits until it answers, and prints its process id (stop it with kill <pid>).
# Its request log goes to $UPDATESERVER_LOG (default: /tmp/updateserver.log).
DIR=$(cd "$(dirname "$0")" && pwd)
LOG=${UPDATESERVER_LOG:-/tmp/updateserver.log}
python3 "$DIR/serve.py" >"$LOG" 2>&1 &
PID=$!
for i in $(seq 1 50); do
    if ! kill -0 "$PID" 2>/dev/null; then
        echo "update server failed to start (port 18080 in use?), see $LOG" >&2
        exit 1
    fi
    if python3 -c "import urllib.request; urllib.request.urlopen('http://127.0.0.1:18080/res/GameVersion', timeout=1)" 2>/dev/null; then
        sleep 0.2
        if kill -0 "$PID" 2>/dev/null; then  # ours, not another server already on the port
            echo "$PID"
            exit 0
        fi
        echo "port 18080 is taken by another process, see $LOG" >&2
        exit 1
    fi
    sleep 0.1
done
echo "update server did not answer in 5 s, see $LOG" >&2
kill "$PID" 2>/dev/null
exit 1
