#!/usr/bin/env bash
# Builds the program and runs every test: installs the test certificate, starts CUPS with the
# PDF printer, then runs the xunit project under Mono with a display.
set -e
cd "$(dirname "$0")/.."
bash tests/certificado.sh
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF
DOTNET_CLI_UI_LANGUAGE=en LANG=pt_BR.UTF-8 MONO_IOMAP=all xvfb-run -a dotnet test tests/NF-e.Tests.csproj "$@"
