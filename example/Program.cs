// Does the host's part: puts the data folder into the shell, loads the policy and applies it.
using System;
using Sage.CRE.Business.JC.Desktop;
using Sage.UI.AppShell;

if (args.Length == 0)
{
	Console.WriteLine("usage: dotnet run --project example -- FOLDER [NEWFOLDER]");
	return 1;
}
AppShell shell = new AppShell();
shell.Data["DataFolder"] = args[0];
jcCCOTaskPolicy policy = new jcCCOTaskPolicy();
policy.DoInitialize(shell);
policy.ApplyTaskPolicy();
Console.WriteLine(shell.PolicyDescription);
if (args.Length > 1)
{
	shell.Data["DataFolder"] = args[1];
	shell.LocalMessageDispatcher.SendMessage("DATA_FOLDER_CHANGED", null, null);
	Console.WriteLine(shell.PolicyDescription);
}
return 0;
