namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// Registry key and value names and file names used to find installed backends.
    /// </summary>
    internal static class VMxBackendConstants
    {
        /// <summary>
        /// Part of registry subkey entry for installed backend components
        /// e.g. "SINUMERIK_CNC-SW_020.05.19.01.00"
        /// </summary>
        public const string SUBKEY_NAME_PART = @"SINUMERIK_CNC-SW";

        /// <summary>
        /// Name of xml file containing backend config view
        /// Path is main installation path of installed backend
        /// </summary>
        public const string BACKEND_XML = "vmxbackend.xml";

        /// <summary>
        /// Name of the variable that holds the card path of a backend installation.
        /// </summary>
        public const string OA_CARDPATH_VARIABLE_NAME = "CardPath";

        /// <summary>
        /// All subkeys for installed SINUMERIK backends
        /// </summary>
        public static readonly string REGISTRY_SUBKEYS_BACKENDS_STR =
            @"SOFTWARE\Siemens\Automation\_InstalledSW";

        /// <summary>
        /// Name of registry node for backend path
        /// </summary>
        public static readonly string REGISTRY_RELATIVE_KEY_PATH_STR = "Global";
        
        /// <summary>
        /// Value name under the "Global" key that holds the main installation path of a backend.
        /// </summary>
        public static readonly string REGISTRY_RELATIVE_NAME_PATH_STR = @"Path";

        /// <summary>
        /// Name of additional path entry for a backend installation
        /// </summary>
        public static readonly string REGISTRY_RELATIVE_KEY_ADDITIONAL_PATH_STR =
            @"EditionMain\PrivateProperties";

        /// <summary>
        /// Value name under EditionMain\PrivateProperties that holds the additional path part of a
        /// backend.
        /// </summary>
        public static readonly string REGISTRY_RELATIVE_KEY_ADDITIONAL_NAME_STR = 
            @"ADDITIONALPATHPART_INTERNAL";

        /// <summary>
        /// The next three are value names that hold the family, version and display version of an
        /// installed backend.
        /// </summary>
        public static readonly string REGISTRY_RELATIVE_KEY_FAMILY_INTERNAL_STR =
            @"FAMILY_INTERNAL";

        public static readonly string REGISTRY_RELATIVE_KEY_VERSION_STR =
            @"VERSION_INTERNAL";

        public static readonly string REGISTRY_RELATIVE_KEY_DISPLAYVERSION_STR =
            @"DISPLAYVERSION_INTERNAL";



    }
}
