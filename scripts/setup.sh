#!/usr/bin/env bash
# Installs and starts what ExpenseTracker.Api needs on a Debian machine (run as root; safe to run again).
set -euo pipefail

if ! dpkg -s postgresql libgdiplus >/dev/null 2>&1; then
    apt-get update
    apt-get install -y postgresql libgdiplus
fi

# A machine restored from a snapshot can keep the socket lock of a server that no longer runs.
if ! pg_isready -q; then
    rm -f /var/run/postgresql/.s.PGSQL.*
    service postgresql start
fi

# The password must match ConnectionStrings:Default in src/ExpenseTracker.Api/appsettings.json
su postgres -c "psql -c \"ALTER USER postgres PASSWORD 'postgres';\""
