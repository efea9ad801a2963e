#!/usr/bin/env bash
# Builds the program, the stand-in server and the tests, and runs every test under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build tests/Weibo.Tests/Weibo.Tests.csproj -nologo -v q -clp:ErrorsOnly
packages="$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')"
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/Weibo.Tests/bin/Debug/net48/Weibo.Tests.dll "$@"
