#!/usr/bin/env bash
# Builds the program and the stand-in service, starts the service on 127.0.0.1 (port $1, 8080 by
# default) and the program pointed at it through its serviceBase setting.
set -e
cd "$(dirname "$0")"
port="${1:-8080}"
# Without a sound device (no /dev/snd), ALSA plays to its null device (stubs/alsa-null.conf).
[ -e /dev/snd ] || export ALSA_CONFIG_PATH="$PWD/stubs/alsa-null.conf"
dotnet build src/Weibo.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/Server/Server.csproj -nologo -v q -clp:ErrorsOnly
out=src/bin/Debug/net48
sed -i "s|<value>http[^<]*</value>|<value>http://127.0.0.1:$port</value>|" "$out/Weibo.exe.config"
mono stubs/Server/bin/Debug/net48/StandInServer.exe "$port" &
server=$!
trap 'kill $server' EXIT
sleep 1
cd "$out"
# Mono's X input method support crashes on typed text where no input method runs (as under Xvfb).
export MONO_WINFORMS_XIM_STYLE="${MONO_WINFORMS_XIM_STYLE:-disabled}"
mono Weibo.exe
