using System.Web.Script.Serialization;

namespace App.Settings2
{
    /// <summary>
    /// Shares one serializer across threads. It is created lazily with double-checked locking.
    /// </summary>
    internal class JsonHelper
    {
        #region JSON serialization
        static JavaScriptSerializer _serializer;
        static object _locker = new object();
        public static string Serialize(object obj)
        {
            CreateSerializer();
            return _serializer.Serialize(obj);
        }
        public static T Deserialize<T>(string json)
        {
            CreateSerializer();
            return _serializer.Deserialize<T>(json);
        }

        static void CreateSerializer()
        {
            if (_serializer == null)
                lock (_locker)
                    if (_serializer == null)
                    {
                        var serializer = new JavaScriptSerializer();
                        // This lifts the default limit on JSON length, so large file lists
                        // deserialize without an error. It is shared only once it is set.
                        serializer.MaxJsonLength = int.MaxValue;
                        _serializer = serializer;
                    }
        }
        #endregion
    }
}
