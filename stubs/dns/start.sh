#!/bin/bash
# Starts the DNS server that runs and tests use: Debian's nsd on 127.0.0.1 port 10053, serving the
# test zone example.test (example.test.zone, nsd.conf). Stops the instance it started before.
cd "$(dirname "$0")"
mkdir -p /tmp/alrovex-nsd
if [ -f /tmp/alrovex-nsd/nsd.pid ]; then
    kill "$(cat /tmp/alrovex-nsd/nsd.pid)" 2>/dev/null && sleep 1
fi
nsd -c nsd.conf || exit 1
for i in $(seq 20); do
    (exec 3<>/dev/tcp/127.0.0.1/10053) 2>/dev/null && exit 0
    sleep 0.5
done
echo "nsd did not start; see /tmp/alrovex-nsd/nsd.log" >&2
exit 1
