#!/usr/bin/env bash
# Builds and starts the player (the stand-in host) with the update server's stand-in
# (stubs/update-server, served on 127.0.0.1:8765); commands are read on standard input (README).
set -euo pipefail
cd "$(dirname "$0")/../.."
build=$(dotnet build BikeFitting.slnx -nologo -v q 2>&1) || { echo "$build" >&2; exit 1; }
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/update-server >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
sleep 0.5
export URL_REWRITE=${URL_REWRITE-"https://api.vendor.example http://127.0.0.1:8765"}
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH-$PWD/registry}
export LD_PRELOAD=$PWD/stubs/alda/bin/libptyshim.so MONO_THREADS_PER_CPU=8
mono stubs/Player/bin/Debug/net48/Player.exe
