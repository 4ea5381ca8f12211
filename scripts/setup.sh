#!/usr/bin/env bash
# Installs and starts what ExpenseTracker.Api needs on a Debian machine (run as root; safe to run again).
set -euo pipefail

if ! dpkg -s postgresql libgdiplus >/dev/null 2>&1; then
    apt-get update
    apt-get install -y postgresql libgdiplus
fi

service postgresql start

# The password must match ConnectionStrings:Default in src/ExpenseTracker.Api/appsettings.json
su postgres -c "psql -c \"ALTER USER postgres PASSWORD 'postgres';\""
