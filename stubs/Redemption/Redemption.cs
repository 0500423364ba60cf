/*
 * Stand-in for the Redemption COM library, which does not run on this machine. It holds only the
 * types and members that JaldaRel.Merger calls, and does the work on a real file: a store is a
 * plain text file (see README.md, "Store files") holding an optional password and a tree of
 * folders with their items. Every change (Folders.Add, MoveMultiple, CopyMultiple) is written
 * back to the file at once. The default profile that Logon() opens lists the store files named in
 * the file that the environment variable RDO_PROFILE points to, one path a line, optionally
 * followed by "|" and the password that the profile keeps for that store; the stores that such a
 * session adds are appended to that file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Redemption
{
    public enum TxStoreKind { skPstAnsi = 1, skPstUnicode = 2 }

    public enum rdoStoreType { olStoreDefault = 1, olStoreUnicode = 2, olStoreANSI = 3 }

    public enum rdoDefaultFolders
    {
        olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6,
        olFolderCalendar = 9, olFolderContacts = 10, olFolderJournal = 11, olFolderNotes = 12,
        olFolderTasks = 13, olFolderDrafts = 16, olFolderJunk = 23
    }

    public static class DefPropTags
    {
        public const int PR_ENTRYID = 0x0FFF0102;
        public const int PR_LAST_MODIFICATION_TIME = 0x30080040;
        public const int PR_ATTR_HIDDEN = 0x10F4000B;
    }

    public interface RDOSession
    {
        bool LoggedOn { get; }
        RDOStores Stores { get; }
        void Logon(object profileName, object password, object showDialog, object newSession, object parentWindowHandle, object noMailbox);
        void Logoff();
        RDOPstStore LogonPstStore(string path, object format = null, object displayName = null, object password = null, object encoding = null);
    }

    public interface RDOStores : IEnumerable
    {
        int Count { get; }
        RDOStore this[int index] { get; }
        RDOPstStore AddPSTStore(string path, object format = null, object displayName = null);
        RDOPstStore AddPstStoreWithPassword(string path, object format, object displayName, object password, object rememberPassword);
        RDOStore UnwrapStore(object store);
    }

    public interface RDOStore
    {
        RDOFolder IPMRootFolder { get; }
        RDOFolder GetDefaultFolder(rdoDefaultFolders folderType);
    }

    public interface RDOPstStore : RDOStore
    {
        string PstPath { get; }
        RDOSession Session { get; }
    }

    public interface RDOFolder
    {
        string EntryID { get; }
        string DefaultMessageClass { get; }
        RDOFolders Folders { get; }
        RDOItems Items { get; }
        object MAPIOBJECT { get; }
    }

    public interface RDOFolder2 : RDOFolder
    {
        string FolderPath { get; }
    }

    public interface RDOFolders : IEnumerable
    {
        RDOFolder this[string name] { get; }
        RDOFolder Add(string name, object type);
    }

    public interface RDOItems
    {
        MAPITable MAPITable { get; }
        void MoveMultiple(object entryIds, RDOFolder destinationFolder);
        void CopyMultiple(object entryIds, RDOFolder destinationFolder);
    }

    public interface MAPITable
    {
        object Columns { get; set; }
        int RowCount { get; }
        void GoToFirst();
        object GetRow();
    }

    public interface MAPIUtils
    {
        string HrArrayToString(object value);
        object HrGetOneProp(object mapiObject, int propTag);
        void Cleanup();
    }

    public class MAPIUtilsClass : MAPIUtils
    {
        public string HrArrayToString(object value)
        {
            return BitConverter.ToString((byte[])value).Replace("-", string.Empty);
        }

        /// <summary>
        /// Only PR_ATTR_HIDDEN is read here, from the stub folder's own flag, and any other tag
        /// throws MAPI_E_NOT_FOUND; Redemption's HrGetOneProp reads whichever property the MAPI
        /// object holds.
        /// </summary>
        public object HrGetOneProp(object mapiObject, int propTag)
        {
            if (propTag != DefPropTags.PR_ATTR_HIDDEN)
                throw new COMException("MAPI_E_NOT_FOUND");
            return ((StoreFolder)mapiObject).Hidden;
        }

        /// <summary>
        /// An empty body in this stub; Redemption's Cleanup releases the MAPI resources it holds.
        /// </summary>
        public void Cleanup()
        {
        }
    }

    public class RDOSessionClass : RDOSession
    {
        private readonly StoreList stores;

        public RDOSessionClass()
        {
            stores = new StoreList(this);
        }

        public bool LoggedOn { get; private set; }

        public RDOStores Stores => stores;

        /// <summary>
        /// This stub ignores every argument and reads the store list from the RDO_PROFILE file,
        /// logging on with no stores when that variable is unset; Redemption logs on to the MAPI
        /// profile named by profileName, or the default one, and can show a profile dialog.
        /// </summary>
        public void Logon(object profileName, object password, object showDialog, object newSession, object parentWindowHandle, object noMailbox)
        {
            string profile = Environment.GetEnvironmentVariable("RDO_PROFILE");
            if (!string.IsNullOrEmpty(profile))
            {
                stores.ProfilePath = profile;
                foreach (string line in File.ReadAllLines(profile).Where(l => l.Trim().Length > 0))
                {
                    string[] parts = line.Split('|');
                    stores.Open(parts[0].Trim(), parts.Length > 1 ? parts[1] : null);
                }
            }
            LoggedOn = true;
        }

        public void Logoff()
        {
            stores.Clear();
            LoggedOn = false;
        }

        /// <summary>
        /// The format, displayName and last arguments are ignored in this stub; Redemption uses the
        /// format and display name when it creates a new store.
        /// </summary>
        public RDOPstStore LogonPstStore(string path, object format = null, object displayName = null, object password = null, object encoding = null)
        {
            stores.ProfilePath = null;
            RDOPstStore store = stores.Open(path, password as string);
            LoggedOn = true;
            return store;
        }
    }

    internal class StoreList : List<PstStore>, RDOStores
    {
        private readonly RDOSession session;

        public StoreList(RDOSession session)
        {
            this.session = session;
        }

        RDOStore RDOStores.this[int index] => this[index - 1];

        // The profile file that Logon() read; stores added to the session are also listed there.
        public string ProfilePath { get; set; }

        public PstStore Open(string path, string password)
        {
            PstStore store = new PstStore(session, path, password);
            Add(store);
            return store;
        }

        /// <summary>
        /// The format and displayName are ignored here, so a new store is always this text file and
        /// its root is named after the file; Redemption uses them for the store's format and
        /// display name.
        /// </summary>
        public RDOPstStore AddPSTStore(string path, object format = null, object displayName = null)
        {
            return AddToProfile(path, null, false);
        }

        public RDOPstStore AddPstStoreWithPassword(string path, object format, object displayName, object password, object rememberPassword)
        {
            return AddToProfile(path, password as string, rememberPassword is bool remember && remember);
        }

        private PstStore AddToProfile(string path, string password, bool rememberPassword)
        {
            PstStore store = Open(path, password);
            string[] lines = ProfilePath == null ? null : File.ReadAllLines(ProfilePath);
            if (lines != null && !lines.Any(l => l.Split('|')[0].Trim() == path))
                File.WriteAllLines(ProfilePath, lines.Append(rememberPassword ? path + "|" + password : path));
            return store;
        }

        /// <summary>
        /// The argument is only cast here, so it must already be a stub store; Redemption takes an
        /// Outlook Store object and returns the matching RDOStore.
        /// </summary>
        public RDOStore UnwrapStore(object store)
        {
            return (RDOStore)store;
        }
    }

    /// <summary>
    /// A store file loaded into a folder tree. Lines are "password: TEXT", or, indented by two
    /// spaces for each level below the IPM root, "folder NAME | MESSAGE CLASS | FLAGS" (FLAGS:
    /// "hidden" and "default=KIND" such as default=Outbox, comma separated) and
    /// "item ENTRY ID | MESSAGE CLASS | SUBJECT". An entry belongs to the last folder one level up.
    /// </summary>
    internal class PstStore : RDOPstStore
    {
        private readonly string password;
        private readonly StoreFolder root;

        public PstStore(RDOSession session, string path, string password)
        {
            Session = session;
            PstPath = path;
            root = new StoreFolder(this, null, Path.GetFileNameWithoutExtension(path), "IPM.Note");
            if (!File.Exists(path))
            {
                this.password = password;
                Save();
                return;
            }

            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (UnauthorizedAccessException)
            {
                throw new COMException("Access is denied to the store file " + path);
            }

            List<StoreFolder> levels = new List<StoreFolder> { root };
            foreach (string line in lines)
            {
                string text = line.TrimStart(' ');
                int depth = Math.Min((line.Length - text.Length) / 2, levels.Count - 1);
                string[] fields = text.Split(new[] { ' ' }, 2);
                string[] values = fields.Length > 1 ? fields[1].Split('|').Select(v => v.Trim()).ToArray() : new string[0];
                if (fields[0] == "password:")
                {
                    this.password = fields[1].Trim();
                }
                else if (fields[0] == "folder")
                {
                    StoreFolder folder = levels[depth].AddFolder(values[0], values.Length > 1 ? values[1] : "IPM.Note");
                    foreach (string flag in (values.Length > 2 ? values[2] : string.Empty).Split(',').Select(f => f.Trim()))
                    {
                        if (flag == "hidden")
                            folder.Hidden = true;
                        else if (flag.StartsWith("default="))
                            folder.DefaultKind = (rdoDefaultFolders)Enum.Parse(typeof(rdoDefaultFolders), "olFolder" + flag.Substring(8), true);
                    }
                    levels.RemoveRange(depth + 1, levels.Count - depth - 1);
                    levels.Add(folder);
                }
                else if (fields[0] == "item")
                {
                    levels[depth].Items.Add(new StoreItem(values[0], values.Length > 1 ? values[1] : "IPM.Note", values.Length > 2 ? values[2] : string.Empty));
                }
            }

            if (!string.IsNullOrEmpty(this.password) && string.IsNullOrEmpty(password))
                throw new COMException("The store " + path + " requires a password");
            if (!string.IsNullOrEmpty(this.password) && this.password != password)
                throw new COMException("The password of the store " + path + " is incorrect");
        }

        public string PstPath { get; }

        public RDOSession Session { get; }

        public RDOFolder IPMRootFolder => root;

        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType)
        {
            StoreFolder folder = root.AllFolders().FirstOrDefault(f => f.DefaultKind == folderType);
            if (folder == null)
                throw new COMException("MAPI_E_NOT_FOUND: the store has no folder " + folderType);
            return folder;
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            if (!string.IsNullOrEmpty(password))
                text.AppendLine("password: " + password);
            root.Write(text, 0);
            File.WriteAllText(PstPath, text.ToString());
        }
    }

    internal class StoreItem
    {
        public StoreItem(string entryId, string messageClass, string subject)
        {
            EntryID = entryId;
            MessageClass = messageClass;
            Subject = subject;
        }

        public string EntryID { get; }
        public string MessageClass { get; }
        public string Subject { get; }

        public StoreItem CopyWithNewId()
        {
            return new StoreItem(Guid.NewGuid().ToString("N").ToUpperInvariant(), MessageClass, Subject);
        }
    }

    internal class StoreFolder : RDOFolder2, RDOFolders, RDOItems
    {
        private readonly PstStore store;
        private readonly StoreFolder parent;
        private readonly List<StoreFolder> children = new List<StoreFolder>();

        public StoreFolder(PstStore store, StoreFolder parent, string name, string defaultMessageClass)
        {
            this.store = store;
            this.parent = parent;
            Name = name;
            DefaultMessageClass = defaultMessageClass;
        }

        public string Name { get; }
        public string DefaultMessageClass { get; }
        public bool Hidden { get; set; }
        public rdoDefaultFolders? DefaultKind { get; set; }
        public List<StoreItem> Items { get; } = new List<StoreItem>();

        public string FolderPath => (parent == null ? "\\" : parent.FolderPath) + "\\" +
            Name.Replace("%", "%25").Replace("/", "%2F").Replace("\\", "%5C");

        public string EntryID => BitConverter.ToString(Encoding.Unicode.GetBytes(store.PstPath + FolderPath)).Replace("-", string.Empty);

        public RDOFolders Folders => this;

        RDOItems RDOFolder.Items => this;

        public object MAPIOBJECT => this;

        public MAPITable MAPITable => new ItemTable(Items, File.GetLastWriteTime(store.PstPath));

        public RDOFolder this[string name] => children.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

        public RDOFolder Add(string name, object type)
        {
            string folderClass = type as string ?? "IPM.Note";
            StoreFolder folder = AddFolder(name, folderClass.StartsWith("IPF.", StringComparison.OrdinalIgnoreCase) ? "IPM." + folderClass.Substring(4) : folderClass);
            store.Save();
            return folder;
        }

        public StoreFolder AddFolder(string name, string defaultMessageClass)
        {
            StoreFolder folder = new StoreFolder(store, this, name, defaultMessageClass);
            children.Add(folder);
            return folder;
        }

        public IEnumerable<StoreFolder> AllFolders()
        {
            return children.Concat(children.SelectMany(c => c.AllFolders()));
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        public void MoveMultiple(object entryIds, RDOFolder destinationFolder)
        {
            List<StoreItem> moved = Transfer(entryIds, (StoreFolder)destinationFolder);
            Items.RemoveAll(moved.Contains);
            store.Save();
        }

        public void CopyMultiple(object entryIds, RDOFolder destinationFolder)
        {
            Transfer(entryIds, (StoreFolder)destinationFolder);
        }

        private List<StoreItem> Transfer(object entryIds, StoreFolder destination)
        {
            List<StoreItem> items = ((IEnumerable)entryIds).Cast<string>()
                .Select(id => Items.First(i => string.Equals(i.EntryID, id, StringComparison.OrdinalIgnoreCase))).ToList();
            destination.Items.AddRange(items.Select(i => i.CopyWithNewId()));
            destination.store.Save();
            return items;
        }

        public void Write(StringBuilder text, int depth)
        {
            string indent = new string(' ', 2 * depth);
            foreach (StoreItem item in Items)
                text.AppendLine(indent + "item " + item.EntryID + " | " + item.MessageClass + " | " + item.Subject);
            foreach (StoreFolder child in children)
            {
                List<string> flags = new List<string>();
                if (child.Hidden)
                    flags.Add("hidden");
                if (child.DefaultKind != null)
                    flags.Add("default=" + child.DefaultKind.ToString().Substring("olFolder".Length));
                text.AppendLine(indent + "folder " + child.Name + " | " + child.DefaultMessageClass + (flags.Count > 0 ? " | " + string.Join(", ", flags) : string.Empty));
                child.Write(text, depth + 1);
            }
        }
    }

    internal class ItemTable : MAPITable
    {
        private readonly List<StoreItem> items;
        private readonly DateTime lastModification;
        private int position;

        public ItemTable(List<StoreItem> items, DateTime lastModification)
        {
            this.items = items.ToList();
            this.lastModification = lastModification;
        }

        public object Columns { get; set; }

        public int RowCount => items.Count;

        public void GoToFirst()
        {
            position = 0;
        }

        /// <summary>
        /// Only the PR_ENTRYID and PR_LAST_MODIFICATION_TIME columns get values here, with every
        /// other column null, and each row's time is the store file's last write time; Redemption
        /// reads each column from the message itself.
        /// </summary>
        public object GetRow()
        {
            if (position >= items.Count)
                return null;
            StoreItem item = items[position++];
            return ((IEnumerable)Columns).Cast<object>().Select(column =>
            {
                switch (Convert.ToInt32(Convert.ToUInt32(column)))
                {
                    case DefPropTags.PR_ENTRYID:
                        return Enumerable.Range(0, item.EntryID.Length / 2).Select(i => Convert.ToByte(item.EntryID.Substring(2 * i, 2), 16)).ToArray();
                    case DefPropTags.PR_LAST_MODIFICATION_TIME:
                        return (object)lastModification;
                    default:
                        return null;
                }
            }).ToArray();
        }
    }
}
