// Stand-in for the host's communication wrapper. A session reaches the IED stand-in that the host
// attached to the session's object; each parameter job runs on its own thread over its
// descriptions in order and reports through the handlers set when it started.
using System.Threading;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using Stubs;

namespace DRAVEVIO.PCM.Communication
{
    public class PCMCommunicationWrapper
    {
        private class Job
        {
            public PCMParameterDescription[] Descriptions;
            public bool Write;
            public bool Stopped;
            public string Order;
            public PCMParameterJobReadyEvent Ready;
            public PCMParameterJobStatusEvent Status;
        }

        private Ied ied;
        private Job job;

        /// <summary>How often a parameter is tried while the IED gives no answer.</summary>
        public int RetryCount = 1;
        /// <summary>Milliseconds between two tries.</summary>
        public int RetryDelay;
        public PCMParameterJobReadyEvent PCMParameterJobReadyEventHandler;
        public PCMParameterJobStatusEvent PCMParameterJobStatusEventHandler;

        public void BeginSession(IPCMNavigatorStructureObject nso, string host, string client, string x)
        {
            ied = Ied.AttachedTo(nso);
        }

        /// <summary>Ends a job that is still running or waiting, without a word from it, and detaches.</summary>
        public void EndSession()
        {
            Job j = job;
            if (j != null)
                lock (j) { j.Ready = null; j.Status = null; }
            StopParameterJob();
            ied = null;
        }

        public void StartParameterReadJob(PCMParameterDescription[] descriptions, ParameterJobControl jobControl) { Start(descriptions, false); }

        public void StartParameterWriteJob(PCMParameterDescription[] descriptions, ParameterJobControl jobControl) { Start(descriptions, true); }

        public void StopParameterJob() { Give("Stop"); }

        public void SkipParameterJob() { Give("Skip"); }

        public void RetryParameterJob() { Give("Retry"); }

        private void Give(string order)
        {
            Job j = job;
            if (j == null) return;
            lock (j)
            {
                if (order == "Stop") j.Stopped = true;
                else j.Order = order;
                Monitor.PulseAll(j);
            }
        }

        private void Start(PCMParameterDescription[] descriptions, bool write)
        {
            Job j = new Job { Descriptions = descriptions, Write = write, Ready = PCMParameterJobReadyEventHandler, Status = PCMParameterJobStatusEventHandler };
            job = j;
            new Thread(() => Run(j)) { IsBackground = true }.Start();
        }

        private void Run(Job j)
        {
            PCMParameterDescription[] d = j.Descriptions;
            ParameterJobStatus result = ParameterJobStatus.Ready;
            for (int i = 0; i < d.Length && !j.Stopped; i++)
            {
                ParameterJobStatus status = Try(j, d[i]);
                // Left unanswered, the parameter waits for Retry, Skip or Stop.
                while (status == ParameterJobStatus.CommunicationError && !j.Stopped)
                {
                    lock (j) j.Order = null;
                    Report(j, status, i);
                    lock (j)
                        while (j.Order == null && !j.Stopped) Monitor.Wait(j);
                    if (j.Order != "Retry") break;
                    status = Try(j, d[i]);
                }
                if (j.Stopped) break;
                if (result == ParameterJobStatus.Ready) result = status;
                Report(j, status, i + 1);
            }
            PCMParameterJobReadyEvent ready = j.Ready;
            if (ready != null) ready(j.Stopped ? ParameterJobStatus.Stopped : result, d);
        }

        private ParameterJobStatus Try(Job j, PCMParameterDescription description)
        {
            for (int attempt = 1; ; attempt++)
            {
                Ied target = ied;
                ParameterJobStatus status = target == null ? ParameterJobStatus.CommunicationError : target.Handle(description, j.Write);
                if (status != ParameterJobStatus.CommunicationError || attempt >= RetryCount) return status;
                lock (j)
                {
                    if (j.Stopped) return status;
                    Monitor.Wait(j, RetryDelay);
                }
            }
        }

        private void Report(Job j, ParameterJobStatus status, int count)
        {
            PCMParameterJobStatusEvent report = j.Status;
            if (report != null) report(status, j.Descriptions, count, j.Descriptions.Length);
        }
    }
}
