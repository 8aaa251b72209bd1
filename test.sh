#!/bin/bash
# Builds the library and runs every test under Mono.
set -euo pipefail
cd "$(dirname "$0")"

dotnet test tests/DralaRen.Tests.csproj
