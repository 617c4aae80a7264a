/*
 * Tests for jcCCOTaskPolicy: each test builds a throwaway data folder of empty marker files,
 * optionally with a SQLite Job Cost master file, gives it to a fresh shell and policy, and checks
 * the applied description. Folder must run before Start, since the policy is initialized with a
 * shell that already holds the folder. Warnings captures what the logger writes to standard error.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Sage.CRE.Business.JC.Desktop;
using Sage.UI.AppShell;
using Xunit;

public class PolicyTests
{
	const string On = "Using JC Commitment CO's", Off = "Using PJ Commitment CO's";

	// Makes a data folder in a temporary folder; the files beside it are named FOLDER\NAME.
	static string Folder(string files, string jcmSql = null)
	{
		string folder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "co");
		foreach (string name in files.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			File.WriteAllText(folder + "\\" + name, "");
		if (jcmSql != null)
		{
			using SqliteConnection connection = new SqliteConnection("Data Source=" + folder + "\\master.jcm;Pooling=False");
			connection.Open();
			using SqliteCommand command = connection.CreateCommand();
			// Both tables are created before the caller's inserts so they can run; a null jcmSql
			// leaves no master.jcm at all.
			command.CommandText = "create table JCM_MASTER_JOB(JOB, JCOMETH); create table JCM_MASTER_COMMITMENT_CO(USUB);" + jcmSql;
			command.ExecuteNonQuery();
		}
		return folder;
	}

	static (AppShell, jcCCOTaskPolicy) Start(string folder)
	{
		AppShell shell = new AppShell();
		if (folder != null)
			shell.Data["DataFolder"] = folder;
		jcCCOTaskPolicy policy = new jcCCOTaskPolicy();
		policy.DoInitialize(shell);
		return (shell, policy);
	}

	static string Warnings(Action action)
	{
		TextWriter error = Console.Error;
		StringWriter captured = new StringWriter();
		// The logger writes to standard error, so swapping it captures warnings; the finally
		// restores it even when the action throws.
		Console.SetError(captured);
		try { action(); }
		finally { Console.SetError(error); }
		return captured.ToString();
	}

	/// <summary>
	/// With document.pjd and no master.jcm the test expects Off; a job with JCOMETH 0 or any
	/// commitment CO row gives On, while JCOMETH 1 keeps Off.
	/// </summary>
	[Theory]
	[InlineData("master.pjm", null, On)]
	[InlineData("master.pjm document.pjd", null, Off)]
	[InlineData("master.pjm document.pjd", "insert into JCM_MASTER_JOB values ('J1', 0);", On)]
	[InlineData("master.pjm document.pjd", "insert into JCM_MASTER_JOB values ('J1', 1);", Off)]
	[InlineData("master.pjm document.pjd", "insert into JCM_MASTER_COMMITMENT_CO values ('S1');", On)]
	public void DecidesThePolicyForTheShellsDataFolder(string files, string jcmSql, string expected)
	{
		(AppShell shell, jcCCOTaskPolicy policy) = Start(Folder(files, jcmSql));
		policy.ApplyTaskPolicy();
		Assert.Equal(expected, shell.PolicyDescription);
	}

	[Fact]
	public void KeepsTheValueUntilTheShellAnnouncesANewDataFolder()
	{
		(AppShell shell, jcCCOTaskPolicy policy) = Start(Folder("master.pjm document.pjd"));
		policy.ApplyTaskPolicy();
		// The new folder has no files, yet Off is still expected: the policy keeps its earlier
		// value until told of the change.
		shell.Data["DataFolder"] = Folder("");
		policy.ApplyTaskPolicy();
		Assert.Equal(Off, shell.PolicyDescription);

		// Only after this message does the test expect the policy to re-apply for the empty
		// folder, giving On.
		shell.LocalMessageDispatcher.SendMessage("DATA_FOLDER_CHANGED", null, null);
		Assert.Equal(On, shell.PolicyDescription);
	}

	[Fact]
	public void LogsAnUnreadableMasterFileAndStaysOn()
	{
		string folder = Folder("master.pjm document.pjd");
		File.WriteAllText(folder + "\\master.jcm", "not a database");
		(AppShell shell, jcCCOTaskPolicy policy) = Start(folder);
		string warnings = Warnings(policy.ApplyTaskPolicy);
		Assert.Contains("Unable to read data from Job Cost master file.\nSQLite Error", warnings);
		Assert.Equal(On, shell.PolicyDescription);
		// The failed read closes its connection: once the pool is cleared, no handle to the file is left.
		SqliteConnection.ClearAllPools();
		Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => File.ResolveLinkTarget(fd, false)?.FullName == folder + "\\master.jcm");
	}

	[Fact]
	public void RefusesAShellWithoutDataFolder()
	{
		(AppShell shell, jcCCOTaskPolicy policy) = Start(null);
		// Applying without a DataFolder throws, but the same failure during a folder-change
		// message is expected only to be logged.
		Assert.Equal("DataFolder", Assert.Throws<ArgumentNullException>(policy.ApplyTaskPolicy).ParamName);
		string warnings = Warnings(() => shell.LocalMessageDispatcher.SendMessage("DATA_FOLDER_CHANGED", null, null));
		Assert.Contains("Unable to read data from Job Cost master file.\n", warnings);
		Assert.Contains("DataFolder", warnings);
	}
}
