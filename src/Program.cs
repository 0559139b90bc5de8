using System;
using App.Core;
using Mono.Addins.Setup.Cli;

/// <summary>
/// Runs the console setup tool on the command line and returns its exit code. Without a command
/// it prints the help.
/// </summary>
static class Program
{
	[STAThread]
	static int Main (string[] args)
	{
		return new ConsoleSetupTool (AssemblyInfo.FilePath (), AssemblyInfo.Description ()).Run (args);
	}
}
