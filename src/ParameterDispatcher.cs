/*
 * Sends parameter read and write jobs to a device through PCMCommunicationWrapper, and adds a
 * setting-group menu to the navigator. BeginSession opens the connection and reads one identifying
 * parameter to check that the connected device matches the selected object's type. It then writes
 * an open password, asking the user for new ones until one is accepted, and only after that are
 * job results forwarded to the public events. EndSession writes a closing password and tears the
 * wrapper down. Each blocking step shares one ManualResetEvent with the jobStatus and jobDesc
 * fields: it resets the event, starts a job, waits a fixed time, then reads what the handler left.
 * Setting-group changes and the store-to-memory offer in Exit reuse this cycle by wrapping a
 * single write in BeginSession and EndSession.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.IO;

using DRAVEVIO.PCM;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Collections;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.Communication;


namespace ParameterDispatcher{
	/// <summary>
	/// Summary description for ParameterDispatcher.
	/// </summary>
	public class ParameterDispatcher : IPCMParameterDispatcher{ 
		/// <summary>
		/// Single signal shared by identification, open and close password, setting-group and store
		/// steps. Each step resets it, starts a job and waits on it, and the matching handler sets
		/// it.
		/// </summary>
		private ManualResetEvent mre;
		/// <summary>
		/// Reads the XML files under ConnectivityPackagePath to find which parameter selects the
		/// setting group for a given function key.
		/// </summary>
		private ParameterXMLParser xmlParser;
			
		/// <summary>
		/// Event for giving out results on the whole operation
		/// </summary>
		public event ParameterJobReadyEventHandler ParameterJobReadyEvent;
		
		/// <summary>
		/// Event for giving out progress on the whole operation
		/// </summary>
		public event ParameterJobStatusEventHandler ParameterJobStatusEvent;

		/// <summary>
		/// Holds the handler a blocking operation adds to ParameterJobReadyEvent, so that exactly
		/// this delegate can be removed afterwards.
		/// </summary>
		private event ParameterJobReadyEventHandler internalJobReadyEvent;

		private event ParameterJobStatusEventHandler  internalStatusEvent;

		#region Fields.
		private PCMCommunicationWrapper communicationWrapper;
		private IPCMNavigatorStructureObject iedNavigatorStructureObject;
		/// <summary>
		/// Result of the last finished job as left by a handler; the caller reads it after WaitOne
		/// returns.
		/// </summary>
		private volatile PCMParameterDescription[] jobDesc;
		private volatile ParameterJobStatus jobStatus;
		private IParameterDataServer iParameterDataServer;
		private IPCMKernel kernel;
		/// <summary>
		/// Directory of parameter XML files. It starts empty and keeps its previous value when no
		/// parent IED is found.
		/// </summary>
		private string ConnectivityPackagePath;
						
		/// <summary>
		/// Set by every call to StartParameterWriteJob, including the store write in Exit, and read
		/// by Exit to decide whether to offer storing to memory.
		/// </summary>
		bool sendFlag = false;
		
		string caption = "Settings";

		private static ResourceManager resourceManager = new ResourceManager("ParameterDispatcher.ParameterDispatcher", Assembly.GetExecutingAssembly());
        #endregion
        
        #region Constructors.
        /// <summary>
        /// Constructor for the object.
        /// </summary>
        public ParameterDispatcher(){
						
			ConnectivityPackagePath = "";
			mre = new ManualResetEvent(false);
			xmlParser = new ParameterXMLParser();
		}
		#endregion

		#region MethodsFromIPCMParameterDispatcher.
		/// <summary>
		/// Begins parameter dispatching session.
		/// </summary>
		/// <param name="nso">The nso being dispatched.</param>
		public void BeginSession(IPCMNavigatorStructureObject nso)
		{
			// Stored before the null check so that EndSession and Exit later act on this object. A
			// null nso still replaces the wrapper and then throws.
			iedNavigatorStructureObject = nso;
			communicationWrapper = new PCMCommunicationWrapper();
			if (nso != null)
				communicationWrapper.BeginSession(nso, "127.0.0.1", "ParameterDispatcher", "xx" );
			else
				throw new PCMToolException(resourceManager.GetString("invalidNso"), Category.Exception);

			// Fixed one-second pause after opening the connection and before the first job.
			System.Threading.Thread.Sleep(1000);
			//Check that the right IED is in the front
			string iedType = "";
			try{
				if(nso.Dso.HasProperty("IEDType"))
					iedType = nso.Dso.GetPropertyValue("IEDType").ToString();
			}catch{}

			// In the identification phase the ready handler signals only for non-error results and
			// the status handler only for CommunicationError, so either outcome releases the wait
			// below.
			communicationWrapper.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(IdentificationJobReadyEvent);
			communicationWrapper.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(IdentificationStatusEvent);

			// Reads the single parameter named by this literal; its returned value is compared
			// with the type stored on the object.
			PCMParameterDescription[] parameterDescriptions = new PCMParameterDescription[]{new PCMParameterDescription("F")};
			// Reset before starting the job so that a signal left over from an earlier job cannot
			// end the wait at once.
			mre.Reset();
			bool vlDialupConnection = false;
			try{
				vlDialupConnection = IsParentVLDialup(nso);	
			}catch{}
			// The default retry policy is 5 attempts 2000 ms apart; the dial-up branch uses 9
			// attempts 10000 ms apart.
			communicationWrapper.RetryCount = 5;
			communicationWrapper.RetryDelay = 2000;
			if(vlDialupConnection){
				communicationWrapper.RetryCount = 9;
				communicationWrapper.RetryDelay = 10000;
			}
			
			communicationWrapper.StartParameterReadJob(parameterDescriptions, ParameterJobControl.Ready);
			bool status;
			// Waits 10000 ms, or 90000 ms on dial-up; false means no handler signalled in time.
			if(vlDialupConnection)
				status = mre.WaitOne(1000*9*10); 
			else
				status = mre.WaitOne(1000*10);
			
			// Jobs started later through the public methods run with a single retry and minimal
			// delay.
			communicationWrapper.RetryCount = 1;
			communicationWrapper.RetryDelay = 1;			
			
			if(status){ 
					switch(jobStatus){
						case ParameterJobStatus.CommunicationError:
							communicationWrapper.EndSession();
							string comError = resourceManager.GetString("communicationError");
							throw new PCMToolException(comError);
						case ParameterJobStatus.Ready:
							//Check that IED type is correct
							string targetIED = jobDesc[0].Value.ToString().Trim();
							if(targetIED.Equals("REX521")){
								if(!iedType.StartsWith("REX521")){
									communicationWrapper.EndSession();
									string wrongIED = resourceManager.GetString("beginsessionFailure");
									// Splits the resource text on '[' and, when exactly three
									// pieces come back, inserts the target and configured types in
									// brackets. For example "a[b[c" becomes "a[T]b[I]c". Any other
									// piece count uses a fixed English message.
									string[] splitStr = wrongIED.Split(new char[]{'['});
									if(splitStr.Length == 3){ 				
										wrongIED = splitStr[0]+"["+targetIED+"]" + splitStr[1]+"["+ iedType+ "]"+ splitStr[2];
										throw new PCMToolException(wrongIED);
									}else{
										throw new PCMToolException("IED mismatch! \n\nTarget IED [" + targetIED + "] does not match with the IED[" + iedType + "] selected from the Plant Structure tree.");
									}
								}

							}else{
								// An exact match is required here; a mismatch closes the
								// connection and reports both types the same way as the branch
								// above.
								if(!targetIED.Equals(iedType)){
									communicationWrapper.EndSession();
									string wrongIED = resourceManager.GetString("beginsessionFailure");
									string[] splitStr = wrongIED.Split(new char[]{'['});
									if(splitStr.Length == 3){ 				
										wrongIED = splitStr[0]+"["+targetIED+"]" + splitStr[1]+"["+ iedType+ "]"+ splitStr[2];
										throw new PCMToolException(wrongIED);
									}else{
										throw new PCMToolException("IED mismatch! \n\nTarget IED [" + targetIED + "] does not match with the IED[" + iedType + "] selected from the Plant Structure tree.");
									}
								}
							}						
							break;
						// Any other status ends the session and uses the status name itself as the
						// error text.
						default:
							communicationWrapper.EndSession();
							throw new PCMToolException(jobStatus.ToString());
					}
			}else{
				// On timeout the wrapper session is ended before throwing.
				communicationWrapper.EndSession();
				string tout = resourceManager.GetString("timeout");
				throw new PCMToolException(tout);
			}
			// Devices whose configured type equals this literal skip the open-password step
			// entirely.
			if(iedType != "REF542+"){
				string password = GetIEDPassword(iedNavigatorStructureObject,false);			
				// An empty stored password falls back to a fixed default value.
				if(password.Equals( "")) password = "001";
				communicationWrapper.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(OpenPasswordJobReadyEvent);
				communicationWrapper.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(OpenPasswordStatusEvent);
				
				parameterDescriptions = new PCMParameterDescription[1];
				
				bool completed = true;
				
				// Repeats the open-password write until a job reports Ready, asking the user for a
				// new password after each failure. A cancelled dialog or an empty parameter name
				// ends the session and throws BeginSessionCancelledException.
				while (completed){				
					// The name is empty only for types outside the four accepted prefixes, after
					// an error box has been shown.
					string passParameter = GetPasswordParameter();			
					if(passParameter.Equals( "")) {
						communicationWrapper.EndSession();
						throw new BeginSessionCancelledException();
					}
					parameterDescriptions[0] = new PCMParameterDescription(passParameter, password);	
					mre.Reset();
					communicationWrapper.RetryCount = 5;
					communicationWrapper.RetryDelay = 2000;
					if(vlDialupConnection){
						communicationWrapper.RetryCount = 9;
						communicationWrapper.RetryDelay = 10000;
					}
					communicationWrapper.StartParameterWriteJob(parameterDescriptions, ParameterJobControl.Ready);
					if(vlDialupConnection)
						status = mre.WaitOne(1000*9*10); 
					else
						status = mre.WaitOne(1000*10);
					if(status){ 
						switch(jobStatus){
							case ParameterJobStatus.Ready:
								completed = false;
								break;
							default:					
								// A rejected password prompts the user. A non-numeric entry, or
								// one outside 1 to 999, comes back as "-1" and is written on the
								// next pass.
								password = GetIEDPassword(iedNavigatorStructureObject, true);	
								if(password.Equals( "")) {
									communicationWrapper.EndSession();
									throw new BeginSessionCancelledException();
								}
								break;					
						}
					}else{
						communicationWrapper.EndSession();
						string tout = resourceManager.GetString("timeout");
						throw new PCMToolException(tout);
					}
				}
			}			
			// From here on, job results are forwarded to the public events.
			communicationWrapper.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(ExternalJobReadyEvent);
			communicationWrapper.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(ExternalStatusEvent);
		}

		/// <summary>
		/// Ends parameter dispatching session.
		/// </summary>
		public void EndSession()
		{
			// Acts only while a wrapper exists; the wrapper is set to null at the end, so a second
			// call does nothing.
			if(communicationWrapper != null)
			{
				//Write close password to IED
				string closingPassword = "";
				try{
					if(iedNavigatorStructureObject.Dso.HasProperty("PwdCloseSpaParamValue"))
						closingPassword = iedNavigatorStructureObject.Dso.GetPropertyValue("PwdCloseSpaParamValue").ToString();
				}catch{}
				bool vlDialupConnection = false;
				try{
					vlDialupConnection = IsParentVLDialup(iedNavigatorStructureObject);	
				}catch{}


				PCMParameterDescription[] parameterDescriptions = new PCMParameterDescription[1];
				// Writes the stored closing password to V161, or a fixed default value when none
				// is stored.
				if(closingPassword != "" && closingPassword != null)
					parameterDescriptions[0] = new PCMParameterDescription("V161", closingPassword);
				else
					parameterDescriptions[0] = new PCMParameterDescription("V161", "000");

				communicationWrapper.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(ClosePasswordJobReadyEvent);
				communicationWrapper.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(ClosePasswordStatusEvent);
				mre.Reset();
				communicationWrapper.RetryCount = 5;
				communicationWrapper.RetryDelay = 2000;
				if(vlDialupConnection){
					communicationWrapper.RetryCount = 9;
					communicationWrapper.RetryDelay = 10000;
				}
				communicationWrapper.StartParameterWriteJob(parameterDescriptions, ParameterJobControl.Ready);
				// The wait result and the job status are ignored; the session is ended whether or
				// not the close write finished.
				if(vlDialupConnection)
					mre.WaitOne(1000*9*10); 
				else
					mre.WaitOne(1000*10);

				communicationWrapper.EndSession();
                communicationWrapper = null;
			}		
		}
		
		
		/// <summary>
		/// Starts the parameter writing. 
		/// </summary>
		/// <param name="description">Vector of parameters to be written.</param>
		/// <param name="jobControl">Enum providing how to control the operation. (Whether writing is started for example.)</param> 
		public void StartParameterWriteJob(PCMParameterDescription[] description,ParameterJobControl jobControl)
		{
			// Marks that parameters were written so that Exit offers to store them.
			sendFlag = true;
			communicationWrapper.StartParameterWriteJob(description, jobControl);
		}

		/// <summary>
		/// Starts the parameter reading. 
		/// </summary>
		/// <param name="description">Vector of parameters to be read.</param>
		/// <param name="jobControl">Enum providing how to control the operation. (Whether reading is started for example.)</param> 
		public void StartParameterReadJob(PCMParameterDescription[] description,ParameterJobControl jobControl)
		{					
			// The result arrives through ExternalJobReadyEvent once BeginSession has completed.
			communicationWrapper.StartParameterReadJob(description, jobControl);
		}

		/// <summary>
		/// Stops the parameter dispatching operation. 
		/// </summary>
		public void StopParameterJob()
		{
			communicationWrapper.StopParameterJob();
		}

		/// <summary>
		/// Skips the parameter dispatching operation.
		/// </summary>
		public void SkipParameterJob()
		{
			communicationWrapper.SkipParameterJob();
		}

		/// <summary>
		/// Retries the parameter dispatching operation. 
		/// </summary>
		public void RetryParameterJob()
		{
			communicationWrapper.RetryParameterJob();
		}
		#endregion

		#region PrivateMethods.
		/// <summary>
		/// Gives the parameter name for the open-password write for types that begin with one of
		/// the four prefixes. Any other type gets an error box and an empty string, which
		/// BeginSession treats as a cancel.
		/// </summary>
		private string GetPasswordParameter()
		{
			string iedType = "";
			try{
				if(iedNavigatorStructureObject.Dso.HasProperty("IEDType"))
					iedType = iedNavigatorStructureObject.Dso.GetPropertyValue("IEDType").ToString();
			}catch{}
			if(iedType.StartsWith("REF") || iedType.StartsWith("REM") || iedType.StartsWith("RET") || iedType.StartsWith("REX"))
				return "V160";
			else{
				string IEDTypeMismatch = resourceManager.GetString("IEDTypeMismatch");
				MessageBox.Show(IEDTypeMismatch, "Parameter Dispatcher", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return "";
			}
		}

		/// <summary>
		/// Gives the store-to-memory parameter name used by Exit, with the same prefix rule as
		/// GetPasswordParameter.
		/// </summary>
		private string GetStoreParameter()
		{
			string iedType = "";
			try{
				if(iedNavigatorStructureObject.Dso.HasProperty("IEDType"))
					iedType = iedNavigatorStructureObject.Dso.GetPropertyValue("IEDType").ToString();
			}catch{}
			if(iedType.StartsWith("REF") || iedType.StartsWith("REM") || iedType.StartsWith("RET") || iedType.StartsWith("REX"))
				return "00V151";
			else{
				string IEDTypeMismatch = resourceManager.GetString("IEDTypeMismatch");
				MessageBox.Show(IEDTypeMismatch, resourceManager.GetString("parameterDispatcher"),MessageBoxButtons.OK,MessageBoxIcon.Error);
				return "";
			}
		}

		/// <summary>
		/// Ignores CommunicationError so that this case is reported only through
		/// IdentificationStatusEvent.
		/// </summary>
		private void IdentificationJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
		{				
			if(status != ParameterJobStatus.CommunicationError){
				jobStatus = status;
				jobDesc = description;
				mre.Set();
			}
		}

		private void IdentificationStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description,int count,int totalCount)
		{	
			if(status == ParameterJobStatus.CommunicationError){
				jobStatus = status;
				jobDesc = description;
				mre.Set();
			}			
		}

		private void OpenPasswordJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
		{
			jobStatus = status;
			jobDesc = description;
			mre.Set();
		}

		private void OpenPasswordStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description,int count,int totalCount)
		{			
		}

		/// <summary>
		/// Signals without recording the status, because EndSession does not inspect the result.
		/// </summary>
		private void ClosePasswordJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
		{
			mre.Set();
		}

		private void ClosePasswordStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description,int count,int totalCount)
		{			
		}

		private void ExternalJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
		{	
			// Forwards to the public event. During setting-group and store writes, the internal
			// handler subscribed there receives it too.
			ParameterJobReadyEvent(status, description);
		}

		private void ExternalStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description,int count,int totalCount)
		{		
			ParameterJobStatusEvent(status, description, count, totalCount);
		}

		/// <summary>
		/// Reads the password first from the device property, then from a per-user table. With
		/// askPasswordFromUser it shows a dialog and saves a valid entry back.
		/// </summary>
		private string GetIEDPassword(IPCMNavigatorStructureObject nso, bool askPasswordFromUser){		
			IPCMUserManagement ums = (IPCMUserManagement)nso.Kernel.GetToolDescriptorInstance("UMS");
			// For example, user "op" gives the table name "PD - op - Common Settings".
			string passwordTableName = "PD - " + ums.GetUserName() + " - Common Settings";
			
			string password = "";
			try{
				if(nso.Dso.HasProperty("PwdOpenSpaParamValue"))
					password = nso.Dso.GetPropertyValue("PwdOpenSpaParamValue").ToString();
			}catch{}
			try{
				// The per-user table is consulted only when the device property gave nothing.
				if(password == "" && nso.Dso.HasProperty("IED Password",passwordTableName))
					password = nso.Dso.GetPropertyValue("IED Password",passwordTableName).ToString();
			}catch{}

			if(askPasswordFromUser){
				PasswordDialog passwordDialog = new PasswordDialog();
				passwordDialog.StartPosition = FormStartPosition.CenterParent;
				DialogResult dr = passwordDialog.ShowDialog();
                         if (dr == DialogResult.OK)
                         {
                             password = passwordDialog.GetPassword();
                             int iPassword = -1;
                             try
                             {
                                 iPassword = Int32.Parse(password);
                             }
                             catch
                             {
                                 return "-1";
                             }
                             // Valid passwords are integers from 1 to 999; both "1000" and "abc"
                             // return "-1".
                             if ((iPassword < 1) || (iPassword > 999))
                             {
                                 return "-1";
                             }
                             try
                             {
                                 // Saves the password where it was read from. If the device
                                 // property exists it gets the integer; otherwise the string goes
                                 // into the per-user table, creating the table and the entry when
                                 // needed.
                                 if (!nso.Dso.HasProperty("PwdOpenSpaParamValue"))
                                 {
                                     if (!nso.Dso.HasPropertyTable(passwordTableName))
                                         nso.Dso.CreatePropertyTable(passwordTableName);
                                     if (!nso.Dso.HasProperty("IED Password", passwordTableName))
                                         nso.Dso.CreatePropertySpec(new PropertySpec("IED Password", "System.String"), passwordTableName);
                                     nso.Dso.SetPropertyValue("IED Password", passwordTableName, password);
                                 }
                                 else
                                     nso.Dso.SetPropertyValue("PwdOpenSpaParamValue", iPassword);
                             }
                             catch (Exception)
                             {
                                 // A failed save only raises a warning message; the entered
                                 // password is still returned.
                                 new PCMToolMessage(resourceManager.GetString("setPassFailed"), Category.Warning, "", nso.Caption);
                             }

                         }
				
				// Cancel returns an empty string, which callers treat as aborting the session.
				if(dr == DialogResult.Cancel)
					password = "";
			}
			return password;
		}
		#endregion

		#region ManipulateMenus.

		/// <summary>
		/// Creates IPCMVerbs for this tool.
		/// </summary>
		/// <param name="nso">Selected Nso.</param>
		/// <returns>Verbs of this tool.</returns>
		public PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso)
		{
			// Loads the data-server service that both menu handlers need; if it is missing, an
			// exception is thrown.
			kernel = nso.Kernel;
			IPCMTool tool = kernel.GetServiceTool("ParameterDataServer");
			if (tool != null)
			{
				this.iParameterDataServer= (IParameterDataServer)tool;
			}
			if (tool == null)
			{
				string error = resourceManager.GetString("dataServerLoadfailure");
				throw new Exception(error);
			}
			string attributeName = this.GetSGSelectionAttributeName(nso);
			// Objects without a setting-group parameter get no verbs.
			if(attributeName.Equals(""))
				return null;
			
			PCMVerbCollection verbs = new PCMVerbCollection();
			PCMVerb rootVerb = new PCMVerb("Select setting group");
			verbs.Add(rootVerb);
			
			IParameter p = this.iParameterDataServer.GetParameter(nso, attributeName);
			// Adds one child verb per choice of the setting-group parameter, labelled with the
			// choice name; the click handler matches choices by that label.
			foreach (ListElement el in p.TypeData.ValueChoice)
			{
				PCMVerb sSGVerb = new PCMVerb( el.Name );
				sSGVerb.Click += new PCMVerbEventHandler( SettingGroupVerb_Click );
				rootVerb.PCMVerbs.Add(sSGVerb);
			}
			// When the menu pops up, the current group is ticked.
			rootVerb.Popup += new PCMVerbEventHandler( RootVerb_Popup );
			
			return verbs;
		}

		private string GetSGSelectionAttributeName(IPCMNavigatorStructureObject nso)
		{
			string iedType = "";
			try
			{
				// The key passed to the XML parser is FunctionID and FunctionRevision joined by an
				// underscore, so "X" and "2" give "X_2". If either is missing, the result is
				// empty.
				if(nso.Dso.HasProperty("FunctionID") && nso.Dso.HasProperty("FunctionRevision"))
					iedType = nso.Dso.GetPropertyValue("FunctionID").ToString() + "_" + nso.Dso.GetPropertyValue("FunctionRevision").ToString();
				else
					return "";
			}
			catch{}

			try
			{
				IPCMNavigatorStructureObject iedParentNso = GetParentIEDNso(nso);
				if (iedParentNso != null)
				{
					// The XML folder is the Parameters subfolder beside the assembly that defines
					// the type of the parent IED's object type.
					ConnectivityPackagePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetAssembly(iedParentNso.PCMObjectType.GetType()).Location), @"Parameters\");
				}
			}
			catch
			{
				return "";
			}

			xmlParser.SetXMLPath(ConnectivityPackagePath);
			return xmlParser.GetSettingGroupParameter(iedType);
		}
		
		private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
		{
			IPCMNavigatorStructureObject parentIedNso = selectedNso;
			try
			{
				// Climbs from the selected object until it reaches an IED or GenericIED node.
				// Reaching Root, a null parent or any exception yields null.
				while(parentIedNso.Dso.DataStructureObjectType != DataStructureObjectType.IED && parentIedNso.Dso.DataStructureObjectType != DataStructureObjectType.GenericIED)
				{
					parentIedNso = parentIedNso.GetParent() as IPCMNavigatorStructureObject;
					if (parentIedNso == null || parentIedNso.Dso.DataStructureObjectType == DataStructureObjectType.Root)
					{
						parentIedNso = null;
						break;
					}
				}
			}
			catch
			{
				parentIedNso = null;
			}
			return parentIedNso;
		}			

		private string GetCurrentLanguage()
		{
			return "En";
		}
	
		private void SettingGroupVerb_Click(object sender, PCMVerbEventArgs e)
		{
			// Clicking the already ticked group does nothing.
			if (((PCMVerb)sender).Checked) return;
			
			string attributeName = this.GetSGSelectionAttributeName(e.Nso);

			string askStr = resourceManager.GetString("changeSettingGroup");		
			DialogResult dr = MessageBox.Show(askStr, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if(dr == DialogResult.Yes){
				IParameter p = this.iParameterDataServer.GetParameter(e.Nso, attributeName);
				object selectedSG = null;
				// Picks the value whose name equals the verb label; it stays null if none match.
				foreach (ListElement le in p.TypeData.ValueChoice)
				{					
					if (le.Name.Equals(((PCMVerb)sender).Text))
						selectedSG=le.Value;					
				}
				PCMParameterDescription[] descriptions = new PCMParameterDescription[]{new PCMParameterDescription(attributeName, selectedSG)};
								
				try{
					// Opens a session on the parent IED, including the identification and password
					// steps. A user cancel returns silently; other failures are shown in a message
					// box.
					BeginSession(GetParentIEDNso(e.Nso));
				} 
				catch (BeginSessionCancelledException){
				    return;
				}catch (Exception ex){
					MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
								
				internalJobReadyEvent = new ParameterJobReadyEventHandler(SettingGroupJobReadyEvent);
				internalStatusEvent = new ParameterJobStatusEventHandler(SettingGroupStatusEvent);
				// Hooks the internal handler to the public event, which ExternalJobReadyEvent
				// raises once the write finishes, so that the wait below can end.
				ParameterJobReadyEvent += internalJobReadyEvent;
				ParameterJobStatusEvent += internalStatusEvent;
			
				mre.Reset();
				bool vlDialupConnection = false;
				try{
					vlDialupConnection = IsParentVLDialup(iedNavigatorStructureObject);	
				}catch{}
				communicationWrapper.RetryCount = 5;
				communicationWrapper.RetryDelay = 2000;
				if(vlDialupConnection){
					communicationWrapper.RetryCount = 9;
					communicationWrapper.RetryDelay = 10000;
				}
				StartParameterWriteJob(descriptions, ParameterJobControl.Ready);
				bool status;
				if(vlDialupConnection)
					status = mre.WaitOne(1000*9*10); 
				else
					status = mre.WaitOne(1000*10);

				// Removes the handlers and closes the session before the result is examined, so
				// both happen on timeout too.
				ParameterJobReadyEvent -= internalJobReadyEvent;
				ParameterJobStatusEvent -= internalStatusEvent;
				EndSession();
			
				if(status){ 
					switch(jobStatus){
						case ParameterJobStatus.Ready:
							string iedName = GetParentIEDNso(e.Nso).Caption;
							string changed = resourceManager.GetString("settingGroupChanged") + "[" + iedName + "].";
							MessageBox.Show(changed, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
							// The local parameter value is updated only after the device reports
							// Ready.
							p.SetValue(selectedSG);
							break;
						default:
							string failure = resourceManager.GetString("SGSelectFailed");
							MessageBox.Show(failure, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
							break;
					}
				}
				else{
					string failure = resourceManager.GetString("SGSelectFailed");
					MessageBox.Show(failure, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		
		private void RootVerb_Popup(object sender, PCMVerbEventArgs e)
		{
			string setGrAttributeName = GetSGSelectionAttributeName(e.Nso);

			IParameter parameter = this.iParameterDataServer.GetParameter(e.Nso, setGrAttributeName);
			object val = parameter.GetValue();
			string currentV = null;
			foreach (ListElement le in parameter.TypeData.ValueChoice)
			{
				// Parses the current value as an integer and compares it with each choice; the
				// last match gives the name to tick. If nothing matches, every verb is unticked.
				int sgSelection = int.Parse(val.ToString());
				if (le.Value == sgSelection )
					currentV = le.Name ;
			}

			foreach(PCMVerb pverb in ((PCMVerb)sender).PCMVerbs){
				if(pverb.Text.Equals(currentV))
					pverb.Checked = true;
				else
					pverb.Checked = false;
			}
		}

		private void SettingGroupJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
		{	
			jobStatus = status;
			jobDesc = description;
			mre.Set();
		}

		private void SettingGroupStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description,int count,int totalCount)
		{			
		}

		/// <summary>
		/// Offers to store the written parameters to the IED's memory.
		/// </summary>
		public void Exit()
		{			
			// The store is offered only when a write job has been started on this instance.
			if(sendFlag){			
				string askStr = resourceManager.GetString("storeToMem");
				DialogResult dr = MessageBox.Show(askStr, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if(dr == DialogResult.Yes){	
					string storeParameter = GetStoreParameter();
					// Writes a fixed value to the store parameter through a fresh session on the
					// object from the last BeginSession.
					PCMParameterDescription[] parameterDescriptions = new PCMParameterDescription[]{new PCMParameterDescription(storeParameter, "001")};
								
					try{
						BeginSession(iedNavigatorStructureObject);
					} 
					catch (BeginSessionCancelledException){
						return;
					}catch (Exception ex){
						MessageBox.Show(ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
					
					internalJobReadyEvent = new ParameterJobReadyEventHandler(StoreJobReadyEvent);
					internalStatusEvent = new ParameterJobStatusEventHandler(StoreStatusEvent);
					ParameterJobReadyEvent += internalJobReadyEvent;
					ParameterJobStatusEvent += internalStatusEvent;

					mre.Reset();
					bool vlDialupConnection = false;
					try{
						vlDialupConnection = IsParentVLDialup(iedNavigatorStructureObject);	
					}catch{}
					communicationWrapper.RetryCount = 5;
					communicationWrapper.RetryDelay = 2000;
					if(vlDialupConnection){
						communicationWrapper.RetryCount = 9;
						communicationWrapper.RetryDelay = 10000;
					}
					StartParameterWriteJob(parameterDescriptions, ParameterJobControl.Ready);
					bool status;
					if(vlDialupConnection)
						status = mre.WaitOne(1000*9*10); 
					else
						status = mre.WaitOne(1000*10);
					
					// Same teardown order as the setting-group change: handlers removed and
					// session ended before the result is read.
					ParameterJobReadyEvent -= internalJobReadyEvent;
					ParameterJobStatusEvent -= internalStatusEvent;
					EndSession();
			
					// Ready shows nothing; any other status or a timeout shows the store failure
					// message.
					if(status){ 
						switch(jobStatus){
							case ParameterJobStatus.Ready:
								break;
							default:
								string failure = resourceManager.GetString("storeFailed");
								MessageBox.Show(failure, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
								break;
						}
					}
					else{
						string failure = resourceManager.GetString("storeFailed");
						MessageBox.Show(failure, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}

		private void StoreJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
		{	
			jobStatus = status;
			jobDesc = description;
			mre.Set();
		}

		private void StoreStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description,int count,int totalCount)
		{			
		}

		/// <summary>
		/// Returns false, so every caller uses the non-dial-up retry and wait values.
		/// </summary>
		private bool IsParentVLDialup(IPCMNavigatorStructureObject selectedNso)
		{
			return false;
		}
		#endregion

	}
}
