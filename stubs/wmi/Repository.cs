// Stand-in for WMI (System.Management) on machines without it: reads the XML repository named by WMI_STANDIN.

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// One instance element of the repository: its namespace, class and typed property values.
    /// </summary>
    internal class RepositoryInstance
    {
        public string Namespace { get; set; }
        public string ClassName { get; set; }

        /// <summary>
        /// Property values keyed by name, ignoring case.
        /// </summary>
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Loads the repository file; the format is described at the top of Management.cs.
    /// </summary>
    internal static class Repository
    {
        /// <summary>
        /// Environment variable holding the path of the repository file.
        /// </summary>
        public const string PathVariable = "WMI_STANDIN";

        /// <summary>
        /// Reads every instance of the repository, afresh at each call.
        /// </summary>
        /// <returns>The instances in file order; none when the variable or the file is missing.</returns>
        public static List<RepositoryInstance> Load()
        {
            List<RepositoryInstance> instances = new List<RepositoryInstance>();
            string path = Environment.GetEnvironmentVariable(PathVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return instances;
            }

            XmlDocument document = new XmlDocument();
            document.Load(path);
            XmlElement root = document.DocumentElement;
            if (root.Name != "repository")
            {
                throw new InvalidOperationException(string.Format("WMI stand-in: {0} is not a repository (root element is <{1}>).", path, root.Name));
            }

            foreach (XmlElement element in root.GetElementsByTagName("instance"))
            {
                RepositoryInstance instance = new RepositoryInstance();
                // An instance without a namespace lives in root\cimv2, where most classes are.
                instance.Namespace = element.HasAttribute("namespace") ? element.GetAttribute("namespace") : ManagementObjectSearcher.DefaultScope;
                instance.ClassName = element.GetAttribute("class");
                if (instance.ClassName.Length == 0)
                {
                    throw new InvalidOperationException(string.Format("WMI stand-in: an instance in {0} has no class.", path));
                }
                foreach (XmlElement property in element.GetElementsByTagName("property"))
                {
                    string name = property.GetAttribute("name");
                    string type = property.HasAttribute("type") ? property.GetAttribute("type") : "string";
                    instance.Properties[name] = ParseValue(property.InnerText, type, instance.ClassName + "." + name);
                }
                instances.Add(instance);
            }
            return instances;
        }

        /// <summary>
        /// Converts a property's text to the CLR type its type attribute names.
        /// </summary>
        /// <param name="text">Text of the property element.</param>
        /// <param name="type">CIM type name, e.g. "uint32" or "uint8[]".</param>
        /// <param name="where">Class and property name, for error messages.</param>
        private static object ParseValue(string text, string type, string where)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            try
            {
                switch (type.ToLowerInvariant())
                {
                    case "string": return text;
                    case "boolean": return bool.Parse(text.Trim());
                    case "uint8": return byte.Parse(text.Trim(), invariant);
                    case "uint16": return ushort.Parse(text.Trim(), invariant);
                    case "uint32": return uint.Parse(text.Trim(), invariant);
                    case "uint64": return ulong.Parse(text.Trim(), invariant);
                    case "sint16": return short.Parse(text.Trim(), invariant);
                    case "sint32": return int.Parse(text.Trim(), invariant);
                    case "sint64": return long.Parse(text.Trim(), invariant);
                    case "uint8[]": return ParseHexBytes(text);
                }
            }
            catch (FormatException e)
            {
                throw new FormatException(string.Format("WMI stand-in: value of {0} is not a valid {1}.", where, type), e);
            }
            catch (OverflowException e)
            {
                throw new FormatException(string.Format("WMI stand-in: value of {0} is out of range for {1}.", where, type), e);
            }
            throw new FormatException(string.Format("WMI stand-in: {0} has unknown type '{1}'.", where, type));
        }

        /// <summary>
        /// Reads hex bytes such as "11 28 40 00"; whitespace anywhere is ignored.
        /// </summary>
        private static byte[] ParseHexBytes(string text)
        {
            StringBuilder digits = new StringBuilder();
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    digits.Append(c);
                }
            }
            if (digits.Length % 2 != 0)
            {
                throw new FormatException("odd number of hex digits");
            }
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(digits.ToString(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            }
            return bytes;
        }
    }
}
