#!/usr/bin/env bash
# ./run.sh test          installs what is missing, builds, starts PostgreSQL and the SQL Server
#                        stand-in, and runs all tests on a display of their own (Xvfb and openbox)
# ./run.sh start [ARGS]  the same set-up, then the program with ARGS (see README.md) on $DISPLAY
# Both stop what they started when they end. Run as root, or as a user who may sudo.
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-}
shift || true
case "$mode" in test|start) ;; *) echo "usage: ./run.sh test | ./run.sh start [ARGS]" >&2; exit 2 ;; esac

sudo=""
[ "$(id -u)" = 0 ] || sudo=sudo
as_postgres() { $sudo su postgres -c "$1"; }

packages="mono-complete postgresql locales xdg-utils xvfb openbox"
if ! dpkg -s $packages >/dev/null 2>&1; then
    $sudo apt-get update -q
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q $packages
fi
locale -a | grep -qx 'ru_RU.utf8' || $sudo localedef -i ru_RU -f UTF-8 ru_RU.UTF-8
export LANG=ru_RU.UTF-8 MONO_IOMAP=all DOTNET_CLI_UI_LANGUAGE=en DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1

pids=()
pg_started=""
cleanup() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
    [ -z "$pg_started" ] || $sudo pg_ctlcluster $pg_started stop
}
trap cleanup EXIT

read -r pg_version pg_cluster pg_port pg_status _ < <(pg_lsclusters -h | head -n 1)
if [ "$pg_status" != online ]; then
    $sudo pg_ctlcluster "$pg_version" "$pg_cluster" start
    pg_started="$pg_version $pg_cluster"
fi
as_postgres "psql -p $pg_port -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'fkr'\"" | grep -q 1 \
    || as_postgres "psql -p $pg_port -qc \"CREATE ROLE fkr LOGIN PASSWORD 'fkr'\""
schema=()
if ! as_postgres "psql -p $pg_port -tAc \"SELECT 1 FROM pg_database WHERE datname = 'fkr'\"" | grep -q 1; then
    as_postgres "createdb -p $pg_port -O fkr fkr"
    schema=(--schema src/schema.sql)
fi

dotnet build -nologo -v q stubs/SqlServerStandIn/SqlServerStandIn.csproj
dotnet build -nologo -v q tests/cydevel.Tests/cydevel.Tests.csproj

dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll --port 14330 \
    --pg "Host=127.0.0.1;Port=$pg_port;Username=fkr;Password=fkr" "${schema[@]}" &
pids+=($!)
for _ in $(seq 100); do
    (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null && break
    sleep 0.2
done

if [ "$mode" = start ]; then
    mono src/bin/Debug/net48/cydevel.exe "$@"
    exit
fi

display=99
while [ -e /tmp/.X$display-lock ]; do display=$((display + 1)); done
Xvfb :$display -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 &
pids+=($!)
sleep 1
DISPLAY=:$display openbox >/dev/null 2>&1 &
pids+=($!)
sleep 1
DISPLAY=:$display dotnet test --no-build tests/cydevel.Tests/cydevel.Tests.csproj
