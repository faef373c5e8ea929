# make test: builds the stand-ins and every project, then runs the tests (see README.md).
export MONO_IOMAP := all
CC ?= gcc
CFLAGS ?= -O2 -Wall -Wno-unused-result
STUBS = bin/sweda-serial bin/libptyshim.so bin/USER32.DLL

.PHONY: all build stubs test clean

all: build

stubs: $(STUBS)

bin/sweda-serial: stubs/sweda/serial.c stubs/sweda/printer.c stubs/sweda/printer.h
	@mkdir -p bin
	$(CC) $(CFLAGS) -o $@ stubs/sweda/serial.c stubs/sweda/printer.c

bin/libptyshim.so: stubs/ptyshim.c
	@mkdir -p bin
	$(CC) $(CFLAGS) -shared -fPIC -o $@ $< -ldl

bin/USER32.DLL: stubs/user32.c
	@mkdir -p bin
	$(CC) $(CFLAGS) -shared -fPIC -o $@ $<

build: stubs
	dotnet build Kcms.slnx

test: build
	LD_PRELOAD=$(CURDIR)/bin/libptyshim.so timeout 45m xvfb-run -a dotnet test Kcms.slnx --no-build

clean:
	rm -rf bin run */obj examples/*/obj
