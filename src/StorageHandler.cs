using System.IO;
using System.IO.IsolatedStorage;

namespace Soccer_World_Cup
{
    /// <summary>
    /// Values kept across runs in isolated storage, a file per name.
    /// </summary>
    public static class StorageHandler
    {
        public const string InstanceIDName = "InstanceID";

        public static object Get(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (!store.FileExists(name)) return null;
                using (StreamReader reader = new StreamReader(store.OpenFile(name, FileMode.Open)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static void Set(string name, object value)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(name)))
            {
                writer.Write(value.ToString());
            }
        }
    }
}
