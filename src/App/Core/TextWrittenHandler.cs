namespace App.Core
{
	/// <summary>
	/// Receives the text written to a MulticastTextWriter.
	/// </summary>
	internal delegate void TextWrittenHandler (string text);
}
