#!/bin/bash
# Runs the built service under mono-service against the real watch list, real processes and Mono's local
# event log, one short test a job. Needs root (the list lies in /usr/share/DaldaRex). Last line: "N passed, N failed".
EXE=$(readlink -f "${1:-src/bin/Release/net48/WindowsService1.exe}")
LIST=/usr/share/DaldaRex/CSTS.xml
W=$(mktemp -d /tmp/ws1test.XXXXXX)
export MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$W/log
passed=0 failed=0
mkdir -p /usr/share/DaldaRex $W/bin
[ -e $LIST ] && mv $LIST $W/saved.xml
cleanup() { kill -9 $(pgrep -f "$W/") 2>/dev/null; rm -f $LIST; [ -e $W/saved.xml ] && mv $W/saved.xml $LIST; rm -rf $W; }
trap cleanup EXIT

# A watched program NAME: a copy of sleep at $W/bin/NAME, started by the script $W/NAME (see ../shared/NOTES.md).
prog() { cp /bin/sleep $W/bin/$1; printf '#!/bin/sh\nexec %s 600\n' $W/bin/$1 > $W/$1; chmod +x $W/$1; }
entry() { echo "<p name=\"$1\"><exepath>$W/$1</exepath><targetstatus>$2</targetstatus><pid>$3</pid><timeout>$4</timeout><currentstatus>0</currentstatus>${5:+<subprocess>$5</subprocess>}</p>"; }
run() { $W/bin/$1 600 & disown; }  # a child of this shell, so reaped at once when killed
alive() { [ -e /proc/$1 ] && ! grep -q ') Z' /proc/$1/stat 2>/dev/null; }
log() { cat $W/log/Application/*.log 2>/dev/null | grep -cF "$1"; }
val() { python3 -c 'import sys,xml.etree.ElementTree as E; print(E.parse(sys.argv[1]).find("*[@name=\"%s\"]/%s" % tuple(sys.argv[2:])).text)' $LIST $1 $2 2>/dev/null; }
t() {  # t NAME CONDITION: polls CONDITION for up to 15 s
  for i in $(seq 30); do eval "$2" && { passed=$((passed + 1)); return; }; sleep 0.5; done
  failed=$((failed + 1)); echo "FAIL: $1"
}

mono-service --no-daemon -l:$W/lock "$EXE" > $W/out 2>&1 & SVC=$!
t "start is logged" '[ $(log "DaldaRex was started.") = 1 ]'
t "with no watch list each tick logs a Service Error and the service goes on" '[ $(log "Service Error: ") -ge 2 ] && alive $SVC'

for p in keep dup old oldsub new newsub; do prog $p; done
run dup; DUP1=$!; run dup; DUP2=$!
run old; OLD=$!; run oldsub; OLDSUB=$!
run new; NEW=$!; run newsub; NEWSUB=$!
{ echo '<processes>'; entry keep 1 -1 0; entry dup 1 $DUP1 0
  entry old 0 $OLD 20000101000000 oldsub; entry new 0 $NEW 20991231235959 newsub; echo '</processes>'; } > $LIST.new
mv $LIST.new $LIST

t "keep running: started from exepath, pid and currentstatus written back" \
  'K=$(val keep pid); [ "$K" -gt 0 ] && [ "$(cat /proc/$K/comm)" = keep ] && [ "$(val keep currentstatus)" = 1 ]'
t "duplicates: the extra copy is killed, the recorded one left" '! alive $DUP2 && alive $DUP1'
t "expiry: expired program and subprocess killed, timeout 0 and pid -1; one not yet expired left" \
  '! alive $OLD && ! alive $OLDSUB && [ "$(val old timeout)" = 0 ] && [ "$(val old pid)" = -1 ] && alive $NEW && alive $NEWSUB'

kill -USR1 $SVC
t "pause is logged" '[ $(log "was paused.") = 1 ]'
run dup; DUP3=$!
sleep 4  # more than one tick
t "while paused nothing is killed" 'alive $DUP3'
kill -USR2 $SVC
# The last check waits until the list is written back and steady, so that no tick is saving it when stop loads it.
t "continue is logged and the work goes on" \
  '[ $(log "DaldaRex was continued.") = 1 ] && ! alive $DUP3 && alive $DUP1 && [ "$(val dup currentstatus)" = 1 ]'

kill $SVC
t "stop kills every listed program and subprocess, writes pid -1 and is logged" \
  '[ $(log "DaldaRex was stopped.") = 1 ] && ! alive $SVC && ! alive $K && ! alive $DUP1 && ! alive $NEW && ! alive $NEWSUB && [ $(grep -c "<pid>-1</pid>" $LIST) = 4 ]'

mono "$EXE" /i; mono "$EXE" /u
t "install reaches its code and logs (under Mono, its error entry)" '[ $(log "Error installing DaldaRex.") = 1 ]'
t "uninstall reaches its code and logs (under Mono, its error entry)" '[ $(log "Error uninstalling DaldaRex.") = 1 ]'

echo "$passed passed, $failed failed"
[ $failed = 0 ]
