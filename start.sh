#!/bin/bash
# Builds, sets the database up and serves the site on 127.0.0.1 (PORT, 8080 by default).
set -e
cd "$(dirname "$0")"
dotnet build telvatec.SmartEngine.slnx
./setup-db.sh
export MONO_IOMAP=all
exec mono web/bin/SiteServer.exe web "${PORT:-8080}"
