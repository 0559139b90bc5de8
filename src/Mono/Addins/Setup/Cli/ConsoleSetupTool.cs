/*
 * Console front end for the add-in setup tool: it binds each command slot of SetupTool to a
 * handler that parses its arguments, calls the shared setup service, registry or repository list,
 * and prints results. Add-in names typed by the user are widened to full ids by prefixing the
 * application namespace, and repositories may be named by list position or by part of their
 * address or name. Every long-running service call goes through one lazily created progress
 * listener, whose log level RunCommand sets before dispatching. Changes that pull in extra
 * packages or affect other add-ins ask for a yes/no answer on the console unless "-y" is among the
 * arguments.
 */
using System;
using System.IO;
using System.Text;
using Mono.Addins;
using System.Collections;
using Mono.Addins.Setup;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using Mono.Addins.Description;
using App.Settings2;

namespace Mono.Addins.Setup.Cli
{
	public class ConsoleSetupTool: SetupTool
	{
		IProgressStatusListener progressListener;
		
		/// <summary>
		/// Created on first use, so a listener assigned through the setter before any command runs
		/// replaces the default console listener.
		/// </summary>
		public IProgressStatusListener ProgressStatusListener {
			get {
				return progressListener ?? (progressListener = new ConsoleProgressStatusListener (false));
			}
			set {
				progressListener = value;
			}
		}
		
		public ConsoleSetupTool (string setupAppPath, string description) : base (setupAppPath, description)
		{
		}
		
		protected override void Write (string message, CommandResult result)
		{
			Console.WriteLine (message);
		}
		
		protected override int RunCommand (string cmd, string[] parameters)
		{
			// Set before dispatch so every handler reaches the listener with the verbosity chosen
			// for this run.
			ProgressStatusListener.LogLevel = VerboseOutputLevel;

			return base.RunCommand (cmd, parameters);
		}
		
		protected override void CreateCommands ()
		{
			// Binds each command field inherited from SetupTool to its console handler; the
			// assignments come before base.CreateCommands so they are already in place when that
			// runs.
			install = Install;
			uninstall = Uninstall;
			checkInstall = CheckInstall;
			enable = Enable;
			disable = Disable;
			update = Update;
			listInstalled = ListInstalled;
			listAvailable = ListAvailable;
			listUpdates = ListUpdates;
			addRepository = AddRepository;
			removeRepository = RemoveRepository;
			enableRepository = EnableRepository;
			disableRepository = DisableRepository;
			updateAvailableAddins = UpdateRepositories;
			clearRepository = ClearCache;
			listRepositories = ListRepositories;
			reorderRepository = ReorderRepositories;
			updateRegistry = UpdateRegistry;
			repairRegistry = Repair;
			printAddinInfo = PrintAddinInfo;
			buildRepository = BuildRepository;
			buildPackage = BuildPackage;
			printLibraries = PrintLibraries;
			printApplications = PrintApplications;
			dumpRegistryFile = DumpRegistry;
			
			base.CreateCommands ();
		}
		
		void Install (string[] files)
		{
			// The flag is true when "-y" is absent, and only then may the later install step list
			// extra packages and ask for confirmation; "-y" itself is never treated as a package.
			bool autoUpgrade = files.All (f => f != "-y");
			var addins = files.Where(f => f != "-y").ToArray ();
				
			// With only "-y" or no arguments there is nothing to install, so usage help is shown
			// instead of an error.
			if (!addins.Any ()) {
				PrintHelp ("install");
				return;
			}

			var packages = new PackageCollection ();

			foreach (string f in addins)
				packages.Add (GetPackage (f));

			Install (packages, autoUpgrade);
		}
		
		/// <summary>
		/// Turns one install argument into a package: an existing file path is read as a package
		/// file, anything else is looked up as an add-in id in the registered repositories.
		/// </summary>
		Package GetPackage (string file)
		{
			if (File.Exists (file))
				return Package.FromFile (file);
			
			// If we get here, the file parameter is an addin id
			// Ask the available repositories if they contain that addin
			
			var name = GetFullAddinId (file);
			string id = Addin.GetIdName (name);
			string version = Addin.GetIdVersion (name);
			// An id given without a version yields an empty version, turned into null so the
			// repository lookup is not limited to one version.
			if (version.Length == 0) version = null;
			
			var entries = service.Repositories.GetAvailableAddin (id, version).ToList ();
			
			// Fails when no registered repository offers the add-in, before any dependency
			// resolution is tried.
			if (!entries.Any ())
				throw new InstallException (string.Format (Mono.Addins.Setup.Properties.Resources.InstallTheAddinIsNotAvailableForInstall, file));
			
			AddinRepositoryEntry last = entries.Last ();

			// Also add all entries which have the same version as the latest one.
			// This allows having implementations of the same add-in on different
			// targets.
			return Package.FromRepositories (entries.Where (e => e.Addin.Id == last.Addin.Id).ToArray (), service);
		}

