namespace App.Core
{
	/// <summary>
	/// Категория записи журнала событий Windows.
	/// </summary>
	internal enum EventCategory : short
	{
		Default = 0
	}
}
