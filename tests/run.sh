#!/usr/bin/env bash
# Installs the Debian packages the project needs, starts the database stand-in, builds, and runs the tests under
# Xvfb; closes with an "N passed, N failed" line.
set -eo pipefail
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel xvfb xauth libgdiplus mariadb-server xdotool >/dev/null
bash stubs/db/start-db.sh
dotnet build tests/MigrateToxLab20.Tests/MigrateToxLab20.Tests.csproj -nologo -v q
runner=$(find "$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: //')xunit.runner.console/2.9.3/tools/net472" -name xunit.console.exe)
log=$(mktemp)
set +e
xvfb-run -a mono "$runner" tests/MigrateToxLab20.Tests/bin/Debug/net48/MigrateToxLab20.Tests.dll -noshadow -parallel none | tee "$log"
rc=${PIPESTATUS[0]}
set -e
read -r total errors failed skipped < <(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" | tail -1)
echo "$(( ${total:-0} - ${failed:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
[ "$rc" -eq 0 ] && [ "${total:-0}" -gt 0 ]
