#!/usr/bin/env bash
# Prepares one run of MigrateToxLab20 in WORKDIR (the working folder the program is started from): starts the
# database stand-in, reloads the v19 site databases from db/*.sql, lays out the v19 data folder and the v20 payload
# under /usr/share/TorsaLor (Mono's CommonApplicationData is /usr/share), the v19 program folder the program finds
# at the relative path "C:\/Program Files/TorsaLor", and the service stand-in's record of the site's MySQL service.
set -eu
[ $# -eq 1 ] || { echo "usage: $0 WORKDIR" >&2; exit 2; }
work=$1
case $(realpath -m -- "$work") in /|/usr|/usr/share|/tmp|"${HOME:-/root}") echo "refusing WORKDIR $work" >&2; exit 2;; esac
here=$(cd "$(dirname "$0")" && pwd)

bash "$here/db/start-db.sh"
cat "$here"/db/*.sql | MYSQL_PWD='<db-password>' mariadb -h127.0.0.1 -P3306 -uxLab

site=/usr/share/TorsaLor
rm -rf "$site"
for f in xQueryServer/xQueryServer.xml xQueryClient/xQueryClient.xml xDataServer/xDataServer.xml xLab/xLab.xml; do
  mkdir -p "$site/$(dirname "$f")"
  echo "<settings version=\"19\"/>" >"$site/$f"
done
mkdir -p "$site/Version20"
cp -R "$here/payload/." "$site/Version20/"

rm -rf "$work"
prog="$work/C:\\/Program Files/TorsaLor"
mkdir -p "$prog/xLab/bin" "$prog/xQueryServer/bin" "$work/WindowsHost/services"
echo "v19 placeholder: xLab.exe" >"$prog/xLab/bin/xLab.exe"
echo "v19 placeholder: QueryServer.exe" >"$prog/xQueryServer/bin/QueryServer.exe"
printf 'DisplayName=MySQL TorsaLor\nPath=/usr/sbin/mariadbd\nState=Running\n' >"$work/WindowsHost/services/MYSQL_TORSALOR.service"
