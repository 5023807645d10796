#!/bin/bash
# Starts the DNS server that runs and tests use: Debian's nsd on 127.0.0.1 port 10053, serving the
# test zones example.test (example.test.zone, nsd.conf) and big.test, whose 2000 records it writes
# here, more than one zone-transfer message holds. Stops the instance it started before.
cd "$(dirname "$0")"
mkdir -p /tmp/alrovex-nsd
if [ -f /tmp/alrovex-nsd/nsd.pid ]; then
    kill "$(cat /tmp/alrovex-nsd/nsd.pid)" 2>/dev/null && sleep 1
fi
{
    echo 'big.test. 3600 IN SOA localhost. hostmaster.big.test. 1 7200 3600 1209600 3600'
    echo 'big.test. 3600 IN NS localhost.'
    for i in $(seq 2000); do echo "host$i.big.test. 3600 IN A 127.0.1.$((i % 250 + 1))"; done
} > /tmp/alrovex-nsd/big.test.zone
nsd -c nsd.conf || exit 1
for i in $(seq 20); do
    (exec 3<>/dev/tcp/127.0.0.1/10053) 2>/dev/null && exit 0
    sleep 0.5
done
echo "nsd did not start; see /tmp/alrovex-nsd/nsd.log" >&2
exit 1