		void CheckInstall (string[] args)
		{
			// Needs at least one add-in id to check; otherwise usage help for check-install is
			// printed.
			if (args.Length < 1) {
				PrintHelp ("check-install");
				return;
			}
			
			// Uses a separate engine on the same registry, with an installer that never prompts;
			// Shutdown sits in finally so the engine is released even when the check throws.
			AddinEngine engine = new AddinEngine ();
			try {
				engine.Initialize (service.Registry);
				engine.DefaultInstaller = new ConsoleAddinInstaller () {
					ApplicationNamespace = service.ApplicationNamespace,
					UserPrompt = false
				};
				engine.CheckInstalled (string.Empty, args);
			} finally {
				engine.Shutdown ();
			}
		}

		/// <summary>
		/// Resolves dependencies, shows what will change and installs; autoUpgrade true means
		/// confirmation is allowed.
		/// </summary>
		void Install (PackageCollection packages, bool autoUpgrade)
		{
			// Kept to detect whether resolution added packages: a count change means dependencies
			// were pulled in that the user did not name.
			int packagesBeforeResolution = packages.Count;
			
			PackageCollection toUninstall;
			DependencyCollection unresolved;
			
			// Resolution may add packages to the collection and fills toUninstall with installed
			// add-ins that have to go; any unresolved dependency aborts with an exception before
			// anything is printed or installed.
			if (!service.ResolveDependencies (ProgressStatusListener, packages, out toUninstall, out unresolved))
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallNotAllDependenciesCouldBeResolved);
				
			bool printedSomething = false;
			if (autoUpgrade) {
				// Listed only when the set grew or something must be removed; a plain install of
				// exactly the named packages prints nothing and is not confirmed.
				if (packages.Count != packagesBeforeResolution || toUninstall.Count != 0) {
					Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingPackagesWillBeInstalled);
					foreach (Package p in packages)
						Console.WriteLine (" - " + p.Name);
					printedSomething = true;
				}
			}
			
