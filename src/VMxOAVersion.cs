namespace Siemens.VirtualPlatform.Middleware
{
    using System;

    /// <summary>
    /// Used to check versions.
    /// </summary>
    internal class VMxOAVersion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOAVersion"/> class.
        /// </summary>
        /// <param name="major">Specifies the major version number.</param>
        /// <param name="minor">Specifies the minor version number.</param>
        public VMxOAVersion(int major, int minor)
        {
            this.MajorVersion = major;
            this.MinorVersion = minor;
            this.Valid = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VMxOAVersion"/> class.
        /// </summary>
        /// <param name="versionString">Specifies a version string.</param>
        public VMxOAVersion(string versionString)
        {
            Tuple<int, int> versionTuple = this.parseVersionString(versionString);

            if (versionTuple == null)
            {
                // Major and minor stay 0 on an invalid string, so an invalid instance compares
                // equal to a valid "0.0".
                this.Valid = false;
                return;
            }

            this.MajorVersion = versionTuple.Item1;
            this.MinorVersion = versionTuple.Item2;
            this.Valid = true;
        }

        /// <summary>
        /// Gets the major version number.
        /// </summary>
        public int MajorVersion { get; private set; }

        /// <summary>
        /// Gets the minor version number.
        /// </summary>
        public int MinorVersion { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        public bool Valid { get; private set; }

        /// <summary>
        /// Checks whether two version are equal.
        /// </summary>
        /// <param name="version1">The first version</param>
        /// <param name="version2">The second version</param>
        /// <returns>Whether the two versions are equal.</returns>
        public static bool operator ==(VMxOAVersion version1, VMxOAVersion version2)
        {
            // Both operands are dereferenced, so comparing with a null reference throws
            // NullReferenceException, and Valid is ignored.
            return version1.MajorVersion == version2.MajorVersion && version1.MinorVersion == version2.MinorVersion;
        }

        /// <summary>
        /// Checks whether two version are not equal. Will only be "not equal" for different major versions.
        /// </summary>
        /// <param name="version1">The first version</param>
        /// <param name="version2">The second version</param>
        /// <returns>Whether the two versions are not equal. </returns>
        public static bool operator !=(VMxOAVersion version1, VMxOAVersion version2)
        {
            // Only the major number counts here, so "1.2" != "1.3" is false even though == is also
            // false.
            return !(version1.MajorVersion == version2.MajorVersion);
        }

        /// <summary>
        /// Checks if one version is Greater than another one.
        /// Will only be true if the major version is equal.
        /// </summary>
        /// <param name="version1">The first version</param>
        /// <param name="version2">The second version</param>
        /// <returns>Is one version greater than another.</returns>
        public static bool operator >(VMxOAVersion version1, VMxOAVersion version2)
        {
            // Versions with different majors are neither greater nor smaller: "2.0" > "1.9" is
            // false.
            return version1.MajorVersion == version2.MajorVersion && version1.MinorVersion > version2.MinorVersion;
        }

        /// <summary>
        /// Checks if one version is smaller than another one.
        /// Will only be true if the major version is equal.
        /// </summary>
        /// <param name="version1">The first version</param>
        /// <param name="version2">The second version</param>
        /// <returns>Is one version smaller than another.</returns>
        public static bool operator <(VMxOAVersion version1, VMxOAVersion version2)
        {
            return version1.MajorVersion == version2.MajorVersion && version1.MinorVersion < version2.MinorVersion;
        }

        /// <summary>
        /// Checks whether the object is equal to a <see cref="VMxOAVersion"/> instance.
        /// </summary>
        /// <param name="obj">An object</param>
        /// <returns>Whether the object is equal to the <see cref="VMxOAVersion"/> instance.</returns>
        public override bool Equals(object obj)
        {
            // The exact type check makes an instance of a derived type never equal.
            if (obj == null || obj.GetType() != typeof(VMxOAVersion))
            {
                return false;
            }

            // Equality uses both numbers and ignores Valid, and so does GetHashCode.
            return this == obj as VMxOAVersion;
        }

        /// <summary>
        /// Gets the hash of a <see cref="VMxOAVersion"/> instance.
        /// </summary>
        /// <returns>The hash value.</returns>
        public override int GetHashCode()
        {
            // Example: "2.3" gives 2*1048576 + 3*4096 = 2109440; minors of 256 or more overlap
            // the major range.
            return (this.MajorVersion * 1048576) + (this.MinorVersion * 4096);
        }

        /// <summary>
        /// Internal method for parsing a version string like "1.1"
        /// </summary>
        /// <param name="versionString">A version string.</param>
        /// <returns>A <see cref="Tuple"/> holding major and minor version.</returns>
        private Tuple<int, int> parseVersionString(string versionString)
        {
            if (String.IsNullOrWhiteSpace(versionString))
            {
                return null;
            }

            // "1.2.3" and "1" give a part count other than 2 and are rejected.
            string[] parts = versionString.Split('.');

            if (parts.Length != 2)
            {
                return null;
            }

            Tuple<int, int> versionTuple;
            try
            {
                // Convert.ToInt32 allows leading and trailing spaces, so "1 . 2" parses as 1.2.
                versionTuple = new Tuple<int, int>(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]));
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return null;
            }

            return versionTuple;
        }
    }
}
