/*
 * Serializable holder for a file's name, numeric id and byte size, with plain unchecked get/set
 * properties. It is separate from the App.Core descriptor type that the package mappings convert
 * to update entities.
 */
namespace App.Settings2
{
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
                return name;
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
                return id;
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
                return size;
            }
            set
            {
                size = value;
            }
        }
    }
}
