#!/usr/bin/env bash
# Starts MigrateToxLab20 on the stand-ins: the database up, MYSQL_TORSALOR registered with the service stand-in, the
# v20 payload under /usr/share/TorsaLor/Version20, run from a scratch working folder (WORKDIR, default below), on
# $DISPLAY or else under xvfb-run.
set -e
repo=$(cd "$(dirname "$0")/.." && pwd)
work=${1:-/tmp/xlab-site}
bash "$repo/stubs/site.sh" "$work"
dotnet build "$repo/src/MigrateToxLab20.csproj" -nologo -v q
cd "$work"
if [ -n "$DISPLAY" ]; then
  exec mono "$repo/src/bin/Debug/net48/MigrateToxLab20.exe"
fi
exec xvfb-run -a mono "$repo/src/bin/Debug/net48/MigrateToxLab20.exe"
