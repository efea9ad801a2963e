#!/usr/bin/env bash
# Builds the program, the stand-in server and the tests, and runs every test under Xvfb.
set -e
cd "$(dirname "$0")"
# Without a sound device (no /dev/snd), ALSA plays to its null device (stubs/alsa-null.conf).
[ -e /dev/snd ] || export ALSA_CONFIG_PATH="$PWD/stubs/alsa-null.conf"
dotnet build tests/Weibo.Tests/Weibo.Tests.csproj -nologo -v q -clp:ErrorsOnly
cd tests/Weibo.Tests/bin/Debug/net48
xvfb-run -a mono xunit.console.exe Weibo.Tests.dll -noshadow "$@"
