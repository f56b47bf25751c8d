#!/usr/bin/env bash
# Sets up the Oracle stand-in: PostgreSQL 15 with orafce. Idempotent: installs orafce when missing,
# starts or restarts the cluster, creates the role, creates the database afresh, sets search_path (orafce's
# oracle schema first) and DateStyle (day first, as the code writes dates), and loads db/schema.sql.
# The names can be changed through VELDEVIO_DB_USER, VELDEVIO_DB_PASSWORD and VELDEVIO_DB_NAME.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
user="${VELDEVIO_DB_USER:-veldevio}"
password="${VELDEVIO_DB_PASSWORD:-veldevio}"
name="${VELDEVIO_DB_NAME:-veldevio}"

if [ ! -f /usr/share/postgresql/15/extension/orafce.control ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce
fi
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main
# A running server is restarted, so that it runs the binaries that are installed now.
if pg_ctlcluster 15 main status >/dev/null 2>&1; then pg_ctlcluster 15 main restart; else pg_ctlcluster 15 main start; fi

psql_admin() { su postgres -c "psql -v ON_ERROR_STOP=1 -qAt $*"; }
[ "$(psql_admin "-c \"SELECT 1 FROM pg_roles WHERE rolname = '$user'\"")" = 1 ] ||
    psql_admin "-c \"CREATE ROLE $user LOGIN PASSWORD '$password'\""
psql_admin "-c \"DROP DATABASE IF EXISTS $name WITH (FORCE)\""
psql_admin "-c \"CREATE DATABASE $name OWNER $user\""
psql_admin "-d $name -c \"CREATE EXTENSION IF NOT EXISTS orafce\""
psql_admin "-d $name -c \"ALTER DATABASE $name SET search_path = oracle, '\\\$user', public, pg_catalog\""
psql_admin "-d $name -c \"ALTER DATABASE $name SET DateStyle = 'ISO, DMY'\""
PGPASSWORD="$password" psql -h localhost -U "$user" -d "$name" -v ON_ERROR_STOP=1 -q -f "$here/schema.sql"
echo "database $name ready for $user on localhost"
