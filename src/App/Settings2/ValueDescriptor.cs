using System;

namespace App.Settings2
{
    /// <summary>
    /// Дескриптор значения NamedValue.
    /// </summary>
    [Serializable]
    internal class ValueDescriptor
    {
    }
}
