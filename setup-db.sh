#!/bin/bash
# Sets up the PostgreSQL database of web.config's connection string: starts the server when it is
# down, creates the role once, and creates the database with every product's schema when it is
# missing. Usage: setup-db.sh [database [--reset]]; --reset drops that database first.
set -e
cd "$(dirname "$0")"
conn=$(grep -o 'connectionString="Host=[^"]*"' web/web.config)
value() { echo "$conn" | grep -o "$1=[^;\"]*" | cut -d= -f2; }
user=$(value Username); password=$(value Password); db=${1:-$(value Database)}

pg_lsclusters -h | while read version cluster port status rest; do
    [ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start
done
as_postgres() { su postgres -c "$*"; }
as_postgres "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = '$user'\"" | grep -q 1 ||
    as_postgres "psql -qc \"CREATE ROLE $user LOGIN PASSWORD '$password'\""
[ "$2" = "--reset" ] && as_postgres "dropdb --if-exists $db"
if ! as_postgres "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$db'\"" | grep -q 1; then
    as_postgres "createdb -O $user $db"
    for schema in telvatec.SmartEngine/schema.sql viBlog/schema.sql viForum/schema.sql viNews/schema.sql; do
        PGPASSWORD=$password psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U "$user" -d "$db" -f "$schema"
    done
fi
true
