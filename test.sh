#!/usr/bin/env bash
# Builds the whole solution and runs every test. The library's tests run against the database
# accesscontrol_test, made anew from the schema on the PostgreSQL that db.sh starts when none runs.
set -e
cd "$(dirname "$0")"
bash db.sh accesscontrol_test fresh
dotnet test AccessControl.slnx
