/*
 * Holds a five-part version, Major, Minor, ServicePack, Hotfix and Build, each a UInt16. It can be
 * read from either of two text forms, copied from another version, compared and written back as
 * text. Parse picks the form: a short display string such as "4.9 SP1 HF2" goes to
 * ParseShortVersion, and anything else goes to ParseLongVersion, which wants five dot-separated
 * numbers such as "04.95.01.02.003". Every failed parse resets all five parts to zero through
 * SetDefaultProperties, so a caller never sees a half-filled version. ToVersionString picks its
 * output form by whether Build is zero.
 */
using System;
using Siemens.VirtualPlatform.Middleware.Interfaces;
using Siemens.VirtualPlatform.Middleware.Interfaces.Internal;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using System.Text.RegularExpressions;
using Siemens.VirtualCommisioning.Utilities;

namespace Siemens.VirtualPlatform.Middleware
{
    public class MWDisplayVersion : IMWDisplayVersion, IVMxVersionV1, IComparable<IVMxVersionV1>
    {
        public MWDisplayVersion() { SetDefaultProperties(); }

        public MWDisplayVersion(string version)
        {
            // Whatever Parse rejects, null included, ends in ArgumentException, so a constructed
            // instance always holds a parsed version.
            if (Parse(version) == false)
                throw new ArgumentException("\"" + version + "\" is no valid version string", "version");

        }

        private void SetDefaultProperties()
        {
            this.Build = 0;
            this.Hotfix = 0;
            this.Major = 0;
            this.Minor = 0;
            this.ServicePack = 0;
        }

