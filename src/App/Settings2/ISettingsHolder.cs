namespace App.Settings2
{
    /// <summary>
    /// Держатель настроек (см. SettingsHolderBase).
    /// </summary>
    internal interface ISettingsHolder
    {
    }
}
