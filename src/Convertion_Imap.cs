/*
 * Copies the checked folders of a mail account reached over IMAP into one of several targets:
 * per-message MSG, EML, EMLX, HTML, MHTML or PDF files, one MBOX file per folder, a PST store, a
 * second IMAP account or an Exchange mailbox over EWS. Each public method takes a node of the
 * folder tree, converts that node's folder when the node is checked, then calls itself for every
 * child node whether or not the child is checked. The methods share the connected clients,
 * destination paths, stop flag, demo flag and log paths held in global_var. They update the form's
 * status label through Invoke, so they are meant to run on a worker thread. For each folder the
 * source client first selects the folder and then lists and fetches by UID, so that client stays
 * on one folder until the folder is done.
 */
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MailMessage = Aspose.Email.MailMessage;

namespace All_Mail_Backup_V2
{
    /// <summary>
    /// Holds only static routines and no fields of its own; all state comes from global_var,
    /// helpers and the arguments.
    /// </summary>
    public class Convertion_Imap
    {
        /// <summary>
        /// Returns the last segment of an IMAP path split on the first character of
        /// login_imap_delim. For example, "Inbox/Work" with delimiter "/" gives "Work". With no
        /// delimiter known, the whole path is the name. Split always returns at least one element,
        /// so indexing len - 1 stays in range.
        /// </summary>
        private static string get_imap_folder_name(string imap_path)
        {
            string folder_name;

            // Only the first character of the delimiter string is used for splitting, here and in
            // get_directory_path.
            if (global_var.login_imap_delim != null)
            {
                string[] arr = imap_path.Split(global_var.login_imap_delim[0]);
                int len = arr.Count();

                folder_name = arr[len - 1];
            }
            else
            {
                folder_name = imap_path;
            }

            return folder_name;
        }

        /// <summary>
        /// Rebuilds an IMAP path with another separator so it can name a local directory or a
        /// folder on another server. For example, "Work/Projects" with '\\' becomes
        /// "Work\\Projects". When login_imap_delim is null the path is returned unchanged and
        /// directory_separator is never applied.
        /// </summary>
        private static string get_directory_path(string imap_path, char directory_separator)
        {
            string directory_path = "";

            if (global_var.login_imap_delim != null)
            {
                string[] arrSubPaths = imap_path.Split(global_var.login_imap_delim[0]);

                int start_path;
                // For a Gmail or G Suite login only a leading "[Gmail]" segment is dropped, so
                // "[Gmail]/Sent Mail" becomes "Sent Mail". For the bare "[Gmail]" node the result
                // is empty, and the convert methods take that as "no folder".
                if ((global_var.login_email_client == "Gmail" || global_var.login_email_client == "G Suite") && arrSubPaths[0] == "[Gmail]")
                {
                    start_path = 1;
                }
                else
                {
                    start_path = 0;
                }

                for (int i = start_path; i < arrSubPaths.Length; ++i)
                {
                    // The first kept segment is taken as is and later ones are joined with
                    // directory_separator, so the result has no leading or trailing separator.
                    if (directory_path == "")
                    {
                        directory_path = arrSubPaths[i];
                    }
                    else
                    {
                        directory_path = directory_path + directory_separator.ToString() + arrSubPaths[i];
                    }
                }
            }
            else
            {
                directory_path = imap_path;
            }

            return directory_path;
        }

