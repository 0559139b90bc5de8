using System;
using App.Core;
using Mono.Addins.Gui.WinForms;
using Mono.Addins.Setup.Cli;

/// <summary>
/// Runs the console setup tool on the command line and returns its exit code. Without a command
/// it opens the add-in manager window on the registry that the global options select.
/// </summary>
static class Program
{
	[STAThread]
	static int Main (string[] args)
	{
		return new ConsoleSetupTool (AssemblyInfo.FilePath (), AssemblyInfo.Description ()).Run (args, service => {
			new AddinManagerWindow ().ApplicationRun (service);
			return 0;
		});
	}
}
