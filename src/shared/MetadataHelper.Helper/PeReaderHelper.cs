/*
 * Reads a Windows Runtime metadata file and reports each type carrying an activatable, composable
 * or static attribute, with its threading model. LoadWinmdActivatableClasses loads the module
 * through a host, filters its types with GetClassDefinitions and pairs each type name with its
 * threading attribute's first argument; LoadWinmdActivatableClassesAsXml turns that list into one
 * XML element per class.
 */
using Microsoft.Cci;
using Microsoft.Cci.MetadataReader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.Cci.Helper
{
    /// <summary>
    /// Values combine as flags: both (3) is STA (1) with MTA (2), and is the default when a type
    /// has no threading attribute.
    /// </summary>
    public enum ThreadingModel { STA = 0x1, MTA = 0x2, both = 0x3 };

    public class ActivatableObjectInfo
    {
        public string Id  = null;
        public ThreadingModel ThreadingModel;
    }

    public partial class PeReaderHelper
    {
        /// <summary>
        /// Full attribute type names that mark a type for inclusion; GetClassDefinitions matches
        /// them by exact, case-sensitive comparison.
        /// </summary>
        private static string[] kRegisterTypes = new string[] {
            "Windows.Foundation.Metadata.ActivatableAttribute",
            "Windows.Foundation.Metadata.ComposableAttribute",
            "Windows.Foundation.Metadata.StaticAttribute"
        };

        private const string kActivatableClassAtt = "Windows.Foundation.Metadata.ActivatableAttribute";
        private const string kComposableClassAtt = "Windows.Foundation.Metadata.ComposableAttribute";

        private const string kStaticClassAtt = "Windows.Foundation.Metadata.StaticAttribute";
        private const string kThreadingAtt = "Windows.Foundation.Metadata.ThreadingAttribute";

        public static List<ActivatableObjectInfo> LoadWinmdActivatableClasses(string aFileName)
        {
            using (var _host = new DefaultWindowsRuntimeHost(unify: true))
            {
                var _module = _host.LoadUnitFrom(aFileName);

                var _classDefs = GetClassDefinitions(_module);

                // ToList runs the lazy query before the host is disposed at the end of the using
                // block, while the module is still loaded.
                return _classDefs
                    .Select(cd => {
                        ICustomAttribute att = cd.Attributes
                            .FirstOrDefault(a => a.Type.ToString()
                                .Equals(kThreadingAtt, StringComparison.OrdinalIgnoreCase));
                        // The first argument is cast straight to ThreadingModel, so a value of 2
                        // becomes MTA.
                        var threadVal = att != null ? (ThreadingModel)att.Arguments.First().Value : ThreadingModel.both;
                        return new ActivatableObjectInfo() { Id = cd.ToString(), ThreadingModel = threadVal };
                    })
                    .ToList();
            }
        }

        public static string LoadWinmdActivatableClassesAsXml(string aFileName)
        {
            List<ActivatableObjectInfo> rtClasses = LoadWinmdActivatableClasses(aFileName);

            XmlDocument xml = new XmlDocument();
            var classes = xml.CreateElement("ActivatableClasses");
            xml.AppendChild(classes);

            foreach (var on in rtClasses)
            {
                var cl = xml.CreateElement("ActivatableClass");
                cl.SetAttribute("Id", on.Id);
                // Enum ToString writes the member name, such as both rather than 3.
                cl.SetAttribute("ThreadingModel", on.ThreadingModel.ToString());
                classes.AppendChild(cl);
            }
            return xml.OuterXml;
        }

        /// <summary>
        /// A type is kept once when any of its attributes matches, even if it carries several
        /// listed attributes.
        /// </summary>
        private static IEnumerable<IReference> GetClassDefinitions(IModule aModule)
        {
            return aModule.GetAllTypes()
                .Where(t => t.Attributes.Any(a => kRegisterTypes.Contains(a.Type.ToString())));
        }
    }
}
