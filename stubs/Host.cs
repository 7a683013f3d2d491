// Stand-in for the objects that the host builds and hands to a tool: a plant-structure object
// with its property bag, the kernel with service tools and tool instances by name, the parameter
// data server and the user management. The host (the example, the tests) fills them.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace Stubs
{
    public class NavigatorObject : IPCMNavigatorStructureObject
    {
        private NavigatorObject parent;

        public NavigatorObject(string caption, DataStructureObjectType type, NavigatorObject parent, IPCMKernel kernel, object objectType)
        {
            Caption = caption;
            Dso = new DataStructureObject(type);
            this.parent = parent;
            Kernel = kernel;
            PCMObjectType = objectType;
        }

        public DataStructureObject Dso { get; private set; }
        public IPCMKernel Kernel { get; private set; }
        public string Caption { get; private set; }
        public object PCMObjectType { get; private set; }

        public object GetParent() { return parent; }
    }

    public class Kernel : IPCMKernel
    {
        public readonly Dictionary<string, IPCMTool> ServiceTools = new Dictionary<string, IPCMTool>();
        public readonly Dictionary<string, object> ToolInstances = new Dictionary<string, object>();

        public IPCMTool GetServiceTool(string name)
        {
            IPCMTool tool;
            ServiceTools.TryGetValue(name, out tool);
            return tool;
        }

        public object GetToolDescriptorInstance(string name)
        {
            object tool;
            ToolInstances.TryGetValue(name, out tool);
            return tool;
        }
    }

    public class ParameterDataServer : IPCMTool, IParameterDataServer
    {
        private Dictionary<Tuple<IPCMNavigatorStructureObject, string>, IParameter> parameters = new Dictionary<Tuple<IPCMNavigatorStructureObject, string>, IParameter>();

        public void Add(IPCMNavigatorStructureObject nso, string name, IParameter parameter) { parameters[Tuple.Create(nso, name)] = parameter; }

        public IParameter GetParameter(IPCMNavigatorStructureObject nso, string name) { return parameters[Tuple.Create(nso, name)]; }
    }

    public class Parameter : IParameter
    {
        private object value;

        public Parameter(object value, params ListElement[] valueChoice)
        {
            this.value = value;
            TypeData = new TypeData(valueChoice);
        }

        public TypeData TypeData { get; private set; }

        public object GetValue() { return value; }

        public void SetValue(object value) { this.value = value; }
    }

    public class UserManagement : IPCMUserManagement
    {
        private string userName;

        public UserManagement(string userName) { this.userName = userName; }

        public string GetUserName() { return userName; }
    }
}
