#!/usr/bin/env bash
# Runs a driver from PdvHost against its stand-ins, reading host commands from a file or stdin.
#   examples/run.sh DRIVER [LINK] [< commands]      e.g. examples/run.sh IT_SW71 serial < examples/dia-sweda.txt
# DRIVER: IT_SW71. LINK (Sweda): serial (default).
# The working directory is run/DRIVER (fresh each run); the printer's journal is left there.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
drv=${1:?driver}; link=${2:-serial}
case $drv in
  IT_SW71) asm=IT_SW71; cls=IT_SW71.IT_SW71; dev=sweda;;
  *) echo "driver desconhecido: $drv" >&2; exit 2;;
esac
wd=$top/run/$drv
rm -rf "$wd"; mkdir -p "$wd"; cd "$wd"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
export MONO_IOMAP=all SWEDA_JOURNAL=$wd/sweda.journal
if [ $dev = sweda ]; then
  touch Convecf.dll                       # KCMS_AbrirPorta only checks that it exists
  case $link in
    serial)
      socat pty,raw,echo=0,link=COM3 pty,raw,echo=0,link=printer.pty 2>/dev/null & pids+=($!)
      for _ in $(seq 50); do [ -e COM3 ] && [ -e printer.pty ] && break; sleep 0.1; done
      "$top/bin/sweda-serial" printer.pty & pids+=($!)
      export LD_PRELOAD=$top/bin/libptyshim.so;;
    *) echo "link desconhecido: $link" >&2; exit 2;;
  esac
fi
xvfb-run -a mono "$top/bin/PdvHost.exe" "$asm" "$cls"