			if (autoUpgrade && toUninstall.Count != 0) {
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingAddinsNeedToBeUninstalled);
				foreach (Package p in toUninstall)
					Console.WriteLine (" - " + p.Name);
				printedSomething = true;
			}

			// The prompt appears only if a list was printed; a declined prompt returns without
			// installing.
			if (printedSomething && !Confirm (Mono.Addins.Setup.Properties.Resources.ConsoleAreYouSureYouWantToContinue))
				return;

			// A false result is reported on the console rather than thrown.
			if (!service.Install (ProgressStatusListener, packages)) {
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleInstallOperationFailed);
			}
		}

		/// <summary>
		/// Uninstall the specified addins.
		/// </summary>
		/// <param name='addins'>
		/// Ids of the addins to be uninstalled
		/// </param>
		void Uninstall (string[] addins)
		{
			// As in Install, the flag is true when "-y" is absent and then allows the dependents
			// prompt.
			bool autoYes = addins.All (f => f != "-y");
			var properAddins = addins.Where(f => f != "-y").ToArray ();
			
			if (!properAddins.Any ())
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallTheAddinOrListOfAddinsAreRequired);

			// A set, so naming the same add-in twice uninstalls it once.
			HashSet<Addin> selectedAddins = new HashSet<Addin> ();
			
			foreach (string c in properAddins) {
				// Each name is widened with the application namespace; a missing or protected
				// add-in aborts the whole command before anything is removed.
				Addin addin = service.Registry.GetAddin (GetFullAddinId (c));
				if (addin == null)
					throw new InstallException (string.Format (Mono.Addins.Setup.Properties.Resources.InstallTheAddinIsNotInstalled, c));
				else if (!addin.Description.CanUninstall)
					throw new InstallException (string.Format (Mono.Addins.Setup.Properties.Resources.InstallTheAddinIsProtectedAndCantBeUninstalled, c));
				selectedAddins.Add (addin);
			}
			
			if (autoYes) {
				// Collects every add-in that depends on a selected one, then drops the selected
				// ones so only the extra, indirectly affected add-ins are shown.
				HashSet<Addin> deps = new HashSet<Addin> ();
				foreach (Addin addin in selectedAddins)
					deps.UnionWith (service.GetDependentAddins (addin.Id, true));
				
				deps.ExceptWith (selectedAddins);
				if (deps.Any ()) {
					Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingAddinsWillBeUninstalled);
					foreach (Addin ad in selectedAddins)
						Console.WriteLine (" - " + ad.Id);
					Console.WriteLine (Mono.Addins.Setup.Properties.Resources.Console_ThereAreOtherAddinsThatDependOnThePreviousOnesWhichWillAlsoBeUninstalled);
					foreach (Addin ad in deps)
						Console.WriteLine (" - " + ad.Id);
				
					if (!Confirm (Mono.Addins.Setup.Properties.Resources.ConsoleAreYouSureYouWantToContinue))
						return;
				}
			}

			// Only the selected ids are passed; anything that happens to the listed dependents is
			// left to the service.
			service.Uninstall (ProgressStatusListener, selectedAddins.Select (a => a.Id));
		}
		
		void Enable (string[] addins)
		{
			ChangeEnabled (addins, true);
		}
		
		void Disable (string[] addins)
		{
			ChangeEnabled (addins, false);
		}
		
		/// <summary>
		/// Shared by enable and disable; enable says which target state the named add-ins should
		/// reach.
		/// </summary>
		void ChangeEnabled (string[] addins, bool enable)
		{
			// True when "-y" is absent, which turns on the already-in-state notice and the
			// dependency prompt.
			bool autoYes = addins.All (f => f != "-y");
			var properAddins = addins.Where(f => f != "-y").ToArray ();
			
			// Despite the names, addinsToChange holds add-ins that are currently enabled and
			// changedAddins those currently disabled; which set is acted on depends on enable.
			HashSet<Addin> addinsToChange = new HashSet<Addin> ();
			HashSet<Addin> changedAddins = new HashSet<Addin> ();
			foreach (string c in properAddins) {
				Addin addin = service.Registry.GetAddin (GetFullAddinId (c));
				if (addin == null)
					throw new InstallException (string.Format (Mono.Addins.Setup.Properties.Resources.InstallTheAddinIsNotInstalled, c));
				
				if (addin.Enabled)
					addinsToChange.Add (addin);
				else
					changedAddins.Add (addin);
			}

			if (autoYes) {
				// Reports add-ins already in the target state. If none are left to change it
				// returns after the list; otherwise a blank line separates the notice from what
				// follows.
				if ((enable && addinsToChange.Any()) || (!enable && changedAddins.Any())) {
					Console.WriteLine (enable ? Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingAddinsAreAlreadyEnabledAndWillBeSkipped : Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingAddinsAreAlreadyDisabledAndWillBeSkipped);
					foreach (Addin addin in (enable ? addinsToChange : changedAddins))
						Console.WriteLine (" - " + addin.Id);
					if ((enable && changedAddins.Any()) || (!enable && addinsToChange.Any()))
						Console.WriteLine ();
					else
						return;
				}
				if ((enable && changedAddins.Any()) || (!enable && addinsToChange.Any ())) {
					var ids = (enable ? changedAddins : addinsToChange).Select (a => a.Id).ToArray ();
					// Asks the registry which add-ins the change reaches through dependencies;
					// entries already named are filtered out, so only the extra add-ins are shown
					// before the prompt.
					var chd = enable ? service.Registry.ResolveEnabledDependencies (ids) : service.Registry.ResolveDisabledDependencies (ids);
					var extraChangedAddins = chd.Where(a => !ids.Contains (a.Id)).ToArray ();

					if (extraChangedAddins.Any ()) {
						Console.WriteLine (enable ? Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingAddinsWillBeEnabled : Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingAddinsWillBeDisabled);
						foreach (string id in ids)
							Console.WriteLine (" - " + id);
						Console.WriteLine (enable ? Mono.Addins.Setup.Properties.Resources.Console_ThereAreOtherAddinsThatDependOnThePreviousOnesWhichWillAlsoBeEnabled : Mono.Addins.Setup.Properties.Resources.Console_ThereAreOtherAddinsThatDependOnThePreviousOnesWhichWillAlsoBeDisabled);
						foreach (Addin addin in extraChangedAddins)
							Console.WriteLine (" - " + addin.Id);
						
						if (!Confirm (Mono.Addins.Setup.Properties.Resources.ConsoleAreYouSureYouWantToContinue))
							return;
					}
				}
			}
			// Only the named add-ins not yet in the target state are switched here; when "-y" is
			// present this loop runs without any listing or prompt.
			foreach (Addin addin in (enable ? changedAddins : addinsToChange)) {
				addin.Enabled = enable;
			}
		}

		/// <summary>
		/// Despite its name, returns true when the add-in lies outside the application namespace or
		/// is marked hidden; list commands skip such add-ins unless "-a" is given.
		/// </summary>
		bool IsInNamespace (Addin addin)
		{
			// The trailing dots stop a namespace "App" from matching an add-in in "AppX": "AppX."
			// does not start with "App.".
			return
				(service.ApplicationNamespace != null && !(addin.Namespace + ".").StartsWith (service.ApplicationNamespace + ".")) ||
				addin.Description.IsHidden;
		}
		
		/// <summary>
		/// Same namespace test for repository headers, which have no hidden flag to check.
		/// </summary>
		bool IsInNamespace (AddinHeader addin)
		{
			return service.ApplicationNamespace != null && 
			          !(addin.Namespace + ".").StartsWith (service.ApplicationNamespace + ".");
		}
		
		/// <summary>
		/// Strips the application namespace and its dot from the id for display; with namespace
		/// "App", "App.Foo" is shown as "Foo". Ids outside the namespace are returned unchanged.
		/// </summary>
		string GetLocalId (AddinHeader addin)
		{
			if (service.ApplicationNamespace != null && (addin.Namespace + ".").StartsWith (service.ApplicationNamespace + ".")) {
				return addin.Id.Substring (service.ApplicationNamespace.Length + 1);
			} else
				return addin.Id;
		}
		
		/// <summary>
		/// Turns a user argument into a registry id: a package file path gives the package's id,
		/// any other text is used as is, and the application namespace is then always prefixed, so
		/// "Foo" becomes "App.Foo".
		/// </summary>
		string GetFullAddinId (string name)
		{
			string id = File.Exists (name) ? Package.FromFile (name).Id : name;
			if (service.ApplicationNamespace != null)
				return service.ApplicationNamespace + "." + id;
			else
				return id;
		}

		void ListInstalled (string[] args)
		{
			// "-a" shows add-ins outside the namespace and hidden ones, plus the file each was
			// loaded from; "-r" adds add-in roots to the list.
			bool showAll = HasOption("a");
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleInstalledAddins);
			ArrayList list = new ArrayList ();
			list.AddRange (service.Registry.GetAddins ());
			if (HasOption("r"))
				list.AddRange (service.Registry.GetAddinRoots ());
			foreach (Addin ainfo in list) {
				if (showAll || !IsInNamespace (ainfo)) {
					// Disabled add-ins are marked by the prefix text ahead of the name; enabled
					// ones get an empty prefix.
					Console.Write (" - {0}{1},{2}", !ainfo.Enabled? Mono.Addins.Setup.Properties.Resources.ConsoleDisabled: string.Empty, ainfo.Name, ainfo.Version);
					if (showAll)
						Console.Write (" (" + ainfo.AddinFile + ")");
					Console.WriteLine ();
				}
			}
		}
		
		void ListAvailable (string[] args)
		{
			bool showAll = HasOption("a");
			
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleAvailableAddins);
			// Lists what the registered repositories offer, each entry followed by the repository
			// it came from in parentheses.
			var addins = service.Repositories.GetAvailableAddins();
			foreach (AddinEntry ia in addins) {
				if (showAll || !IsInNamespace (ia.Addin))
					Console.WriteLine (" - " + GetLocalId(ia.Addin) + " (" + ia.RegisteredOn.Name + ")");
			}
		}
		
		void ListUpdates (string[] args)
		{
			bool showAll = HasOption("a");
			
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleLookingForUpdates);
			// Repositories are refreshed first so the update list reflects their current contents.
			service.Repositories.UpdateAllRepositories (ProgressStatusListener);

			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleAvailableAddinUpdates);
			AddinRepositoryEntry[] updates = service.Repositories.GetAvailableUpdates(RepositorySearchFlags.LatestVersionsOnly);
			
			bool foundUpdates = false;
			foreach (AddinEntry ia in updates) {
				// Looked up by id name without version, so any installed version matches; updates
				// for add-ins that are not installed are skipped.
				Addin laddin = service.Registry.GetAddin (Addin.GetIdName (ia.Addin.Id));
				if (laddin == null)
					continue;
				if (showAll || !IsInNamespace (laddin)) {
					Console.WriteLine (" - " + GetLocalId (ia.Addin) + " (" + ia.RegisteredOn.Name + ")");
					foundUpdates = true;
				}
			}
			
			if (!foundUpdates)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleNoUpdatesFound);
		}
		
		/// <summary>
		/// Same refresh and filtering as ListUpdates, but the found packages are then installed.
		/// </summary>
		void Update (string[] args)
		{
			bool showAll = HasOption("a");
			
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleLookingForUpdates);
			service.Repositories.UpdateAllRepositories (ProgressStatusListener);
			
			PackageCollection updates = new PackageCollection ();
			
			AddinRepositoryEntry[] ups = service.Repositories.GetAvailableUpdates(RepositorySearchFlags.LatestVersionsOnly);
			PackageCollection packs = PackageCollection.FromRepositories (ups, service);
			foreach (Package p in packs) {
				Addin laddin = service.Registry.GetAddin (Addin.GetIdName (p.Id));
				if (laddin == null)
					continue;
				if (showAll || !IsInNamespace (laddin)) {
					updates.Add (p);
				}
			}
			
			if (updates.Count > 0) {
				// Passes autoUpgrade true, so the dependency listing and confirmation of Install
				// can appear.
				Install (updates, true);
			}
			else
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleNoUpdatesFound);
		}
		
		void UpdateRepositories (string[] args)
		{
			// Works on the parsed non-option arguments rather than args; with none, every
			// repository is refreshed.
			string[] repos = GetArguments ();
			if (repos.Length == 0) {
				service.Repositories.UpdateAllRepositories (ProgressStatusListener);
			}
			else {
				foreach (string rep in repos) {
					service.Repositories.UpdateRepository (ProgressStatusListener, GetRepositoryUrl (rep));
				}
			}
		}
		
		void ClearCache (string[] args)
		{
			// Each argument may be a list position or part of a repository address or name; with
			// no arguments nothing is cleared.
			foreach (string rep in GetArguments ()) {
				service.Repositories.ClearCachedRepository (GetRepositoryUrl (rep));
			}
		}
		
		void AddRepository (string[] args)
		{
			// One builder carries all connection and proxy options; bool options are read with a
			// null default so an unset option stays unset. The password is passed through
			// CryptoUtils.Encrypt before it is stored in the settings.
			ConnectionSettings.Builder connection_settings = new ConnectionSettings.Builder ()
				.UserName (GetOption ("username", null))
				.Password (CryptoUtils.Encrypt (GetOption ("password", null)))
				.UseDefaultCredentials (GetOption ("useDefaultCredentials", (bool?)null, true))
				.AuthenticationType (GetOption ("authType", null))
				.Timeout (GetOption ("timeout", (int?)null))
				.Proxy (new ProxyConnectionSettings.Builder ()
					.Address (GetOption ("proxy", null))
					.UserName (GetOption ("pusername", null))
					.Password (GetOption ("ppassword", null))
					.UseDefaultCredentials (GetOption ("puseDefaultCredentials", (bool?)null, true))
					.AuthenticationType (GetOption ("pauthType", null))
					.UseDefaultProxy (GetOption ("useDefaultProxy", (bool?)null, true))
					.BypassOnLocal (GetOption ("bypassOnLocal", (bool?)null, true))
					.Build ());
			
			// Without the "updateNow" option the repository is registered without being refreshed.
			var updateNow = GetOption ("updateNow", (bool?)null, true) ?? false;
			foreach (string rep in GetArguments ()) {
				// Each argument only sets the address on the shared builder, so all repositories
				// added in one call get the same connection settings.
				service.Repositories.RegisterRepository (ProgressStatusListener,
				        connection_settings.Address(rep).Build (), updateNow);
			}
		}
		
		string GetRepositoryUrl (string repo)
		{
			return GetRepositoryUrl (repo, service.Repositories.GetRepositories ());
		}
		
		/// <summary>
		/// Resolves a user reference against the given list: a number is a zero-based position,
		/// otherwise the text is matched as a substring of the addresses and, failing that, of the
		/// names.
		/// </summary>
		string GetRepositoryUrl (string repo, AddinRepository[] repos)
		{
			int i;
			// With three repositories, "1" yields the address of the second and "3" fails as an
			// invalid number.
			if (int.TryParse (repo, out i)) {
				if (i < 0 || i >= repos.Length)
					throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallInvalidRepositoryNumber);
				return repos [i].ConnectionSettings.Address;
			}

			try {
				// SingleOrDefault throws InvalidOperationException when more than one repository
				// matches; with addresses ".../main" and ".../main2", "main" matches both and ends
				// in the more-than-one error even if a name would have matched once.
				AddinRepository repository = repos.SingleOrDefault (r => r.ConnectionSettings.Address.Contains (repo));
				
				if (repository == null) {
					repository = repos.SingleOrDefault (r => r.Name.Contains (repo));
				}
				
				if (repository != null)
					return repository.ConnectionSettings.Address;
			}
			catch (InvalidOperationException) {
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallMoreThanOneRepositoryWasFound);
			}
			// Reached when neither addresses nor names contain the text.
			throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallRepositoryNotRegistered);
		}

		void RemoveRepository (string[] args)
		{
			// With no arguments the user is asked whether to remove all repositories; declining
			// returns, accepting replaces the arguments with every address.
			if (args.Length == 0)
			{
				if (Confirm (Mono.Addins.Setup.Properties.Resources.ConsoleWantToDeleteAllTheRepositories))
				{
					AddinRepository[] repos = service.Repositories.GetRepositories ();
					args = repos.Select (AsRepoUrl).ToArray ();
				}
				else
					return;
			}
			// A position counts in the list as it was before the first removal.
			AddinRepository[] listed = service.Repositories.GetRepositories ();
			int position;
			foreach (string rep in args) {
				// Numbers are resolved against the snapshot taken before removing anything, so "0
				// 1" removes the first two repositories of the original list; other text is
				// matched against the current list.
				service.Repositories.RemoveRepository (int.TryParse (rep, out position) ? GetRepositoryUrl (rep, listed) : GetRepositoryUrl (rep));
			}
		}

		void EnableRepository (string[] args)
		{
			foreach (string rep in args) {
				service.Repositories.SetRepositoryEnabled (GetRepositoryUrl (rep), true);
			}
		}
		
		void DisableRepository (string[] args)
		{
			foreach (string rep in args) {
				service.Repositories.SetRepositoryEnabled (GetRepositoryUrl (rep), false);
			}
		}

		AddinRepository[] ReloadRepositories ()
		{
			return service.Repositories.GetRepositories ();
		}
		
		void ListRepositories (string[] args)
		{
			AddinRepository[] repos = ReloadRepositories();
			if (repos.Length == 0) {
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleNoRepositoriesHaveBeenRegistered);
				return;
			}
			int i = 0;
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleRegisteredRepositories);
			foreach (AddinRepository repo in repos) {
				// Cast so the enabled flag and title can be shown; the position printed is the
				// number other commands accept.
				RepositoryRecord rrepo = (RepositoryRecord) repo;
				string si = i.ToString ();
				Console.Write (si + ") ");
				if (!rrepo.Enabled)
					Console.Write (Mono.Addins.Setup.Properties.Resources.ConsoleDisabled);
				Console.WriteLine (rrepo.Title);
				if (rrepo.Title != rrepo.ConnectionSettings.Address)
					Console.WriteLine (new string (' ', si.Length + 2) + rrepo.ConnectionSettings.Address);
				i++;
			}
		}
		
		void ReorderRepositories (string[] args)
		{
			var argumments = args.ToArray();
			// Exactly two arguments are required: the repository and the target position.
			if (argumments.Count() != 2) {
				PrintHelp ("ro");
				return;
			}

			string repo = GetRepositoryUrl (argumments[0]);
			int index;
			if (!int.TryParse (argumments[1], out index))
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallInvalidReorderCommand);

			AddinRepository[] rs = service.Repositories.GetRepositories ();
			int orig = -1;
			for (int n=0; n<rs.Length; n++) {
				AddinRepository ar = rs [n];
				if (ar.ConnectionSettings.Address == repo) {
					orig = n;
					break;
				}
			}
			// A repository not found in the list is left in place without an error.
			if (orig != -1) {
				int newi;
				// A leading sign makes the number an offset from the current position: at position
				// 2, "-1" moves to 1 and "+1" to 3; an unsigned number is an absolute position.
				if (argumments [1].StartsWith ("-") || argumments[1].StartsWith ("+"))
					newi = orig + index;
				else
					newi = index;
				service.Repositories.ReorderRepository (orig, newi);
			}
		}
		
		void BuildRepository (string[] args)
		{
			if (args.Length < 1) {
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallDirectoryNameIsRequired);
			}
			
			// The first argument is the directory; the "n" option is passed as a further value to
			// the service.
			service.BuildRepository (ProgressStatusListener, args[0], GetOption ("n", null));
		}
		
		void BuildPackage (string[] args)
		{
			if (args.Length < 1) {
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallFileNameIsRequired);
			}
			
			// The check reads args but the files passed on come from the parsed arguments; the
			// output directory defaults to the current one.
			service.BuildPackage (ProgressStatusListener, GetOption ("d", "."), GetArguments ());
		}
		
		void PrintLibraries (string[] args)
		{
			// Prints the assembly paths of the main module of each listed add-in on one line
			// separated by spaces, for use in a build command.
			if (GetArguments().Length < 1) {
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallAddinIdIsRequired);
			}
			bool withRef = HasOption ("r");
			
			StringBuilder sb = new StringBuilder ();
			foreach (string addinId in GetArguments ()) {
				// Ids are used exactly as typed, without the namespace prefix, and unknown ids are
				// skipped silently.
				Addin ainfo = service.Registry.GetAddin (addinId);
				if (ainfo != null) {
					foreach (String asm in ainfo.Description.MainModule.Assemblies)
					{
						string fullAsm = Path.Combine (ainfo.Description.BasePath, asm);
						if (sb.Length > 0)
							sb.Append (' ');
						// With "-r" each path gets a "-r:" prefix, giving e.g. "-r:/addins/a.dll
						// -r:/addins/b.dll".
						if (withRef)
							sb.Append ("-r:");
						sb.Append (fullAsm);
					}
				}
			}
			Console.WriteLine (sb);
		}
		
		void PrintApplications (string[] args)
		{
			foreach (Application app in SetupService.GetExtensibleApplications ()) {
				string txt = app.Name;
				if (!string.IsNullOrEmpty (app.Description))
					txt += " - " + app.Description;
				Console.WriteLine (txt);
			}
		}
		
		void UpdateRegistry (string [] args)
		{
			// Update and Rebuild both take the shared listener; the second argument is left null.
			service.Registry.Update (ProgressStatusListener, null);
		}
		
		void Repair (string [] args)
		{
			service.Registry.Rebuild (ProgressStatusListener, null);
		}
		
		void DumpRegistry (string [] args)
		{
			// The first argument names the file the registry is dumped to.
			if (args.Length < 1) {
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallFileNameIsRequired);
			}
			
			service.Registry.DumpFile (args[0]);
		}
		
		/// <summary>
		/// The first argument is a file, an id or "--all"; later arguments are options:
		/// "-n"/"--namespace" takes the next argument as a namespace filter, "--xml" switches to
		/// XML, and "--full" also shows add-ins without extension points.
		/// </summary>
		void PrintAddinInfo (string[] args)
		{
			bool xmlFormat = false;
			bool addExtPoints = true;
			ArrayList addins = new ArrayList ();
			ArrayList namespaces = new ArrayList ();
			bool gettingNs = false;
			// No arguments behaves like "--all". A first argument that is an existing file is read
			// as an add-in description, otherwise it is looked up as an installed id.
			bool addinsSpecified = args.Any () && args [0] != "--all";
			if (addinsSpecified) {
				AddinDescription ainfo = null;
				if (File.Exists (args[0]))
					ainfo = service.Registry.GetAddinDescription (ProgressStatusListener, args[0]);
				else {
					Addin ai = service.Registry.GetAddin (args[0]);
					if (ai != null)
						ainfo = ai.Description;
				}
				if (ainfo == null)
					throw new InstallException (string.Format (Mono.Addins.Setup.Properties.Resources.InstallAddinNotFound, args [0]));
				addins.Add (ainfo);
			}
			// Options are read from the second argument onward, so the first is never taken as an
			// option.
			for (int n=1; n<args.Length; n++) {
				string arg = args [n];
				if (arg == "--all")
					throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallAllNeedsToBeTheFirstParameter);
				
				if (gettingNs) {
					namespaces.Add (arg);
					gettingNs = false;
				}
				else if (arg == "--namespace" || arg == "-n")
					gettingNs = true;
				else if (arg == "--xml")
					xmlFormat = true;
				else if (arg == "--full")
					addExtPoints = false;
			}
			
			// Without a named add-in, roots and then add-ins are gathered; with namespace filters
			// only ids starting with a filter plus a dot are kept, and the break stops an add-in
			// from being added once per matching filter.
			if (!addinsSpecified) {
				ArrayList list = new ArrayList ();
				list.AddRange (service.Registry.GetAddinRoots ());
				list.AddRange (service.Registry.GetAddins ());
				foreach (Addin ainfo in list) {
					if (namespaces.Count > 0) {
						foreach (string ns in namespaces) {
							if (ainfo.Id.StartsWith (ns + ".")) {
								addins.Add (ainfo.Description);
								break;
							}
						}
					}
					else
						addins.Add (ainfo.Description);
				}
			}

			// Fails when the filters left nothing to print.
			if (addins.Count == 0)
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallFileNameOrAddinIdIsRequired);

			// By default (addExtPoints true) add-ins without extension points are skipped;
			// "--full" prints every gathered add-in.
			if (xmlFormat) {
				XmlTextWriter w = new XmlTextWriter (Console.Out);
				w.Formatting = Formatting.Indented;
				// All descriptions go under one root element, so the output is a single XML
				// document.
				w.WriteStartElement ("Addins");
				foreach (AddinDescription ainfo in addins) {
					if (!addExtPoints || ainfo.ExtensionPoints.Count != 0)
						PrintAddinInfoXml (w, ainfo);
				}
				w.Close ();
			} else {
				foreach (AddinDescription ainfo in addins) {
					if (!addExtPoints || ainfo.ExtensionPoints.Count != 0)
						PrintAddinInfo (ainfo);
				}
			}
		}
		
		void PrintAddinInfoXml (XmlWriter w, AddinDescription info)
		{
			// The description is serialized to its own document and only its root element is
			// copied into the shared writer, so no second XML declaration is written.
			XmlDocument doc = info.SaveToXml ();
			doc.DocumentElement.WriteTo (w);
		}
		
		void PrintAddinInfo (AddinDescription info)
		{
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinAddinHeader);
			Console.WriteLine ();
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinName, info.Name);
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinId, info.LocalId);
			if (info.Namespace.Length > 0)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinNamespace, info.Namespace);
			// Written without a line break so the compatible version, when present, follows on the
			// same line; otherwise the line is ended here.
			Console.Write (Mono.Addins.Setup.Properties.Resources.PrintAddinVersion, info.Version);
			if (info.CompatVersion.Length > 0)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinCompatibleWith, info.CompatVersion);
			else
				Console.WriteLine ();
			if (info.AddinFile.Length > 0)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinFile, info.AddinFile);
			if (info.Author.Length > 0)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinAuthor, info.Author);
			if (info.Category.Length > 0)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinCategory, info.Category);
			if (info.Copyright.Length > 0)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinCopyright, info.Copyright);
			if (info.Url.Length > 0)
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinUrl, info.Url);
			if (info.Description.Length > 0) {
				Console.WriteLine ();
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinDescription, info.Description);
			}
			
			if (info.ExtensionPoints.Count > 0) {
				Console.WriteLine ();
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintAddinExtenstionPoints);
				
				foreach (ExtensionPoint ep in info.ExtensionPoints)
					PrintExtensionPoint (info, ep);
			}
		}
		
		void PrintExtensionPoint (AddinDescription info, ExtensionPoint ep)
		{
			Console.WriteLine ();
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintExtensionPointExtensionPoint, ep.Path);
			if (ep.Description.Length > 0)
				Console.WriteLine (ep.Description);
			
			// allTypes grows while the loop below runs: child node types are appended and later
			// printed in turn, giving a breadth-first listing, while typeIds lets each id and type
			// name pair be printed only once.
			ArrayList allTypes = new ArrayList ();
			Hashtable typeIds = new Hashtable ();
			
			Console.WriteLine ();
			Console.WriteLine (Mono.Addins.Setup.Properties.Resources.PrintExtensionPointExtensionNodes);
			
			// A fresh visited table per call means sets already expanded for one node type are
			// expanded again for another.
			AddExtensionNodes (info, ep.NodeSet, allTypes, new Hashtable ());
			string tab = "  ";
			
			for (int i = 0; i < allTypes.Count; i++) {
				ExtensionNodeType nt = (ExtensionNodeType) allTypes [i];
				if (typeIds.Contains (nt.Id + " " + nt.TypeName))
					continue;
				
				typeIds.Add (nt.Id + " " + nt.TypeName, nt);
				
				Console.WriteLine ("{0}- {1}: {2}", tab, nt.Id, nt.Description);
				
				string ntab = tab + "    ";
				if (nt.Attributes.Count > 0) {
					Console.WriteLine (ntab + Mono.Addins.Setup.Properties.Resources.PrintExtensionPointAttributes);
					foreach (NodeTypeAttribute at in nt.Attributes) {
						string req = at.Required ? Mono.Addins.Setup.Properties.Resources.PrintExtensionPointRequired : string.Empty;
						Console.WriteLine ("{0}  {1} ({2}): {3}{4}", ntab, at.Name, at.Type, at.Description, req);
					}
				}
				
				if (nt.NodeTypes.Count > 0 || nt.NodeSets.Count > 0)
				{
					Console.WriteLine (ntab + Mono.Addins.Setup.Properties.Resources.PrintExtensionPointChildNodes);
					ArrayList types = new ArrayList ();
					AddExtensionNodes (info, nt, types, new Hashtable ());
					allTypes.AddRange (types);
					foreach (ExtensionNodeType chnt in types)
						Console.WriteLine ("{0}  {1}: {2}", ntab, chnt.Id, chnt.Description);
				}
			}
		}
		
		/// <summary>
		/// Collects the node types of a node set and, through referenced set ids, of the sets it
		/// includes; visitedSets holds both the sets and the id plus type name keys, so a set met
		/// again or a type met twice is not added again.
		/// </summary>
		void AddExtensionNodes (AddinDescription info, ExtensionNodeSet nset, ArrayList nlist, Hashtable visitedSets)
		{
			if (visitedSets.Contains (nset))
				return;
			
			visitedSets.Add (nset, nset);
			
			foreach (ExtensionNodeType nt in nset.NodeTypes) {
				if (!visitedSets.Contains (nt.Id + " " + nt.TypeName)) {
					nlist.Add (nt);
					visitedSets.Add (nt.Id + " " + nt.TypeName, nt);
				}
			}

			foreach (string id in nset.NodeSets) {
				// Referenced sets are looked up by id in the description; an id with no matching
				// set is skipped.
				ExtensionNodeSet ns = info.ExtensionNodeSets [id];
				if (ns != null)
					AddExtensionNodes (info, ns, nlist, visitedSets);
			}
		}
		
		/// <summary>
		/// The default is no: only an exact match with one of the two yes strings counts, so empty
		/// input or the end of input declines.
		/// </summary>
		bool Confirm (string desc)
		{
			Console.WriteLine ();
			Console.Write (desc + Mono.Addins.Setup.Properties.Resources.ConsoleDefaultNo);
			string ret = Console.ReadLine ();
			return ret == Mono.Addins.Setup.Properties.Resources.ConsoleLowerYes || ret == Mono.Addins.Setup.Properties.Resources.ConsoleUpperYes;
		}
		
		/// <summary>
		/// Static so it can be used as a method group in RemoveRepository's Select.
		/// </summary>
		static string AsRepoUrl (AddinRepository r)
		{
			return r.ConnectionSettings.Address;
		}
	}
}
