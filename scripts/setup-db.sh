#!/bin/bash
# Starts the local PostgreSQL server and (re)creates the database "mppa" that the App.config connection string MPPAEntities names.
set -e
cd "$(dirname "$0")/.."
service postgresql start >/dev/null || pg_ctlcluster "$(ls /etc/postgresql | sort -V | tail -1)" main start
for i in $(seq 1 30); do su postgres -c "psql -qc 'select 1'" >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -q" <<'SQL'
DROP DATABASE IF EXISTS mppa;
DO $$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'mppa') THEN CREATE ROLE mppa LOGIN PASSWORD 'mppa'; END IF; END $$;
CREATE DATABASE mppa OWNER mppa;
SQL
PGPASSWORD=mppa psql -q -h 127.0.0.1 -U mppa -d mppa -v ON_ERROR_STOP=1 -f 002_comselvenexservicesmppabackend/schema.sql
