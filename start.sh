#!/usr/bin/env bash
# Starts the uploader with the device stand-in (stubs/) attached: a socat cable, the
# bootloader stand-in on its far end, and both ends' SerialPorts under the modem-lines
# library. Closing the form unplugs the stand-in.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
dotnet build stubs/Bootloader -nologo -v q
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/libmodemlines.so stubs/modemlines.c -ldl
export LD_PRELOAD=$PWD/stubs/bin/libmodemlines.so
cable=$(mktemp -d)
socat pty,raw,echo=0,link="$cable/ttyVCP0" pty,raw,echo=0,link="$cable/device" &
trap "kill $!; rm -rf '$cable'" EXIT
until [ -e "$cable/device" ]; do sleep 0.1; done
exec 3> >(mono stubs/Bootloader/bin/Debug/net48/Bootloader.exe "$cable/ttyVCP0" "$cable/device" | tee "$cable/device.log")
for i in $(seq 100); do grep -qs "stand-in on" "$cable/device.log" && break; sleep 0.1; done
mono src/bin/Debug/net48/FenbeRel.exe
exec 3>&-
wait $!
