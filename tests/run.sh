#!/bin/bash
# Builds everything and runs all tests under Xvfb; ends with the plain line "N passed, N failed".
set -o pipefail
cd "$(dirname "$0")/.."
rm -rf TestResults
dotnet build PQA_PC.sln -c Release -v q -nologo || exit 1
MONO_IOMAP=all xvfb-run -a dotnet test PQA_PC.sln -c Release --no-build --logger "trx;LogFileName=results.trx" --results-directory TestResults
rc=$?
python3 - <<'PY' || exit 1
import glob, re, sys
f = glob.glob("TestResults/*.trx")
if not f:
    print("0 passed, 0 failed"); sys.exit(1)
c = re.search(r'<Counters [^>]*', open(f[0], encoding="utf-8-sig").read()).group(0)
n = lambda k: int(re.search(k + r'="(\d+)"', c).group(1))
print(f"{n('passed')} passed, {n('failed')} failed")
sys.exit(0 if n('failed') == 0 and n('passed') > 0 else 1)
PY
exit $rc
