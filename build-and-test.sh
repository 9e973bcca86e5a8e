#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Quavarex.Tests/Quavarex.Tests.csproj -c Release -nologo
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/Quavarex.Tests/bin/Release/net48/Quavarex.Tests.dll -noshadow
