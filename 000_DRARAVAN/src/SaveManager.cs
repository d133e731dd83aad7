using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN
{
    /// <summary>
    /// Stand-in for the console's storage device: saves are files in one folder, chosen by the
    /// environment variable DRARAVAN_SAVE_DIR, by default a per-user data folder named after the
    /// program.
    /// </summary>
    public static class SaveManager
    {
        public const string FolderSetting = "DRARAVAN_SAVE_DIR";

        /// <summary>
        /// True once a storage device has been chosen, until Clear.
        /// </summary>
        public static bool StorageReady { get; private set; }

        public static string Folder
        {
            get
            {
                string folder = System.Environment.GetEnvironmentVariable(FolderSetting);
                if (string.IsNullOrEmpty(folder))
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        "DRARAVAN", entry == null ? "Game" : entry.GetName().Name);
                }
                return folder;
            }
        }

        /// <summary>
        /// Chooses the storage device for a player; the folder is always there, so the choice
        /// completes at once and the callback runs.
        /// </summary>
        public static void SelectStorageDevice(PlayerIndex player, Action<PlayerIndex> callback)
        {
            Directory.CreateDirectory(Folder);
            StorageReady = true;
            if (callback != null)
            {
                callback(player);
            }
        }

        public static void SaveData(SignedInGamer gamer, string name, byte[] data)
        {
            string folder = Folder;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            string temp = path + ".tmp";
            File.WriteAllBytes(temp, data);
            File.Move(temp, path, true);
        }

        /// <summary>
        /// Reads a saved file; throws FileNotFoundException when there is none.
        /// </summary>
        public static byte[] LoadData(string name)
        {
            return File.ReadAllBytes(Path.Combine(Folder, name));
        }

        /// <summary>
        /// Forgets the chosen storage device; the next save or load asks again.
        /// </summary>
        public static void Clear()
        {
            StorageReady = false;
        }
    }
}
