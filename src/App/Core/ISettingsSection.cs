namespace App.Core
{
    /// <summary>
    /// Раздел настроек (см. SettingsSectionBase).
    /// </summary>
    internal interface ISettingsSection
    {
    }
}
