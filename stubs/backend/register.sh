#!/bin/sh
# Stand-in for the backend installer's registration: writes the registry keys that the middleware
# reads to find an installed backend (src/VMxBackendConstants.cs, VMxBackendManagerImpl) and the
# front end's version (VMxLicenseService) into Mono's file-based registry. MONO_REGISTRY_PATH names
# its folder; unset, Mono uses its machine store /etc/mono/registry (needs root).
#
#   HKLM\SOFTWARE\Siemens\Automation\_InstalledSW\SINUMERIK_CNC-SW_6.20
#     Global                        Path = BACKENDDIR (templates/ is below it)
#     EditionMain\PrivateProperties ADDITIONALPATHPART_INTERNAL = "" (vmxbackend.xml is in BACKENDDIR)
#                                   FAMILY_INTERNAL = 840D sl, VERSION_INTERNAL = 06.20.00.00.000,
#                                   DISPLAYVERSION_INTERNAL = 6.20
#   HKLM\SOFTWARE\Wow6432Node\Siemens\Automation\_InstalledSW\{CreateMyVirtualMachine,RunMyVirtualMachine}
#     EditionMain\PrivateProperties DISPLAYVERSION_INTERNAL = 6.20
#
# Usage: register.sh BACKENDDIR   (the folder holding vmxbackend.xml, e.g. app/bin/Debug/net48/backend)
set -eu

if [ $# -ne 1 ] || [ ! -f "$1/vmxbackend.xml" ]; then
    echo "usage: $0 BACKENDDIR (the folder holding vmxbackend.xml)" >&2
    exit 2
fi

REGISTER_BACKEND_DIR=$(cd "$1" && pwd)
export REGISTER_BACKEND_DIR

csharp -e '
var lm = Microsoft.Win32.Registry.LocalMachine;
var backend = @"SOFTWARE\Siemens\Automation\_InstalledSW\SINUMERIK_CNC-SW_6.20";
using (var key = lm.CreateSubKey(backend + @"\Global"))
{
    key.SetValue("Path", System.Environment.GetEnvironmentVariable("REGISTER_BACKEND_DIR"));
}
using (var key = lm.CreateSubKey(backend + @"\EditionMain\PrivateProperties"))
{
    key.SetValue("ADDITIONALPATHPART_INTERNAL", "");
    key.SetValue("FAMILY_INTERNAL", "840D sl");
    key.SetValue("VERSION_INTERNAL", "06.20.00.00.000");
    key.SetValue("DISPLAYVERSION_INTERNAL", "6.20");
}
foreach (var app in new[] { "CreateMyVirtualMachine", "RunMyVirtualMachine" })
{
    using (var key = lm.CreateSubKey(@"SOFTWARE\Wow6432Node\Siemens\Automation\_InstalledSW\" + app + @"\EditionMain\PrivateProperties"))
    {
        key.SetValue("DISPLAYVERSION_INTERNAL", "6.20");
    }
}
using (var key = lm.OpenSubKey(backend + @"\Global"))
{
    print("registered backend 6.20 at " + key.GetValue("Path"));
}
'
