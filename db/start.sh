#!/bin/bash
# Starts the central (port 3307) and the local (port 3308) MariaDB servers on this machine; the first
# time, makes each one's data folder, its database machost_modern with the schema, and the user
# machost that App.config names. A server that already answers is left as it is.
set -e
here=$(cd "$(dirname "$0")" && pwd)
base=${WS_DB_DIR:-/tmp/ws_ScheduleService-db}

start() # name port schema
{
    local dir=$base/$1 fresh=
    if mysqladmin -h 127.0.0.1 -P "$2" -u machost -pmachost ping >/dev/null 2>&1; then return; fi
    if [ ! -d "$dir/data" ]; then
        mkdir -p "$dir"
        mariadb-install-db --no-defaults --user=root --datadir="$dir/data" >"$dir/install.log" 2>&1
        fresh=1
    fi
    nohup mariadbd --no-defaults --user=root --datadir="$dir/data" --port="$2" --bind-address=127.0.0.1 \
        --socket="$dir/mysqld.sock" --pid-file="$dir/mysqld.pid" --log-error="$dir/error.log" >/dev/null 2>&1 &
    for i in $(seq 120); do
        mysqladmin --socket="$dir/mysqld.sock" -u root ping >/dev/null 2>&1 && break
        sleep 0.5
    done
    if [ -n "$fresh" ]; then
        mysql --socket="$dir/mysqld.sock" -u root < "$here/$3"
        mysql --socket="$dir/mysqld.sock" -u root -e "DELETE FROM mysql.global_priv WHERE User=''; FLUSH PRIVILEGES; CREATE USER 'machost'@'%' IDENTIFIED BY 'machost'; GRANT ALL ON machost_modern.* TO 'machost'@'%';"
    fi
    echo "$1 database up on port $2"
}

start central 3307 central.sql
start local 3308 local.sql
