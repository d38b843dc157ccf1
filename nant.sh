#!/usr/bin/env bash
# Runs NAnt 0.92.0 from the restored NuGet package under Mono, passing on its arguments, e.g.
#   bash nant.sh -buildfile:example.build create
# NAnt looks for the Mono 4.0 profile under the prefix that pkg-config gives for mono, and Debian's
# /usr/lib/mono/4.0 has no System.dll, so a prefix of our own points it at the 4.5 profile.
set -eu
here="$(cd "$(dirname "$0")" && pwd)"
prefix="$here/.nant-mono"
mkdir -p "$prefix/lib/mono" "$prefix/bin"
ln -sfn /usr/lib/mono/4.5 "$prefix/lib/mono/4.0"
ln -sfn "$(command -v mono)" "$prefix/bin/mono"
printf 'prefix=%s\nName: Mono\nDescription: Mono profile for NAnt\nVersion: %s\n' "$prefix" \
  "$(mono --version | head -n 1 | awk '{print $5}')" > "$prefix/mono.pc"
export PKG_CONFIG_PATH="$prefix"
exec mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/nant/0.92.0/tools/NAnt.exe" "$@"
