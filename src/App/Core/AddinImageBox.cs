/*
 * Shows an add-in image, either read from the add-in's base directory or downloaded from its
 * repositories, shrinking anything wider than 250 pixels. The repository constructor starts an
 * asynchronous download from the first entry. DownloadDone moves on to the next entry after a
 * failure and hands a successful stream to DoneImage on the UI thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Mono.Addins;
using Mono.Addins.Setup;
using Mono.Addins.Gui.WinForms;

namespace App.Core
{
	class AddinImageBox: PictureBox
	{
		const int MaxWidth = 250;
		string file;

		public AddinImageBox ()
		{
			Size = Size.Empty;
			this.SizeMode = PictureBoxSizeMode.AutoSize;
		}
		
		public AddinImageBox (AddinRepositoryEntry[] reps, string file):
			this ()
		{
			this.file = file;

			// reps must be non-empty. The enumerator travels as the async state, so each retry
			// resumes after the repository that failed.
			System.Collections.IEnumerator e = reps.GetEnumerator ();
			e.MoveNext ();
			AddinRepositoryEntry rep = (AddinRepositoryEntry) e.Current;
			rep.BeginDownloadFile (file, new AsyncCallback (DownloadDone), e);
		}
		
		void DownloadDone (IAsyncResult ar)
		{
			if (IsDisposed)
				// the control was disposed while the image was being downloaded
				return;
				
			System.Collections.IEnumerator e = (System.Collections.IEnumerator) ar.AsyncState;
			AddinRepositoryEntry rep = (AddinRepositoryEntry) e.Current;
			Stream s = null;
			try {
				s = rep.EndDownloadFile (ar);
			}
			catch {
				s = null;
				if (e.MoveNext ()) {
					// There are more repositories. Try download from them
					rep = (AddinRepositoryEntry) e.Current;
					rep.BeginDownloadFile (this.file, new AsyncCallback (DownloadDone), e);
				}
			}

			if (s != null) {
				if (InvokeRequired)
					Invoke (new MethodInvoker (delegate() { DoneImage (s); }));
				else
					DoneImage (s);
			}
		}
		
		public AddinImageBox (Addin addin, string file):
			this ()
		{
			this.file = file;
			string fp = Path.Combine (addin.Description.BasePath, file);
			if (File.Exists (fp))
				DoneImage (File.OpenRead (fp));
		}
		
		void DoneImage (Stream s)
		{
			using (s) {
				Image img = Image.FromStream (s);
				Image decoded = img;
				// Heights keep the aspect ratio; for example, 500x300 becomes
				// 250x(250*300/500)=250x150.
				if (img.Width > MaxWidth)
					img = Services.ScaleImage (img, MaxWidth, MaxWidth * img.Height / img.Width);
				else
					img = Services.CopyImage (img);
				// The kept image is a scaled or copied bitmap, so it no longer depends on the
				// decoded original or on the stream that the using block closes.
				decoded.Dispose ();
				Image = img;
			}
		}
	}
}
