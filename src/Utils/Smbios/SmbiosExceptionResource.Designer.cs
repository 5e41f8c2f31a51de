namespace HPGraphicsAnalytics.Utils.Smbios
{
    /// <summary>
    ///   	A strongly-typed resource class, for looking up localized strings, etc.
    ///    	loads the Smbios common resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SmbiosExceptionResource
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SmbiosExceptionResource()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Hp.Util.Smbios.Resources.SmbiosExceptionResource", typeof(SmbiosExceptionResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to find smbios data.
        /// </summary>
        internal static string EmptyTables
        {
            get
            {
                return ResourceManager.GetString("EmptyTables", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A general error has occurred.
        /// </summary>
        internal static string GeneralErrorCode
        {
            get
            {
                return ResourceManager.GetString("GeneralErrorCode", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to initialize the smbios tables.
        /// </summary>
        internal static string InitializeTablesErrorCode
        {
            get
            {
                return ResourceManager.GetString("InitializeTablesErrorCode", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The given offset is too big and outside of the table bounds.
        /// </summary>
        internal static string OffsetOutOfBounds
        {
            get
            {
                return ResourceManager.GetString("OffsetOutOfBounds", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This table is NULL, not contains any table data.
        /// </summary>
        internal static string TableNullReference
        {
            get
            {
                return ResourceManager.GetString("TableNullReference", resourceCulture);
            }
        }
    }
}
