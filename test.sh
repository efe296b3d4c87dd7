#!/usr/bin/env bash
# Builds everything and runs the tests against a fresh database "exam".
set -e
cd "$(dirname "$0")"
bash db.sh fresh
export MONO_IOMAP=all
dotnet test tests/Tests.csproj "$@"
