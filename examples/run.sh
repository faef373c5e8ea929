#!/usr/bin/env bash
# Runs a driver from PdvHost against its stand-ins, reading host commands from a file or stdin.
#   examples/run.sh DRIVER [LINK] [< commands]      e.g. examples/run.sh IT_SW71 serial < examples/dia-sweda.txt
# DRIVER: IT_SW71, IT_SW7I6, IT_SW76, IT_SW75, IT_SW73, IT_SW91, IT_SWST100, IT_UR1, IT_UR1L, DataregisEcf, QUALARIA, IT_ELG2E, IT_EPNF, IT_BMNF_4200.
# LINK (Sweda drivers): serial (default), swecf, swedanet, dos2win16.
# The working directory is run/DRIVER (fresh each run); the printer's journal is left there.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
drv=${1:?driver}; link=${2:-serial}
case $drv in
  IT_SW71|IT_SW7I6|IT_SW76|IT_SW75|IT_SW91|IT_SWST100) asm=$drv; cls=$drv.$drv; dev=sweda; model=${drv#IT_SW};;
  IT_SW73) asm=$drv; cls=$drv.$drv; dev=sweda; model=73;;
  IT_UR1) asm=IT_UR1; cls=IT_UR1.IT_UR1; dev=urano;;
  IT_UR1L) asm=IT_UR1L; cls=IT_UR1L.IT_UR1L; dev=dllg2; dll=DllG2.dll; chk=DLLG2.dll;;
  DataregisEcf) asm=DataregisEcf; cls=DataregisEcf.DataregisFiscalPrinter; dev=dllg2; dll=DLLG2_Dataregis.dll; chk=$dll;;
  IT_EPNF|IT_BMNF_4200) asm=$drv; cls=$drv.$drv; dev=nf;;
  QUALARIA) asm=QUALARIA; cls=QUALARIA.QUALARIA; dev=ecf32m;;
  IT_ELG2E) asm=IT_ELG2E; cls=IT_ELG2E.IT_ELG2E; dev=elgin;;
  *) echo "driver desconhecido: $drv" >&2; exit 2;;
esac
wd=$top/run/$drv
rm -rf "$wd" "$wd"\\*; mkdir -p "$wd"; cd "$wd"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
export MONO_IOMAP=all
if [ $dev = sweda ]; then
  export SWEDA_JOURNAL=$wd/sweda.journal SWEDA_MODEL=$model
  touch Convecf.dll                       # KCMS_AbrirPorta only checks that it exists
  case $link in
    serial)
      socat pty,raw,echo=0,link=COM3 pty,raw,echo=0,link=printer.pty 2>/dev/null & pids+=($!)
      for _ in $(seq 50); do [ -e COM3 ] && [ -e printer.pty ] && break; sleep 0.1; done
      "$top/bin/sweda-serial" printer.pty & pids+=($!)
      export LD_PRELOAD=$top/bin/libptyshim.so;;
    swecf) cp "$top/bin/SWecf.dll" .;;
    swedanet) cp "$top/bin/SwedaNet.dll" .; touch SerSweda.dll;;
    dos2win16)
      # Mono's MONO_IOMAP loses track of relative paths with backslashes (c:\temp\...), so this
      # link runs without it: the driver's cwd + "\x" names are then files "DRIVER\x" beside cwd.
      unset MONO_IOMAP
      touch "../$drv\\Dos2Win16.log" "../$drv\\Convecf.dll"
      "$top/bin/sweda-dos2win16" 'c:\temp\' & pids+=($!);;
    *) echo "link desconhecido: $link" >&2; exit 2;;
  esac
fi
if [ $dev = urano ]; then
  export URANO_JOURNAL=$wd/urano.journal
  cp "$top/bin/DLL1EFC3.DLL" DLL1EFC3.dll  # KCMS_AbrirPorta logs its absence
fi
if [ $dev = dllg2 ]; then
  export DLLG2_JOURNAL=$wd/dllg2.journal
  cp "$top/bin/$dll" "$chk"               # KCMS_AbrirPorta checks that it exists
fi
if [ $dev = ecf32m ]; then
  export ECF32M_JOURNAL=$wd/ecf32m.journal
  cp "$top/bin/ECF32M.dll" .              # KCMS_AbrirPorta logs its absence
fi
[ $dev = elgin ] && export ELGIN_JOURNAL=$wd/elgin.journal
if [ $dev = nf ]; then
  # the receipt printer: the far end of a pty pair whose port end is ./COM4 records what it gets
  socat pty,raw,echo=0,link=COM4 OPEN:impressora.bin,creat,append 2>/dev/null & pids+=($!)
  for _ in $(seq 50); do [ -e COM4 ] && break; sleep 0.1; done
  export LD_PRELOAD=$top/bin/libptyshim.so
fi
# The Sweda drivers ask on screen whether to resend a refused command: the user's display when
# there is one, else Xvfb (where nobody can answer).
if [ -n "${DISPLAY:-}" ]; then
  mono "$top/bin/PdvHost.exe" "$asm" "$cls"
else
  xvfb-run -a mono "$top/bin/PdvHost.exe" "$asm" "$cls"
fi
