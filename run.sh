#!/usr/bin/env bash
# Builds StatusMonitor and starts it under Mono with its stand-ins, passing its arguments on:
#   ./run.sh [-p PRINTER] [-l zh|es|fr|de]
set -e
cd "$(dirname "$0")"
source stubs/setup.sh
dotnet build src/StatusMonitor.csproj -nologo -v q
exec mono src/bin/Debug/net48/StatusMonitor.exe "$@"
