#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Xvfb with Mono. The runner is copied
# beside the tests, so that the program under test finds its settings and native libraries there; the
# tests run in the runner's own domain, since unloading a test domain can hang on the program's threads.
# Arguments are passed to the runner (e.g. -class Quavarex.Tests.StartTests).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Quavarex.Tests/Quavarex.Tests.csproj -c Release -nologo -v:q -clp:NoSummary
out=tests/Quavarex.Tests/bin/Release/net48
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/* "$out"/
cd "$out"
xvfb-run -a mono xunit.console.exe Quavarex.Tests.dll -noshadow -appdomains denied "$@"
