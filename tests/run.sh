#!/usr/bin/env bash
# Builds the modem-lines library (stubs/) and runs the tests with it preloaded.
set -e
cd "$(dirname "$0")/.."
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/libmodemlines.so stubs/modemlines.c -ldl
LD_PRELOAD=$PWD/stubs/bin/libmodemlines.so dotnet test tests "$@"
