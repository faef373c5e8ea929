# make test: builds the stand-ins and every project, then runs the tests (see README.md).
export MONO_IOMAP := all
CC ?= gcc
CFLAGS ?= -O2 -Wall -Wno-unused-result
SO = @mkdir -p bin && $(CC) $(CFLAGS) -shared -fPIC -o $@ $(filter %.c,$^)
STUBS = bin/sweda-serial bin/sweda-dos2win16 bin/SWecf.dll bin/SwedaNet.dll bin/libptyshim.so bin/USER32.DLL bin/DLL1EFC3.DLL bin/DLL2EFC3.DLL bin/DllG2.dll bin/DLLG2_Dataregis.dll bin/DLLG2_Gerador.dll bin/ECF32M.dll bin/ECF32M.DLL bin/ECFAFRAC.dll bin/Elgin.dll
SWEDA = stubs/sweda/printer.c stubs/sweda/printer.h

.PHONY: all build stubs test clean

all: build

stubs: $(STUBS)

bin/sweda-serial: stubs/sweda/serial.c $(SWEDA)
	@mkdir -p bin
	$(CC) $(CFLAGS) -o $@ stubs/sweda/serial.c stubs/sweda/printer.c

bin/sweda-dos2win16: stubs/sweda/dos2win16.c $(SWEDA)
	@mkdir -p bin
	$(CC) $(CFLAGS) -o $@ stubs/sweda/dos2win16.c stubs/sweda/printer.c

bin/SWecf.dll: stubs/sweda/swecf.c $(SWEDA)
	$(SO)

bin/SwedaNet.dll: stubs/sweda/swedanet.c $(SWEDA)
	$(SO)

bin/libptyshim.so: stubs/ptyshim.c
	$(SO)

bin/DLL1EFC3.DLL bin/DLL2EFC3.DLL: stubs/urano/dll1efc3.c stubs/journal.h
	$(SO)

bin/DllG2.dll bin/DLLG2_Dataregis.dll: stubs/dllg2/dllg2.c stubs/journal.h stubs/numero.h
	$(SO)

bin/DLLG2_Gerador.dll: stubs/dllg2/gerador.c
	$(SO)

bin/ECF32M.dll bin/ECF32M.DLL: stubs/ecf32m/ecf32m.c stubs/journal.h
	$(SO)

bin/ECFAFRAC.dll: stubs/ecf32m/ecfafrac.c stubs/journal.h
	$(SO)

bin/Elgin.dll: stubs/elgin/elgin.c stubs/journal.h stubs/numero.h
	$(SO)

bin/USER32.DLL: stubs/user32.c
	$(SO)

build: stubs
	dotnet build Kcms.slnx

test: build
	LD_PRELOAD=$(CURDIR)/bin/libptyshim.so timeout 45m xvfb-run -a dotnet test Kcms.slnx --no-build

clean:
	rm -rf bin run */obj examples/*/obj
