#!/bin/bash
# Starts the instrument program on this machine the way the device would run it.
#   ./start.sh             the touch-screen application (Agilent.Instrumentation.Framework.Core.exe)
#   ./start.sh remotecan   the TCP-to-CAN bridge (Agilent.Exquisitor.Compact.RemoteCAN.exe)
# Build first: dotnet build Instrument.sln
#
# The device keeps its data on flash folders named from the drive root ("/" + AppRootFolder and
# USBRootFolder of Settings/AppSetting.xml, plus "/Storage Card" for the RemoteCAN copy). Here they
# are folders under build/bin/device, linked at the root so the program keeps its own paths.
# The screen is an Xvfb display of the size the dialog folders are made for (UI/1024x600).
# Environment: DISPLAY_NUM (default: the first free one from 99), SCREEN (default 1024x600),
# KEEP_X=1 to use the running display DISPLAY_NUM.
set -e

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
BIN="$ROOT/build/bin"
DEVICE="$BIN/device"
SCREEN="${SCREEN:-1024x600}"
if [ -z "$DISPLAY_NUM" ]; then
	DISPLAY_NUM=99
	while [ -e "/tmp/.X$DISPLAY_NUM-lock" ]; do
		DISPLAY_NUM=$((DISPLAY_NUM + 1))
	done
fi

if [ ! -f "$BIN/Agilent.Instrumentation.Framework.Core.exe" ]; then
	echo "build/bin has no Agilent.Instrumentation.Framework.Core.exe: run 'dotnet build Instrument.sln' first" >&2
	exit 1
fi

# Text of one element of AppSetting.xml (first match).
setting() {
	sed -n "s:.*<$1>\(.*\)</$1>.*:\1:p" "$BIN/Settings/AppSetting.xml" | head -n 1
}

# Device storage: the board type picks the Kontron or Lobster folder names, as SettingLoader does.
if grep -q '<KontronBoard Enable="true"' "$BIN/Settings/AppSetting.xml"; then
	BOARD=KontronBoard
else
	BOARD=LobsterBoard
fi
for name in "$(setting ${BOARD}AppRootFolder)" "$(setting ${BOARD}USBRootFolder)" "Storage Card"; do
	[ -n "$name" ] || continue
	mkdir -p "$DEVICE/$name"
	if [ -L "/$name" ]; then
		ln -sfn "$DEVICE/$name" "/$name"
	elif [ ! -e "/$name" ]; then
		ln -s "$DEVICE/$name" "/$name"
	fi
done

# The programs as the device keeps them on its storage card: the core, where RemoteCAN's Exit starts
# it, and the bridge, where the core's remote command remotecan starts it (as RemoteCAN.EXE). Each is a
# folder of links to build/bin's files (build/bin/device left out, so no link loops).
for folder in Agilent.Instrumentation.Framework.Core RemoteCAN; do
	mkdir -p "$DEVICE/Storage Card/$folder"
	for file in "$BIN"/*; do
		[ "$file" = "$DEVICE" ] || ln -sfn "$file" "$DEVICE/Storage Card/$folder/"
	done
done
ln -sfn "$BIN/Agilent.Exquisitor.Compact.RemoteCAN.exe" \
	"$DEVICE/Storage Card/RemoteCAN/Agilent.Exquisitor.Compact.RemoteCAN.EXE"

# The network adapter's TCP/IP key (HKLM\Comm\<adapter>\Parms\TcpIp) that the LAN settings page
# reads and writes, for this machine's first IPv4 adapter, in Mono's file registry (key folders in
# lower case).
ADAPTER="$(ip -o -4 addr show 2>/dev/null | awk '$2 != "lo" {print $2; exit}')"
if [ -n "$ADAPTER" ]; then
	REGKEY="/etc/mono/registry/LocalMachine/comm/$(echo "$ADAPTER" | tr A-Z a-z)/parms/tcpip"
	if [ ! -f "$REGKEY/values.xml" ]; then
		CIDR="$(ip -o -4 addr show dev "$ADAPTER" | awk '{print $4; exit}')"
		GATEWAY="$(ip -4 route show default 2>/dev/null | awk '{print $3; exit}')"
		BITS="${CIDR#*/}"
		MASKNUM=$(( (0xFFFFFFFF << (32 - BITS)) & 0xFFFFFFFF ))
		MASK="$(( MASKNUM >> 24 & 255 )).$(( MASKNUM >> 16 & 255 )).$(( MASKNUM >> 8 & 255 )).$(( MASKNUM & 255 ))"
		mkdir -p "$REGKEY"
		cat > "$REGKEY/values.xml" <<EOF
