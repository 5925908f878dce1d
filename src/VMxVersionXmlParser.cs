/*
 * Reads an XML version file whose root element is Info into a version element holding a name,
 * version, internal version and a list of components. Parse opens one forward-only reader and
 * walks every node, copying the text of Name, Version and InternalVersion elements and handing
 * each Component element to ReadComponent through a subtree reader. Any failure, whether a missing
 * file, a caught reader exception or an unreadable component, yields the parameterless result
 * instead of a partly filled element. Success is reported only after the whole document has been
 * read.
 */
using System;
using System.IO;
using System.Xml;
using Siemens.SAF.Libraries.Infrastructure.BTrace;
using Siemens.SAF.Utilities;
using Siemens.VirtualCommisioning.Utilities;
using Siemens.VirtualPlatform.Middleware.Interfaces;

namespace Siemens.VirtualPlatform.Middleware
{
    class VMxVersionXmlParser
    {
        /// <summary>
        /// Parse XML
        /// </summary>
        /// <param name="xmlFilePath">the path of xml file</param>
        /// <returns>IVCResult</returns>
        public IVCResult<IVMxVersionElementV1> Parse(string xmlFilePath)
        {
            // The existence check comes before the reader is opened, so a file removed after it
            // ends in the FileNotFoundException handler below.
            if (!new SUFileHelper(xmlFilePath, false).Exists())
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access components!");
                return new VCResult<IVMxVersionElementV1>();
            }

            VMxVersionElement element = new VMxVersionElement();

            try
            {
                using (var xmlReader = XmlReader.Create(xmlFilePath))
                {
                    // A file whose first content element is not Info fails as a whole, not just
                    // one field. The reader stays on Info, so the loop reads its first child too.
                    if (!xmlReader.IsStartElement("Info"))
                    {
                        throw new XmlException("The root element is not Info.");
                    }

                    // Read visits nodes at every depth, not only the children of Info, so a Name
                    // or Version nested in an unknown element is also picked up, and a later match
                    // overwrites an earlier one.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType is XmlNodeType.Element)
                        {
                            switch (xmlReader.Name)
                            {
                                case "Name":
                                    // ReadString returns the element's text, an empty string for
                                    // an empty Name element, and leaves the reader on the end tag
                                    // so the next Read moves past it.
                                    element.Name = xmlReader.ReadString();
                                    break;
                                case "Version":
                                    element.Version = xmlReader.ReadString();
                                    break;
                                case "InternalVersion":
                                    element.InternalVersion = xmlReader.ReadString();
                                    break;
                                case "Component":
                                    // The subtree reader confines ReadComponent to this Component,
                                    // and disposing it leaves the outer reader on the Component
                                    // end tag. For an Info holding Name A and then a Component
                                    // holding Name B, the element's name stays A and only the
                                    // component gets B.
                                    using (var componentXmlReader = xmlReader.ReadSubtree())
                                    {
                                        IVCResult<VMxVersionComponent> readResult = ReadComponent(componentXmlReader);

                                        // One unreadable component fails the whole parse, and the
                                        // fields already read are dropped.
                                        if (!readResult.Succeeded)
                                        {
                                            VMxBTracer.Text(SLBTraceLevelProvider.Err(), "Can't access components!");
                                            return new VCResult<IVMxVersionElementV1>();
                                        }

                                        element.AddComponent(readResult.Value);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

            }
            catch (ArgumentNullException ane)
            {
                // Only the exception types caught here become a failed result; any other type
                // thrown while reading reaches the caller.
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "ArgumentNullException: {0}!", ane.ToString());
                return new VCResult<IVMxVersionElementV1>();
            }
            catch (System.Security.SecurityException se)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "SecurityException: {0}!", se.ToString());
                return new VCResult<IVMxVersionElementV1>();
            }
            catch (FileNotFoundException fnfe)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "FileNotFoundException: {0}!", fnfe.ToString());
                return new VCResult<IVMxVersionElementV1>();
            }
            catch (UriFormatException ufe)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "UriFormatException: {0}!", ufe.ToString());
                return new VCResult<IVMxVersionElementV1>();
            }
            catch (XmlException xe)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "XmlException: {0}!", xe.ToString());
                return new VCResult<IVMxVersionElementV1>();
            }
            catch (InvalidOperationException ioe)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}!", ioe.ToString());
                return new VCResult<IVMxVersionElementV1>();
            }

            // Fields whose elements never appeared keep the values the new VMxVersionElement
            // started with.
            return new VCResult<IVMxVersionElementV1>(element, true);
        }

        /// <summary>
        /// Read the component node
        /// </summary>
        /// <param name="componentXmlReader">the sub tree reader of xmlReader which points to Component node</param>
        /// <returns>IVCResult</returns>
        private IVCResult<VMxVersionComponent> ReadComponent(XmlReader componentXmlReader)
        {
            if (componentXmlReader == null)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "No reader available!");
                return new VCResult<VMxVersionComponent>();
            }

            VMxVersionComponent  component = new VMxVersionComponent();
            try
            {
                // The first Read lands on the Component element itself, which matches no case; its
                // Name and Version descendants then fill the component, with the last occurrence
                // winning.
                while (componentXmlReader.Read())
                {
                    if (componentXmlReader.NodeType is XmlNodeType.Element)
                    {
                        switch (componentXmlReader.Name)
                        {
                            case "Name":
                                component.Name = componentXmlReader.ReadString();
                                break;
                            case "Version":
                                component.Version = componentXmlReader.ReadString();
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (XmlException xe)
            {
                // Malformed markup inside the component is logged here, and Parse then turns this
                // failed result into a failure of the whole file.
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "XmlException: {0}!", xe.ToString());
                return new VCResult<VMxVersionComponent>();
            }
            catch (InvalidOperationException ioe)
            {
                VMxBTracer.Text(SLBTraceLevelProvider.Err(), "InvalidOperationException: {0}!", ioe.ToString());
                return new VCResult<VMxVersionComponent>();
            }

            return new VCResult<VMxVersionComponent>(component, true);
        }
    }
}
