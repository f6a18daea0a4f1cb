#!/usr/bin/env bash
# Starts the replacement bonus portal on 127.0.0.1 and the app pointed at it; arguments go to the
# app (a QR link as the first one opens the scanner on it).
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-5080}
dotnet build ObnoLin.sln -v q -nologo >/dev/null
dotnet stubs/BonusPortal/bin/Debug/net10.0/BonusPortal.dll "$port" &
portal=$!
trap 'kill $portal' EXIT
sleep 2
export OBNOLIN_BASE_URL="http://127.0.0.1:$port/"
export OBNOLIN_NEWS_API="http://127.0.0.1:$port/graphql"
dotnet ObnoLin.Headless/bin/Debug/net10.0/ObnoLin.Headless.dll "$@"
