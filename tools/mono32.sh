#!/usr/bin/env bash
# Runs a .NET Framework exe under a 32-bit (i386) Mono, installing that runtime first when it is missing.
# The program's code assumes 4-byte pointers, so it must not run on a 64-bit runtime.
#   tools/mono32.sh install          install the runtime only
#   tools/mono32.sh Program.exe ...  run an exe under it (refuses when the runtime is not 32-bit)
set -euo pipefail
root="${MONO32_ROOT:-$HOME/.cache/mono32}"
sudo=""; [ "$(id -u)" = 0 ] || sudo="sudo"

install_runtime() {
	if ! dpkg --print-foreign-architectures | grep -qx i386; then $sudo dpkg --add-architecture i386; fi
	if ! command -v mono >/dev/null || ! dpkg -s libc6:i386 zlib1g:i386 libgssapi-krb5-2:i386 >/dev/null 2>&1; then
		$sudo apt-get update -qq
		DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq mono-devel libc6:i386 zlib1g:i386 libgssapi-krb5-2:i386 >/dev/null
	fi
	local arch; arch=$(dpkg --print-architecture)
	if [ "$arch" != amd64 ] && [ "$arch" != i386 ]; then
		# Not an x86 machine: the i386 runtime would need qemu-user (qemu-i386); untried.
		DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq qemu-user >/dev/null
	fi
	if [ ! -x "$root/usr/bin/mono-sgen" ]; then
		local dl; dl=$(mktemp -d)
		(cd "$dl" && apt-get download mono-runtime-sgen:i386 mono-runtime-common:i386 >/dev/null 2>&1)
		mkdir -p "$root"
		for deb in "$dl"/*.deb; do dpkg -x "$deb" "$root"; done
		rm -rf "$dl"
	fi
	ln -sf libmono-native.so.0.0.0 "$root/usr/lib/libmono-native.so"
	sed "s|\$mono_libdir|$root/usr/lib|g" /etc/mono/config > "$root/config"
}

install_runtime
[ "${1:-}" = install ] && exit 0
runner=()
case "$(dpkg --print-architecture)" in amd64|i386) ;; *) runner=(qemu-i386);; esac
export MONO_CONFIG="$root/config" MONO_IOMAP=all
# The ELF class byte of the runtime binary: 1 is a 32-bit program.
class=$(od -An -tx1 -j4 -N1 "$root/usr/bin/mono-sgen" | tr -d ' ')
if [ "$class" != 01 ]; then echo "mono32: the runtime is not 32-bit (ELF class $class); refusing to run" >&2; exit 3; fi
exec "${runner[@]}" "$root/usr/bin/mono-sgen" "$@"
