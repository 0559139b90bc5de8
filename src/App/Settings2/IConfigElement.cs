namespace App.Settings2
{
    /// <summary>
    /// Элемент конфигурации приложения (см. ConfigElementBase).
    /// </summary>
    internal interface IConfigElement
    {
    }
}
