#!/usr/bin/env bash
# Test LAN, a stand-in for a real network: runs COMMAND in a network namespace ("the PC",
# 192.0.2.1/24) joined by a veth pair to another ("the devices", 192.0.2.2/24) where the device
# stand-in plays two Albevo devices. Nothing reaches this machine's own network.
# Usage: stubs/test-lan.sh COMMAND... (run as root, after dotnet build). Exits with COMMAND's status.
set -u
stubs=$(cd "$(dirname "$0")" && pwd)
pc=albevo-pc
dev=albevo-dev

remove_lan() {
    for ns in $pc $dev; do
        ip netns pids $ns 2>/dev/null | xargs -r kill 2>/dev/null
        ip netns del $ns 2>/dev/null
    done
}

remove_lan
set -e
ip netns add $pc
ip netns add $dev
ip link add veth-pc netns $pc type veth peer name veth-dev netns $dev
ip -n $pc addr add 192.0.2.1/24 dev veth-pc
ip -n $dev addr add 192.0.2.2/24 dev veth-dev
for ns in $pc $dev; do
    link=veth-${ns#albevo-}
    ip -n $ns link set lo up
    ip -n $ns link set $link up
    ip -n $ns route add 224.0.0.0/4 dev $link
done

export ALBEVO_STANDIN_LOG=$(mktemp)
ip netns exec $dev mono "$stubs/AlbevoDeviceStandIn/bin/Debug/net48/AlbevoDeviceStandIn.exe" \
    'SENSOR|192.0.2.2|00:11:22:33:44:55|hall|http://192.0.2.2/|yes' \
    'GATEWAY|192.0.2.2|00:11:22:33:44:66|cellar|http://192.0.2.2:8080/|no' > "$ALBEVO_STANDIN_LOG" 2>&1 &
for i in $(seq 100); do
    grep -q listening "$ALBEVO_STANDIN_LOG" && break
    sleep 0.1
done
set +e
grep -q listening "$ALBEVO_STANDIN_LOG" || { cat "$ALBEVO_STANDIN_LOG"; remove_lan; exit 1; }
ip netns exec $pc "$@"
status=$?
cat "$ALBEVO_STANDIN_LOG"
remove_lan
rm -f "$ALBEVO_STANDIN_LOG"
exit $status
