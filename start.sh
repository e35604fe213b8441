#!/usr/bin/env bash
# Starts the launcher on a prepared install: builds if needed, lays out the install folder (the launcher under its own name,
# its data folder with patchsettings.txt and xdelta3, an older game version), starts the patch server stand-in in the
# background and runs the launcher in the foreground (type its commands on standard input).
#
#   ./start.sh [--reset] [launcher arguments...]
# Environment (all optional):
#   LAUNCHER_INSTALL    install folder (default ./install); --reset lays it out anew
#   PATCH_SERVER_PORT   port of the patch server on 127.0.0.1 (default 8645)
#   PATCH_SERVER_ARGS   extra patch server options: --fail 503|text|nopatch|badpatch|badzip (how it misbehaves),
#                       --rate KB/s (default 128, 0 = no limit), --asset-kb N (size of each version's new file), --versions N
#   BUILD_TARGET        BuildTarget of the fresh install (default StandaloneLinux64; add "Patcher" for a launcher-only install)
#   GAME_VERSION        game version installed in the fresh install (default 1; 0 = none); the server holds versions 1..3
#   GAME_STANDIN_SECONDS  how long the game stand-in runs once started (default 20)
set -e
repo="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
cd "$repo"

if [ "$1" = "--reset" ]; then
	reset=1
	shift
fi

install="$(mkdir -p "${LAUNCHER_INSTALL:-install}" && cd "${LAUNCHER_INSTALL:-install}" && pwd)"
port="${PATCH_SERVER_PORT:-8645}"
target="${BUILD_TARGET:-StandaloneLinux64}"
gameTarget="${target%Patcher}"
player="$repo/stubs/Player/bin/Debug/net48"
server="$repo/stubs/PatchServer/bin/Debug/net48/PatchServer.exe"
game="$repo/stubs/Game/bin/Debug/net48/Game.exe"

# build when an output is missing or older than a source file
for project in Player PatchServer Game; do
	output="$repo/stubs/$project/bin/Debug/net48/$project.exe"
	if [ ! -f "$output" ] || [ -n "$(find "$repo/src" "$repo/stubs" -name '*.cs' -newer "$output" -not -path '*/obj/*' -not -path '*/bin/*' -print -quit)" ]; then
		dotnet build "$repo/stubs/$project/$project.csproj" -nologo -v q -clp:NoSummary >&2
		touch "$output"
	fi
done

# the names of the launcher and the game, read from the launcher's code
tools="$repo/stubs/Player/bin/constant"
if [ ! -f "$tools/Constant.exe" ] || [ "$player/Assembly-CSharp.dll" -nt "$tools/Constant.exe" ]; then
	mkdir -p "$tools"
	cat > "$tools/Constant.cs" <<-'EOF'
	using System;
	using System.Reflection;
	public static class Constant
	{
		public static void Main(string[] args)
		{
			Type type = Assembly.LoadFrom(args[0]).GetType("PatchClientGUI");
			for (int i = 1; i < args.Length; i++)
			{
				Console.WriteLine(type.GetField(args[i], BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
			}
		}
	}
	EOF
	mcs -nologo -out:"$tools/Constant.exe" "$tools/Constant.cs"
fi
{ read -r launcherName; read -r gameName; } < <(cd "$player" && mono "$tools/Constant.exe" Assembly-CSharp.dll kPatcherName kGameName)

serverArgs=(--port "$port" --target "$gameTarget" --game-name "$gameName" --game-exe "$game" --launcher-name "$launcherName" --launcher-exe "$player/Player.exe" --launcher-version "${LAUNCHER_VERSION:-145}")
serverArgs+=(${PATCH_SERVER_ARGS})

# lay out the install
if [ -n "$reset" ] || [ ! -f "$install/$launcherName.exe" ]; then
	rm -rf "$install"
	mkdir -p "$install/home" "$install/${launcherName}_Data"
	cp "$player"/*.dll "$install/"
	cp "$player/Player.exe" "$install/$launcherName.exe"
	cp "$player/Player.exe.config" "$install/$launcherName.exe.config"
	if [ -d "$repo/src/Resources" ]; then
		cp -r "$repo/src/Resources" "$install/${launcherName}_Data/"
	fi
	printf 'universalPatchInfo=http://127.0.0.1:%s/patchinfo\nthisVersion=%s\nBuildTarget=%s\n' "$port" "${GAME_VERSION:-1}" "$target" > "$install/${launcherName}_Data/patchsettings.txt"
	ln -s "$(command -v xdelta3)" "$install/${launcherName}_Data/xdelta3.x86_64"
	if [ "${GAME_VERSION:-1}" != 0 ] && [ "$target" = "$gameTarget" ]; then
		mono "$server" "${serverArgs[@]}" --export "${GAME_VERSION:-1}" --to "$install"
	fi
fi

export HOME="$install/home"
export GAME_STANDIN_SECONDS

# the patch server, unless one already answers on the port
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
	mono "$server" "${serverArgs[@]}" >> "$install/patchserver.log" 2>&1 &
	serverPid=$!
	trap 'kill $serverPid 2>/dev/null' EXIT
	for _ in $(seq 100); do
		(exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
		sleep 0.1
	done
fi

# the launcher in the foreground; its pid file tells a second launcher that this one runs
cd "$install"
pidFile="$HOME/.SotALauncher.pid"
(
	if ! { [ -f "$pidFile" ] && kill -0 "$(cat "$pidFile")" 2>/dev/null; }; then
		echo "$BASHPID" > "$pidFile"
	fi
	exec mono "$install/$launcherName.exe" "$@"
)
# a launcher that updated itself has started its new build: keep the patch server for it until it ends
while pgrep -f "$install/$launcherName." > /dev/null; do
	sleep 1
done
