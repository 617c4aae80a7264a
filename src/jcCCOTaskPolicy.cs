using System;
using System.Data;
using System.IO;
using System.Collections; //for ArrayList
using Sage.Data;
using Sage.Data.Pervasive;
using Sage.Data.Schema;
using Sage.UI.AppShell;
using Sage.Diagnostics; //ArgumentValidator
using Sage.Messaging;
using Sage.Messaging.EventBus;


namespace Sage.CRE.Business.JC.Desktop
{
	public class jcCCOTaskPolicy : BasicPolicy
	{
		#region Constructor
		//*************************************************************************************************
		public jcCCOTaskPolicy()
		{
		}
		#endregion

                #region Fields
		//*************************************************************************************************

		protected static readonly string DATAFOLDER_KEY		= "DataFolder";
		protected static readonly string UID_KEY			= "UserID";
		protected static readonly string PASSWORD_KEY		= "Password";

		protected static readonly string CCO_POLICY_ON      = "Using JC Commitment CO's";
		protected static readonly string CCO_POLICY_OFF     = "Using PJ Commitment CO's";

		//Store the policy value that we found at the most recent check.
		private bool _checkPolicy = false;
		/// <summary>
		/// Holds the last computed result; returned as is while _checkPolicy is false.
		/// </summary>
		private bool _oldPolicy = false;

		#endregion

                #region Property Procedures
		//*************************************************************************************************

		protected string DataFolder
		{
			get { return _dataFolder; }
			set { _dataFolder = value; }
		}
		protected string UserID
		{
			get { return _uid; }
		}

		protected string Password
		{
			get { return _password; }
		}

		#endregion

                #region Functions
		//*************************************************************************************************
		public override void DoInitialize(IAppShell appshell)
		{
			// Errors here are logged, not thrown, so the shell keeps loading and DataFolder may
			// stay null.
			try
			{
				//Let our base class do first.
				base.DoInitialize(appshell);
				//We need to register the event that is fired when the user selects a new data folder.
				base.LocalMessageDispatcher.RegisterMessageTargetDelegate("DATA_FOLDER_CHANGED", this, "OnDataFolderChanged");
				//Load the initial data folder.
				//If we need to check this value, start with true
				_checkPolicy = true;
				// UserID and Password are read only when a data folder is present; otherwise they
				// stay null.
				if (AppShellContainsData(DATAFOLDER_KEY))
				{
					DataFolder = AppShellData(DATAFOLDER_KEY);

					if (AppShellContainsData(UID_KEY))
					{_uid = AppShellData(UID_KEY);}

					if (AppShellContainsData(PASSWORD_KEY))
					{_password = AppShellData(PASSWORD_KEY);}
				}
			}
			catch (Exception error)
			{
				LogProblems(error);
			}
		}

		//**************************************************************************************************
		private string _dataFolder;
		private string _uid;
		/// <summary>
		/// Credentials are read only in DoInitialize; OnDataFolderChanged updates the folder but
		/// keeps these values.
		/// </summary>
		private string _password;

