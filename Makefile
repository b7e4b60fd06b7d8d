# Builds the three parts, the examples, the tests and the stand-ins in stubs/.
export LD_LIBRARY_PATH := $(CURDIR)/stubs
export NXPRDLIB_FIELD ?= $(CURDIR)/stubs/field.txt
NUGET := $(shell dotnet nuget locals global-packages --list | sed -n "s/^global-packages: //p")
STUBS := stubs/libcoredll.so stubs/libCoredll.so stubs/libNxpRdLib.so

.PHONY: build test run
build: $(STUBS)
	dotnet build HFRFID.slnx -c Release

stubs/lib%.so: stubs/%.c
	gcc -shared -fPIC -Wall -O2 -o $@ $< -lpthread

# PowerMonitor asks for "Coredll.dll": the same library under that name.
stubs/libCoredll.so: stubs/libcoredll.so
	ln -sf libcoredll.so $@

test: build
	xvfb-run -a mono $(NUGET)xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Release/net48/Tests.dll -parallel none

run: build
	mono 001_HFRFIDDevice/bin/Release/net48/HF_RFID_Device.exe
