#!/bin/sh
# Sample host data: Windows itself is missing here, so this makes three user profiles for
# ProfileTool to list. Their folders go into $1 (default /tmp/ProfileTool-profiles); their
# ProfileList keys go into Mono's registry (MONO_REGISTRY_PATH when set, else Mono's default).
set -e
profiles=${1:-/tmp/ProfileTool-profiles}
list="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/windows nt/currentversion/profilelist"
domain=s-1-5-21-1004336348-1177238915-682003330

# make_profile NAME RID VALUES...: a profile folder and its ProfileList key
make_profile()
{
	name=$1 rid=$2
	shift 2
	mkdir -p "$profiles/$name/Desktop" "$profiles/$name/Documents" "$list/$domain-$rid"
	echo "registry hive of $name" > "$profiles/$name/ntuser.dat"
	printf '[.ShellClassInfo]\r\n' > "$profiles/$name/ntuser.ini"
	echo "Notes of $name." > "$profiles/$name/Desktop/notes.txt"
	head -c 20000 /dev/zero > "$profiles/$name/Documents/report.doc"
	{
		echo "<values>"
		echo "<value name=\"ProfileImagePath\" type=\"string\">$profiles/$name</value>"
		printf "%s\n" "$@"
		echo "</values>"
	} > "$list/$domain-$rid/values.xml"
}

make_profile kiosk 1001 '<value name="State" type="int">1</value>'
make_profile alice 1002 '<value name="State" type="int">0</value>' \
	'<value name="CentralProfile" type="string">\\fileserver\profiles\alice</value>' \
	'<value name="UserPreference" type="int">1</value>'
make_profile bob 1003 '<value name="State" type="int">0</value>'
