/*
 * Holds a serializable audit entry: an owner, creation and modification times and a note, each
 * read and written through plain get/set methods with no checks.
 */
using System;

namespace App.Core
{
	[Serializable]
	internal class AuditRecord
	{
		private ClientInfo owner;

		private DateTime created;

		private DateTime modified;

		private string note;

		public AuditRecord()
		{
			// The note starts empty rather than null, so ToString prints the owner followed by an
			// empty note.
			this.SetNote(string.Empty);
		}

		public ClientInfo GetOwner()
		{
			return this.owner;
		}

		public void SetOwner(ClientInfo value)
		{
			this.owner = value;
		}

		public DateTime GetCreated()
		{
			return this.created;
		}

		public void SetCreated(DateTime value)
		{
			this.created = value;
		}

		public DateTime GetModified()
		{
			return this.modified;
		}

		public void SetModified(DateTime value)
		{
			this.modified = value;
		}

		public string GetNote()
		{
			return this.note;
		}

		public void SetNote(string value)
		{
			this.note = value;
		}

		public string GetNoteText()
		{
			return this.GetNote();
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", this.GetOwner(), this.GetNote());
		}
	}
}
