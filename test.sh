#!/usr/bin/env bash
# Builds the plug-in, the host's stand-in, the example host and the tests, then runs the tests
# under Xvfb with Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
