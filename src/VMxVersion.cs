using System;
using System.Runtime.Serialization;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    /// <summary>
    /// The version of a backend as it travels over WCF inside VMxBackendIdentity. It reads and
    /// writes the same two forms as MWDisplayVersion ("4.7 SP2 HF1" and "04.07.02.01.005") and
    /// lets MWDisplayVersion do the parsing and formatting, so both always agree.
    /// </summary>
    [DataContract(Namespace = "http://siemens.com/vmx/datacontracts", Name = "IVMxVersion")]
    public class VMxVersion : IVMxVersionV1, IComparable<IVMxVersionV1>
    {
        /// <summary>
        /// Version 0.0.0.0.0 until Parse succeeds.
        /// </summary>
        public VMxVersion()
        {
        }

        /// <summary>
        /// Gets or sets the major part.
        /// </summary>
        [DataMember]
        public UInt16 Major { get; set; }

        /// <summary>
        /// Gets or sets the minor part.
        /// </summary>
        [DataMember]
        public UInt16 Minor { get; set; }

        /// <summary>
        /// Gets or sets the service pack.
        /// </summary>
        [DataMember]
        public UInt16 ServicePack { get; set; }

        /// <summary>
        /// Gets or sets the hotfix.
        /// </summary>
        [DataMember]
        public UInt16 Hotfix { get; set; }

        /// <summary>
        /// Gets or sets the build number.
        /// </summary>
        [DataMember]
        public UInt16 Build { get; set; }

        /// <summary>
        /// The text that Parse reads back: the short form when Build is 0, else the padded long
        /// form; empty for 0.0.0.0.0.
        /// </summary>
        public string ToVersionString
        {
            get
            {
                MWDisplayVersion formatter = new MWDisplayVersion();
                formatter.SetVersion(this);
                return formatter.ToVersionString;
            }
        }

        /// <summary>
        /// Reads the short or the long form. On failure every part is 0 and false is returned,
        /// so no half-parsed value is left behind.
        /// </summary>
        /// <param name="version">The version text</param>
        /// <returns>true if the text is a valid version</returns>
        public bool Parse(string version)
        {
            // A fresh instance, so parts that the short form leaves out come out as 0, and a
            // failed parse leaves all parts at 0.
            MWDisplayVersion parsed = new MWDisplayVersion();
            bool succeeded = parsed.Parse(version);
            Major = parsed.Major;
            Minor = parsed.Minor;
            ServicePack = parsed.ServicePack;
            Hotfix = parsed.Hotfix;
            Build = parsed.Build;
            return succeeded;
        }

        /// <summary>
        /// Compares part by part from Major to Build; the first difference decides.
        /// </summary>
        /// <param name="other">The version to compare with; must not be null</param>
        /// <returns>Negative, zero or positive, like IComparable</returns>
        public int CompareTo(IVMxVersionV1 other)
        {
            return VMxVersionCompareExtension.CompareTo(this, other);
        }

        /// <summary>
        /// The version string, so traces show the version rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return ToVersionString;
        }
    }
}
