// Stand-in for the utilities library's VCModuleHelper: tells .NET assemblies from native libraries
// and loads managed parts with MEF (System.ComponentModel.Composition).
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Siemens.SAF.Libraries.Infrastructure.BTrace;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Tells what kind of module a file is and loads managed modules with MEF.
    /// </summary>
    public static class VCModuleHelper
    {
        /// <summary>
        /// Tells whether a file is a .NET assembly (it has assembly metadata), a native library
        /// (ELF, or a PE image without .NET metadata) or something else.
        /// </summary>
        /// <param name="modulePath">Path of the module file.</param>
        /// <returns>The kind; a failure when the file is missing or can't be read.</returns>
        public static VCResult<VCModuleTypeEnum> GetModuleType(string modulePath)
        {
            if (string.IsNullOrWhiteSpace(modulePath) || !File.Exists(modulePath))
            {
                SLBTracer.Text(BTraceLevel.Err, "Module file \"{0}\" not found!", modulePath);
                return new VCResult<VCModuleTypeEnum>(VCModuleTypeEnum.None, false);
            }

            try
            {
                AssemblyName.GetAssemblyName(modulePath);
                return new VCResult<VCModuleTypeEnum>(VCModuleTypeEnum.Managed, true);
            }
            catch (BadImageFormatException)
            {
                // No .NET metadata: look at the file signature below.
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Module file \"{0}\" can't be read: {1}", modulePath, e.Message);
                return new VCResult<VCModuleTypeEnum>(VCModuleTypeEnum.None, false);
            }

            try
            {
                byte[] signature = new byte[4];
                int read;
                using (FileStream file = File.OpenRead(modulePath))
                {
                    read = file.Read(signature, 0, signature.Length);
                }

                bool isElf = read == 4 && signature[0] == 0x7F && signature[1] == (byte)'E' && signature[2] == (byte)'L' && signature[3] == (byte)'F';
                bool isPe = read >= 2 && signature[0] == (byte)'M' && signature[1] == (byte)'Z';
                return new VCResult<VCModuleTypeEnum>(isElf || isPe ? VCModuleTypeEnum.Native : VCModuleTypeEnum.Unknown, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Module file \"{0}\" can't be read: {1}", modulePath, e.Message);
                return new VCResult<VCModuleTypeEnum>(VCModuleTypeEnum.None, false);
            }
        }

        /// <summary>
        /// Tells whether the assembly exports (MEF [Export]) a part under the contract of the
        /// given type.
        /// </summary>
        /// <param name="modulePath">Path of the assembly.</param>
        /// <param name="contractType">The exported type, e.g. an interface.</param>
        /// <returns>True when at least one part of the assembly exports it.</returns>
        public static bool CheckModuleExportsInterface(string modulePath, Type contractType)
        {
            if (string.IsNullOrWhiteSpace(modulePath) || contractType == null)
            {
                return false;
            }

            string contractName = AttributedModelServices.GetContractName(contractType);
            try
            {
                using (AssemblyCatalog catalog = new AssemblyCatalog(modulePath))
                {
                    return catalog.Parts.Any(part => part.ExportDefinitions.Any(export => export.ContractName == contractName));
                }
            }
            catch (Exception e) when (e is IOException || e is BadImageFormatException || e is ReflectionTypeLoadException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Exports of \"{0}\" can't be read: {1}", modulePath, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Fills the MEF imports ([Import]) of the given part from the parts the assembly exports.
        /// </summary>
        /// <param name="modulePath">Path of the assembly.</param>
        /// <param name="attributedPart">The object whose imports are filled.</param>
        /// <returns>True when every import of the part was filled.</returns>
        public static bool LoadModuleWithMEF(string modulePath, object attributedPart)
        {
            if (string.IsNullOrWhiteSpace(modulePath) || attributedPart == null)
            {
                return false;
            }

            try
            {
                // Neither the catalog nor the container is disposed: disposing the container
                // would dispose the exported parts it created, which the importer goes on using.
                AssemblyCatalog catalog = new AssemblyCatalog(modulePath);
                CompositionContainer container = new CompositionContainer(catalog);
                container.SatisfyImportsOnce(attributedPart);
                return true;
            }
            catch (Exception e) when (e is CompositionException || e is ChangeRejectedException || e is IOException || e is BadImageFormatException || e is ReflectionTypeLoadException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                SLBTracer.Text(BTraceLevel.Err, "Composition with \"{0}\" failed: {1}", modulePath, e.Message);
                return false;
            }
        }
    }
}
