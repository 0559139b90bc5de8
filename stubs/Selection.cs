// Stand-in for the selection and link plumbing of the HTML renderer the program embedded (not
// served by any registry): the container a tree of boxes shows in, the interface of the control
// that shows it, the link handler and an argument check.
using System;
using System.Windows.Forms;
using App.Core;

namespace App.Settings2
{
	internal class HtmlContainer
	{
		/// <summary>Text can be selected.</summary>
		public bool SelectionEnabled { get; set; }

		/// <summary>Links can be clicked.</summary>
		public bool LinksEnabled { get; set; }

		public bool AvoidAsyncLoading { get; set; }

		public bool AvoidLateLoading { get; set; }

		public Dimensions ScrollOffset { get; set; }

		/// <summary>The last selection kept by CopySelection: its text and key.</summary>
		public string SavedText { get; private set; }

		public string SavedKey { get; private set; }

		public event EventHandler<bool> RefreshRequested;

		public event EventHandler<string> LinkClicked;

		public bool E () { return SelectionEnabled; }
		public bool e () { return LinksEnabled; }
		public bool AvoidsAsyncLoading () { return AvoidAsyncLoading; }
		public bool AvoidsLateLoading () { return AvoidLateLoading; }
		public Dimensions GetScrollOffset () { return ScrollOffset; }

		public void RequestRefresh (bool layout)
		{
			if (RefreshRequested != null)
				RefreshRequested (this, layout);
		}

		/// <summary>Where selections are kept.</summary>
		public HtmlContainer A () { return this; }

		public void C (string text, string key)
		{
			SavedText = text;
			SavedKey = key;
		}

		/// <summary>The data a selection is dragged as.</summary>
		public object b (string text, string key)
		{
			var data = new DataObject ();
			data.SetText (text);
			return data;
		}

		internal void OnLinkClicked (string href)
		{
			if (LinkClicked != null)
				LinkClicked (this, href);
		}
	}

	/// <summary>The control that shows boxes, as the selection controller uses it.</summary>
	internal interface ISelectionHost
	{
		/// <summary>Repaints.</summary>
		void D ();

		/// <summary>The left button is down; the right one.</summary>
		bool A ();
		bool a ();

		/// <summary>Hand, text and default cursors.</summary>
		void C ();
		void c ();
		void b ();

		/// <summary>The container of the boxes.</summary>
		HtmlContainer d ();

		/// <summary>Starts dragging the data.</summary>
		void A (object data);

		/// <summary>The character of the text at most maxWidth into it, and its offset.</summary>
		void A (string text, System.Drawing.Font font, double maxWidth, out int charIndex, out double charOffset);
	}

	/// <summary>Hands clicks on links to the container.</summary>
	internal class aom : IDisposable
	{
		readonly HtmlContainer container;

		public aom (SelectionHandler controller, HtmlContainer container)
		{
			this.container = container;
		}

		public void A (ISelectionHost sink, Segment segment, ElementBox box)
		{
			if (box != null && box.GetAttribute ("href") != null)
				container.OnLinkClicked (box.GetAttribute ("href"));
		}

		public void Dispose ()
		{
		}
	}

	internal static class Guard
	{
		public static void A (object value, string name)
		{
			if (value == null)
				throw new ArgumentNullException (name);
		}
	}
}