		protected override bool PolicyValue()
		{
                //// This version of the jcCCOTaskPolicy 
                //// checks for existence of /dbpath/master.pjm 
                //// and /dbpath/document.pjd
                //// if these exist, then it checks for existence 
                //// of /dbpath/master.jcm
                //// if this file also exist, it then checks for
                //// existence of a Job Cost in /dbpath/master.jcm
                //// of this database
                //// If a Job Cost exist, it is assumed the client
                //// uses Job Cost Commitment CO's and so the 
                //// publish of commitment co's will be the
                //// same as for the pjJob publish

			bool value = true;
			// The lock is on the type, so checks from every instance run one at a time.
			lock(typeof(jcCCOTaskPolicy))
			{
				//Since we should check every time we get a selection change, we need to determine
				//if we really need to check for a value change.
				if (_checkPolicy)
				{
					//Check if there are Job Cost Commitment CO's
					//If yes, the jcCCOTaskPolicy will be on
					//If no, a false will be returned

					ArgumentValidator.ValidateNonNullReference(DataFolder, "DataFolder", "Desktop");

					try
					{
						// Missing PJ files leave value true, so the policy stays on unless both
						// files exist and a later check turns it off.
						if (File.Exists(DataFolder + "\\master.pjm") &&
						    File.Exists(DataFolder + "\\document.pjd"))
                        {
                            if (File.Exists(DataFolder + "\\master.jcm"))
                            {
                                //determine if Job Cost is using Sub-Contract Commitment CO's
                                // Disposed when this block is left, also when a read throws.
                                using IDbConnection connection = new tsDbConnection();
                                // UserID and Password are placed into the connection string
                                // unchanged, and null values become empty text.
                                connection.ConnectionString = string.Format("provider=Accounting Data;dbq={0};uid={1};pwd={2};do_compatibility_check=true;",
                                                                            DataFolder,
                                                                            UserID,
                                                                            Password);
                                connection.Open();

                                //check for dirty data
                                string sQuery = "select JOB,JCOMETH from JCM_MASTER_JOB where JCOMETH=false";
                                tsDbCommand commandTest;
                                DataSet returnedData;
                                int recordsAffected = 0;
                                commandTest = (tsDbCommand)connection.CreateCommand();
                                commandTest.CommandType = CommandType.Text;
                                commandTest.CommandText = sQuery;
                                returnedData = (DataSet)commandTest.Execute(ref recordsAffected);
                                if (returnedData.Tables.Contains("JCM_MASTER_JOB"))
                                {
                                    DataTable dtable = returnedData.Tables["JCM_MASTER_JOB"];
                                    // Only when no job has JCOMETH false is the commitment CO
                                    // table read; any such row leaves value true.
                                    if (dtable.Rows.Count == 0) //there are no Jobs to dirty data
								    {
                                        //Get state of using Commitment COs
                                        sQuery = "select USUB from JCM_MASTER_COMMITMENT_CO";
                                        tsDbCommand commandTest2;
                                        DataSet returnedData2;
                                        int recordsAffected2 = 0;
                                        commandTest2 = (tsDbCommand)connection.CreateCommand();
                                        commandTest2.CommandType = CommandType.Text;
                                        commandTest2.CommandText = sQuery;
                                        returnedData2 = (DataSet)commandTest2.Execute(ref recordsAffected2);
                                        if (returnedData2.Tables.Contains("JCM_MASTER_COMMITMENT_CO"))
                                        {
                                            DataTable dtable2 = returnedData2.Tables["JCM_MASTER_COMMITMENT_CO"];
                                            // An empty JCM_MASTER_COMMITMENT_CO turns the policy
                                            // off; one or more rows keep it on.
                                            if (dtable2.Rows.Count == 0) //there are no Commitment CO's
								    		{
                                                value = false;
                                            }
                                            // Tables and commands are disposed only on the success
                                            // path; on an exception the using above still disposes the connection.
                                            dtable2.Dispose();
                                        }
                                        commandTest2.Dispose();
                                    }
                                    dtable.Dispose();
                                }
                                commandTest.Dispose();
                                returnedData.Dispose();
                                connection.Close();
                                connection.Dispose();
                            }
                            else
                            {
                                // Both PJ files exist but there is no master.jcm, so commitment
                                // CO's follow the PJ workflow.
                                value = false;
                            }
						}
					}
					catch (Exception error)
					{
						// A failed read keeps whatever value held at that point, usually true, and
						// that value is cached like a good result.
						LogProblems(error);
					}


					//Store the value so we don't check until the data folder changed.
					_oldPolicy = value;
					// Cleared even after an error, so the folder is not read again until
					// DATA_FOLDER_CHANGED sets the flag.
					_checkPolicy = false;
				}
				else
				{
					//Use the old policy value.
					value = _oldPolicy;
				}
			}
			return value;
		}

		//*************************************************************************************************
		public override string GetPolicyDescription(bool turnOn)
		{
			// Chooses the description shown for the result of PolicyValue: true means JC, false
			// means PJ.
			if (turnOn)
				return CCO_POLICY_ON;
			else
				return CCO_POLICY_OFF;
		}

		//*************************************************************************************************
		private void OnDataFolderChanged(string xmlTypeDescriptor, object argument)
		{
			try
			{
				if (AppShellContainsData(DATAFOLDER_KEY))
				{
					DataFolder = AppShellData(DATAFOLDER_KEY);
				}
				// Set even when the shell has no folder entry, so the next check uses the previous
				// folder.
				_checkPolicy = true;
				//We need to invoke the inherited ApplyTaskPolicy method to activate our new policy.
				//This will get current state for us, as well as new as we have changed _checkPolicy.
				ApplyTaskPolicy();
			}
			catch (Exception error)
			{
				LogProblems(error);
			}
		}

		//*************************************************************************************************
		private void LogProblems(Exception error)
		{
			string baseError = "Unable to read data from Job Cost master file.";
			// The null check lets a caller log the base message without an exception.
			if (error == null)
			{
				EventLogger.WriteMessage("catalog jc commitment co task policy", baseError, MessageType.Warning);
			}
			else
			{
				string message = string.Format("{0}\n{1}", baseError, error.Message);
				// The event source text differs in case from the null branch above.
				EventLogger.WriteMessage("Catalog JC Commitment CO task policy", message, MessageType.Warning);
			}

		}

                #endregion
	}
}
