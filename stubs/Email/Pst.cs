// Stand-in for the mail library's PST storage: NOT Outlook's PST format (no served package writes it), but a plain readable text container.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>A storage file of folders and items. Dispose writes it as text: for each folder a
    /// "Folder:" line with its path and a "Container-Class:" line, then for each item its
    /// "Item:" (message class), "Read:" and "Length:" (content characters) lines and the content.</summary>
    public class PersonalStorage : IDisposable
    {
        private readonly string path;

        private PersonalStorage(string path)
        {
            this.path = path;
        }

        public static PersonalStorage Create(string path)
        {
            return new PersonalStorage(path);
        }

        public FolderInfo RootFolder { get; } = new FolderInfo();

        public void Dispose()
        {
            var text = new StringBuilder("Stand-in for an Outlook PST file: a plain text container, not the PST format.\n");
            RootFolder.WriteTo(text, "");
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }
    }

    public class FolderInfo
    {
        private readonly List<FolderInfo> sub_folders = new List<FolderInfo>();
        private readonly List<MapiMessage> items = new List<MapiMessage>();
        private string name = "";
        private string container_class = "IPF.Note";

        /// <summary>Adds the folder chain of the path (parts split on '\' and '/'), reusing the
        /// folders that exist, and returns the last one.</summary>
        public FolderInfo AddSubFolder(string path, bool createHierarchy)
        {
            string[] parts = createHierarchy ? path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries) : new[] { path };
            FolderInfo folder = this;
            foreach (string part in parts)
            {
                FolderInfo sub_folder = folder.sub_folders.FirstOrDefault(f => f.name == part);
                if (sub_folder == null)
                {
                    sub_folder = new FolderInfo { name = part };
                    folder.sub_folders.Add(sub_folder);
                }
                folder = sub_folder;
            }
            return folder;
        }

        public void ChangeContainerClass(string container_class)
        {
            this.container_class = container_class;
        }

        public void AddMessage(MapiMessage message)
        {
            items.Add(message);
        }

        public void AddMapiMessageItem(MapiMessage item)
        {
            items.Add(item);
        }

        internal void WriteTo(StringBuilder text, string path)
        {
            if (path != "")
            {
                text.Append("\nFolder: ").Append(path).Append("\nContainer-Class: ").Append(container_class).Append('\n');
            }
            foreach (MapiMessage item in items)
            {
                text.Append("\nItem: ").Append(item.MessageClass)
                    .Append("\nRead: ").Append(item.Flags.HasFlag(MapiMessageFlags.MSGFLAG_READ) ? "yes" : "no")
                    .Append("\nLength: ").Append(item.Content.Length).Append('\n')
                    .Append(item.Content).Append('\n');
            }
            foreach (FolderInfo sub_folder in sub_folders)
            {
                sub_folder.WriteTo(text, path == "" ? sub_folder.name : path + "\\" + sub_folder.name);
            }
        }
    }
}
