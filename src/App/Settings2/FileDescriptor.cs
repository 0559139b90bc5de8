namespace App.Settings2
{
    /// <summary>
    /// Plain data holder for a file's name, numeric id and size; no validation is done.
    /// </summary>
    [System.Serializable]
    internal class FileDescriptor
    {
        private string name;
        private int id;
        private long size;

        public string Name
        {
            get
            {
                string d = name;
                return (d);
            }
            set
            {
                name = value;
            }
        }

        public int Id
        {
            get
            {
                int d = id;
                return (d);
            }
            set
            {
                id = value;
            }
        }

        public long Size
        {
            get
            {
                long d = size;
                return (d);
            }
            set
            {
                size = value;
            }
        }
    }
}