        /// <summary>
        /// Returns true only if the whole string was read; on false all parts are 0. The pattern
        /// admits one or two digits per main part, where a two-digit part may not start with 0,
        /// then an optional " SP" and an optional " HF" with one or two digits, in that order.
        /// "4.9" and "10.2 SP3" match; "04.9" and "4.9 HF1 SP2" do not, so they go to the long
        /// form, which rejects them too.
        /// </summary>
        public bool Parse(string version)
        {
            if (version == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "version is null");
                SetDefaultProperties();
                return false;
            }
            if (Regex.IsMatch(version, @"^[1-9]{0,1}[0-9]\.[1-9]{0,1}[0-9]( SP[0-9]{1,2}){0,1}( HF[0-9]{1,2}){0,1}$"))
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "version is of type \"<A>.<B> SP<C> HF<D>\" ");//<A>.<B> SP<C> HF<D>
                return ParseShortVersion(version);
            }
            else
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Inf(), "version is long version with build number ");
            }
            return ParseLongVersion(version);
        }

        /// <summary>
        /// Copies all five parts; a null argument returns false and, unlike a failed Parse, leaves
        /// the current values untouched.
        /// </summary>
        public bool SetVersion(IVMxVersionV1 version)
        {
            if (version == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "empty version");
                return false;
            }

            Build = version.Build;
            Hotfix = version.Hotfix;
            Major = version.Major;
            Minor = version.Minor;
            ServicePack = version.ServicePack;
            return true;

        }



        #region private methods


        /// <summary>
        /// Needs exactly five dot-separated parts, read in order as Major, Minor, ServicePack,
        /// Hotfix and Build, so "04.95.01.02.003" gives 4, 95, 1, 2, 3. Parts are stored as each
        /// one succeeds, so a later failure, such as a Build of "70000" beyond UInt16, resets
        /// everything to keep earlier parts from lingering.
        /// </summary>
        private bool ParseLongVersion(string version)
        {
           
            if (version == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "");
                SetDefaultProperties();
                return false;
            }

            string[] parts = version.Split('.');
            if (parts == null || parts.Length != 5)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid version string: \"{0}\"", version);
                SetDefaultProperties();
                return false;
            }

            ushort u = 0;
            if (!UInt16.TryParse(parts[0], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid Major string: \"{0}\"", parts[0]);
                SetDefaultProperties();
                return false;
            }
            Major = u;
            u = 0;
            if (!UInt16.TryParse(parts[1], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid Minor string: \"{0}\"", parts[1]);
                SetDefaultProperties();
                return false;
            }
            Minor = u;
            u = 0;
            if (!UInt16.TryParse(parts[2], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid ServicePack string: \"{0}\"", parts[2]);
                SetDefaultProperties();
                return false;
            }
            ServicePack = u;
            u = 0;
            if (!UInt16.TryParse(parts[3], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid Hotfix string: \"{0}\"", parts[3]);
                SetDefaultProperties();
                return false;
            }
            Hotfix = u;
            u = 0;
            if (!UInt16.TryParse(parts[4], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid Build string: \"{0}\"", parts[4]);
                SetDefaultProperties();
                return false;
            }
            Build = u;
            return true;

        }

        /// <summary>
        /// Runs only after the short pattern matched, so the string begins and ends with a digit
        /// and splitting on runs of non-digits yields no empty entries. For example "4.9 SP1 HF2"
        /// gives 4, 9, 1, 2, and two, three or four numbers are the only possible counts.
        /// </summary>
        private bool ParseShortVersion(string version)
        {
            
            if (version == null)
            {
                VMxBTracer.Trace(SLBTraceLevelProvider.Err(), "version is null");
                SetDefaultProperties();
                return false;
            }

            string[] parts = Regex.Split(version, @"\D+");
            if (parts == null || parts.Length < 2 || parts.Length > 4)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid version string: \"{0}\"", version);
                SetDefaultProperties();
                return false;
            }
            // The parts that the short form does not name (Build, and SP or HF when missing) are 0,
            // whatever the instance held before.
            SetDefaultProperties();

            ushort u = 0;
            if (!UInt16.TryParse(parts[0], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid Major string: \"{0}\"", parts[0]);
                SetDefaultProperties();
                return false;
            }
            Major = u;
            u = 0;
            if (!UInt16.TryParse(parts[1], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid Minor string: \"{0}\"", parts[1]);
                SetDefaultProperties();
                return false;
            }
            Minor = u;
            u = 0;

            // With no SP and no HF, the service pack and hotfix stay 0.
            if (parts.Length < 3)
                return true;

            // Three numbers lose which label the third came from, so the text is searched for "SP"
            // first and then "HF"; "4.9 HF2" sets Hotfix to 2 and leaves ServicePack 0.
            if (parts.Length == 3)
            {
                if (version.IndexOf("SP") != -1)
                {
                    if (!UInt16.TryParse(parts[2], out u))
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid ServicePack string: \"{0}\"", parts[2]);
                        SetDefaultProperties();
                        return false;
                    }
                    ServicePack = u;
                    u = 0;
                }
                else if (version.IndexOf("HF") != -1)
                {
                    if (!UInt16.TryParse(parts[2], out u))
                    {
                        VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid ServicePack string: \"{0}\"", parts[2]);
                        SetDefaultProperties();
                        return false;
                    }
                    Hotfix = u;
                    u = 0;
                }
                else
                {
                    VMxBTracer.Text(SLBTraceLevelProvider.Err(), "version string invalid: \"{0}\"", version);
                    SetDefaultProperties();
                    return false;
                }
                return true;
            }
            //else: parts.Length = 4
            if (!UInt16.TryParse(parts[2], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid ServicePack string: \"{0}\"", parts[2]);
                SetDefaultProperties();
                return false;
            }
            ServicePack = u;
            u = 0;
            if (!UInt16.TryParse(parts[3], out u))
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No valid Hotfix string: \"{0}\"", parts[3]);
                SetDefaultProperties();
                return false;
            }
            Hotfix = u;
            return true;
        }

        #endregion

        #region public methods 

        /// <summary>
        /// Compares from Major down to Build and returns the first nonzero result, so 4.95.1.0.3
        /// sorts after 4.95.0.9.999 because ServicePack 1 beats 0 before Hotfix and Build are
        /// looked at.
        /// </summary>
        public int CompareTo(IVMxVersionV1 other)
        {
            int result = Major.CompareTo(other.Major);
            if (result != 0)
                return result;

            result = Minor.CompareTo(other.Minor);
            if (result != 0)
                return result;

            result = ServicePack.CompareTo(other.ServicePack);
            if (result != 0)
                return result;

            result = Hotfix.CompareTo(other.Hotfix);
            if (result != 0)
                return result;

            return Build.CompareTo(other.Build);
        }

        #endregion

        #region public properties


        public UInt16 Build { get; set; }

        public UInt16 Hotfix { get; set; }

        public UInt16 Major { get; set; }

        public UInt16 Minor { get; set; }

        public UInt16 ServicePack { get; set; }

        /// <summary>
        /// The all-zero version reads as an empty string. With Build 0 the short form is built and
        /// zero SP or HF labels are dropped, so 4, 9, 0, 2, 0 gives "4.9 HF2". Otherwise each part
        /// is zero-padded, two digits for the first four and three for Build, so 4, 95, 1, 2, 3
        /// gives "04.95.01.02.003", which Parse reads back through the long form.
        /// </summary>
        public string ToVersionString
        {
            get
            {
                if (Major == 0 && Minor == 0 && ServicePack == 0 && Hotfix == 0 && Build == 0)
                    return string.Empty;

                if (Build == 0)
                {
                    string shortVersion = Major.ToString() + "." + Minor.ToString();
                    if (ServicePack != 0)
                        shortVersion += " SP" + ServicePack.ToString();
                    if (Hotfix != 0)
                        shortVersion += " HF" + Hotfix.ToString();
                    return shortVersion;
                }

                return Major.ToString("D2") + "." +
                       Minor.ToString("D2") + "." +
                       ServicePack.ToString("D2") + "." +
                       Hotfix.ToString("D2") + "." +
                       Build.ToString("D3");
            }
        }
        #endregion
    }
}
