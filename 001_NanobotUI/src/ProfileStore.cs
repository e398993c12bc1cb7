/*
 * Stores the player profile as encrypted JSON in the app's persistent data folder, using a key
 * derived from a fixed app string and an id for this device. Load tries the main file, then the
 * backup, then the older plain JSON file, and otherwise makes a new starter profile; whatever it
 * ends up with is saved at once in the encrypted format. Save writes a temporary file first,
 * copies the current file to the backup, and then moves the temporary file into place.
 */
using System;
using System.IO;
using System.Text;
using Nanobot.Core;
using UnityEngine;

namespace Nanobot.UI
{
    /// <summary>
    /// Записва и зарежда профила криптиран, с ключ, изведен от тайната на приложението и ID на уреда.
    /// Пази резервно копие и пренася стария некриптиран формат.
    /// </summary>
    public static class ProfileStore
    {
        // Промяната на този низ прави всички криптирани сейвове нечитаеми.
        private const string AppSecret = "REPLACE_WITH_APP_SECRET";

        private static string Folder { get { return Application.persistentDataPath; } }

        public static string FilePath { get { return Path.Combine(Folder, "profile.nbp"); } }

        private static string BackupPath { get { return Path.Combine(Folder, "profile.nbp.bak"); } }

        private static string LegacyPath { get { return Path.Combine(Folder, "profile.json"); } }

        /// <summary>Нов профил с началните карти.</summary>
        public static PlayerProfile NewProfile(CardLibrary library)
        {
            return PlayerProfile.NewStarter(library, Faction.Corporations);
        }

        /// <summary>Зарежда профила. Първо се опитва текущият формат, после резервното копие, после формата от преди.</summary>
        public static PlayerProfile Load(CardLibrary library)
        {
            // A file that decrypts but holds an empty collection counts as unreadable here, so the
            // backup is tried next.
            var profile = TryLoad(FilePath, library) ?? TryLoad(BackupPath, library);
            if (profile != null) return profile;

            if (File.Exists(FilePath) || File.Exists(BackupPath))
            {
                Debug.LogWarning("Файлът на профила е повреден или променен. Започва нов профил (старият файл остава като .bad).");
            }
            // Only the main file is moved aside under a timestamped .bad name; the backup is left
            // where it is.
            Quarantine(FilePath);

            // Saving right away writes a migrated or new profile in the encrypted format.
            profile = TryLoadLegacy(library) ?? NewProfile(library);
            Save(profile);
            return profile;
        }

        public static void Save(PlayerProfile profile)
        {
            try
            {
                // Revision is raised on the in-memory profile before anything is written, whether
                // or not the write then succeeds.
                profile.Revision++;
                Directory.CreateDirectory(Folder);
                var json = JsonUtility.ToJson(profile.ToData());
                var sealedBytes = SecureStorage.Encrypt(Encoding.UTF8.GetBytes(json), MasterKey());
                // The new data is complete in the .tmp file before the old file is copied to the
                // backup and replaced, so a crash part way leaves the main file or the backup for
                // Load to read.
                var temp = FilePath + ".tmp";
                File.WriteAllBytes(temp, sealedBytes);
                if (File.Exists(FilePath)) File.Copy(FilePath, BackupPath, true);
                // File.Move does not overwrite an existing target, so the old file is deleted
                // first.
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(temp, FilePath);
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller is not told that the save failed.
                Debug.LogWarning("Профилът не може да се запише: " + ex.Message);
            }
        }

        private static PlayerProfile TryLoad(string path, CardLibrary library)
        {
            try
            {
                if (!File.Exists(path)) return null;
                if (!SecureStorage.TryDecrypt(File.ReadAllBytes(path), MasterKey(), out var json)) return null;
                var data = JsonUtility.FromJson<ProfileData>(Encoding.UTF8.GetString(json));
                if (data == null) return null;
                var profile = PlayerProfile.FromData(data, library);
                // An empty collection is treated like an unreadable file.
                return profile.Collection.Count > 0 ? profile : null;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Профилът не може да се прочете: " + ex.Message);
                return null;
            }
        }

        /// <summary>Формат от преди криптирането – некриптиран JSON; след прочитане файлът се преименува на .old.</summary>
        private static PlayerProfile TryLoadLegacy(CardLibrary library)
        {
            try
            {
                if (!File.Exists(LegacyPath)) return null;
                var data = JsonUtility.FromJson<ProfileData>(File.ReadAllText(LegacyPath));
                // Renamed to .old once the JSON parse returns, even if the result is null or has
                // no cards, so this file is read at most once.
                File.Move(LegacyPath, LegacyPath + ".old");
                if (data == null) return null;
                var profile = PlayerProfile.FromData(data, library);
                return profile.Collection.Count > 0 ? profile : null;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Старият профил не може да се прочете: " + ex.Message);
                return null;
            }
        }

        private static void Quarantine(string path)
        {
            try
            {
                // The UTC timestamp to the second keeps successive quarantined files apart; any
                // failure here is ignored.
                if (File.Exists(path)) File.Move(path, path + "." + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".bad");
            }
            catch (Exception)
            {
                // Файлът вече не е там, или не може да се премести
            }
        }

        /// <summary>
        /// Recomputed on every save and load from the constant and this device's id.
        /// </summary>
        private static byte[] MasterKey()
        {
            return SecureStorage.DeriveMasterKey(AppSecret, DeviceId());
        }

        /// <summary>Уникално ID на уреда. Ако средата не го дава, се пази генерирано ID в PlayerPrefs.</summary>
        private static string DeviceId()
        {
            var unique = SystemInfo.deviceUniqueIdentifier;
            // Unity's unsupported marker is treated like an empty id.
            if (!string.IsNullOrEmpty(unique) && unique != SystemInfo.unsupportedIdentifier) return unique;

            var stored = PlayerPrefs.GetString("nanobot.device", string.Empty);
            if (stored.Length == 0)
            {
                // A random GUID as 32 hex digits, written and flushed to PlayerPrefs at once so
                // later key derivations on this device use the same id.
                stored = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString("nanobot.device", stored);
                PlayerPrefs.Save();
            }
            return stored;
        }
    }
}
