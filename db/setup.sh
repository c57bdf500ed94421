#!/usr/bin/env bash
# Installs Mono, libgdiplus and PostgreSQL from Debian, starts the server and makes the
# library's role, database and schema on localhost. Safe to run twice.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel libgdiplus postgresql >/dev/null
ver=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_ctlcluster "$ver" main start >/dev/null 2>&1 || true
for i in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done
su postgres -c "psql -qtc \"select 1 from pg_roles where rolname='officelib'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create role officelib login password 'officelib'\""
su postgres -c "psql -qtc \"select 1 from pg_database where datname='officelib'\"" | grep -q 1 ||
  su postgres -c "createdb -O officelib officelib"
PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=officelib psql -q -h localhost -U officelib -d officelib -v ON_ERROR_STOP=1 -f schema.sql
