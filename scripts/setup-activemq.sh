#!/bin/bash
# Enables the STOMP transport connector of Debian's ActiveMQ broker (instance "main") at the address of the App.config setting
# CeWConnectionQueue, enables the instance and (re)starts the broker, then waits until the connector listens.
set -e
cd "$(dirname "$0")/.."
address=$(sed -n 's#.*name="CeWConnectionQueue" value="tcp://\([^"]*\)".*#\1#p' 003_MPPAServer/App.config)
instance=/etc/activemq/instances-available/main
grep -q 'name="stomp"' $instance/activemq.xml ||
  sed -i "s#^\( *\)<transportConnector name=\"openwire\".*#&\n\1<transportConnector name=\"stomp\" uri=\"stomp://$address\"/>#" $instance/activemq.xml
ln -sfn $instance /etc/activemq/instances-enabled/main
service activemq restart >/dev/null
for i in $(seq 1 60); do (exec 3<>/dev/tcp/${address%:*}/${address#*:}) 2>/dev/null && exit 0; sleep 1; done
echo "ActiveMQ's STOMP connector does not listen on $address" >&2
exit 1
