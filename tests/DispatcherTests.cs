/*
 * Runs the parameter dispatcher against stub kernel, data-server, navigator and relay objects, and
 * checks its setting-group menu, sessions, parameter jobs, exit handling and XML link lookup. The
 * constructor builds a relay object named Relay under a Station root and sets V150 to group 1 in
 * both the data server and the simulated IED. It also records every job event as a string and
 * starts a timer that answers dialogs. A test queues answers with Answer before the call that
 * opens dialogs, then checks what was shown. Job tests block on the ready signal or poll the event
 * count until the job's events arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.PCM;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.Utility.Exceptions;
using ParameterDispatcher;
using Stubs;
using Xunit;
using Dispatcher = ParameterDispatcher.ParameterDispatcher;

// The dialogs are answered on this thread from one timer: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so every test gets fresh stubs, a fresh dispatcher
/// and its own timer, which Dispose releases.
/// </summary>
public class DispatcherTests : IDisposable
{
    /// <summary>
    /// Expected messages are read from the dispatcher's own resources, so the tests compare against
    /// whatever text those resources hold.
    /// </summary>
    static readonly ResourceManager texts = new ResourceManager("ParameterDispatcher.ParameterDispatcher", typeof(Dispatcher).Assembly);

    Kernel kernel = new Kernel();
    ParameterDataServer dataServer = new ParameterDataServer();
    NavigatorObject nso;
    Ied ied = new Ied("REF543", 1);
    Dispatcher dispatcher = new Dispatcher();
    /// <summary>
    /// The handlers lock this list because job events may come in while the test thread is polling
    /// it.
    /// </summary>
    List<string> events = new List<string>();
    AutoResetEvent ready = new AutoResetEvent(false);
    // What each dialog said, and the answers still to give: "Yes", "No", "OK", "Cancel" or a password.
    List<string> shown = new List<string>();
    Queue<string> answers = new Queue<string>();
    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

    public DispatcherTests()
    {
        kernel.ServiceTools["ParameterDataServer"] = dataServer;
        kernel.ToolInstances["UMS"] = new UserManagement("tester");
        // FunctionID and FunctionRevision together form the key REF543_A that the parser test
        // links to V150.
        nso = new NavigatorObject("Relay", DataStructureObjectType.IED, new NavigatorObject("Station", DataStructureObjectType.Root, null, kernel, null), kernel, this);
        nso.Dso.SetPropertyValue("IEDType", "REF543");
        nso.Dso.SetPropertyValue("FunctionID", "REF543");
        nso.Dso.SetPropertyValue("FunctionRevision", "A");
        // The two list elements become the menu's group verbs, and their values 1 and 2 are what a
        // click writes.
        dataServer.Add(nso, "V150", new Parameter(1, new ListElement("Group 1", 1), new ListElement("Group 2", 2)));
        ied.Parameters["V150"] = 1;
        ied.Parameters["S1"] = "0.50";
        ied.Parameters["S2"] = "1.20";
        ied.AttachTo(nso);
        // A status event is recorded as "status count/total", for example "Ready 1/2" after the
        // first of two parameters.
        dispatcher.ParameterJobStatusEvent += (status, d, count, total) => { lock (events) events.Add(status + " " + count + "/" + total); };
        dispatcher.ParameterJobReadyEvent += (status, d) => { lock (events) events.Add("ready " + status); ready.Set(); };
        // Remembers the dialog already answered, so a form that has not closed yet is not answered
        // a second time.
        Form last = null;
        timer.Tick += (s, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f != last);
            if (form == null) return;
            last = form;
            // Message boxes keep their text in a private field; forms without that field, such as
            // the password dialog, are recorded by their Name.
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            shown.Add(text != null ? (string)text.GetValue(form) : form.Name);
            // A dialog that no answer was given for is cancelled, and the test sees it in 'shown'.
            string answer = answers.Count > 0 ? answers.Dequeue() : "Cancel";
            // A password dialog gets the answer typed into its box and its OK button clicked,
            // while "Cancel" falls through and cancels it like any other dialog.
            if (form is PasswordDialog && answer != "Cancel")
            {
                form.Controls["PasswordText"].Text = answer;
                ((Button)form.Controls["OK_Button"]).PerformClick();
            }
            else
                form.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), answer);
        };
        timer.Start();
    }

    public void Dispose() { timer.Dispose(); }

    void Answer(params string[] given) { foreach (string a in given) answers.Enqueue(a); }

    /// <summary>
    /// The first verb is the "Select setting group" menu, and its submenu holds one verb per group.
    /// </summary>
    PCMVerb Menu() { return (PCMVerb)dispatcher.GetVerbs(nso)[0]; }

    static PCMVerb Group(PCMVerb menu, int index) { return (PCMVerb)menu.PCMVerbs[index]; }

    /// <summary>
    /// Polls for up to 300 × 50 ms = 15 s, then asserts the exact count, so extra events also fail
    /// the test.
    /// </summary>
    void WaitForEvents(int count)
    {
        for (int i = 0; i < 300 && events.Count < count; i++) Thread.Sleep(50);
        Assert.Equal(count, events.Count);
    }

    [Fact]
    public void GetVerbsOffersOneVerbPerSettingGroup()
    {
        PCMVerb menu = Menu();
        Assert.Equal("Select setting group", menu.Text);
        Assert.Equal(new[] { "Group 1", "Group 2" }, menu.PCMVerbs.Cast<PCMVerb>().Select(v => v.Text));
    }

    [Fact]
    public void GetVerbsNeedsTheFunctionItsLinkAndTheDataServer()
    {
        // This object has no function data, so no verbs are offered; with revision B the key
        // REF543_B has no link, so still none.
        NavigatorObject other = new NavigatorObject("Other", DataStructureObjectType.IED, null, kernel, this);
        Assert.Null(dispatcher.GetVerbs(other));
        other.Dso.SetPropertyValue("FunctionID", "REF543");
        other.Dso.SetPropertyValue("FunctionRevision", "B");
        Assert.Null(dispatcher.GetVerbs(other));
        // Without a registered data server, GetVerbs throws instead of returning null.
        kernel.ServiceTools.Clear();
        Exception e = Assert.Throws<Exception>(() => dispatcher.GetVerbs(nso));
        Assert.Equal(texts.GetString("dataServerLoadfailure"), e.Message);
    }

    [Fact]
    public void PopupTicksTheCurrentGroup()
    {
        // The data server holds group 2, so the popup ticks the second verb and clears the first.
        dataServer.GetParameter(nso, "V150").SetValue(2);
        PCMVerb menu = Menu();
        menu.RaisePopup(nso);
        Assert.Equal(new[] { false, true }, menu.PCMVerbs.Cast<PCMVerb>().Select(v => v.Checked));
    }

    [Fact]
    public void ClickAnsweredYesSelectsTheGroup()
    {
        // "Yes" confirms the change and "OK" closes the report, whose text ends with the object's
        // name in brackets.
        Answer("Yes", "OK");
        Group(Menu(), 1).RaiseClick(nso);
        Assert.Equal(new[] { texts.GetString("changeSettingGroup"), texts.GetString("settingGroupChanged") + "[Relay]." }, shown);
        Assert.Equal(2, ied.Parameters["V150"]);
        Assert.Equal(2, dataServer.GetParameter(nso, "V150").GetValue());
    }

    [Fact]
    public void ClickOnTheCheckedGroupAnsweredNoOrRefusedChangesNothing()
    {
        PCMVerb menu = Menu();
        menu.RaisePopup(nso);
        // Clicking the ticked group shows no dialog, so nothing is taken from the queue.
        Group(menu, 0).RaiseClick(nso);
        Answer("No");
        Group(menu, 1).RaiseClick(nso);
        Assert.Equal(1, ied.Parameters["V150"]);
        // With V150 gone from the IED the confirmed write fails, so the three dialogs are two
        // confirmations and the failure report, and the data server keeps group 1.
        ied.Parameters.Remove("V150");
        Answer("Yes", "OK");
        Group(menu, 1).RaiseClick(nso);
        Assert.Equal(3, shown.Count);
        Assert.Equal(texts.GetString("SGSelectFailed"), shown[2]);
        Assert.Equal(1, dataServer.GetParameter(nso, "V150").GetValue());
    }

    [Fact]
    public void BeginSessionOpensTheIed()
    {
        dispatcher.BeginSession(nso);
        Assert.True(ied.IsOpen);
        Assert.Empty(shown);
    }

    [Fact]
    public void BeginSessionChecksTheIedType()
    {
        ied.Type = "REF545";
        PCMToolException e = Assert.Throws<PCMToolException>(() => dispatcher.BeginSession(nso));
        Assert.Equal("IED mismatch!\n\nTarget IED [REF545] does not match with the IED [REF543] selected from the Plant Structure tree.", e.Message);
        Assert.False(ied.IsOpen);
        // A tree type of REX521_B is accepted for an IED reporting REX521.
        ied.Type = "REX521";
        nso.Dso.SetPropertyValue("IEDType", "REX521_B");
        dispatcher.BeginSession(nso);
        Assert.True(ied.IsOpen);
        dispatcher.EndSession();
        // With REF542+ on both sides, BeginSession returns without error but leaves the IED
        // closed.
        ied.Type = "REF542+";
        nso.Dso.SetPropertyValue("IEDType", "REF542+");
        dispatcher.BeginSession(nso);
        Assert.False(ied.IsOpen);
    }

    [Fact]
    public void RefusedPasswordIsAskedForTriedAndStored()
    {
        ied.Password = 123;
        // "abc" is refused, so the dialog comes back and "123" opens the IED.
        Answer("abc", "123");
        dispatcher.BeginSession(nso);
        Assert.True(ied.IsOpen);
        Assert.Equal(new[] { "PasswordDialog", "PasswordDialog" }, shown);
        // The accepted password is stored under a category that carries the user-management user,
        // tester.
        Assert.Equal("123", nso.Dso.GetPropertyValue("IED Password", "PD - tester - Common Settings"));
        dispatcher.EndSession();
        ied.Password = 7;
        // The stored "123" is refused, and cancelling the one new prompt aborts the session.
        Answer("Cancel");
        Assert.Throws<BeginSessionCancelledException>(() => dispatcher.BeginSession(nso));
        Assert.Equal(3, shown.Count);
    }

    [Fact]
    public void BeginSessionWithoutAnIedOrAnAnswerFails()
    {
        PCMToolException e = Assert.Throws<PCMToolException>(() => dispatcher.BeginSession(null));
        Assert.Equal(texts.GetString("invalidNso"), e.Message);
        // A silent IED turns BeginSession into a communication error.
        ied.Answers = false;
        e = Assert.Throws<PCMToolException>(() => dispatcher.BeginSession(nso));
        Assert.Equal(texts.GetString("communicationError"), e.Message);
    }

    [Fact]
    public void ReadJobBringsTheValuesBack()
    {
        dispatcher.BeginSession(nso);
        PCMParameterDescription[] read = { new PCMParameterDescription("S1"), new PCMParameterDescription("S2") };
        dispatcher.StartParameterReadJob(read, ParameterJobControl.Ready);
        Assert.True(ready.WaitOne(5000));
        Assert.Equal(new[] { "Ready 1/2", "Ready 2/2", "ready Ready" }, events);
        // A read job writes each value back into its description.
        Assert.Equal(new object[] { "0.50", "1.20" }, read.Select(p => p.Value));
    }

    [Fact]
    public void WriteJobWritesTheIed()
    {
        dispatcher.BeginSession(nso);
        dispatcher.StartParameterWriteJob(new[] { new PCMParameterDescription("S1", "0.70") }, ParameterJobControl.Ready);
        Assert.True(ready.WaitOne(5000));
        Assert.Equal(new[] { "Ready 1/1", "ready Ready" }, events);
        Assert.Equal("0.70", ied.Parameters["S1"]);
    }

    [Fact]
    public void RetrySkipAndStopActOnAWaitingJob()
    {
        dispatcher.BeginSession(nso);
        PCMParameterDescription[] read = { new PCMParameterDescription("S1"), new PCMParameterDescription("S2") };
        // The silent IED makes the job report CommunicationError at 0/2 and wait; the retry then
        // reads both parameters.
        ied.Answers = false;
        dispatcher.StartParameterReadJob(read, ParameterJobControl.Ready);
        WaitForEvents(1);
        ied.Answers = true;
        dispatcher.RetryParameterJob();
        WaitForEvents(4);
        Assert.Equal(new[] { "CommunicationError 0/2", "Ready 1/2", "Ready 2/2", "ready Ready" }, events);
        events.Clear();
        // Clearing the first value shows that the skipped parameter is not read.
        read[0].Value = null;
        ied.Answers = false;
        dispatcher.StartParameterReadJob(read, ParameterJobControl.Ready);
        WaitForEvents(1);
        // Skip moves past the first parameter to a second failure at 1/2, and Stop ends the job
        // with a Stopped ready event.
        dispatcher.SkipParameterJob();
        WaitForEvents(2);
        dispatcher.StopParameterJob();
        WaitForEvents(3);
        Assert.Equal(new[] { "CommunicationError 0/2", "CommunicationError 1/2", "ready Stopped" }, events);
        Assert.Null(read[0].Value);
    }

    [Fact]
    public void EndSessionClosesTheIed()
    {
        dispatcher.BeginSession(nso);
        dispatcher.EndSession();
        Assert.False(ied.IsOpen);
    }

    [Fact]
    public void ExitAsksToStoreOnlyAfterAWrite()
    {
        // With no write done, Exit asks nothing.
        dispatcher.Exit();
        Assert.Empty(shown);
        dispatcher.BeginSession(nso);
        dispatcher.StartParameterWriteJob(new[] { new PCMParameterDescription("S1", "0.70") }, ParameterJobControl.Ready);
        Assert.True(ready.WaitOne(5000));
        dispatcher.EndSession();
        // "Yes" answers the store-to-memory question, which copies the written value into the
        // IED's stored set before Exit closes it.
        Answer("Yes");
        dispatcher.Exit();
        Assert.Equal(new[] { texts.GetString("storeToMem") }, shown);
        Assert.Equal("0.70", ied.Stored["S1"]);
        Assert.False(ied.IsOpen);
    }

    [Fact]
    public void ParserFindsBothLinksAndNothingForAMissingFile()
    {
        ParameterXMLParser parser = new ParameterXMLParser();
        // The XML files are read from a Parameters folder next to the test assembly.
        parser.SetXMLPath(Path.Combine(Path.GetDirectoryName(typeof(DispatcherTests).Assembly.Location), @"Parameters\"));
        Assert.Equal("V150", parser.GetSettingGroupParameter("REF543_A"));
        Assert.Equal("V152", parser.GetActiveSettingGroupParameter("REF543_A"));
        // REF543_B gives an empty string rather than an exception.
        Assert.Equal("", parser.GetSettingGroupParameter("REF543_B"));
    }
}
