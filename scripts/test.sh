#!/bin/bash
# Builds ElreDor, starts it with its stand-ins (scripts/start.sh --background) on a database freshly loaded
# from db/, runs the xunit tests (net48 under Mono) against it, and stops what it started.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
"$ROOT/scripts/stop.sh"
if command -v pg_ctlcluster >/dev/null; then
  pg_ctlcluster 15 main start 2>/dev/null
  su postgres -c "dropdb --if-exists --force elredor; dropdb --if-exists --force toolkit" 2>/dev/null
fi
"$ROOT/scripts/start.sh" --background || { cat "$ROOT"/run/logs/*.log 2>/dev/null | tail -50; exit 1; }
dotnet test "$ROOT/tests/ElreDor.Tests/ElreDor.Tests.csproj" -nologo -v q --logger "console;verbosity=normal" "$@"
rc=$?
"$ROOT/scripts/stop.sh"
exit $rc
