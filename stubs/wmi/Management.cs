// Stand-in for WMI (System.Management) on machines without it: answers WQL from the XML repository named by WMI_STANDIN.
//
// Only the few members the library calls are declared. Each Get() reads the repository file named
// by the WMI_STANDIN environment variable afresh; with no variable, or no such file, every query
// answers an empty collection.
//
// Repository format:
//
//   <repository>
//     <instance namespace="root\cimv2" class="Win32_VideoController">
//       <property name="Name">Intel(R) UHD Graphics 620</property>
//       <property name="AdapterRAM" type="uint32">1073741824</property>
//     </instance>
//     <instance namespace="root\wmi" class="MSSmBios_RawSMBiosTables">
//       <property name="SmBiosData" type="uint8[]">11 28 40 00 ...</property>
//     </instance>
//   </repository>
//
// - namespace is optional and defaults to root\cimv2; class is required.
// - A property's text is its value, read as the CLR type named by its type attribute:
//   string (the default), boolean (bool), uint8 (byte), uint16 (ushort), uint32 (uint),
//   uint64 (ulong), sint16 (short), sint32 (int), sint64 (long), and uint8[] (byte[], written as
//   hex bytes; whitespace between them is ignored).
// - A property left out of an instance reads as null.
//
// Queries understood (keywords, names and values all compared ignoring case):
//
//   SELECT <property list or *> FROM <class> [WHERE <cond> [AND <cond>]...]
//
// where a condition is <property> = '<literal>' or <property> LIKE '<pattern>'. Literals may
// carry \\ (a backslash) and \' (a quote). In a pattern % matches any run of characters and _
// any one character.

using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// Holds the text of a WQL SELECT query; it is parsed only when a searcher runs it.
    /// </summary>
    public class SelectQuery
    {
        /// <summary>
        /// The WQL text as given.
        /// </summary>
        internal string QueryString { get; }

        /// <summary>
        /// Creates a query from its WQL text, e.g. "SELECT Name FROM Win32_VideoController".
        /// </summary>
        /// <param name="queryString">WQL SELECT statement.</param>
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }
    }

    /// <summary>
    /// Runs one WQL query against the instances of one namespace in the repository.
    /// </summary>
    public class ManagementObjectSearcher
    {
        /// <summary>
        /// Namespace searched when none is given, as with real WMI, and that of an instance without one.
        /// </summary>
        internal const string DefaultScope = @"root\cimv2";

        private readonly string scope;
        private readonly string queryString;

        /// <summary>
        /// Creates a searcher over root\cimv2.
        /// </summary>
        /// <param name="query">Query to run.</param>
        public ManagementObjectSearcher(SelectQuery query)
            : this(DefaultScope, query.QueryString)
        {
        }

        /// <summary>
        /// Creates a searcher over the given namespace, e.g. "root\wmi".
        /// </summary>
        /// <param name="scope">Namespace whose instances are searched.</param>
        /// <param name="queryString">WQL SELECT statement.</param>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            this.queryString = queryString;
        }

        /// <summary>
        /// Runs the query and returns the matching instances, holding the selected properties.
        /// </summary>
        /// <returns>Matching instances, in repository order; empty when there is no repository.</returns>
        public ManagementObjectCollection Get()
        {
            // Parsed before the repository is read, so a bad query fails even without one.
            WqlQuery query = WqlQuery.Parse(queryString);
            List<ManagementObject> results = new List<ManagementObject>();
            foreach (RepositoryInstance instance in Repository.Load())
            {
                if (string.Equals(instance.Namespace, scope, StringComparison.OrdinalIgnoreCase) && query.Matches(instance))
                {
                    results.Add(new ManagementObject(query.Select(instance)));
                }
            }
            return new ManagementObjectCollection(results);
        }
    }

    /// <summary>
    /// The instances a query returned.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        /// <summary>
        /// Number of instances returned.
        /// </summary>
        public int Count
        {
            get { return objects.Count; }
        }

        /// <summary>
        /// Enumerates the instances as ManagementObject values.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    /// <summary>
    /// One returned instance; its properties are read by name, ignoring case.
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// Value of a property, or null when the instance has no such property or it was not
        /// selected.
        /// </summary>
        /// <param name="propertyName">Property name, e.g. "PNPDeviceID".</param>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }
}
