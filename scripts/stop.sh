#!/bin/bash
# Stops what scripts/start.sh --background started.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
for s in web nginx smtp sqlserver; do
  [ -f "$ROOT/run/$s.pid" ] && kill "$(cat "$ROOT/run/$s.pid")" 2>/dev/null
  rm -f "$ROOT/run/$s.pid"
done
pg_ctlcluster 15 main stop 2>/dev/null || true
