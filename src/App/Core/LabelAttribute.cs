/*
 * Attaches a key and a display label to a property; both are fixed in the constructor because the
 * setters are private, and the attribute is inherited.
 */
using System;

namespace App.Core
{
	[AttributeUsage(AttributeTargets.Property, Inherited = true)]
	internal class LabelAttribute : Attribute
	{
		private string key;

		private string label;

		public LabelAttribute(string key, string label)
		{
			this.SetKey(key);
			this.SetLabel(label);
		}

		public string GetKey()
		{
			return this.key;
		}

		private void SetKey(string value)
		{
			this.key = value;
		}

		public string GetLabel()
		{
			return this.label;
		}

		private void SetLabel(string value)
		{
			this.label = value;
		}
	}
}
