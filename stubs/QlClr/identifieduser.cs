// Stand-in for the QlClr library's IdentifiedUser: a small working replacement of the file safes.
// A container here is a file that holds only a header: a tag, a 16-byte guid and a 32-byte slot
// for the SHA-256 hash of the user's backup password (zeros while none is written); nothing is
// encrypted. The user's records and the hash of the backup password (never the password) are kept
// in one XML file a user in the local application-data folder, SafeAsm\<user name>.xml. Which
// containers are unlocked is kept in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace QlClr
{
    public class IdentifiedUser
    {
        private static readonly byte[] Tag = Encoding.ASCII.GetBytes("SAFEASM1");
        private const int GuidLength = 16;
        private const int HashLength = 32;

        private User _user;
        private HashSet<string> _unlocked = new HashSet<string>();

        public IdentifiedUser(User user)
        {
            _user = user;
        }

        public User UserIdentity
        {
            get { return _user; }
        }

        public List<MyFileSafeRecord> MyFileSafes
        {
            get
            {
                List<MyFileSafeRecord> records = new List<MyFileSafeRecord>();
                foreach (XElement safe in LoadStore().Elements("safe"))
                {
                    MyFileSafeRecord record = new MyFileSafeRecord();
                    record.mPath = (string)safe.Attribute("path");
                    record.mGuid = Convert.FromBase64String((string)safe.Attribute("guid"));
                    record.mBackupPasswordUpdated = (bool)safe.Attribute("updated");
                    records.Add(record);
                }
                return records;
            }
            set
            {
                XElement store = LoadStore();
                store.Elements("safe").Remove();
                foreach (MyFileSafeRecord record in value)
                {
                    store.Add(new XElement("safe",
                        new XAttribute("path", record.mPath),
                        new XAttribute("guid", Convert.ToBase64String(record.mGuid)),
                        new XAttribute("updated", record.mBackupPasswordUpdated)));
                }
                SaveStore(store);
            }
        }

        /// <summary>
        /// Stores the hash of the new backup password. Every container then waits for its header
        /// to be updated with it (UpdateFileSafePassword).
        /// </summary>
        public string BackupPassword
        {
            set
            {
                XElement store = LoadStore();
                using (SHA256 sha = SHA256.Create())
                {
                    store.SetAttributeValue("password", Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value))));
                }
                foreach (XElement safe in store.Elements("safe"))
                    safe.SetAttributeValue("updated", false);
                SaveStore(store);
            }
        }

        public byte[] CreateFileSafe(string path)
        {
            byte[] guid = new byte[GuidLength];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(guid);
            }
            byte[] hash = GetBackupPasswordHash();
            using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                file.Write(Tag, 0, Tag.Length);
                file.Write(guid, 0, GuidLength);
                file.Write(hash == null ? new byte[HashLength] : hash, 0, HashLength);
            }
            _unlocked.Add(path);
            List<MyFileSafeRecord> records = MyFileSafes;
            records.RemoveAll(delegate(MyFileSafeRecord old) { return old.mPath == path; });
            MyFileSafeRecord record = new MyFileSafeRecord();
            record.mPath = path;
            record.mGuid = guid;
            record.mBackupPasswordUpdated = hash != null;
            records.Add(record);
            MyFileSafes = records;
            return guid;
        }

        /// <summary>
        /// The guid in the container's header; null when there is no file or it is no container.
        /// </summary>
        public byte[] GetFileSafeGuid(string path)
        {
            byte[] header = ReadHeader(path);
            if (header == null)
                return null;
            byte[] guid = new byte[GuidLength];
            Array.Copy(header, Tag.Length, guid, 0, GuidLength);
            return guid;
        }

        public void OpenFileSafe(string path)
        {
            if (ReadHeader(path) == null)
                throw new InvalidDataException(path + " is not a file safe.");
            _unlocked.Add(path);
        }

        public void LockFileSafe(string path)
        {
            _unlocked.Remove(path);
        }

        public bool IsFileSafeUnlocked(string path)
        {
            return _unlocked.Contains(path);
        }

        public void LockAll()
        {
            _unlocked.Clear();
        }

        /// <summary>
        /// Writes the hash of the user's backup password into the container's header. False when
        /// the user has no backup password or the path holds no container.
        /// </summary>
        public bool UpdateFileSafePassword(string path)
        {
            byte[] hash = GetBackupPasswordHash();
            if (hash == null || ReadHeader(path) == null)
                return false;
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Write))
            {
                file.Seek(Tag.Length + GuidLength, SeekOrigin.Begin);
                file.Write(hash, 0, HashLength);
            }
            return true;
        }

        private byte[] ReadHeader(string path)
        {
            if (!File.Exists(path))
                return null;
            byte[] header = new byte[Tag.Length + GuidLength + HashLength];
            using (FileStream file = File.OpenRead(path))
            {
                if (file.Read(header, 0, header.Length) < header.Length)
                    return null;
            }
            for (int i = 0; i < Tag.Length; i++)
            {
                if (header[i] != Tag[i])
                    return null;
            }
            return header;
        }

        private byte[] GetBackupPasswordHash()
        {
            string hash = (string)LoadStore().Attribute("password");
            return hash == null ? null : Convert.FromBase64String(hash);
        }

        private string GetStorePath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SafeAsm");
            return Path.Combine(folder, _user.Name + ".xml");
        }

        private XElement LoadStore()
        {
            string path = GetStorePath();
            return File.Exists(path) ? XElement.Load(path) : new XElement("filesafes");
        }

        private void SaveStore(XElement store)
        {
            string path = GetStorePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            store.Save(path);
        }
    }
}
