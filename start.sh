#!/usr/bin/env bash
# Builds, starts the backend stand-in in the background, runs the phone stand-in on this terminal
# (commands on standard input), and stops the backend when the phone stops.
set -euo pipefail
cd "$(dirname "$0")"
export CALMETRO_API_URL="${CALMETRO_API_URL:-http://127.0.0.1:5080/}"
dotnet build stubs/Server/Server.csproj -v q -nologo >/dev/null
dotnet build stubs/Phone/Phone.csproj -v q -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "${CALMETRO_API_URL%/}" >/dev/null 2>&1 &
servidor=$!
trap 'kill $servidor 2>/dev/null' EXIT
direccion=${CALMETRO_API_URL#http://}; direccion=${direccion%%/*}
until (exec 3<>"/dev/tcp/${direccion%:*}/${direccion##*:}") 2>/dev/null; do sleep 0.2; done
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
