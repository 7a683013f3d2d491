// Stand-in for the host SDK's interfaces and types that a tool sees: plant-structure objects, the
// kernel and its tools, the parameter data server, parameter jobs and the parameter dispatcher.
using System;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    public interface IPCMTool
    {
    }

    public interface IPCMKernel
    {
        IPCMTool GetServiceTool(string name);
        object GetToolDescriptorInstance(string name);
    }

    public interface IPCMUserManagement
    {
        string GetUserName();
    }

    public interface IPCMNavigatorStructureObject
    {
        DataStructureObject Dso { get; }
        IPCMKernel Kernel { get; }
        string Caption { get; }
        object PCMObjectType { get; }
        object GetParent();
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer
{
    public interface IParameterDataServer
    {
        IParameter GetParameter(IPCMNavigatorStructureObject nso, string name);
    }

    public interface IParameter
    {
        TypeData TypeData { get; }
        object GetValue();
        void SetValue(object value);
    }

    public class TypeData
    {
        public TypeData(ListElement[] valueChoice) { ValueChoice = valueChoice; }

        public ListElement[] ValueChoice { get; private set; }
    }

    public class ListElement
    {
        public ListElement(string name, int value) { Name = name; Value = value; }

        public string Name { get; private set; }
        public int Value { get; private set; }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    public class PCMParameterDescription
    {
        public PCMParameterDescription(string name) { Name = name; }

        public PCMParameterDescription(string name, object value) { Name = name; Value = value; }

        public string Name { get; private set; }
        public object Value { get; set; }
    }

    /// <summary>Ready: done. CommunicationError: the IED gave no answer. Refused: the IED answered no. Stopped: the job was stopped.</summary>
    public enum ParameterJobStatus { Ready, CommunicationError, Refused, Stopped }

    public enum ParameterJobControl { Ready }

    public delegate void ParameterJobReadyEventHandler(ParameterJobStatus status, PCMParameterDescription[] description);
    public delegate void ParameterJobStatusEventHandler(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount);
    public delegate void PCMParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description);
    public delegate void PCMParameterJobStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount);
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.PST
{
    public interface IPCMParameterDispatcher
    {
        event ParameterJobReadyEventHandler ParameterJobReadyEvent;
        event ParameterJobStatusEventHandler ParameterJobStatusEvent;
        void BeginSession(IPCMNavigatorStructureObject nso);
        void EndSession();
        void StartParameterWriteJob(PCMParameterDescription[] description, ParameterJobControl jobControl);
        void StartParameterReadJob(PCMParameterDescription[] description, ParameterJobControl jobControl);
        void StopParameterJob();
        void SkipParameterJob();
        void RetryParameterJob();
    }

    public class BeginSessionCancelledException : Exception
    {
    }
}
