#!/usr/bin/env bash
# Installs Debian's MariaDB when missing, starts it when it is not running, and creates the
# database and user named in stubs/settings.env. Any SQL files given are then loaded into it.
set -euo pipefail
files=(); for f in "$@"; do files+=("$(readlink -f "$f")"); done
cd "$(dirname "$0")"
set -a; . ./settings.env; set +a

if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null
    for _ in $(seq 30); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\`;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'%' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
GRANT ALL ON \`$DB_NAME\`.* TO '$DB_USER'@'%';
SQL
for f in "${files[@]}"; do mariadb "$DB_NAME" < "$f"; done
