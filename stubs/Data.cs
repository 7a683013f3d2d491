// Stand-in for the host's data object behind a plant-structure node: a bag of plain properties
// and of named property tables. A table property must be created before its value is set.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.Data.EnumTypes
{
    public enum DataStructureObjectType { Root, IED, GenericIED }
}

namespace DRAVEVIO.PCM.Data
{
    public class PropertySpec
    {
        public PropertySpec(string name, string typeName) { Name = name; }

        public string Name { get; private set; }
    }

    public class DataStructureObject
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>();
        private Dictionary<string, Dictionary<string, object>> tables = new Dictionary<string, Dictionary<string, object>>();

        public DataStructureObject(DataStructureObjectType type) { DataStructureObjectType = type; }

        public DataStructureObjectType DataStructureObjectType { get; private set; }

        public bool HasProperty(string name) { return properties.ContainsKey(name); }

        public bool HasProperty(string name, string table) { return HasPropertyTable(table) && tables[table].ContainsKey(name); }

        public object GetPropertyValue(string name) { return properties[name]; }

        public object GetPropertyValue(string name, string table) { return tables[table][name]; }

        public void SetPropertyValue(string name, object value) { properties[name] = value; }

        public void SetPropertyValue(string name, string table, object value)
        {
            if (!HasProperty(name, table))
                throw new ArgumentException("No property " + name + " in table " + table);
            tables[table][name] = value;
        }

        public bool HasPropertyTable(string table) { return tables.ContainsKey(table); }

        public void CreatePropertyTable(string table) { tables.Add(table, new Dictionary<string, object>()); }

        public void CreatePropertySpec(PropertySpec spec, string table) { tables[table].Add(spec.Name, null); }
    }
}
