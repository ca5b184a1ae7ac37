#!/usr/bin/env bash
# Starts a local MariaDB for the MySQL tests: installs Debian's mariadb-server when no server is on
# the machine, runs it bound to 127.0.0.1:3306 (no systemd needed), and creates the database
# symevik_test with the user symevik (password symevik) on 127.0.0.1 and localhost.
# Running it again while the server is up changes nothing.
set -euo pipefail

PATH="$PATH:/usr/sbin:/usr/local/sbin:/sbin"
DATADIR=/var/lib/mysql
RUNDIR=/run/mysqld
LOG=/tmp/mariadb-symevik.log

server_bin() {
    command -v mariadbd || command -v mysqld || true
}

if [ -z "$(server_bin)" ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update
    apt-get install -y --no-install-recommends mariadb-server mariadb-client
fi

SERVER="$(server_bin)"
CLIENT="$(command -v mariadb || command -v mysql)"
ADMIN="$(command -v mariadb-admin || command -v mysqladmin)"

ping_server() {
    "$ADMIN" --protocol=socket --socket="$RUNDIR/mysqld.sock" -uroot ping >/dev/null 2>&1
}

if ! ping_server; then
    mkdir -p "$RUNDIR"
    chown mysql:mysql "$RUNDIR"
    if [ ! -d "$DATADIR/mysql" ]; then
        mkdir -p "$DATADIR"
        chown mysql:mysql "$DATADIR"
        INSTALL_DB="$(command -v mariadb-install-db || command -v mysql_install_db)"
        "$INSTALL_DB" --user=mysql --datadir="$DATADIR" >>"$LOG" 2>&1
    fi
    # Own session, so the server outlives this script and the shell that ran it.
    setsid "$SERVER" --user=mysql --datadir="$DATADIR" --socket="$RUNDIR/mysqld.sock" \
        --pid-file="$RUNDIR/mysqld.pid" --bind-address=127.0.0.1 --port=3306 \
        </dev/null >>"$LOG" 2>&1 &
    for _ in $(seq 1 60); do
        if ping_server; then
            break
        fi
        sleep 1
    done
    if ! ping_server; then
        echo "MariaDB did not start; see $LOG" >&2
        tail -n 20 "$LOG" >&2 || true
        exit 1
    fi
fi

# root@localhost signs in through the unix socket as the system root user.
"$CLIENT" --protocol=socket --socket="$RUNDIR/mysqld.sock" -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS symevik_test CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'symevik'@'127.0.0.1' IDENTIFIED BY 'symevik';
CREATE USER IF NOT EXISTS 'symevik'@'localhost' IDENTIFIED BY 'symevik';
GRANT ALL PRIVILEGES ON symevik_test.* TO 'symevik'@'127.0.0.1';
GRANT ALL PRIVILEGES ON symevik_test.* TO 'symevik'@'localhost';
FLUSH PRIVILEGES;
SQL
echo "MariaDB is up on 127.0.0.1:3306 (database symevik_test, user symevik)."
