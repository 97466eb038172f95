#!/usr/bin/env bash
# Builds vdf, then runs vdf.exe under Mono as a user runs it, against the sample metabase.
set -u
cd "$(dirname "$0")/.."
dotnet build src -c Release -nologo -v q || exit 1
export METABASE=stubs/MetaBase.xml
passed=0 failed=0

vdf() {
    mono src/bin/Release/net48/vdf.exe "$@"
}

# check NAME CODE TEXT COMMAND...: COMMAND must exit with CODE and print TEXT.
check() {
    local name=$1 code=$2 text=$3 out rc
    shift 3
    out=$("$@" 2>&1)
    rc=$?
    if [ "$rc" = "$code" ] && [[ "$out" == *"$text"* ]]; then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        printf 'FAIL %s: exit %s\n%s\n' "$name" "$rc" "$out"
    fi
}

check help 0 "vdf virtualDirectoryName [/C]" vdf /?
check found 0 $'Path to virtual directory Docs:\nD:\\Docs' vdf dOCS
check "web directory" 0 $'NOTE: The specified directory was found, but it is of type IIsWebDirectory,\nnot type IIsWebVirtualDir; the physical path property for the directory\nis not available.  It will be assumed that the directory is located under\nthe root IIS virtual directory.\n\nPath to virtual directory images:\nC:\\Inetpub\\wwwroot\\images' vdf IMAGES
for name in Archive Shop ""; do
    check "not found '$name'" 1 "The specified virtual directory could not be found." vdf "$name"
done
METABASE=stubs/missing.xml check error 2 "An exception occurred trying to look up the virtual directory." vdf Docs

# The clipboard needs an X display and a clipboard manager to hold the text once vdf has exited.
Xvfb :42 -nolisten tcp >/dev/null 2>&1 &
xvfb=$!
export DISPLAY=:42
until xwininfo -root >/dev/null 2>&1; do sleep 0.1; done
eval "$(dbus-launch --sh-syntax)"
xfsettingsd --no-daemon --disable-wm-check >/dev/null 2>&1 &
manager=$!
until python3 -c 'import ctypes as c; x = c.CDLL("libX11.so.6"); x.XOpenDisplay.restype = c.c_void_p; d = c.c_void_p(x.XOpenDisplay(None))
exit(x.XGetSelectionOwner(d, x.XInternAtom(d, b"CLIPBOARD_MANAGER", 0)) == 0)'; do sleep 0.1; done
copy() {
    vdf "$@" && echo "Clipboard: [$(xclip -o -selection clipboard)]"
}
check clipboard 0 $'The path was copied to the clipboard.  (In a command prompt window, right-click\nto paste it.)\nClipboard: [D:\\Docs]' copy Docs /C
kill $manager $DBUS_SESSION_BUS_PID $xvfb

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
