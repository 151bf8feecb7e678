#!/usr/bin/env bash
# Stand-in for the site's MySQL service MYSQL_TORSALOR: Debian's MariaDB on 127.0.0.1:3306 in a data folder of its
# own (XLAB_DB_DIR, default /tmp/xlab-mariadb), with lower_case_table_names=1 as on Windows, and the user xLab@%
# accepting both passwords the code uses. When the server already answers, it only makes sure of that user.
set -eu
dir=${XLAB_DB_DIR:-/tmp/xlab-mariadb}
cnf=$dir/my.cnf
sock=$dir/mysqld.sock
up() { (exec 3<>/dev/tcp/127.0.0.1/3306) 2>/dev/null; }   # the server answers on its port

if ! up; then
  mkdir -p "$dir/data"
  cat >"$cnf" <<CNF
[mysqld]
user=root
datadir=$dir/data
socket=$sock
pid-file=$dir/mysqld.pid
log-error=$dir/mysqld.err
bind-address=127.0.0.1
port=3306
lower_case_table_names=1
skip-name-resolve
CNF
  if [ ! -d "$dir/data/mysql" ]; then
    mariadb-install-db --defaults-file="$cnf" --skip-test-db --auth-root-authentication-method=socket >"$dir/install.log" 2>&1 \
      || { cat "$dir/install.log" >&2; exit 1; }
  fi
  setsid mariadbd --defaults-file="$cnf" </dev/null >/dev/null 2>&1 &
  for _ in $(seq 1 60); do up && break; sleep 0.5; done
  up || { echo "MariaDB did not start; see $dir/mysqld.err" >&2; exit 1; }
fi

# Root logs in over the socket (unix_socket, as the root user running this script).
if [ -S "$sock" ]; then
  mariadb --socket="$sock" -uroot <<'SQL'
CREATE USER IF NOT EXISTS 'xLab'@'%' IDENTIFIED VIA mysql_native_password USING PASSWORD('DB_PASSWORD_PLACEHOLDER')
  OR mysql_native_password USING PASSWORD('<db-password>');
GRANT ALL PRIVILEGES ON *.* TO 'xLab'@'%' WITH GRANT OPTION;
SQL
fi