        /// <summary>
        /// Saves each accepted message of a checked folder as a Unicode MSG file under
        /// destination_path, mirroring the IMAP hierarchy as directories, then recurses into the
        /// child nodes. The other file-based converters below follow the same steps and differ
        /// mainly in how a message is written.
        /// </summary>
        public static void convert_to_msg(TreeNode treeNode, string file_extension, frmMain mainForm)
        {
            // An unchecked node writes nothing itself, but its children are still visited at the
            // end. A checked subfolder under an unchecked parent is therefore still converted.
            if (treeNode.Checked)
            {
                bool has_folder = true;

                // The node's Name carries the full IMAP path, which is what GetFolderInfo and the
                // path helpers take.
                string imap_path = treeNode.Name;
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                // An empty directory path comes from the bare "[Gmail]" node of a Gmail login.
                // Such a node gets no directory and no log line, but its children are still
                // walked.
                if (directory_path == "")
                {
                    has_folder = false;
                }

                // A null folder info also skips the folder. Exceptions from this call,
                // SelectFolder or ListMessages are not caught in this method, so they leave the
                // whole recursion.
                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_path = global_var.destination_path + Path.DirectorySeparatorChar + directory_path;
                    // CreateDirectory builds any missing parents and does nothing when the
                    // directory exists, so nested folders and repeated runs both work.
                    Directory.CreateDirectory(new_path);

                    // message_num_converted is always one past the number of saved messages: it
                    // numbers the next file and the status text, and the log prints it minus one.
                    // message_num counts every listed message, including filtered or failing ones,
                    // and drives the demo limit.
                    int message_num_converted = 1;
                    int message_num = 1;
                    // UID listing and fetching act on the selected folder, so the folder is
                    // selected before either.
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    // An empty folder is not listed at all. The empty collection created above
                    // keeps the loop from running, and the log then reads 0/0.
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            // Stop is checked before each message. The return ends only this call
                            // and skips this folder's log line. The caller's loop still visits the
                            // remaining sibling nodes, and each of those creates its directory,
                            // selects and lists, then returns at its first message.
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            // The demo limit applies per folder, not per run. With message_num
                            // starting at 1, messages 1 to 20 are tried and the loop breaks when
                            // it reaches 21, whether or not those 20 were saved.
                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            // The message is fetched by the UID from the listing, which stays
                            // valid while the folder is selected.
                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            // Fetching the whole message can set the read flag on the server.
                            // Removing IsRead afterwards keeps a message that was unread before
                            // the backup unread on the source account.
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            // Messages the helper rejects are neither saved nor counted as
                            // converted, but they still count toward message_num and the demo
                            // limit.
                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                // The helper builds the file path from the message, its sequence
                                // number, the extension and the folder's directory.
                                // FileMode.Create overwrites any file already at that path.
                                using (FileStream fs = new FileStream(helpers.get_email_file_path_using_message(msg, message_num_converted, file_extension, new_path), FileMode.Create))
                                {
                                    msg.Save(fs, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                                }

                                // Invoke runs the update on the UI thread and waits for it, so the
                                // label shows the number before the increment that follows. For
                                // example, the first saved message in Inbox shows "Inbox: 1 items
                                // converted.".
                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one message is appended to the error log with a
                            // dd-MM-yyyy_hh-mm stamp (hh is the 12-hour clock), and the loop moves
                            // on. Only message_num advances for that message.
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    // TotalMessageCount from the server is the denominator. For example, 3 saved
                    // out of 5 leaves message_num_converted at 4 and logs "Items Converted: 3/5".
                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            // Children are handled depth-first after their parent, in tree order, and each call
            // selects its own folder again.
            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_msg(node, file_extension, mainForm);
            }
        }

        /// <summary>
        /// Same per-folder walk as convert_to_msg, but each accepted message is written as EML with
        /// the library's default EML options.
        /// </summary>
        public static void convert_to_eml(TreeNode treeNode, string file_extension, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_path = global_var.destination_path + Path.DirectorySeparatorChar + directory_path;
                    Directory.CreateDirectory(new_path);

                    int message_num_converted = 1;
                    int message_num = 1;
                    // Selecting again per folder matters because the previous call in the
                    // recursion left a different folder selected.
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            // As in convert_to_msg, the unread state on the source is restored
                            // right after the fetch, before any saving that could fail.
                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                using (FileStream fs = new FileStream(helpers.get_email_file_path_using_message(msg, message_num_converted, file_extension, new_path), FileMode.Create))
                                {
                                    // Only this save call differs from convert_to_msg; numbering,
                                    // filtering, stop handling and logging are the same.
                                    msg.Save(fs, Aspose.Email.SaveOptions.DefaultEml);
                                }

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_eml(node, file_extension, mainForm);
            }
        }

        /// <summary>
        /// Same per-folder walk as convert_to_msg, but each accepted message is saved in EMLX form.
        /// </summary>
        public static void convert_to_emlx(TreeNode treeNode, string file_extension, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_path = global_var.destination_path + Path.DirectorySeparatorChar + directory_path;
                    Directory.CreateDirectory(new_path);

                    int message_num_converted = 1;
                    int message_num = 1;
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                using (FileStream fs = new FileStream(helpers.get_email_file_path_using_message(msg, message_num_converted, file_extension, new_path), FileMode.Create))
                                {
                                    // The EMLX options are built inside the using block for each
                                    // message, and the stream is closed when Save throws as well.
                                    Aspose.Email.EmlSaveOptions emlxSaveOption = new Aspose.Email.EmlSaveOptions(Aspose.Email.MailMessageSaveType.EmlxFormat);
                                    msg.Save(fs, emlxSaveOption);
                                }

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_emlx(node, file_extension, mainForm);
            }
        }

