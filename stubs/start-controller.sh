#!/usr/bin/env bash
# Starts the controller against the site (stubs/start-web.sh) in the foreground; standard input is its touch
# panel ("tap NAME", "pick VALUE", "slide NAME VALUE"), standard output its debug output and screen.
#   stubs/start-controller.sh              005's firmware (005_EmbeddedDevice, flash in /WINFS)
#   stubs/start-controller.sh gadgeteer    003's Gadgeteer start
# Build first (dotnet build HeatingControl.slnx). Board stand-ins on 127.0.0.1:8081 and :8082 are started
# when nothing listens there: each reads temperature lines ("temp1 18.5", "temp2 N/A") from the FIFO
# /tmp/heating-boards/PORT.in and logs to /tmp/heating-boards/PORT.log. Settings from the environment:
# SITE_URL (http://127.0.0.1:8080), HUB_URL (SITE_URL/signalr), AUTH_TOKEN (else a login as
# SITE_USER/SITE_PASSWORD, admin/admin), BOARD_8081 / BOARD_8082 (the boards' start temperatures).
# The controller's names time-a.nist.gov and pool.ntp.org resolve to 127.0.0.1 through its own hosts file.
# When the controller asks for a reboot (exit code 3) it is started again.
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$stubs")
export MONO_IOMAP=all
export LC_ALL=C.UTF-8   # the device's number format, and UTF-8 on the screen

case "${1:-}" in
    gadgeteer)
        exe="$root/003_EmbeddedDevice/bin/Debug/net48/EmbeddedDevice.Gadgeteer.exe"
        mkdir -p /SDCARD
        ;;
    *)
        exe="$root/005_EmbeddedDevice/bin/Debug/net48/EmbeddedDevice.exe"
        mkdir -p /WINFS
        ;;
esac

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# Board stand-ins
boards=/tmp/heating-boards
mkdir -p "$boards"
for port in 8081 8082; do
    listening $port && continue
    [ -p "$boards/$port.in" ] || { rm -f "$boards/$port.in"; mkfifo "$boards/$port.in"; }
    [ $port = 8081 ] && temps=${BOARD_8081:-21.5 19.0} || temps=${BOARD_8082:-18.0 20.5}
    setsid nohup mono "$stubs/SmartBoard/bin/Debug/net48/SmartBoard.exe" $port $temps \
        <>"$boards/$port.in" >"$boards/$port.log" 2>&1 &
    for i in $(seq 50); do listening $port && break; sleep 0.2; done
done

# The token: a forms login on the site
site=${SITE_URL:-http://127.0.0.1:8080}
export HUB_URL=${HUB_URL:-$site/signalr}
if [ -z "${AUTH_TOKEN:-}" ]; then
    jar=$(mktemp)
    page=$(curl -s -c "$jar" -b "$jar" "$site/Login.aspx")
    field() { echo "$page" | sed -n "s/.*id=\"$1\" value=\"\([^\"]*\)\".*/\1/p"; }
    curl -s -o /dev/null -c "$jar" -b "$jar" --data-urlencode "__VIEWSTATE=$(field __VIEWSTATE)" \
        --data-urlencode "__EVENTVALIDATION=$(field __EVENTVALIDATION)" \
        --data-urlencode "tbUserName=${SITE_USER:-admin}" --data-urlencode "tbPassword=${SITE_PASSWORD:-admin}" \
        --data-urlencode "btnLogin=Přihlásit" "$site/Login.aspx"
    AUTH_TOKEN=$(awk '$6 == ".ASPXAUTH" { print $7 }' "$jar")
    rm -f "$jar"
    [ -n "$AUTH_TOKEN" ] || echo "start-controller.sh: no login on $site; the controller starts without a token" >&2
fi
export AUTH_TOKEN

# The controller's own hosts file
hosts=/tmp/heating-controller-hosts
{ cat /etc/hosts; echo "127.0.0.1 time-a.nist.gov pool.ntp.org"; } >"$hosts"

child=""
trap '[ -n "$child" ] && kill $child 2>/dev/null; exit 143' TERM INT HUP
while :; do
    unshare -m sh -c 'mount --bind "$0" /etc/hosts && exec mono "$1"' "$hosts" "$exe" <&0 &
    child=$!
    wait $child
    rc=$?
    [ $rc = 3 ] || exit $rc
    echo "start-controller.sh: reboot"
done
