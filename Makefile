# make test: builds every project and runs the tests (see README.md).
export MONO_IOMAP := all

.PHONY: all build test clean

all: build

build:
	dotnet build Kcms.slnx

test: build
	xvfb-run -a dotnet test Kcms.slnx --no-build

clean:
	rm -rf bin */obj examples/*/obj
