#!/usr/bin/env bash
# Runs the given command with snmpd serving tests/snmpd/snmpd.conf on 127.0.0.1:161,
# then stops snmpd by its PID and exits with the command's status.
set -uo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
state="$(mktemp -d)"
SNMP_PERSISTENT_DIR="$state" snmpd -C -c "$here/snmpd.conf" -p "$state/snmpd.pid" -Lf "$state/snmpd.log" \
  || { echo "snmpd did not start"; exit 1; }
for _ in $(seq 50); do [ -s "$state/snmpd.pid" ] && break; sleep 0.1; done
"$@"
status=$?
pid="$(cat "$state/snmpd.pid")"
kill "$pid" 2>/dev/null
while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
rm -rf "$state"
exit $status
