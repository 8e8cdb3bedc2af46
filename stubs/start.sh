#!/bin/bash
# Starts wattsupmon.exe against the meter stand-in: makes a socat pseudo-terminal pair, starts
# stubs/Meter on one end with the 18 raw fields given, runs the program on the other end with the
# remaining arguments (/instance, /period), and ends the meter and socat when the program ends.
# Usage: stubs/start.sh f1,...,f18 [/instance:name] [/period:seconds]
here=$(cd "$(dirname "$0")" && pwd)
link=$(mktemp -d)
export LD_PRELOAD="$here/ptymodem.so"

socat pty,raw,echo=0,link="$link/port" pty,raw,echo=0,link="$link/meter" &
socatPid=$!
trap 'kill $meterPid $socatPid 2>/dev/null; rm -rf "$link"' EXIT
while [ ! -e "$link/meter" ]; do sleep 0.1; done

mono "$here/Meter/bin/Debug/net48/meter.exe" "/port:$link/meter" "/fields:$1" > "$link/meter.log" &
meterPid=$!
while [ ! -s "$link/meter.log" ] && kill -0 $meterPid 2>/dev/null; do sleep 0.1; done
shift

mono "$here/../src/Welsatia/WattsUpPro/bin/Debug/net48/wattsupmon.exe" "/port:$link/port" "$@"