        /// <summary>
        /// Writes each accepted message as an HTML page and saves its attachments as separate files
        /// in an "Attachments" subdirectory of the folder's directory.
        /// </summary>
        public static void convert_to_html(TreeNode treeNode, string file_extension, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_path = global_var.destination_path + Path.DirectorySeparatorChar + directory_path;
                    Directory.CreateDirectory(new_path);

                    int message_num_converted = 1;
                    int message_num = 1;
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                // The message file path is fixed before any attachment is written,
                                // so both use the same sequence number.
                                string msg_file_path = helpers.get_email_file_path_using_message(msg, message_num_converted, file_extension, new_path);

                                // A message without attachments does not create the Attachments
                                // directory.
                                if (msg.Attachments != null && msg.Attachments.Count > 0)
                                {
                                    string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";
                                    Directory.CreateDirectory(attachments_folder_path);

                                    // Attachment indexes start at 0 here and restart for each
                                    // message; convert_to_pdf starts them at 1.
                                    int attachment_num = 0;
                                    foreach (Aspose.Email.Attachment attachment in msg.Attachments)
                                    {
                                        string attachment_name = attachment.Name ?? string.Empty;
                                        // Each character the platform rejects in a file name
                                        // becomes '_'. A null attachment name becomes empty, which
                                        // leaves only the prefix as the file name.
                                        foreach (char c in Path.GetInvalidFileNameChars())
                                        {
                                            attachment_name = attachment_name.Replace(c, '_');
                                        }
                                        // The "[message][attachment]" prefix keeps files apart in
                                        // the shared directory. For example, the second attachment
                                        // "a:b.txt" of the third saved message becomes
                                        // "[3][1]a_b.txt" on Windows.
                                        string attachment_path = attachments_folder_path + Path.DirectorySeparatorChar + "[" + message_num_converted.ToString() + "][" + attachment_num.ToString() + "]" + attachment_name;
                                        attachment.Save(attachment_path);
                                        ++attachment_num;
                                    }
                                }

                                using (FileStream fs = new FileStream(msg_file_path, FileMode.Create))
                                {
                                    // These are the same format flags convert_to_pdf uses for its
                                    // intermediate HTML, so a message looks alike in both outputs.
                                    Aspose.Email.HtmlSaveOptions htmlSaveOptions = Aspose.Email.SaveOptions.DefaultHtml;
                                    htmlSaveOptions.HtmlFormatOptions = Aspose.Email.HtmlFormatOptions.WriteHeader | Aspose.Email.HtmlFormatOptions.WriteCompleteEmailAddress;
                                    msg.Save(fs, htmlSaveOptions);
                                }

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_html(node, file_extension, mainForm);
            }
        }

        /// <summary>
        /// Same as convert_to_html, including the separate files in the Attachments directory, but
        /// each message body is saved as MHTML with the default options.
        /// </summary>
        public static void convert_to_mhtml(TreeNode treeNode, string file_extension, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_path = global_var.destination_path + Path.DirectorySeparatorChar + directory_path;
                    Directory.CreateDirectory(new_path);

                    int message_num_converted = 1;
                    int message_num = 1;
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                string msg_file_path = helpers.get_email_file_path_using_message(msg, message_num_converted, file_extension, new_path);

                                // Attachments are written next to the MHTML file with the same
                                // naming and 0-based indexes as convert_to_html.
                                if (msg.Attachments != null && msg.Attachments.Count > 0)
                                {
                                    string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";
                                    Directory.CreateDirectory(attachments_folder_path);

                                    int attachment_num = 0;
                                    foreach (Aspose.Email.Attachment attachment in msg.Attachments)
                                    {
                                        string attachment_name = attachment.Name ?? string.Empty;
                                        foreach (char c in Path.GetInvalidFileNameChars())
                                        {
                                            attachment_name = attachment_name.Replace(c, '_');
                                        }
                                        string attachment_path = attachments_folder_path + Path.DirectorySeparatorChar + "[" + message_num_converted.ToString() + "][" + attachment_num.ToString() + "]" + attachment_name;
                                        attachment.Save(attachment_path);
                                        ++attachment_num;
                                    }
                                }

                                using (FileStream fs = new FileStream(msg_file_path, FileMode.Create))
                                {
                                    // The MHTML file is written after the attachment files, so an
                                    // attachment that fails to save leaves no MHTML file for that
                                    // message.
                                    msg.Save(fs, Aspose.Email.SaveOptions.DefaultMhtml);
                                }

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_mhtml(node, file_extension, mainForm);
            }
        }

        /// <summary>
        /// Appends every accepted message of a folder to one mbox mailbox file through the
        /// MboxrdStorageWriter, instead of writing one file per message. Here file_extension is the
        /// extension of that mailbox file.
        /// </summary>
        public static void convert_to_mbox(TreeNode treeNode, string file_extension, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_path = global_var.destination_path + Path.DirectorySeparatorChar + directory_path;
                    Directory.CreateDirectory(new_path);

                    int message_num_converted = 1;
                    int message_num = 1;
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }

                    string mbox_folder_name = get_imap_folder_name(imap_path);

                    // One mailbox file per folder, named after the last part of the IMAP path,
                    // e.g. "Inbox/Work" gives "Work.mbox" in the "Inbox\Work" directory. The
                    // writer is disposed on every exit of this block, the early return on Stop too.
                    using MboxrdStorageWriter mboxrdStorageWriter = new MboxrdStorageWriter(new FileStream(new_path + Path.DirectorySeparatorChar + mbox_folder_name + file_extension, FileMode.Create), false);

                    // Messages are written in listing order, so the mailbox keeps the server's
                    // order.
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                // The counter here counts messages written into the mailbox and
                                // appears in no file name. A message whose write throws is logged
                                // as an error and not counted.
                                mboxrdStorageWriter.WriteMessage(msg);

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    // The log entry is written while the writer is still open; the writer is
                    // disposed only when the enclosing block ends after it.
                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_mbox(node, file_extension, mainForm);
            }
        }

        /// <summary>
        /// Copies checked folders into a second IMAP account. The folder path is rebuilt with the
        /// backup server's delimiter and prefixed with initial_path, the folder hierarchy is
        /// created on the backup server, and each accepted message is appended with its unread
        /// state kept.
        /// </summary>
        public static void convert_to_imap(TreeNode treeNode, string initial_path, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                // The separator is the backup server's delimiter, not the local one. For example,
                // "Work/Projects" with backup delimiter "." gives "Work.Projects", and on a Gmail
                // login "[Gmail]/Sent Mail" gives "Sent Mail".
                string directory_path = get_directory_path(imap_path, global_var.backup_imap_delim[0]);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    // initial_path is joined with no separator added, so any separator has to be
                    // part of initial_path, as in "Backup." + "Work.Projects".
                    string new_directory_path = initial_path + directory_path;

                    // The helper creates the folder path on the backup server. The folder info is
                    // then read back, and appends use the name the server reports for that folder.
                    helpers.create_imap_folder_hierarchy(new_directory_path);
                    ImapFolderInfo backup_folder_info = global_var.backup_imap_client.GetFolderInfo(new_directory_path);

                    int message_num_converted = 1;
                    int message_num = 1;
                    // Only the source client selects the folder; the backup client names its
                    // target folder in each AppendMessage call.
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                // AppendMessage returns the id of the new copy on the backup
                                // server, which is used at once to adjust its flags.
                                string backup_msg_id = global_var.backup_imap_client.AppendMessage(backup_folder_info.Name, msg);

                                // Only unread messages are touched: the copy has IsRead removed,
                                // matching the source after its flag was restored above.
                                if (!is_read)
                                {
                                    global_var.backup_imap_client.RemoveMessageFlags(backup_msg_id, ImapMessageFlags.IsRead);
                                }

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_imap(node, initial_path, mainForm);
            }
        }

        /// <summary>
        /// Copies checked folders into an Exchange mailbox through the EWS client. It creates the
        /// folder path under backup_root_uri when the path does not exist, and marks the copies of
        /// read messages as read.
        /// </summary>
        public static void convert_to_exchange(TreeNode treeNode, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                // The path is joined with the EWS folder separator, so a nested IMAP folder
                // becomes one multi-level path below the backup root.
                string directory_path = get_directory_path(imap_path, global_var.ews_folder_separator[0]);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_folder_uri;
                    ExchangeFolderInfo new_folder;

                    // An existing folder is reused, so a repeated run appends into the same
                    // folder.
                    if (global_var.backup_ews_client.FolderExists(global_var.backup_root_uri, directory_path, out new_folder))
                    {
                        new_folder_uri = new_folder.Uri;
                    }
                    else
                    {
                        try
                        {
                            // The whole path is tried first. If the library rejects it with
                            // AsposeInvalidOperationException, the helper splits the path into a
                            // parent part and a remaining part, the parent is looked up under the
                            // root and the remainder is created beneath it. A checked parent node
                            // was handled before this child, so its folder exists by then.
                            new_folder = global_var.backup_ews_client.CreateFolder(global_var.backup_root_uri, directory_path);
                            new_folder_uri = new_folder.Uri;
                        }
                        catch (Aspose.Email.AsposeInvalidOperationException)
                        {
                            Tuple<string, string> tuple = helpers.get_parent_rest_path_separated(directory_path, global_var.ews_folder_separator);
                            string parent_folder_path = tuple.Item1;
                            string new_folder_path = tuple.Item2;

                            ExchangeFolderInfo parent_folder;
                            global_var.backup_ews_client.FolderExists(global_var.backup_root_uri, parent_folder_path, out parent_folder);
                            new_folder = global_var.backup_ews_client.CreateFolder(parent_folder.Uri, new_folder_path);
                            new_folder_uri = new_folder.Uri;
                        }
                    }

                    // From here on the loop matches convert_to_msg, with the EWS folder URI as the
                    // target.
                    int message_num_converted = 1;
                    int message_num = 1;
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                // The message goes to the folder by the URI found or created
                                // above.
                                string backup_msg_id = global_var.backup_ews_client.AppendMessage(new_folder_uri, msg);
                                // Only read messages get a SetReadFlag call; unread ones keep
                                // whatever state the append gives them.
                                if (is_read)
                                {
                                    global_var.backup_ews_client.SetReadFlag(backup_msg_id, is_read);
                                }

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_exchange(node, mainForm);
            }
        }

        /// <summary>
        /// Renders each accepted message to PDF through an intermediate HTML file, then handles
        /// attachments by embedding, converting or merging them, depending on
        /// global_var.attachments_option. With saving_pdf_option 0 each message gets its own PDF;
        /// with 1 each folder gets one PDF that grows by merging. Scratch files in a temp
        /// Conversion directory have fixed names and are overwritten for every message.
        /// </summary>
        public static void convert_to_pdf(TreeNode treeNode, string file_extension, frmMain mainForm)
        {
            // Path.GetTempPath ends with a separator, so the product folder name is appended
            // directly. This setup runs on every recursive call, unchecked nodes included;
            // CreateDirectory does nothing when the directory exists.
            string temp_folder_path = Path.GetTempPath() + global_var.product_folder_name;
            Directory.CreateDirectory(temp_folder_path);

            // Conversion Folder
            string conversion_folder_path = temp_folder_path + Path.DirectorySeparatorChar + "Conversion";
            Directory.CreateDirectory(conversion_folder_path);

            // There are three scratch files: the current message's HTML, a merge input for the
            // message or a copy of its PDF, and a copy of the growing folder PDF.
            string message_html_path = conversion_folder_path + Path.DirectorySeparatorChar + "message_html.html";
            string message_pdf_path = conversion_folder_path + Path.DirectorySeparatorChar + "message_pdf.pdf";
            string single_file_pdf_path = conversion_folder_path + Path.DirectorySeparatorChar + "single_file_pdf.pdf";

            // Fetched once per call and reused for every attachment name in both saving modes.
            char[] invalidChars = Path.GetInvalidFileNameChars();

            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    string new_path = global_var.destination_path + Path.DirectorySeparatorChar + directory_path;
                    Directory.CreateDirectory(new_path);

                    int message_num_converted = 1;
                    int message_num = 1;
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                // Every accepted message is first written as HTML to the one
                                // scratch path, which the PDF renderer then reads.
                                using (FileStream fs = new FileStream(message_html_path, FileMode.Create))
                                {
                                    Aspose.Email.HtmlSaveOptions htmlSaveOptions = Aspose.Email.SaveOptions.DefaultHtml;
                                    htmlSaveOptions.HtmlFormatOptions = Aspose.Email.HtmlFormatOptions.WriteHeader | Aspose.Email.HtmlFormatOptions.WriteCompleteEmailAddress;
                                    msg.Save(fs, htmlSaveOptions);
                                }

                                // saving_pdf_option 0 gives one PDF per message, named by the same
                                // helper the other file converters use.
                                if (global_var.saving_pdf_option == 0)
                                {
                                    // Message PDF Conversion
                                    string pdf_path = helpers.get_email_file_path_using_message(msg, message_num_converted, file_extension, new_path);
                                    // The scratch HTML is rendered straight to the message's final
                                    // path.
                                    global_var.html_to_pdf_obj.GeneratePdfFromFile(message_html_path, null, pdf_path);

                                    // Attachment PDF Conversion
                                    if (msg.Attachments != null && msg.Attachments.Count > 0)
                                    {
                                        // Original Attachments
                                        string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";
                                        Directory.CreateDirectory(attachments_folder_path);

                                        // Unlike convert_to_html, attachment indexes here start at
                                        // 1, so the first attachment of message 2 is saved as
                                        // "[2][1]name".
                                        int attachment_num = 1;
                                        foreach (Aspose.Email.Attachment attachment in msg.Attachments)
                                        {
                                            string attachment_name = attachment.Name ?? string.Empty;
                                            foreach (char c in invalidChars)
                                            {
                                                attachment_name = attachment_name.Replace(c, '_');
                                            }
                                            string attachment_path = attachments_folder_path + Path.DirectorySeparatorChar + String.Format("[{0}][{1}]{2}", message_num_converted, attachment_num, attachment_name);
                                            attachment.Save(attachment_path);
                                            ++attachment_num;
                                        }
                                    }

                                    // If Original Attachments Option
                                    if (global_var.attachments_option == 0)
                                    {
                                        // attachments_option 0 embeds the files currently in the
                                        // Attachments directory into the message PDF, then deletes
                                        // the directory.
                                        string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";

                                        if (Directory.Exists(attachments_folder_path))
                                        {
                                            string[] arrFilePath = Directory.GetFiles(attachments_folder_path);
                                            if (arrFilePath.Length != 0)
                                            {
                                                // The rendered PDF is copied to scratch and read
                                                // from there, because the stamper's output stream
                                                // recreates pdf_path with FileMode.Create.
                                                File.Copy(pdf_path, message_pdf_path, true);

                                                // Load PDF Reader and PDF Stamper
                                                PdfReader reader = new PdfReader(message_pdf_path);
                                                PdfStamper stamper = new PdfStamper(reader, new FileStream(pdf_path, FileMode.Create));

                                                foreach (string attachFile in arrFilePath)
                                                {
                                                    // The embedded name is the text after the last
                                                    // separator, which is the saved file name with its
                                                    // "[n][k]" prefix.
                                                    string fileName = attachFile.Split(Path.DirectorySeparatorChar).Last();

                                                    // Each file is embedded under its own name and added
                                                    // with "Attachment" as its description.
                                                    PdfFileSpecification fileSpec = PdfFileSpecification.FileEmbedded(stamper.Writer, attachFile, fileName, null);
                                                    stamper.AddFileAttachment("Attachment", fileSpec);

                                                    fileSpec.Clear();
                                                }

                                                // Closing the stamper finishes the output PDF; the
                                                // reader is closed after it.
                                                stamper.Close();
                                                reader.Close();

                                                // Deleting directory
                                                Directory.Delete(attachments_folder_path, true);
                                            }
                                        }
                                    }
                                    // If Converted Attachments Option
                                    else if (global_var.attachments_option == 2)
                                    {
                                        // attachments_option 2 passes the saved files to
                                        // helpers.convert_attachments_to_pdf along with a
                                        // Not_Converted_Attachments path in the folder's
                                        // directory. The Attachments directory is not deleted
                                        // here.
                                        string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";

                                        if (Directory.Exists(attachments_folder_path))
                                        {
                                            string[] arrFilePath = Directory.GetFiles(attachments_folder_path);
                                            if (arrFilePath.Length != 0)
                                            {
                                                string not_converted_attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Not_Converted_Attachments";

                                                helpers.convert_attachments_to_pdf(arrFilePath, not_converted_attachments_folder_path);
                                            }
                                        }
                                    }
                                    // If Merged Attachments Option
                                    else if (global_var.attachments_option == 3)
                                    {
                                        // attachments_option 3 converts the attachments, then
                                        // merges each file into the message PDF and deletes the
                                        // directory.
                                        string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";

                                        if (Directory.Exists(attachments_folder_path))
                                        {
                                            string[] arrFilePath = Directory.GetFiles(attachments_folder_path);
                                            if (arrFilePath.Length != 0)
                                            {
                                                string not_converted_attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Not_Converted_Attachments";

                                                helpers.convert_attachments_to_pdf(arrFilePath, not_converted_attachments_folder_path);

                                                // The directory is listed again after the helper
                                                // ran, so the merge uses whatever files the helper
                                                // left. Each pass copies the current PDF to scratch
                                                // and merges it with one file back into pdf_path.
                                                // After two files the PDF holds the message, then
                                                // the first file, then the second.
                                                foreach (string attachFile in Directory.GetFiles(attachments_folder_path))
                                                {
                                                    File.Copy(pdf_path, message_pdf_path, true);
                                                    global_var.pdf_vision_obj.MergePDFFileArrayToPDFFile(new string[] { message_pdf_path, attachFile }, pdf_path);
                                                }

                                                // Deleting directory
                                                Directory.Delete(attachments_folder_path, true);
                                            }
                                        }
                                    }
                                }
                                else if (global_var.saving_pdf_option == 1)
                                {
                                    // saving_pdf_option 1 writes one PDF per folder, named after
                                    // the folder's directory and placed inside it. For example, a
                                    // new_path ending in "Work" with ".pdf" gives
                                    // "Work\\Work.pdf".
                                    string folder_pdf_file_name = Path.GetFileName(new_path) + file_extension;
                                    string pdf_path = new_path + Path.DirectorySeparatorChar + folder_pdf_file_name;

                                    // message_num_converted is 1 only for the first saved message,
                                    // which is rendered straight into the folder PDF. Each later
                                    // message is merged after the existing pages: the folder PDF
                                    // is copied to scratch, the message is rendered to another
                                    // scratch file, and both are merged back into pdf_path in that
                                    // order.
                                    if (message_num_converted > 1)
                                    {
                                        File.Copy(pdf_path, single_file_pdf_path, true);

                                        global_var.html_to_pdf_obj.GeneratePdfFromFile(message_html_path, null, message_pdf_path);
                                        global_var.pdf_vision_obj.MergePDFFileArrayToPDFFile(new string[] { single_file_pdf_path, message_pdf_path }, pdf_path);
                                    }
                                    else
                                    {
                                        global_var.html_to_pdf_obj.GeneratePdfFromFile(message_html_path, null, pdf_path);
                                    }

                                    // Attachment PDF Conversion
                                    if (msg.Attachments != null && msg.Attachments.Count > 0)
                                    {
                                        // Original Attachments
                                        string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";
                                        Directory.CreateDirectory(attachments_folder_path);

                                        // In this mode the attachments of all messages in the
                                        // folder gather in one Attachments directory, and the
                                        // "[message][index]" prefix keeps them apart until they
                                        // are handled.
                                        int attachment_num = 1;
                                        foreach (Aspose.Email.Attachment attachment in msg.Attachments)
                                        {
                                            string attachment_name = attachment.Name ?? string.Empty;
                                            foreach (char c in invalidChars)
                                            {
                                                attachment_name = attachment_name.Replace(c, '_');
                                            }
                                            string attachment_path = attachments_folder_path + Path.DirectorySeparatorChar + String.Format("[{0}][{1}]{2}", message_num_converted, attachment_num, attachment_name);
                                            attachment.Save(attachment_path);
                                            ++attachment_num;
                                        }
                                    }

                                    // Only option 3 is handled per message here. Each message's
                                    // attachments are converted and merged right after its pages,
                                    // and the directory is deleted so the next message starts
                                    // without them. Options 0 and 2 wait until the whole folder is
                                    // done.
                                    if (global_var.attachments_option == 3)
                                    {
                                        string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";

                                        if (Directory.Exists(attachments_folder_path))
                                        {
                                            string[] arrFilePath = Directory.GetFiles(attachments_folder_path);
                                            if (arrFilePath.Length != 0)
                                            {
                                                string not_converted_attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Not_Converted_Attachments";

                                                helpers.convert_attachments_to_pdf(arrFilePath, not_converted_attachments_folder_path);

                                                // Merge order follows the order Directory.GetFiles
                                                // returns.
                                                foreach (string attachFile in Directory.GetFiles(attachments_folder_path))
                                                {
                                                    File.Copy(pdf_path, message_pdf_path, true);
                                                    global_var.pdf_vision_obj.MergePDFFileArrayToPDFFile(new string[] { message_pdf_path, attachFile }, pdf_path);
                                                }

                                                // Deleting directory
                                                Directory.Delete(attachments_folder_path, true);
                                            }
                                        }
                                    }
                                }

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    // The folder's log line is written before the folder-level attachment step
                    // below.
                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);

                    // This step runs only when the loop finished or hit the demo limit; a Stop
                    // returns earlier and skips it.
                    if (global_var.saving_pdf_option == 1)
                    {
                        // Option 0 embeds every attachment gathered for the folder into its single
                        // PDF, with the same copy-then-stamp steps as the per-message case.
                        if (global_var.attachments_option == 0)
                        {
                            string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";

                            if (Directory.Exists(attachments_folder_path))
                            {
                                string[] arrFilePath = Directory.GetFiles(attachments_folder_path);
                                if (arrFilePath.Length != 0)
                                {
                                    // The folder PDF path is derived again exactly as inside the
                                    // loop, so it names the same file.
                                    string folder_pdf_file_name = Path.GetFileName(new_path) + file_extension;
                                    string pdf_path = new_path + Path.DirectorySeparatorChar + folder_pdf_file_name;

                                    // The folder PDF is copied to scratch as the stamper's input,
                                    // because the output stream recreates pdf_path.
                                    File.Copy(pdf_path, message_pdf_path, true);

                                    // Load PDF Reader and PDF Stamper
                                    PdfReader reader = new PdfReader(message_pdf_path);
                                    PdfStamper stamper = new PdfStamper(reader, new FileStream(pdf_path, FileMode.Create));

                                    foreach (string attachFile in arrFilePath)
                                    {
                                        string fileName = attachFile.Split(Path.DirectorySeparatorChar).Last();

                                        PdfFileSpecification fileSpec = PdfFileSpecification.FileEmbedded(stamper.Writer, attachFile, fileName, null);
                                        stamper.AddFileAttachment("Attachment", fileSpec);

                                        fileSpec.Clear();
                                    }

                                    stamper.Close();
                                    reader.Close();

                                    // Deleting directory
                                    Directory.Delete(attachments_folder_path, true);
                                }
                            }
                        }
                        else if (global_var.attachments_option == 2)
                        {
                            // Option 2 converts all the folder's gathered attachments in one
                            // helper call, and the Attachments directory is kept.
                            string attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Attachments";

                            if (Directory.Exists(attachments_folder_path))
                            {
                                string[] arrFilePath = Directory.GetFiles(attachments_folder_path);
                                if (arrFilePath.Length != 0)
                                {
                                    string not_converted_attachments_folder_path = new_path + Path.DirectorySeparatorChar + "Not_Converted_Attachments";

                                    helpers.convert_attachments_to_pdf(arrFilePath, not_converted_attachments_folder_path);
                                }
                            }
                        }
                    }
                }
            }

            // Each child gets its own call, which sets up the scratch directories again before
            // checking its node.
            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_pdf(node, file_extension, mainForm);
            }
        }

        /// <summary>
        /// Adds checked folders to the given PST store as subfolders of its root. Each accepted
        /// message is converted to MAPI form with its read state kept. The PersonalStorage is
        /// passed in and is neither opened nor closed here.
        /// </summary>
        public static void convert_to_pst(TreeNode treeNode, PersonalStorage personalStorage, frmMain mainForm)
        {
            if (treeNode.Checked)
            {
                bool has_folder = true;

                string imap_path = treeNode.Name;
                // The PST folder path uses the local directory separator, for example
                // "Inbox\\Work".
                string directory_path = get_directory_path(imap_path, Path.DirectorySeparatorChar);
                if (directory_path == "")
                {
                    has_folder = false;
                }

                ImapFolderInfo folder_info = global_var.login_imap_client.GetFolderInfo(imap_path);
                if (folder_info == null)
                {
                    has_folder = false;
                }

                if (has_folder)
                {
                    FolderInfo pst_folder_info;
                    try
                    {
                        // If AddSubFolder throws InvalidOperationException, the call is retried
                        // once with forward slashes, as in "Inbox/Work". A second failure
                        // propagates out of the recursion.
                        pst_folder_info = personalStorage.RootFolder.AddSubFolder(directory_path, true);
                    }
                    catch (InvalidOperationException)
                    {
                        pst_folder_info = personalStorage.RootFolder.AddSubFolder(directory_path.Replace("\\", "/"), true);
                    }

                    int message_num_converted = 1;
                    int message_num = 1;
                    global_var.login_imap_client.SelectFolder(folder_info.Name);
                    ImapMessageInfoCollection messageInfoCollection = new ImapMessageInfoCollection();
                    if (folder_info.TotalMessageCount > 0)
                    {
                        messageInfoCollection = global_var.login_imap_client.ListMessages(folder_info.Name);
                    }
                    foreach (ImapMessageInfo messageInfo in messageInfoCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag)
                            {
                                return;
                            }

                            if ((global_var.license_demo && (message_num > 20)))
                            {
                                break;
                            }

                            string msg_id = messageInfo.UniqueId;
                            bool is_read = messageInfo.IsRead;

                            MailMessage msg = global_var.login_imap_client.FetchMessage(msg_id);
                            if (!is_read)
                            {
                                global_var.login_imap_client.RemoveMessageFlags(messageInfo.UniqueId, ImapMessageFlags.IsRead);
                            }

                            if (helpers.get_message_should_be_added_flag_using_message(msg))
                            {
                                // The MAPI copy is made from the fetched message; its read bit is
                                // then set from the listing's state, not from the server flags.
                                MapiMessage new_message = MapiMessage.FromMailMessage(msg);
                                if (is_read)
                                {
                                    // The read bit is ORed into the existing flags, so the other
                                    // flags set by the conversion stay.
                                    new_message.SetMessageFlags(new_message.Flags | MapiMessageFlags.MSGFLAG_READ);
                                }
                                // A message that fails to convert or to be added is logged as an
                                // error and not counted, and the loop goes on with the next
                                // message.
                                pst_folder_info.AddMessage(new_message);

                                mainForm.statusLabel.Invoke((System.Action)(() => mainForm.statusLabel.Text = String.Format("{0}: {1} items converted.", imap_path, message_num_converted.ToString())));
                                ++message_num_converted;
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }

                        ++message_num;
                    }

                    File.AppendAllText(global_var.log_file_path, "Folder Path: " + imap_path + Environment.NewLine + "Items Converted: " + (message_num_converted - 1).ToString() + "/" + folder_info.TotalMessageCount.ToString() + Environment.NewLine);
                }
            }

            foreach (TreeNode node in treeNode.Nodes)
            {
                convert_to_pst(node, personalStorage, mainForm);
            }
        }
    }
}
