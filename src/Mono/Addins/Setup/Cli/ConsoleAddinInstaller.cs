/*
 * Installs add-ins from the console. Each name is turned into a package through a SetupService,
 * and all repositories are updated once if a name is not found. Dependencies are then resolved,
 * the planned changes are optionally shown for confirmation, and the packages are installed.
 * LogLevel controls output, and UserPrompt turns on the questions. repoUpdated stays set on the
 * instance, so after one update any later miss throws.
 */
using System;
using Mono.Addins.Setup;
using Mono.Addins.Description;

namespace Mono.Addins.Setup.Cli
{
	public class ConsoleAddinInstaller: BaseAddinInstaller
	{
		int logLevel = 1;
		bool userPrompt;
		bool repoUpdated;

		public bool UserPrompt {
			get { return userPrompt; }
			set {
				userPrompt = value;
				// Prompts need visible output, so turning them on raises a level of 0 or below to
				// 1.
				if (userPrompt && logLevel < 1) logLevel = 1;
			}
		}
		
		public int LogLevel {
			get { return logLevel; }
			set { logLevel = value; }
		}
		
		public override void InstallAddins (AddinRegistry reg, string message, string[] addins)
		{
			// An empty message prints nothing, while a null message prints the default resource
			// text.
			if (logLevel > 0 && message != string.Empty)
				Console.WriteLine (message ?? Mono.Addins.Setup.Properties.Resources.ConsoleAdditionalExtensionsAreRequiredToPerformThisOperation);
				
			ConsoleProgressStatusListener monitor = new ConsoleProgressStatusListener (logLevel);

			PackageCollection packagesToInstall = new PackageCollection ();
			SetupService service = new SetupService (reg);
			service.ApplicationNamespace = ApplicationNamespace;
			
			string nfound;
			// Each pass clears the collection and stops at the first name that can't be found, so
			// a retry after updating doesn't add packages twice.
			do {
				nfound = null;
				packagesToInstall.Clear ();
				foreach (string addin in addins) {
					Package p = Package.From (addin, service);
					if (p == null) {
						nfound = addin;
						break;
					}
					else
						packagesToInstall.Add (p);
				}
			
				if (nfound != null) {
					// This bounds the retry loop: a second miss after one update throws instead of
					// updating again.
					if (repoUpdated)
						throw new InstallException (string.Format (Mono.Addins.Setup.Properties.Resources.InstallTheAddinNotFoundInTheRegisteredRepositories, nfound));
						
					if (userPrompt) {
						Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleRepositoryIndicesMayBeOutdated, nfound);
						if (!Confirm (Mono.Addins.Setup.Properties.Resources.ConsoleDoYouWontToUpdateThemNow))
							throw new InstallException (string.Format (Mono.Addins.Setup.Properties.Resources.InstallTheAddinNotFoundInTheRegisteredRepositories, nfound));
					}
					// Without UserPrompt the update happens without asking.
					service.Repositories.UpdateAllRepositories (monitor);
					repoUpdated = true;
				}
			} while (nfound != null);

			PackageCollection pinst;
			DependencyCollection unresolved;
			
			// If the count differs after ResolveDependencies, the collection was changed, and that
			// triggers the listing below.
			int initialCount = packagesToInstall.Count;
			
			// pinst receives the packages that are shown below as needing to be uninstalled.
			if (!service.ResolveDependencies (monitor, packagesToInstall, out pinst, out unresolved))
				throw new InstallException (Mono.Addins.Setup.Properties.Resources.InstallNotAllDependenciesCouldBeResolved);
			
			if (logLevel > 0) {
				bool separate = false;
				if (userPrompt) {
					// The list is shown only when something beyond the requested packages would
					// change.
					if (packagesToInstall.Count != initialCount || pinst.Count != 0) {
						Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingPackagesWillBeInstalled);
						foreach (Package p in packagesToInstall) {
							Console.WriteLine (" - " + p.Name);
						}
						separate = true;
					}
				}
				
				if (userPrompt && pinst.Count > 0) {
					Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleTheFollowingAddinsNeedToBeUninstalled);
					foreach (Package p in pinst) {
						Console.WriteLine (" - " + p.Name);
					}
					separate = true;
				}
				
				// Confirmation is asked only if something was listed, and declining throws
				// CancelInstallException.
				if (separate) {
					Console.WriteLine ();
					if (!Confirm (Mono.Addins.Setup.Properties.Resources.ConsoleDoYouWantToContinueWithTheInstallation))
						throw new CancelInstallException ();
				}
			}
			
			if (!service.Install (monitor, packagesToInstall)) {
				// A failed install is only reported, not thrown, so callers get no exception for
				// it.
				Console.WriteLine (Mono.Addins.Setup.Properties.Resources.ConsoleInstallOperationFailed);
			}
		}
		
		/// <summary>
		/// Empty input, or the end of input, counts as yes. Any answer other than the localized yes
		/// or no asks again. Case is folded with the current culture.
		/// </summary>
		bool Confirm (string message)
		{
			string op;
			do {
				Console.Write (message + Mono.Addins.Setup.Properties.Resources.ConsoleDefaultYes);
				op = Console.ReadLine () ?? string.Empty;
				if (op.Length > 0 && op.ToLower () == Mono.Addins.Setup.Properties.Resources.ConsoleLowerNo)
					return false;
			} while (op.Length > 0 && op.ToLower () != Mono.Addins.Setup.Properties.Resources.ConsoleLowerYes);
			return true;
		}
	}
}
