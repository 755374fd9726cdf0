#!/usr/bin/env bash
# Starts everything with start.sh, then runs the tests against the running service.
set -e
cd "$(dirname "$0")"
./start.sh
dotnet test tests
