#!/usr/bin/env bash
# Builds everything, (re)starts the site (start.sh) and runs the tests against it.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q
./start.sh
dotnet test tests/Download.Tests -nologo
