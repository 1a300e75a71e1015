#!/bin/sh
# The test LAN (stand-in for a network with devices): namespace pulsar-pc, where the program runs,
# with two adapters on subnets of their own, each leading to a namespace with one PulsarDevice.
# Usage, as root after the build: stubs/lan.sh up | down
cd "$(dirname "$0")"

device() { # number MAC name firmware
    ip netns add pulsar-dev$1
    ip link add pc$1 netns pulsar-pc type veth peer name dev$1 netns pulsar-dev$1
    ip -n pulsar-pc addr add 10.99.$1.1/24 dev pc$1
    # Mono lists an adapter as multicast-capable only when it has a multicast address of its own.
    ip -n pulsar-pc addr add 239.255.99.$1/32 dev pc$1 autojoin
    ip -n pulsar-dev$1 addr add 10.99.$1.2/24 dev dev$1
    ip -n pulsar-pc link set pc$1 up
    ip -n pulsar-dev$1 link set dev$1 up
    ip netns exec pulsar-dev$1 mono bin/Release/PulsarDevice.exe "$2" "$3" "$4" >/dev/null 2>&1 &
}

case "$1" in
up)
    ip netns list | grep -q '^pulsar-pc' && exit 0
    ip netns add pulsar-pc
    ip -n pulsar-pc link set lo up
    device 1 00-1A-2B-3C-4D-5E "Пульсар   М" "v2.17"
    device 2 00-1A-2B-3C-4D-6F "Пульсар-Т" "v3.01"
    ;;
down)
    for ns in pulsar-dev1 pulsar-dev2 pulsar-pc; do
        ip netns pids $ns 2>/dev/null | xargs -r kill
        ip netns del $ns 2>/dev/null
    done
    ;;
*)
    echo "usage: $0 up|down" >&2; exit 1
    ;;
esac
