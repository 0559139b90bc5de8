/*
 * Copies each char or string written to it to every registered TextWriter, after first raising
 * TextWritten with that text. The writer list is created on the first AddWriter and set back to
 * null when the last writer is removed, so writes with no targets skip the loop. Close raises
 * Closed rather than closing the targets.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;

namespace App.Core
{
	internal class MulticastTextWriter: TextWriter
	{
		ArrayList writers;
		
		public void AddWriter (TextWriter writer)
		{
			if (writers == null)
				writers = new ArrayList ();
			writers.Add (writer);
		}
		
		public void RemoveWriter (TextWriter writer)
		{
			if (writers != null) {
				writers.Remove (writer);
				// Dropping the empty list lets the Write methods use the null check alone to tell
				// whether any targets remain.
				if (writers.Count == 0)
					writers = null;
			}
		}
		
		public override Encoding Encoding {
			get { return Encoding.Default; }
		}
		
		/// <summary>
		/// The added writers are neither closed nor removed here, and Closed is raised with null
		/// event args.
		/// </summary>
		public override void Close ()
		{
			if (Closed != null)
				Closed (this, null);
		}

		public override void Write (char value)
		{
			if (TextWritten != null)
				TextWritten (value.ToString ());
			
			if (writers != null) {
				foreach (TextWriter writer in writers)
					writer.Write (value);
			}
		}

		public override void Write (string value)
		{
			if (TextWritten != null)
				TextWritten (value);
				
			if (writers != null) {
				foreach (TextWriter writer in writers)
					writer.Write (value);
			}
		}
		
		public event TextWrittenHandler TextWritten;
		
		public event EventHandler Closed;
	}
}
