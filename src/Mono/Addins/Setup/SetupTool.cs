/*
 * Parses a setup tool's command line and dispatches it to handlers that a subclass assigns. Run
 * builds the command table on first use, reads global options up to the first argument that does
 * not start with '-', opens the add-in registry and wraps it in the shared SetupService, then runs
 * either the named command or the caller's fallback. RunCommand saves the command's parameters in
 * a field. The protected option helpers read that field when a handler calls them. All output,
 * help included, goes through the abstract Write with a success or error flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using R = Mono.Addins.Setup.Properties.Resources;

namespace Mono.Addins.Setup
{
	/// <summary>
	/// Base of the setup tools. Run reads the global options, which select the registry, then
	/// runs the command. Commands read their options as "-name", "--name", "-name:value" or
	/// "--name=value".
	/// </summary>
	public abstract class SetupTool
	{
		/// <summary>
		/// Handlers the subclass assigns before the first Run; CreateCommands leaves out any
		/// command whose handler is still null, so that command can be neither run nor listed in
		/// help. Each handler receives the parameters that follow the command name.
		/// </summary>
		protected Action<string[]> install, uninstall, checkInstall, enable, disable, update, listInstalled, listAvailable, listUpdates;
		protected Action<string[]> addRepository, removeRepository, enableRepository, disableRepository, updateAvailableAddins, clearRepository, listRepositories, reorderRepository;
		protected Action<string[]> updateRegistry, repairRegistry, printAddinInfo, buildRepository, buildPackage, printLibraries, printApplications, dumpRegistryFile;
		
		/// <summary>
		/// Created by Run from the selected registry before any command or withoutCommand callback
		/// runs; it stays unset when Run fails while reading the global options.
		/// </summary>
		protected SetupService service;
		/// <summary>
		/// Only its file name is used, as the tool name in help text.
		/// </summary>
		readonly string setupAppPath;
		readonly string description;
		List<SetupCommand> commands;
		/// <summary>
		/// Parameters of the command being run, set by RunCommand; it starts empty, so option
		/// lookups made outside a command find nothing and return their defaults.
		/// </summary>
		string[] arguments = new string [0];
		int verboseOutputLevel = 1;
		
		protected SetupTool (string setupAppPath, string description)
		{
			this.setupAppPath = setupAppPath;
			this.description = description;
		}
		
		/// <summary>
		/// 1, and one more for each "-v".
		/// </summary>
		public int VerboseOutputLevel {
			get { return verboseOutputLevel; }
			set { verboseOutputLevel = value; }
		}
		
		class SetupCommand
		{
			public string Category, Name, ShortName, Description, LongDescription;
			public Action<string[]> Handler;
		}
		
		/// <summary>
		/// The sole output channel: help lines are written with Success, and parse or command
		/// failures with Error.
		/// </summary>
		protected abstract void Write (string message, CommandResult result);
		
		/// <summary>
		/// Builds the command table from the handlers the subclass has set.
		/// </summary>
		protected virtual void CreateCommands ()
		{
			// Built lazily by the first Run, so handler fields set in a subclass constructor are
			// seen. Table order is both the help order and the order in which FindCommand
			// searches.
			commands = new List<SetupCommand> ();
			AddCommand (R.CategoryAddinCommands, "install", "i", R.DescriptionInstallsAddins, R.LongDescriptionInstallsAddins, install);
			AddCommand (R.CategoryAddinCommands, "uninstall", "u", R.DescriptionUninstallsAddins, R.LongDescriptionUninstallsAddins, uninstall);
			AddCommand (R.CategoryAddinCommands, "check-install", "ci", R.DescriptionChecksInstalledAddins, R.LongDescriptionChecksInstalledAddins, checkInstall);
			AddCommand (R.CategoryAddinCommands, "enable", "e", R.DescriptionEnableInstalledAddins, R.LongDescriptionEnableInstalledAddins, enable);
			AddCommand (R.CategoryAddinCommands, "disable", "d", R.DescriptionDisableInstalledAddins, R.LongDescriptionDisableInstalledAddins, disable);
			AddCommand (R.CategoryAddinCommands, "update", "up", R.DescriptionUpdatesInstalledAddins, R.LongDescriptionUpdatesInstalledAddins, update);
			AddCommand (R.CategoryAddinCommands, "list", "l", R.DescriptionListsInstalledAddins, R.LongDescriptionListsInstalledAddins, listInstalled);
			AddCommand (R.CategoryAddinCommands, "list-av", "la", R.DescriptionListsAddinsAvailableInRegisteredRepositories, R.LongDescriptionListsAddinsAvailableInRegisteredRepositories, listAvailable);
			AddCommand (R.CategoryAddinCommands, "list-update", "lu", R.DescriptionListsAvailableAddinUpdates, R.LongDescriptionListsAvailableAddinUpdates, listUpdates);
			AddCommand (R.CategoryRepositoryCommands, "rep-add", "ra", R.DescriptionRegistersRepositories, R.LongDescriptionRegistersRepositories, addRepository);
			AddCommand (R.CategoryRepositoryCommands, "rep-remove", "rr", R.DescriptionUnregistersRepositories, R.LongDescriptionUnregistersRepositories, removeRepository);
			AddCommand (R.CategoryRepositoryCommands, "rep-enable", "re", R.DescriptionEnablesRepositories, R.LongDescriptionEnablesRepositories, enableRepository);
			AddCommand (R.CategoryRepositoryCommands, "rep-disable", "rd", R.DescriptionDisablesRepositories, R.LongDescriptionDisablesRepositories, disableRepository);
			AddCommand (R.CategoryRepositoryCommands, "rep-update", "ru", R.DescriptionUpdatesTheListOfAvailableAddins, R.LongDescriptionUpdatesTheListOfAvailableAddins, updateAvailableAddins);
			AddCommand (R.CategoryRepositoryCommands, "rep-clear", "rc", R.DescriptionClearRepositoryCache, R.LongDescriptionClearRepositoryCache, clearRepository);
			AddCommand (R.CategoryRepositoryCommands, "rep-list", "rl", R.DescriptionListsRegisteredRepositories, R.LongDescriptionListsRegisteredRepositories, listRepositories);
			AddCommand (R.CategoryRepositoryCommands, "rep-reorder", "ro", R.DescriptionReorderRegisteredRepositories, R.LongDescriptionReorderRegisteredRepositories, reorderRepository);
			AddCommand (R.CategoryAddinRegistryCommands, "reg-update", "rgu", R.DescriptionUpdatesTheAddinRegistry, R.LongDescriptionUpdatesTheAddinRegistry, updateRegistry);
			AddCommand (R.CategoryAddinRegistryCommands, "reg-build", "rgb", R.DescriptionRebuildsTheAddinRegistry, R.LongDescriptionRebuildsTheAddinRegistry, repairRegistry);
			AddCommand (R.CategoryAddinRegistryCommands, "info", null, R.DescriptionPrintsInformationAboutAddins, R.LongDescriptionPrintsInformationAboutAddins, printAddinInfo);
			AddCommand (R.CategoryPackagingCommands, "rep-build", "rb", R.DescriptionCreatesRepositoryIndexFileForDirectoryStructure, R.LongDescription_CreatesRepositoryIndexFileForDirectoryStructure, buildRepository);
			AddCommand (R.CategoryPackagingCommands, "pack", "p", R.DescriptionCreatesPackageFromAddinConfigurationFile, R.LongDescriptionCreatesPackageFromAddinConfigurationFile, buildPackage);
			AddCommand (R.CategoryBuildCommands, "libraries", "libs", R.DescriptionListsAddinAssemblies, R.LongDescriptionListsAddinAssemblies, printLibraries);
			AddCommand (R.CategoryBuildCommands, "applications", "apps", R.DescriptionListsExtensibleApplications, R.LongDescriptionListsExtensibleApplications, printApplications);
			AddCommand (R.CategoryDebugCommands, "dump-file", null, R.DescriptionPrintsTheContentsOfRegistryFile, R.LongDescriptionPrintsTheContentsOfRegistryFile, dumpRegistryFile);
			// Help is always added because its handler is never null. With no parameter,
			// FirstOrDefault gives null, which prints the full help. Its long description is the
			// same text as its short one.
			AddCommand (R.CategoryHelpCommands, "help", "h", R.DescriptionShowsHelpAboutCommand, R.DescriptionShowsHelpAboutCommand, args => PrintHelp (args.FirstOrDefault ()));
		}
		
		void AddCommand (string category, string name, string shortName, string description, string longDescription, Action<string[]> handler)
		{
			if (handler != null)
				commands.Add (new SetupCommand { Category = category, Name = name, ShortName = shortName, Description = description, LongDescription = longDescription, Handler = handler });
		}
		
		SetupCommand FindCommand (string name)
		{
			// Matches the full or short name exactly and case-sensitively; the first entry in
			// table order wins.
			return commands.FirstOrDefault (c => c.Name == name || c.ShortName == name);
		}
		
		public int Run (string[] args)
		{
			return Run (args, null);
		}
		
		/// <summary>
		/// Global options: --registry PATH, --path PATH (the startup folder of the application),
		/// --addinspath PATH, --cachepath PATH, --package NAME (takes the four from an application's
		/// pkg-config file) and -v. With no command withoutCommand runs on the registry they select,
		/// or the help is printed when it is null. Returns the exit code.
		/// </summary>
		public int Run (string[] args, Func<SetupService, int> withoutCommand)
		{
			// The table is built only once per instance, on the first Run.
			if (commands == null)
				CreateCommands ();
			string registryPath = null, startupPath = null, addinsPath = null, cachePath = null, package = null;
			int n = 0;
			try {
				// Global options end at the first argument that does not start with '-', which is
				// the command; everything after it, dashed or not, goes to the command. Example:
				// ["-v", "--registry", "/r", "list", "-x"] raises the verbose level to 2, sets the
				// registry path to "/r" and runs list with ["-x"].
				for (; n < args.Length && args [n].StartsWith ("-"); n++) {
					switch (args [n]) {
					case "--registry": registryPath = GetValue (args, ref n, R.ParseRegistryPathNotSpecified); break;
					case "--path": startupPath = GetValue (args, ref n, R.ParseStartupPathNotSpecified); break;
					case "--addinspath": addinsPath = GetValue (args, ref n, R.ParseAddinsPathNotSpecified); break;
					case "--cachepath": cachePath = GetValue (args, ref n, R.ParseAddinsCachePathNotSpecified); break;
					case "--package": package = GetValue (args, ref n, R.ParsePackageNameNotSpecified); break;
					case "-v": verboseOutputLevel++; break;
					// Command options such as -name:value are rejected here when they are placed
					// before the command.
					default: throw new InstallException (string.Format (R.ParseUnknownCommand, args [n]));
					}
				}
				// Help is printed before any registry is created or updated.
				if (n == args.Length && withoutCommand == null) {
					PrintHelp (null);
					return (int) CommandResult.Success;
				}
				if (package != null) {
					// A package supplies all four locations, so combining it with any explicit
					// location is an error.
					if (registryPath != null || startupPath != null || addinsPath != null || cachePath != null)
						throw new InstallException (R.Parse_ThePathRegistryAddinspathAndCachepathOptionsCantBeUsedWhenPackageIsSpecified);
					// Matched by exact Name against the applications that SetupService lists.
					Application app = SetupService.GetExtensibleApplications ().FirstOrDefault (a => a.Name == package);
					if (app == null)
						throw new InstallException (string.Format (R.Parse_ThePackageCouldNotBeFoundOrDoesNotProvideAddinRegistryInformation, package));
					registryPath = app.RegistryPath;
					startupPath = app.StartupPath;
					addinsPath = app.AddinsPath;
					cachePath = app.AddinCachePath;
				}
				// Without --registry the global registry's path is used; the other three locations
				// may stay null and are passed on as they are.
				AddinRegistry registry = new AddinRegistry (registryPath ?? AddinRegistry.GetGlobalRegistry ().RegistryPath, startupPath, addinsPath, cachePath);
				// A new registry knows the add-ins of its folders only once it has been updated.
				if (registry.GetAddinRoots ().Length == 0)
					registry.Update ();
				service = new SetupService (registry);
			} catch (InstallException ex) {
				Write (ex.Message, CommandResult.Error);
				return (int) CommandResult.Error;
			}
			// With no command this point is reached only when withoutCommand is non-null, because
			// the null case returned earlier.
			if (n == args.Length)
				return withoutCommand (service);
			// Skip(n + 1) drops the command name itself from its parameters.
			return RunCommand (args [n], args.Skip (n + 1).ToArray ());
		}
		
		static string GetValue (string[] args, ref int n, string missing)
		{
			// The pre-increment moves n onto the value, and the loop's own n++ then steps past it.
			// A value starting with '-' is still taken as the value. At the end of args the
			// missing-value message is thrown.
			if (++n == args.Length)
				throw new InstallException (missing);
			return args [n];
		}
		
		/// <summary>
		/// Runs the command with the parameters; an error is written with its message, and with
		/// its stack trace in verbose output.
		/// </summary>
		protected virtual int RunCommand (string cmd, string[] parameters)
		{
			SetupCommand command = FindCommand (cmd);
			if (command == null) {
				Write (string.Format (R.ParseUnknownCommand, cmd), CommandResult.Error);
				return (int) CommandResult.Error;
			}
			// Stored before the handler runs, so the option helpers it calls read these
			// parameters.
			arguments = parameters;
			try {
				// A handler that returns normally counts as success; failure is signalled only by
				// throwing.
				command.Handler (parameters);
				return (int) CommandResult.Success;
			} catch (Exception ex) {
				// Every exception is caught. With at least one -v (a level above 1), the full
				// ToString, stack trace included, is written.
				Write (verboseOutputLevel > 1 ? ex.ToString () : ex.Message, CommandResult.Error);
				return (int) CommandResult.Error;
			}
		}
		
		/// <summary>
		/// Null prints the global options and the commands by category.
		/// </summary>
		public void PrintHelp (string command)
		{
			string tool = Path.GetFileName (setupAppPath);
			if (command == null) {
				if (!string.IsNullOrEmpty (description))
					Write (description + Environment.NewLine, CommandResult.Success);
				Write (string.Format (R.HelpUsage, tool) + Environment.NewLine, CommandResult.Success);
				Write (R.HelpOptions, CommandResult.Success);
				Write ("  --registry PATH    " + R.HelpSpecifyTheAddinRegistryPath, CommandResult.Success);
				Write ("  --path PATH        " + R.HelpSpecifyTheStartupPathOfTheApplication, CommandResult.Success);
				Write ("  --addinspath PATH  " + R.HelpSpecifyTheDefaultAddinsPathOfTheApplication + " " + R.HelpThePathCanBeAbsoluteOrRelativeToTheRegistryPath, CommandResult.Success);
				Write ("  --cachepath PATH   " + R.HelpSpecifyAddinCachePathForTheApplication + " " + R.HelpThePathCanBeAbsoluteOrRelativeToTheRegistryPath, CommandResult.Success);
				Write ("  --package NAME     " + R.HelpSpecifyThePackageNameOfTheApplication, CommandResult.Success);
				Write ("  -v                 " + R.HelpVerboseOutput, CommandResult.Success);
				// GroupBy keeps the categories in the order in which their first command appears
				// in the table.
				foreach (var category in commands.GroupBy (c => c.Category)) {
					Write (Environment.NewLine + category.Key, CommandResult.Success);
					foreach (SetupCommand c in category) {
						string names = c.ShortName != null ? c.Name + " (" + c.ShortName + ")" : c.Name;
						// Pads the name and short name to 24 columns. "list-update (lu)" is 16
						// characters, so 8 spaces precede its description. A longer pair is not
						// padded, and its description follows with no gap.
						Write ("  " + names.PadRight (24) + c.Description, CommandResult.Success);
					}
				}
				Write (Environment.NewLine + string.Format (R.HelpRunHelpCommand, tool), CommandResult.Success);
				return;
			}
			SetupCommand cmd = FindCommand (command);
			if (cmd == null) {
				// Written as an error, but the help command still returns Success, because nothing
				// is thrown.
				Write (string.Format (R.HelpUnknownCommand, command), CommandResult.Error);
				return;
			}
			Write (string.Format (R.HelpUsageCommand, tool, cmd.Name, cmd.ShortName != null ? " (" + cmd.ShortName + ")" : string.Empty), CommandResult.Success);
			Write (string.Empty, CommandResult.Success);
			Write (cmd.LongDescription, CommandResult.Success);
		}
		
		string FindOption (string name)
		{
			// Only parameters starting with '-' are scanned. All leading dashes are trimmed, so
			// -name, --name and ---name are alike, and the first matching parameter wins.
			foreach (string arg in arguments.Where (a => a.StartsWith ("-"))) {
				string option = arg.TrimStart ('-');
				// Splits at whichever of ':' or '=' comes first. Example: "--out=a:b" trims to
				// "out=a:b"; '=' at index 3 precedes ':' at 5, so the name is "out" and the value
				// is "a:b".
				int sep = option.IndexOfAny (new [] { ':', '=' });
				if ((sep == -1 ? option : option.Substring (0, sep)) == name)
					return sep == -1 ? string.Empty : option.Substring (sep + 1);
			}
			// Null means the option is absent, which differs from the empty string returned for an
			// option given without a value.
			return null;
		}
		
		protected bool HasOption (string name)
		{
			return FindOption (name) != null;
		}
		
		protected string GetOption (string name, string defaultValue)
		{
			string value = FindOption (name);
			// A bare option without a value counts as absent here and gives defaultValue.
			return string.IsNullOrEmpty (value) ? defaultValue : value;
		}
		
		protected T? GetOption<T> (string name, T? defaultValue) where T: struct
		{
			string value = FindOption (name);
			// Converted with the invariant culture, so "--count=3" gives 3. Text that does not
			// convert makes Convert.ChangeType throw; RunCommand reports that as an error when a
			// handler made the call.
			return string.IsNullOrEmpty (value) ? defaultValue : (T) Convert.ChangeType (value, typeof (T), CultureInfo.InvariantCulture);
		}
		
		/// <summary>
		/// An option given without a value means valueIfGiven.
		/// </summary>
		protected bool? GetOption (string name, bool? defaultValue, bool valueIfGiven)
		{
			string value = FindOption (name);
			if (value == null)
				return defaultValue;
			// "-force" gives valueIfGiven and "-force=false" gives false. Text that bool.Parse
			// does not accept, such as "-force=yes", throws.
			return value.Length == 0 ? valueIfGiven : bool.Parse (value);
		}
		
		/// <summary>
		/// The parameters of the command that are not options.
		/// </summary>
		protected string[] GetArguments ()
		{
			// Keeps the given order. A negative number such as "-1" starts with '-', so it is
			// treated as an option, not an argument.
			return arguments.Where (a => !a.StartsWith ("-")).ToArray ();
		}
	}
}
