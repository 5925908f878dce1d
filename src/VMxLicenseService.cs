/*
 * Manages product licenses through a license handler that is connected at construction with a
 * short application code and a version read from the registry. AnotherAppName from the start info
 * decides every key: the main key for the running application, and an ordered list of optional
 * keys that puts that application's own keys first. Clients grant, check and free licenses through
 * the public methods. A shutdown event routed to OnVCEvent leaves the main license and then frees
 * any optional ones. A failed step is traced and reported as false rather than thrown.
 */
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using System.Collections.Generic;
using System.ServiceModel;

namespace Siemens.VirtualPlatform.Middleware
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single, IgnoreExtensionDataObject = true)]
    [MWErrorBehavior(typeof(MWServiceErrorHandler))]
    public class VMxLicenseService : IMWLicenseService, IVMxLicenseServiceV1, IVMxEventListener
    {
        /// <summary>
        /// Assigned once in the constructor; every public operation forwards keys to it.
        /// </summary>
        private VMxFlexLmLicenseHandler _licenseHandler = null;
        /// <summary>
        /// Must not be null, because the key and version lookups read its AnotherAppName without a
        /// check.
        /// </summary>
        private MWStartInfo _mwStartInfo = null;

        public VMxLicenseService(MWStartInfo mwStartInfo)
        {
            _licenseHandler = new VMxFlexLmLicenseHandler();
            _mwStartInfo = mwStartInfo;

            InitLicenseHandler();
        }

        /// <summary>
        /// Connects the handler only when both a version and a known application name are found.
        /// Otherwise it returns after tracing, which leaves the handler unconnected while later
        /// calls still reach it.
        /// </summary>
        private void InitLicenseHandler()
        {
            string version = GetDisplayVersion();
            if (version == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "No version found!");
                return;
            }

            // Maps the two recognised AnotherAppName values to the short codes "cmvm" and "rmvm"
            // that are passed to Connect; any other name stops initialisation.
            string app = "";
            if (_mwStartInfo.AnotherAppName == "CreateMyVirtualMachine")
            {
                app = "cmvm";
            }
            else if (_mwStartInfo.AnotherAppName == "RunMyVirtualMachine")
            {
                app = "rmvm";
            }
            else
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "unknown application: \""+ _mwStartInfo.AnotherAppName + "\"!");
                return;
            }
            _licenseHandler.Connect(app, version);

            VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "licenseHandler connect with \"" + _mwStartInfo.AnotherAppName + "\" and \"" + version + "\"");
        }

        /// <summary>
        /// Reads the DISPLAYVERSION_INTERNAL string from the registry subkey for the running
        /// application, a path under Wow6432Node. It returns null for an unknown application or a
        /// failed read, and that null makes InitLicenseHandler skip Connect.
        /// </summary>
        private string GetDisplayVersion()
        {
            VCRegistryHelper helper = new VCRegistryHelper();
            string path = string.Empty;
            if (_mwStartInfo.AnotherAppName == "CreateMyVirtualMachine")
            {
                path = @"SOFTWARE\Wow6432Node\Siemens\Automation\_InstalledSW\CreateMyVirtualMachine\EditionMain\PrivateProperties";
            }
            else if (_mwStartInfo.AnotherAppName == "RunMyVirtualMachine")
            {
                path = @"SOFTWARE\Wow6432Node\Siemens\Automation\_InstalledSW\RunMyVirtualMachine\EditionMain\PrivateProperties";
            }
            else
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "unknown app!");
                return null;
            }
            IVCResult<string> result = helper.ReadLocalMachineSubKeyString(path, "DISPLAYVERSION_INTERNAL");
            if (!result.Succeeded)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to read Version!");
                return null;
            }
            return result.Value;
        }

        /// <summary>
        /// Only the shutdown event is acted on and every other event type is ignored; a failed
        /// release is traced but not propagated.
        /// </summary>
        public void OnVCEvent(object sender, IVMxEventArgsV1 args)
        {
            if (args == null || args.Event == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Invalid event args!");
                return;
            }

            VMxEventTypeEnum type = args.Event.EventType;
            if (type == VMxEventTypeEnum.VMxEventType_ShutdownApplication)
            {
                if (!FreeLicensesAndDisconnectFlexLM())
                {
                    VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't free license!");
                }
            }
        }

        /// <summary>
        /// Checks the main key of the running application; for an unknown application the key is
        /// null and the check returns false.
        /// </summary>
        public bool IsLicensed()
        {
            string mainKey = GetMainLicenseKey();
            return CheckIfLicenseIsUsed(mainKey);
        }

        /// <summary>
        /// Walks the ordered keys and returns true at the first active one. A failed status query
        /// ends the search with false, so an active key later in the list is not reached.
        /// </summary>
        public bool IsOptionalLicenseGranted(VMxOptionalLicenseTypeEnum licenseTypeEnum)
        {
            if (_licenseHandler == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access license controller!");
                return false;
            }

            List<string> licenseKeys = GetOptionalLicenseKey(licenseTypeEnum);
            if (licenseKeys == null || licenseKeys.Count == 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get optional license key!");
                return false;
            }

            foreach (string key in licenseKeys)
            {
                VCResult<bool> result = _licenseHandler.IsLicenseActive(key);
                if (!result.Succeeded)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Failed to check license status!");
                    return false;
                }

                if (result.Value == true)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Inf(), "license \"" + key + "\" granted!");
                    return true;
                }
            }
            SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No license could be acquired!");
            return false;
        }

        /// <summary>
        /// Maps the enum to a key regardless of the running application, unlike GetMainLicenseKey.
        /// Any other value yields null, which CheckIfLicenseIsUsed turns into false.
        /// </summary>
        private string GetLicenseKey(VMxBasicLicenseTypeEnum licenseTypeEnum)
        {
            if(licenseTypeEnum == VMxBasicLicenseTypeEnum.RmVM)
            {
                return "rmvm_operate";
            }
            else if (licenseTypeEnum == VMxBasicLicenseTypeEnum.CmVM)
            {
                return "cmvm_operate";
            }
            return null;
        }

        /// <summary>
        /// Builds the ordered candidate keys for an optional license, with the running
        /// application's own key first. For Option3D under the second recognised application name,
        /// the list is rmvm_3d, then cmvm_3d. Unknown applications and unhandled option types give
        /// an empty list, which every caller treats as failure.
        /// </summary>
        private List<string> GetOptionalLicenseKey(VMxOptionalLicenseTypeEnum licenseTypeEnum)
        {
            List<string> keys = new List<string>();
            if (licenseTypeEnum == VMxOptionalLicenseTypeEnum.Option3D)
            {
                if (_mwStartInfo.AnotherAppName == "CreateMyVirtualMachine")
                {
                    keys.Add("cmvm_3d");
                    keys.Add("rmvm_3d");
                    return keys;
                }
                else if (_mwStartInfo.AnotherAppName == "RunMyVirtualMachine")
                {
                    keys.Add("rmvm_3d");
                    keys.Add("cmvm_3d");
                    return keys;
                }
                else
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "unknown frontend!");
                    return new List<string>();
                }
            }
            else if (licenseTypeEnum == VMxOptionalLicenseTypeEnum.OptionSimIt)
            {
                // The connector key always comes first, ahead of the two open keys ordered by
                // application.
                keys.Add("cmvm_simit_connector");

                if (_mwStartInfo.AnotherAppName == "CreateMyVirtualMachine")
                {
                    keys.Add("cmvm_open");
                    keys.Add("rmvm_open");
                    return keys;
                }
                else if (_mwStartInfo.AnotherAppName == "RunMyVirtualMachine")
                {
                    keys.Add("rmvm_open");
                    keys.Add("cmvm_open");
                    return keys;
                }
                else
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "unknown frontend!");
                    return new List<string>();
                }
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Enters the main module for the running application; the grant succeeds exactly when
        /// EnterModule does.
        /// </summary>
        public bool GrantLicense()
        {
            if (_licenseHandler == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access license handler!");
                return false;
            }

            string key = GetMainLicenseKey();
            if (key == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "getting licenskey failed!");
                return false;
            }

            if (!_licenseHandler.EnterModule(key))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "grant license \"" + key + "\" failed!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the candidates in order and stops at the first EnterModule that succeeds, so one
        /// call takes at most one key. Example: OptionSimIt under the first recognised name tries
        /// cmvm_simit_connector, then cmvm_open, then rmvm_open.
        /// </summary>
        public bool GrantOptionalLicense(VMxOptionalLicenseTypeEnum licenseTypeEnum)
        {
            if (_licenseHandler == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access license handler!");
                return false;
            }

            List<string> licenseKeys = GetOptionalLicenseKey(licenseTypeEnum);
            if(licenseKeys == null || licenseKeys.Count == 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get optional license key!");
                return false;
            }

            foreach (string key in licenseKeys)
            {
                if (_licenseHandler.EnterModule(key))
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Inf(), "license \"" + key + "\" granted!");
                    return true;
                }
            }            
            SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No license could be acquired!");
            return false;
        }

        /// <summary>
        /// Releases the first candidate that is active and whose LeaveModule succeeds; an active
        /// key that cannot be left is skipped in favour of the next one. It returns false when
        /// nothing was freed, including when no candidate was active. It also stops at the first
        /// failed status query.
        /// </summary>
        public bool FreeOptionalLicense(VMxOptionalLicenseTypeEnum licenseTypeEnum)
        {
            if (_licenseHandler == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access license handler!");
                return false;
            }

            List<string> licenseKeys = GetOptionalLicenseKey(licenseTypeEnum);
            if (licenseKeys == null || licenseKeys.Count == 0)
            {
                SLBTracer.Trace(SLBTraceLevelProvider.Err(), "Could not get optional license key!");
                return false;
            }
            foreach (string key in licenseKeys)
            {
                VCResult<bool> result = _licenseHandler.IsLicenseActive(key);
                if (!result.Succeeded)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Err(), "failed to check licxense status!");
                    return false;
                }

                if (result.Value == true)
                {
                    SLBTracer.Trace(SLBTraceLevelProvider.Inf(), "license \"" + key + "\" is active and will be released....");
                    if (_licenseHandler.LeaveModule(key))
                    {
                        return true;
                    }
                }
            }
            SLBTracer.Trace(SLBTraceLevelProvider.Err(), "No license could be freed!");
            return false;
        }

        /// <summary>
        /// Runs on shutdown. The main key is left first, and if that fails the optional licenses
        /// are not freed at all. The results of freeing the two optional types are ignored, so true
        /// means only that the main module was left.
        /// </summary>
        private bool FreeLicensesAndDisconnectFlexLM()
        {
            if (_licenseHandler == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access license handler!");
                return false;
            }

            string key = GetMainLicenseKey();
            if (key == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "getting licenskey failed!");
                return false;
            }

            if (!_licenseHandler.LeaveModule(key))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "leaving module \"" + key + "\" failed!");
                return false;
            }

            // free optional licenses
            FreeOptionalLicense(VMxOptionalLicenseTypeEnum.Option3D);
            FreeOptionalLicense(VMxOptionalLicenseTypeEnum.OptionSimIt);
            return true;
        }

        /// <summary>
        /// Public check for a given basic license type, routed through the string overload.
        /// </summary>
        public bool CheckIfLicenseIsUsed(VMxBasicLicenseTypeEnum licenseTypeEnum)
        {
            string licenseString = GetLicenseKey(licenseTypeEnum);
            return CheckIfLicenseIsUsed(licenseString);
        }

        /// <summary>
        /// Returns the handler's active flag for the key; a missing handler, a null key or a failed
        /// query all yield false.
        /// </summary>
        private bool CheckIfLicenseIsUsed(string licenseString)
        {
            if (_licenseHandler == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "Can't access license controller!");
                return false;
            }

            if (licenseString == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "unknown license!");
                return false;
            }

            VCResult<bool> result = _licenseHandler.IsLicenseActive(licenseString);
            if (!result.Succeeded)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "failed to check license!");
                return false;
            }
            return result.Value;
        }

        /// <summary>
        /// Main key derived from AnotherAppName. Any other name gives null, which GrantLicense and
        /// FreeLicensesAndDisconnectFlexLM reject.
        /// </summary>
        private string GetMainLicenseKey()
        {
            if (_mwStartInfo.AnotherAppName == "CreateMyVirtualMachine")
            {
                return "cmvm_operate";
            }
            else if (_mwStartInfo.AnotherAppName == "RunMyVirtualMachine")
            {
                return "rmvm_operate";
            }
            else
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "unknown frontend!");
                return null;
            }
        }
    }
}
