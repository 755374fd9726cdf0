#!/usr/bin/env bash
# Installs what is missing, then starts the log database, the bank verification API stand-in,
# the service (Mono's FastCGI server in place of IIS) and nginx, and leaves them running.
set -e
cd "$(dirname "$0")"
root=$(pwd)
packages="mono-complete mono-fastcgi-server4 nginx-light mariadb-server curl"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi

service mariadb start
mysql < db/schema.sql
dotnet build src/Penny_Drop.csproj
dotnet build stubs/BankApi

mkdir -p logs
nginx -p "$root" -c nginx.conf -s stop 2>/dev/null || true
pkill -f 'fastcgi-mono-server4|BankApi' || true
sleep 1
nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 > logs/fastcgi.log 2>&1 &
nohup dotnet run --no-build --project stubs/BankApi --urls http://127.0.0.1:5005 > logs/bankapi.log 2>&1 &
nginx -p "$root" -c nginx.conf

for i in $(seq 120); do
    api=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:5005/ || true)
    service=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Service1.svc/ || true)
    if [ "$api" != 000 ] && [ "$service" != 000 ] && [ "$service" -lt 500 ]; then
        echo "Service running at http://127.0.0.1:8080/Service1.svc/"
        exit 0
    fi
    sleep 1
done
echo "The service did not answer; see logs/" >&2
exit 1
