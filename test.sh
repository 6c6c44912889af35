#!/usr/bin/env bash
# Builds everything and runs the tests under Xvfb, against the stand-ins and the private CUPS spooler.
set -e
cd "$(dirname "$0")"
source stubs/setup.sh
xvfb-run -a dotnet test tests/StatusMonitor.Tests "$@"
