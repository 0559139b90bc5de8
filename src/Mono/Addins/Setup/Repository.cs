/*
 * Models a repository index for XML serialization, keeping add-in entries and remote repository
 * entries in two RepositoryItemLists created on first access. Entries are routed to a list by
 * their runtime type, and each list sets an inserted or replaced entry's Repository to its owner,
 * so entries added through the getters, as XmlSerializer does, still get the back-reference.
 */
using System;
using System.Xml.Serialization;
using App.Core;
using App.Settings2;

namespace Mono.Addins.Setup
{
    public class Repository
    {
		/// <summary>
		/// The name given to rep-build, kept in the index.
		/// </summary>
		[XmlAttribute ("name")]
		public string Name {
			get { return GetName (); }
			set { SetName (value); }
		}

	    [XmlElement ("Addin", Type = typeof(AddinEntry))]
	    public RepositoryItemList AddinEntries
	    {
		    get {
				if (_addins == null) _addins = new RepositoryItemList (this);
				return _addins; 
			}
	    }

		[XmlElement ("Repository", Type = typeof(TimestampHolder))]
		public RepositoryItemList RemoteRepositories
		{
			get {
				if (_repos == null) _repos = new RepositoryItemList (this);
				return _repos; 
			}
		}

		public RepositoryEntry FindByUrl (string url)
		{
			if (RemoteRepositories != null)
			{
				// Remote repositories are searched before add-in entries, with exact,
				// case-sensitive Url comparison; null means no match.
				foreach (RepositoryEntry rr in RemoteRepositories)
				{
					if (rr.Url == url)
						return rr;
				}
			}
			if (AddinEntries != null)
			{
				foreach (RepositoryEntry rr in AddinEntries)
				{
					if (rr.Url == url)
						return rr;
				}
			}
			return null;
		}

		public void AddItem (RepositoryEntry rr)
		{
			rr.Repository = this;
			// A TimestampHolder goes to RemoteRepositories and any other entry to AddinEntries.
			if (rr is TimestampHolder)
				RemoteRepositories.Add (rr);
			else
				AddinEntries.Add (rr);
		}
		
		public void RemoveItem (RepositoryEntry rr)
		{
			// Removal tests for AddinEntry instead: an AddinEntry leaves AddinEntries, any other
			// entry is removed from RemoteRepositories, and its Repository is not cleared.
			if (rr is AddinEntry)
				AddinEntries.Remove (rr);
			else
				RemoteRepositories.Remove (rr);
		}
		
    	public ConnectionSettings GetConnectionSettings () {
    		return _connectionSettings;
    	}

    	public void SetConnectionSettings (ConnectionSettings value) {
    		_connectionSettings = value;
    	}
	    
    	public string GetRootPath () {
    		return _configDir;
    	}

    	public void SetRootPath (string value) {
    		_configDir = value;
    	}
    	
    	/// <summary>
    	/// Name is stored in _cachedCatalogs.
    	/// </summary>
    	public string GetName () {
    		return _cachedCatalogs;
    	}

    	public void SetName (string value) {
    		_cachedCatalogs = value;
    	}
    	
    	internal string GetLocation () {
    		return _repoFile;
    	}

    	internal void SetLocation (string value) {
    		_repoFile = value;
    	}
    	
    	RepositoryItemList _addins;
		RepositoryItemList _repos;
    	ConnectionSettings _connectionSettings;
    	string _configDir;
    	string _cachedCatalogs;
    	string _repoFile;
    }
}

namespace App.Core
{
	using Mono.Addins.Setup;

	public class RepositoryItemList: System.Collections.CollectionBase
	{
		readonly Repository parent;
		
		internal RepositoryItemList (Repository parent)
		{
			this.parent = parent;
		}
		
		public RepositoryEntry this [int n] {
			get
			{
				return (RepositoryEntry) List [n];
			}
		}
		
		public void Add (RepositoryEntry r)
		{
			List.Add (r);
		}
		
		public void Remove (RepositoryEntry r)
		{
			List.Remove (r);
		}
		
		/// <summary>
		/// Runs before the item is stored, so a value that is not a RepositoryEntry throws
		/// InvalidCastException and is not added.
		/// </summary>
		protected override void OnInsert (int index, object value)
		{
			((RepositoryEntry)value).Repository = parent;
		}
		
		/// <summary>
		/// Replacing an item through the IList indexer sets the same back-reference.
		/// </summary>
		protected override void OnSet (int index, object oldValue, object newValue)
		{
			((RepositoryEntry)newValue).Repository = parent;
		}
	}
}
