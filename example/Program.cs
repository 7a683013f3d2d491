// Example host: plays the substation configuration host's part for one IED. It builds the plant
// and attaches an IED stand-in, shows the plug-in's setting-group menu and selects a group, then
// uses the plug-in as its parameter channel: open a session, read, write, close and exit.
// Usage: Example [group name] [new value of S1]
using System;
using System.Linq;
using System.Threading;
using DRAVEVIO.PCM;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using Stubs;

class Program
{
    /// <summary>
    /// Windows Forms expects its UI thread to be a single-threaded apartment, and the plug-in's
    /// dialogs, such as PasswordDialog, are Windows Forms.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        Kernel kernel = new Kernel();
        ParameterDataServer dataServer = new ParameterDataServer();
        // Kernel.GetServiceTool looks tools up by this exact key and returns null for any name
        // that was not registered.
        kernel.ServiceTools["ParameterDataServer"] = dataServer;
        // GetToolDescriptorInstance("UMS") returns this object, whose GetUserName gives
        // "operator".
        kernel.ToolInstances["UMS"] = new UserManagement("operator");
        // The root has no parent, so its GetParent returns null; the IED object below takes it as
        // its parent.
        NavigatorObject root = new NavigatorObject("Substation", DataStructureObjectType.Root, null, kernel, null);
        // The object type's assembly has the connectivity package's Parameters folder beside it.
        NavigatorObject nso = new NavigatorObject("Feeder relay", DataStructureObjectType.IED, root, kernel, new Program());
        nso.Dso.SetPropertyValue("IEDType", "REF543");
        nso.Dso.SetPropertyValue("FunctionID", "REF543");
        nso.Dso.SetPropertyValue("FunctionRevision", "A");
        nso.Dso.SetPropertyValue("PwdOpenSpaParamValue", 1);
        // The data server keys parameters by the pair of object and name, so GetParameter with
        // another object or name throws KeyNotFoundException. The value 1 matches the choice
        // "Group 1".
        dataServer.Add(nso, "V150", new Parameter(1, new ListElement("Group 1", 1), new ListElement("Group 2", 2)));

        Ied ied = new Ied("REF543", 123);
        ied.Parameters["V150"] = 1;
        // Ied.Handle strips leading zeros from a name, so "0S1" and "00S1" reach S1 as well.
        ied.Parameters["S1"] = "0.50";
        ied.Parameters["S2"] = "1.20";
        // Ied.AttachedTo(nso) finds this IED through a static table. A PCMCommunicationWrapper
        // session on any other object finds none, and each try then gives CommunicationError.
        ied.AttachTo(nso);
        Console.WriteLine("The IED's password is " + ied.Password + "; the IED object holds 1, so the plug-in will ask for it.");

        var dispatcher = new ParameterDispatcher.ParameterDispatcher();
        // Indexing throws if no verbs come back, and the cast throws if the first verb is not a
        // PCMVerb.
        PCMVerb rootVerb = (PCMVerb)dispatcher.GetVerbs(nso)[0];
        PCMVerb[] groups = rootVerb.PCMVerbs.Cast<PCMVerb>().ToArray();
        Console.WriteLine(rootVerb.Text + ": " + string.Join(", ", groups.Select(v => v.Text)));
        rootVerb.RaisePopup(nso);
        // First throws InvalidOperationException if no group is ticked after the popup.
        Console.WriteLine("Ticked: " + groups.First(v => v.Checked).Text);
        // If "Group 1" is ticked, the default is the first unticked group, "Group 2". If every
        // group is ticked, First throws.
        string group = args.Length > 0 ? args[0] : groups.First(v => !v.Checked).Text;
        Console.WriteLine("Clicking " + group);
        // A group name from the arguments that matches no verb throws here, outside the try, and
        // ends the program.
        groups.First(v => v.Text == group).RaiseClick(nso);
        Console.WriteLine("Data server's setting group: " + dataServer.GetParameter(nso, "V150").GetValue());

        // Auto-reset: each Set releases one WaitOne, so the read and the write each need their own
        // ready event.
        AutoResetEvent ready = new AutoResetEvent(false);
        dispatcher.ParameterJobStatusEvent += (status, d, count, total) => Console.WriteLine("  status " + status + " " + count + "/" + total);
        dispatcher.ParameterJobReadyEvent += (status, d) =>
        {
            Console.WriteLine("  ready " + status + ": " + string.Join(", ", d.Select(p => p.Name + "=" + p.Value)));
            ready.Set();
        };
        try
        {
            dispatcher.BeginSession(nso);
            Console.WriteLine("Session open; reading");
            dispatcher.StartParameterReadJob(new[] { new PCMParameterDescription("V150"), new PCMParameterDescription("S1"), new PCMParameterDescription("S2") }, ParameterJobControl.Ready);
            // This waits with no timeout, so the program hangs here if no ready event arrives.
            ready.WaitOne();
            Console.WriteLine("Writing");
            // Ied.Handle accepts a write to an existing parameter only while IsOpen is true.
            // Otherwise it answers Refused.
            dispatcher.StartParameterWriteJob(new[] { new PCMParameterDescription("S1", args.Length > 1 ? args[1] : "0.60") }, ParameterJobControl.Ready);
            ready.WaitOne();
            dispatcher.EndSession();
            Console.WriteLine("Session closed; exit");
            dispatcher.Exit();
        }
        catch (Exception e)
        {
            // Only exceptions thrown on this thread by the calls in the try arrive here. The IED
            // state is still printed below.
            Console.WriteLine("Session failed: " + e.Message);
        }
        // This reads the IED's own dictionary, not the data server. IsOpen becomes false only
        // after a V161 write.
        Console.WriteLine("IED's active group: " + ied.Parameters["V150"] + "; open: " + ied.IsOpen);
        // Stored is replaced only by a V151 write of 1 while the IED is open. Otherwise it stays
        // empty, and nothing follows the colon.
        Console.WriteLine("IED's stored copy: " + string.Join(", ", ied.Stored.Select(p => p.Key + "=" + p.Value)));
    }
}
