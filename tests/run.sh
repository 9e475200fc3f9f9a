#!/usr/bin/env bash
# Builds agent.exe, runs it under Mono the way a user does and checks what it prints.
set -u
cd "$(dirname "$0")/.."
dotnet build src -c Release -nologo -v q || exit 1
agent=$PWD/src/bin/Release/net48/agent.exe
tmp=$(mktemp -d); trap 'chmod -R u+rwx "$tmp"; rm -rf "$tmp"' EXIT
chmod 755 "$tmp"
export LC_ALL=C
passed=0 failed=0
check() { # name, then a condition on $out
    if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; echo "$out"; fi
}
has() { grep -qE -- "$1" <<< "$out"; }
hasall() { local p; for p; do has "$p" || return 1; done; }

out=$(mono "$agent" -? -q)
check "-? prints the usage and every option" "hasall '^Usage:' '^-n ' '^-p ' '^-s ' '^-d ' '^-e ' '^-q ' '^-\? '"
out=$(mono "$agent" -x -q)
check "an unknown switch prints the help" "has '^Usage:'"

out=$(mono "$agent" -n -q)
check "-n prints the machine name and time" 'has "^INAUDIT $(uname -n) [0-9]{1,2}:[0-9]{2}"'

out=$(mono "$agent" -p -q)
check "-p lists the agent's own process" "hasall '^All Running Programs$' '^agent$'"

out=$(mono "$agent" -d -q)
check "-d prints the drives with their sizes" "hasall '^All Logical Drives$' '^Letter:/$' '^Free:[0-9]+$' '^Size:[0-9]+$'"

out=$(mono "$agent" -d -n -quiet)
check "switches print in fixed order; -quiet acts as -q" \
    '[ "$(grep -m1 -oE "^(INAUDIT|All Logical)" <<< "$out")" = INAUDIT ] && ! has Press'

cp -r stubs/registry "$tmp/registry"
out=$(MONO_REGISTRY_PATH="$tmp/registry" mono "$agent" -s -q | sort)
want=$'\nAll Installed Programs\nSample Notes Editor 2.1\nSample Runtime Library'
check "-s lists each product with a DisplayName and skips the others" '[ "$out" = "$want" ]'

cp "$agent" "$tmp/agent.exe"
cd "$tmp"
out=$(mono agent.exe -e -q; echo "rc=$?")
check "-e with no c:\\ folder says so and goes on" "hasall '^Could not find a part of the path' '^rc=0$'"

mkdir -p 'c:\/Windows' 'c:\/Program Files/App' 'c:\/Locked/Sub' 'c:\/Zeta'
touch 'c:\/boot.exe' 'c:\/Windows/notepad.exe' 'c:\/Program Files/App/app.exe' 'c:\/Program Files/App/readme.txt' \
      'c:\/Locked/Sub/hidden.exe' 'c:\/Zeta/last.exe'
out=$(mono agent.exe -e -q | sort)
want=$'c:\\/Locked/Sub/hidden.exe\nc:\\/Program Files/App/app.exe\nc:\\/Windows/notepad.exe\nc:\\/Zeta/last.exe\nc:\\/boot.exe'
check "-e lists the top-level and nested .exe files only" '[ "$out" = "$want" ]'

chmod 000 'c:\/Locked'
as_user=(); [ "$(id -u)" = 0 ] && as_user=(setpriv --reuid=nobody --regid=nogroup --clear-groups)
out=$("${as_user[@]}" mono agent.exe -e -q 2>&1)
check "-e prints an unreadable folder's message and searches the others" \
    'hasall "^Access to the path .*Locked.* is denied" "Zeta/last.exe" "Windows/notepad.exe" "App/app.exe" && ! has hidden.exe'

out=$( (printf x; sleep 5) | timeout 3 mono agent.exe -n; echo "rc=$?")
check "without -q the prompt ends after one key" "hasall '^INAUDIT ' '^Press Any Key to Exit$' '^rc=0$'"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
