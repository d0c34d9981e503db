#!/usr/bin/env bash
# stubs/server/db.sh: sets up the stand-in for the school's SQL servers on this machine (Debian 12, as root):
# installs MariaDB, espeak-ng and lame if missing, starts MariaDB if it is not running, loads db/schema.sql
# and creates the user game/game with all privileges on the five databases. Safe to run again.
set -euo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/../.." && pwd)"

missing=""
for p in mariadb-server espeak-ng lame; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || true
  if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    nohup mysqld_safe >/dev/null 2>&1 &
  fi
  for _ in $(seq 1 60); do
    mariadb-admin ping >/dev/null 2>&1 && break
    sleep 1
  done
  mariadb-admin ping >/dev/null
fi

mariadb -u root < "$ROOT/db/schema.sql"
mariadb -u root <<'SQL'
CREATE USER IF NOT EXISTS 'game'@'localhost' IDENTIFIED BY 'game';
CREATE USER IF NOT EXISTS 'game'@'127.0.0.1' IDENTIFIED BY 'game';
GRANT ALL PRIVILEGES ON qdb.* TO 'game'@'localhost', 'game'@'127.0.0.1';
GRANT ALL PRIVILEGES ON imtstore.* TO 'game'@'localhost', 'game'@'127.0.0.1';
GRANT ALL PRIVILEGES ON userstore.* TO 'game'@'localhost', 'game'@'127.0.0.1';
GRANT ALL PRIVILEGES ON engcamp.* TO 'game'@'localhost', 'game'@'127.0.0.1';
GRANT ALL PRIVILEGES ON imtmssql.* TO 'game'@'localhost', 'game'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
echo "MariaDB ready: user game/game on qdb, imtstore, userstore, engcamp, imtmssql"
