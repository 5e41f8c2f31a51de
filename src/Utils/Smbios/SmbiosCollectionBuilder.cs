/*
 * Wraps each parsed table in a new T through reflection, calling a T constructor that takes the
 * table, and keeps input order.
 */
using System;
using System.Collections.Generic;

namespace HPGraphicsAnalytics.Utils.Smbios
{
    internal static class SmbiosCollectionBuilder
    {
        public static List<T> Create<T>(List<ISmbiosTable> smbiosTables)
        {
            List<T> list = new List<T>();
            foreach (var item in smbiosTables)
            {
                list.Add((T)Activator.CreateInstance(typeof(T), item));
            }
            return list;
        }
    }
}
