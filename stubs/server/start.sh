#!/usr/bin/env bash
# stubs/server/start.sh: starts the stand-ins for the game's servers: MariaDB (through db.sh) and the
# HTTP program in stubs/server (SQL endpoint, media file server, text-to-speech). Works from any folder;
# PORT (default 8080) and MEDIA (default media, relative to the repo root) choose port and media folder.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/../.." && pwd)"
bash "$ROOT/stubs/server/db.sh"
cd "$ROOT"
exec dotnet run --project stubs/server -- --port "${PORT:-8080}" --media "${MEDIA:-media}"