<values>
<value name="EnableDHCP" type="int">1</value>
<value name="IpAddress" type="string-array"><string>${CIDR%/*}</string></value>
<value name="Subnetmask" type="string-array"><string>$MASK</string></value>
<value name="DefaultGateway" type="string-array"><string>${GATEWAY:-0.0.0.0}</string></value>
<value name="DhcpServer" type="string">${GATEWAY:-0.0.0.0}</value>
</values>
EOF
	fi
fi

# The device's shell folders key (HKLM\System\Explorer\Shell Folders), whose folders
# Core.FileIO.Directory keeps as protected paths, in Mono's file registry.
SHELLKEY="/etc/mono/registry/LocalMachine/system/explorer/shell folders"
if [ ! -f "$SHELLKEY/values.xml" ]; then
	mkdir -p "$SHELLKEY"
	cat > "$SHELLKEY/values.xml" <<'EOF'
<values>
<value name="Application Data" type="string">\Application Data</value>
<value name="Desktop" type="string">\Windows\Desktop</value>
<value name="Favorites" type="string">\Windows\Favorites</value>
<value name="Fonts" type="string">\Windows\Fonts</value>
<value name="My Documents" type="string">\My Documents</value>
<value name="Programs" type="string">\Windows\Programs</value>
<value name="Recent" type="string">\Windows\Recent</value>
<value name="Startup" type="string">\Windows\StartUp</value>
</values>
EOF
fi

# The screen: a running display is used as it is when KEEP_X=1, otherwise Xvfb is started.
export DISPLAY=":$DISPLAY_NUM"
XVFB_PID=""
if [ "$KEEP_X" != "1" ]; then
	echo "screen $SCREEN on display $DISPLAY (import -display $DISPLAY -window root shot.png)"
	Xvfb "$DISPLAY" -screen 0 "${SCREEN}x24" -nolisten tcp >/dev/null 2>&1 &
	XVFB_PID=$!
	trap '[ -n "$XVFB_PID" ] && kill "$XVFB_PID" 2>/dev/null' EXIT
	for i in $(seq 50); do
		[ -e "/tmp/.X$DISPLAY_NUM-lock" ] && [ -S "/tmp/.X11-unix/X$DISPLAY_NUM" ] && break
		kill -0 "$XVFB_PID" 2>/dev/null || { echo "Xvfb could not start on $DISPLAY" >&2; exit 1; }
		sleep 0.2
	done
	sleep 0.5
fi

# The device starts programs from the drive root; relative storage paths resolve from there.
cd /
STATUS=0
if [ "$1" = "remotecan" ]; then
	mono "$BIN/Agilent.Exquisitor.Compact.RemoteCAN.exe" || STATUS=$?
else
	mono "$BIN/Agilent.Instrumentation.Framework.Core.exe" || STATUS=$?
fi
# The bridge's Exit and the core's remotecan command each start the other program from the storage
# card and kill their own process; the screen stays while a program started that way runs.
while pgrep -f "/Storage Card/(Agilent.Instrumentation.Framework.Core|RemoteCAN)/" >/dev/null; do
	STATUS=0
	sleep 1
done
exit $STATUS
