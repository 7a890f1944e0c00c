/*
 * Copies the contents of a mailbox read through an Exchange Web Services client into another
 * Exchange mailbox, an IMAP server or a PST store, or writes it out as MSG, EML, EMLX, HTML,
 * MHTML, MBOX or PDF files on disk. Each public converter walks a WinForms TreeNode tree
 * recursively. A node's Name holds the source folder URI, its Checked state decides whether that
 * folder's items are copied, and its children are always visited with the path extended by one
 * level. Clients, destination paths, option codes and the stop flag are read from shared static
 * fields on global_var. Each item is fetched, passed through
 * helpers.get_message_should_be_added_flag_using_message where it is a message, written and
 * counted; a failing item is logged and skipped, and each copied folder ends with one summary line
 * in the log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using iTextSharp.text.pdf;


namespace All_Mail_Backup_V2
{
    /// <summary>
    /// Has only static methods and no fields, so the only state a recursive call sees is its
    /// arguments and what global_var holds.
    /// </summary>
    public class Convertion_Ews
    {
        /// <summary>
        /// Returns the URI of the folder called folder_name directly below root_folder_uri. If
        /// FolderExists reports no such folder, it first creates one of the type named by
        /// folder_type. The callers in this class pass names built from root_folder, separators and
        /// display names, so the whole composed string is both the lookup key and the name of the
        /// new folder.
        /// </summary>
        public static string create_folder_if_not_exists(string folder_name,string root_folder_uri,string folder_type)
        {
            // The name is shortened before both the lookup and the creation, so a later run finds
            // the same shortened folder. Example: with a limit of 10, Contacts-Archive becomes
            // Contacts-A. Substring keeps a name of exactly the limit's length whole.
            if (folder_name.Length > global_var.ews_folder_length)
            {
                folder_name = folder_name.Substring(0, global_var.ews_folder_length);
            }

            ExchangeFolderInfo exchange_folder_obj;

            // FolderExists fills exchange_folder_obj when the folder is found; otherwise the
            // branch that matches folder_type overwrites it with the folder just created.
            if (!global_var.backup_ews_client.FolderExists(root_folder_uri, folder_name, out exchange_folder_obj))
            {
                // folder_type is compared as an exact, case-sensitive string: contact maps to
                // ExchangeFolderType.Contact, calendar to Appointment and task to Task.
                if (folder_type == "contact")
                {
                    exchange_folder_obj = global_var.backup_ews_client.CreateFolder(root_folder_uri, folder_name, ExchangeFolderType.Contact);
                }
                else if (folder_type == "calendar")
                {
                    exchange_folder_obj = global_var.backup_ews_client.CreateFolder(root_folder_uri, folder_name, ExchangeFolderType.Appointment);
                }
                else if (folder_type == "task")
                {
                    exchange_folder_obj = global_var.backup_ews_client.CreateFolder(root_folder_uri, folder_name, ExchangeFolderType.Task);
                }

            }
            // The same kind of value comes back whether the folder was found or created, so
            // callers use it directly as the target for new items.
            return exchange_folder_obj.Uri;
        }

        /// <summary>
        /// Copies the source folder named by treeNode.Name into the backup mailbox, then recurses
        /// into every child node. directory_path is the backup-side path of the parent and ends in
        /// ews_folder_separator. root_folder names the container that typed folders go under when
        /// save_msgs_def_folder is off. Contact, calendar and task folders are placed below the
        /// backup mailbox's matching default folders. Every other folder is recreated by its path
        /// under backup_root_uri, and its items are copied one by one using the item type reported
        /// by the listing.
        /// </summary>
        public static void convert_to_exchange(TreeNode treeNode, string directory_path,string root_folder, frmMain mainForm)
        {
            // Each visit costs one GetFolderInfo round trip on the login client to learn the
            // folder's display name, type and item count.
            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            // folder_path serves both as the status and log text and as the path recreated under
            // backup_root_uri. Example: with an empty directory_path and DisplayName Inbox,
            // folder_path is Inbox, and a child Sent is then called with Inbox plus the separator,
            // giving Inbox, separator, Sent.
            string folder_path = directory_path + login_folder_info.DisplayName;
            // Only checked nodes have their items copied; an unchecked node still reaches the loop
            // at the end, so checked descendants below it are handled.
            if (treeNode.Checked)
            {
                string target_folder_uri;
                // Folder type decides where the target lives: the three typed folders are placed
                // under the backup's default Contacts, Calendar or Tasks URI, and anything else
                // goes under backup_root_uri.
                if (login_folder_info.FolderType == ExchangeFolderType.Contact)
                {
                    // Slash separation is turned off on the backup client only while a typed
                    // folder is looked up or created, and it is turned back on before the items
                    // are copied. The mail-folder branch and every later call therefore run with
                    // it on.
                    global_var.backup_ews_client.UseSlashAsFolderSeparator = false;
                    // The login mailbox's own default Contacts folder is matched by URI. It maps
                    // onto the backup's default Contacts folder, or onto a Contacts folder named
                    // under root_folder. Any other contact folder becomes a subfolder named after
                    // its display name.
                    if (folder_uri == global_var.login_contacts_uri)
                    {
                        if(global_var.save_msgs_def_folder)
                        {
                            // With save_msgs_def_folder on, items from the default folder go
                            // straight into the backup's default folder and no folder is created.
                            target_folder_uri = global_var.backup_contacts_uri;
                        }
                        else
                        {
                            // The name passed is root_folder, the separator and Contacts joined
                            // into one string and created below backup_contacts_uri; the length
                            // cut in create_folder_if_not_exists applies to that whole string.
                            target_folder_uri = create_folder_if_not_exists(root_folder + global_var.ews_folder_separator + "Contacts", global_var.backup_contacts_uri, "contact");
                        }
                        
                    }
                    else 
                    {
                        if(global_var.save_msgs_def_folder)
                        {
                            // With save_msgs_def_folder on, a non-default contact folder becomes a
                            // direct child of the backup's default Contacts folder, named only by
                            // its display name, so its place in the source tree is not kept.
                            target_folder_uri = create_folder_if_not_exists(login_folder_info.DisplayName, global_var.backup_contacts_uri, "contact");
                        }
                        else
                        {
                            // Example: with root_folder Backup and a source folder Work, the name
                            // is Backup, separator, Contacts, separator, Work, created below
                            // backup_contacts_uri.
                            target_folder_uri = create_folder_if_not_exists(root_folder + global_var.ews_folder_separator + "Contacts"+global_var.ews_folder_separator 
                            + login_folder_info.DisplayName, global_var.backup_contacts_uri, "contact");
                        }
                    }
                    global_var.backup_ews_client.UseSlashAsFolderSeparator = true;
                }
                else if (login_folder_info.FolderType == ExchangeFolderType.Appointment)
                {
                    global_var.backup_ews_client.UseSlashAsFolderSeparator = false;
                    // The calendar branch repeats the four contact cases, with Calendar as the
                    // container name, login_calendar_uri as the default to match and
                    // backup_calendar_uri as the parent.
                    if (folder_uri == global_var.login_calendar_uri)
                    {
                        if (global_var.save_msgs_def_folder)
                        {
                            target_folder_uri = global_var.backup_calendar_uri;
                        }
                        else
                        {
                            target_folder_uri = create_folder_if_not_exists(root_folder + global_var.ews_folder_separator + "Calendar", global_var.backup_calendar_uri, "calendar");
                        }
                    }
                    else
                    {
                        if (global_var.save_msgs_def_folder)
                        {
                            target_folder_uri = create_folder_if_not_exists(login_folder_info.DisplayName, global_var.backup_calendar_uri, "calendar");
                        }
                        else
                        {
                            target_folder_uri = create_folder_if_not_exists(root_folder + global_var.ews_folder_separator + "Calendar" + global_var.ews_folder_separator 
                            + login_folder_info.DisplayName, global_var.backup_calendar_uri, "calendar");
                        } 
                    }
                    global_var.backup_ews_client.UseSlashAsFolderSeparator = true;
                }
                else if (login_folder_info.FolderType == ExchangeFolderType.Task)
                {
                    global_var.backup_ews_client.UseSlashAsFolderSeparator = false;
                    // The task branch repeats the same four cases with Tasks, login_tasks_uri and
                    // backup_tasks_uri.
                    if (folder_uri == global_var.login_tasks_uri)
                    {
                        if (global_var.save_msgs_def_folder)
                        {
                            target_folder_uri = global_var.backup_tasks_uri;
                        }
                        else
                        {
                            target_folder_uri = create_folder_if_not_exists(root_folder + global_var.ews_folder_separator + "Tasks", global_var.backup_tasks_uri, "task");
                        }
                    }
                    else
                    {
                        if (global_var.save_msgs_def_folder)
                        {
                            target_folder_uri = create_folder_if_not_exists(login_folder_info.DisplayName, global_var.backup_tasks_uri, "task");
                        }
                        else
                        {
                            target_folder_uri = create_folder_if_not_exists(root_folder + global_var.ews_folder_separator + "Tasks" + global_var.ews_folder_separator 
                            + login_folder_info.DisplayName, global_var.backup_tasks_uri, "task");
                        }
                        
                    }
                    global_var.backup_ews_client.UseSlashAsFolderSeparator = true;
                }
                else
                {
                    // Any other folder type is recreated by its full folder_path under
                    // backup_root_uri, and an existing folder at that path is reused.
                    ExchangeFolderInfo exchange_folder_obj;
                    if (global_var.backup_ews_client.FolderExists(global_var.backup_root_uri, folder_path, out exchange_folder_obj))
                    {
                        target_folder_uri = exchange_folder_obj.Uri;
                    }
                    else
                    {
                        try
                        {
                            // The whole path is tried first in one CreateFolder call.
                            exchange_folder_obj = global_var.backup_ews_client.CreateFolder(global_var.backup_root_uri, folder_path);
                            target_folder_uri = exchange_folder_obj.Uri;
                        }
                        catch (AsposeInvalidOperationException)
                        {
                            // If that throws AsposeInvalidOperationException, folder_path is split
                            // on ews_folder_separator into the tuple's first part, used as an
                            // existing parent, and its second part, created below that parent's
                            // URI.
                            var paths = helpers.get_parent_rest_path_separated(folder_path, global_var.ews_folder_separator);
                            var parent_folder = paths.Item1;
                            var rest_folders = paths.Item2;

                            ExchangeFolderInfo exchange_parent_folder_obj;
                            // The FolderExists result is not tested, so this fallback requires the
                            // parent path to exist already in the backup mailbox. That holds when
                            // the parent node was checked, because a parent is handled before its
                            // children.
                            global_var.backup_ews_client.FolderExists(global_var.backup_root_uri, parent_folder, out exchange_parent_folder_obj);
                            exchange_folder_obj = global_var.backup_ews_client.CreateFolder(exchange_parent_folder_obj.Uri, rest_folders);
                            target_folder_uri = exchange_folder_obj.Uri;
                        }
                    }
                }

                // message_num is the number shown for the item being written. It starts at 1 and
                // rises only after a successful write, so filtered, mismatched and failed items
                // are never counted.
                int message_num = 1;
                int total_message_count;
                // In demo mode, 20 is passed to ListMessages as the count instead of the folder's
                // TotalCount. The summary below still divides by TotalCount, so a demo run that
                // copies 20 of 500 items logs 20/500.
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                // The listing is taken once, before any item is copied, and is then walked in its
                // own order.
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);
                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        // The stop flag is checked before each item. Returning here skips the
                        // remaining items, this folder's summary line and its children. Sibling
                        // folders visited afterwards by a parent's loop are still created, but
                        // they stop at their first item.
                        if (global_var.stop_conversion_flag) return;

                        string message_uri = message_info.UniqueUri;
                        // Contacts, appointments and tasks are copied only when both the folder
                        // type and the item type match. A non-message item that matches neither
                        // falls through every branch and is skipped uncounted.
                        if (login_folder_info.FolderType == ExchangeFolderType.Contact && message_info.MessageInfoType == MessageInfoType.Contact)
                        {
                            // The cast to MapiContact throws if GetContact returns anything else;
                            // the catch below then logs that item and moves on.
                            MapiContact contact = (MapiContact)global_var.login_ews_client.GetContact(message_uri);
                            global_var.backup_ews_client.CreateContact(target_folder_uri, contact);
                            // Control.Invoke runs the label update on the UI thread and waits for
                            // it to finish, so the lambda reads message_num before the increment
                            // on the next line.
                            mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                            message_num++;
                        }
                        else if (login_folder_info.FolderType == ExchangeFolderType.Appointment && message_info.MessageInfoType == MessageInfoType.Appointment)
                        {
                            Aspose.Email.Calendar.Appointment appointment = global_var.login_ews_client.FetchAppointment(message_uri);
                            // Reminders are cleared on the fetched appointment before
                            // CreateAppointment, so the backup copy carries none.
                            appointment.Reminders.Clear();
                            global_var.backup_ews_client.CreateAppointment(appointment, target_folder_uri);
                            mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                            message_num++;
                        }
                        else if (login_folder_info.FolderType == ExchangeFolderType.Task && message_info.MessageInfoType == MessageInfoType.Task)
                        {
                            ExchangeTask task = global_var.login_ews_client.FetchTask(message_uri);
                            global_var.backup_ews_client.CreateTask(target_folder_uri, task);
                            mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                            message_num++;
                        }
                        else if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            // The read state is taken from the listing entry before the full
                            // message is fetched. A message item found in a contact, calendar or
                            // task folder also lands in this branch and is appended to that typed
                            // target.
                            bool message_read_flag = message_info.IsRead;
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            // Messages the helper rejects are skipped and not counted.
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                // AppendMessage returns the URI of the new backup item, and that
                                // URI is the one the read flag is set on.
                                string added_message_uri = global_var.backup_ews_client.AppendMessage(target_folder_uri, message);
                                // Only read messages get SetReadFlag; unread ones are left as
                                // AppendMessage created them.
                                if (message_read_flag)
                                {
                                    global_var.backup_ews_client.SetReadFlag(added_message_uri, message_read_flag);
                                }
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from one item is appended to the error log with a
                        // timestamp, and the loop continues with the next item, so one bad item
                        // does not abort the folder.
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                // Example: 12 items listed, 2 rejected by the filter and 1 failing leaves
                // message_num at 10, so the line reads Items Converted: 9/12.
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + folder_path + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }
            // Children are visited whether or not this node is checked, and whatever its folder
            // type.
            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_exchange(subFolder, folder_path + global_var.ews_folder_separator, root_folder, mainForm);
            }
        }

        /// <summary>
        /// Saves every accepted message of each checked mail folder as its own file under
        /// destination_path, mirroring the tree as nested directories, and recurses into all
        /// children. Contact, calendar and task folders get no files, but their children are still
        /// visited. directory_path is the parent's path relative to destination_path and ends in a
        /// backslash. file_extension is handed to the helper that builds each file name.
        /// </summary>
        public static void convert_to_msg(TreeNode treeNode, string directory_path, string file_extension, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            // Example: with destination_path D:\Out, an empty directory_path and DisplayName
            // Inbox, folder_path is D:\Out\Inbox; a child Sent is called with Inbox\ and resolves
            // to D:\Out\Inbox\Sent.
            string folder_path = global_var.destination_path + "\\" + directory_path + login_folder_info.DisplayName;

            // The type test excludes only this folder's items; the loop at the end still descends
            // into its children.
            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {

                // CreateDirectory also succeeds when the directory exists, so a second run writes
                // into the same directory.
                System.IO.Directory.CreateDirectory(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);

                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        // Returning on the stop flag leaves this folder's summary line unwritten
                        // and skips its children.
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                // The helper receives the message, the running count, the
                                // extension and the folder to build the file path. FileMode.Create
                                // overwrites any file already at that path.
                                using (FileStream fs_new_msg = new FileStream(helpers.get_email_file_path_using_message(message, message_num, file_extension, folder_path), FileMode.Create))
                                {
                                    // DefaultMsgUnicode writes the message as a Unicode MSG file.
                                    message.Save(fs_new_msg, SaveOptions.DefaultMsgUnicode);
                                }
                                // The status text uses the path relative to destination_path
                                // rather than the full folder_path; the summary line below does
                                // the same.
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_msg(subFolder, directory_path + login_folder_info.DisplayName + "\\", file_extension, mainForm);
            }

        }

        /// <summary>
        /// Follows the same walk, skip rules, counting and logging as convert_to_msg; only the save
        /// format differs, with each message written with SaveOptions.DefaultEml.
        /// </summary>
        public static void convert_to_eml(TreeNode treeNode, string directory_path, string file_extension, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            string folder_path = global_var.destination_path + "\\" + directory_path + login_folder_info.DisplayName;

            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {

                System.IO.Directory.CreateDirectory(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);

                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                using (FileStream fs_new_eml = new FileStream(helpers.get_email_file_path_using_message(message, message_num, file_extension, folder_path), FileMode.Create))
                                {
                                    message.Save(fs_new_eml, SaveOptions.DefaultEml);
                                }
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_eml(subFolder, directory_path + login_folder_info.DisplayName + "\\", file_extension, mainForm);
            }

        }

        /// <summary>
        /// Follows the same walk as convert_to_msg, but each message is saved through
        /// EmlSaveOptions set to MailMessageSaveType.EmlxFormat.
        /// </summary>
        public static void convert_to_emlx(TreeNode treeNode, string directory_path, string file_extension, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            string folder_path = global_var.destination_path + "\\" + directory_path + login_folder_info.DisplayName;

            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {

                System.IO.Directory.CreateDirectory(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);

                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                using (FileStream fs_new_emlx = new FileStream(helpers.get_email_file_path_using_message(message, message_num, file_extension, folder_path), FileMode.Create))
                                {
                                    // A new options object is built for every message inside the
                                    // using block.
                                    EmlSaveOptions emlx_options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                    message.Save(fs_new_emlx, emlx_options);
                                }
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_emlx(subFolder, directory_path + login_folder_info.DisplayName + "\\", file_extension, mainForm);
            }

        }

        /// <summary>
        /// Follows the same walk as convert_to_msg, but each message is saved as HTML that includes
        /// its header and complete e-mail addresses. Its attachments are written as separate files
        /// into one Attachments directory that every message of the folder shares.
        /// </summary>
        public static void convert_to_html(TreeNode treeNode, string directory_path, string file_extension, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            string folder_path = global_var.destination_path + "\\" + directory_path + login_folder_info.DisplayName;

            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {

                System.IO.Directory.CreateDirectory(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);

                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                string message_file_path = helpers.get_email_file_path_using_message(message, message_num, file_extension, folder_path);
                                // A message with a null or empty attachment collection creates no
                                // Attachments directory.
                                if (message.Attachments != null && message.Attachments.Count > 0)
                                {
                                    string message_attachments = folder_path + "\\" + "Attachments";
                                    System.IO.Directory.CreateDirectory(message_attachments);
                                    // num numbers the attachments of one message from 0.
                                    int num = 0;
                                    foreach (Attachment attachment in message.Attachments)
                                    {
                                        string attachmentFileName = attachment.Name ?? string.Empty;
                                        foreach (char c in Path.GetInvalidFileNameChars())
                                        {
                                            attachmentFileName = attachmentFileName.Replace(c, '_');
                                        }
                                        // The two-part prefix keeps files apart across messages
                                        // and within one message, even when names repeat. Example:
                                        // the second attachment of message 3, named a:b.txt, is
                                        // saved as [3][1]a_b.txt, because the colon is an invalid
                                        // file-name character. A null name leaves only the prefix.
                                        attachmentFileName = message_attachments + "\\" + "[" + message_num + "][" + num + "]" + attachmentFileName;
                                        attachment.Save(attachmentFileName);
                                        num++;
                                    }
                                }
                                // The body is written after all of that message's attachments have
                                // been saved.
                                using (FileStream fs_new_html = new FileStream(message_file_path, FileMode.Create))
                                {
                                    HtmlSaveOptions html_options = SaveOptions.DefaultHtml;
                                    // WriteHeader and WriteCompleteEmailAddress are combined as
                                    // flags, so the page carries the header block with full
                                    // addresses.
                                    html_options.HtmlFormatOptions = HtmlFormatOptions.WriteHeader | HtmlFormatOptions.WriteCompleteEmailAddress;
                                    message.Save(fs_new_html, html_options);
                                }
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_html(subFolder, directory_path + login_folder_info.DisplayName + "\\", file_extension, mainForm);
            }

        }

        /// <summary>
        /// Same as convert_to_html, including the shared Attachments directory and its naming, but
        /// the message itself is saved with SaveOptions.DefaultMhtml.
        /// </summary>
        public static void convert_to_mhtml(TreeNode treeNode, string directory_path, string file_extension, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            string folder_path = global_var.destination_path + "\\" + directory_path + login_folder_info.DisplayName;

            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {

                System.IO.Directory.CreateDirectory(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);

                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                string message_file_path = helpers.get_email_file_path_using_message(message, message_num, file_extension, folder_path);
                                if (message.Attachments != null && message.Attachments.Count > 0)
                                {
                                    string message_attachments = folder_path + "\\" + "Attachments";
                                    System.IO.Directory.CreateDirectory(message_attachments);
                                    int num = 0;
                                    foreach (Attachment attachment in message.Attachments)
                                    {
                                        string attachmentFileName = attachment.Name ?? string.Empty;
                                        foreach (char c in Path.GetInvalidFileNameChars())
                                        {
                                            attachmentFileName = attachmentFileName.Replace(c, '_');
                                        }
                                        attachmentFileName = message_attachments + "\\" + "[" + message_num + "][" + num + "]" + attachmentFileName;
                                        attachment.Save(attachmentFileName);
                                        num++;
                                    }
                                }
                                using (FileStream fs_new_html = new FileStream(message_file_path, FileMode.Create))
                                {
                                    message.Save(fs_new_html, SaveOptions.DefaultMhtml);
                                }
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_mhtml(subFolder, directory_path + login_folder_info.DisplayName + "\\", file_extension, mainForm);
            }

        }

        /// <summary>
        /// Writes every accepted message of a checked mail folder into one mbox file and then
        /// recurses into all children. The file is named after the folder and placed inside a
        /// directory of the same name under destination_path. Example: for destination D:\Out,
        /// folder Inbox and extension .mbox the file is D:\Out\Inbox\Inbox.mbox.
        /// </summary>
        public static void convert_to_mbox(TreeNode treeNode, string directory_path, string file_extension, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            string folder_path = global_var.destination_path + "\\" + directory_path + login_folder_info.DisplayName;

            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {

                System.IO.Directory.CreateDirectory(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);
                // FileMode.Create truncates a file left by an earlier run, so each run rebuilds
                // the folder's mbox. The using block disposes the writer when it ends, and also
                // when the stop flag returns from inside it.
                using (MboxrdStorageWriter storage_writer = new MboxrdStorageWriter(new FileStream(folder_path + "\\" + login_folder_info.DisplayName + file_extension, FileMode.Create), false))
                {
                    foreach (ExchangeMessageInfo message_info in messageCollection)
                    {
                        try
                        {
                            if (global_var.stop_conversion_flag) return;
                            string message_uri = message_info.UniqueUri;
                            if (message_info.MessageInfoType == MessageInfoType.Message)
                            {
                                MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                                if (helpers.get_message_should_be_added_flag_using_message(message))
                                {
                                    // Messages are written in listing order, one after another,
                                    // into the same file.
                                    storage_writer.WriteMessage(message);
                                    mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                    message_num++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                        }
                    }
                }
                // The summary line is written after the writer has been disposed.
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_mbox(subFolder, directory_path + login_folder_info.DisplayName + "\\", file_extension, mainForm);
            }

        }

        /// <summary>
        /// Appends every accepted message of a checked mail folder to an IMAP folder on the backup
        /// server, then recurses. initial_path is a fixed prefix for every destination folder.
        /// directory_path is the parent's path joined with backup_imap_delim, so the IMAP hierarchy
        /// mirrors the tree below that prefix.
        /// </summary>
        public static void convert_to_imap(TreeNode treeNode, string directory_path, string initial_path, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            // Example: with delimiter /, an initial_path of Backup/ and a child Sent under Inbox,
            // folder_path is Backup/Inbox/Sent.
            string folder_path = initial_path + directory_path + login_folder_info.DisplayName;

            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {
                // The helper is called with the full path before GetFolderInfo reads the folder
                // back, and messages are then appended by the Name from that info.
                helpers.create_imap_folder_hierarchy(folder_path);
                ImapFolderInfo imap_destination_folder_info = global_var.backup_imap_client.GetFolderInfo(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);
                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            bool message_read_flag = message_info.IsRead;
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                // AppendMessage returns the new message's identifier, and the flag
                                // change is applied to it.
                                string added_message_uri = global_var.backup_imap_client.AppendMessage(imap_destination_folder_info.Name, message);
                                // Only unread source messages have IsRead removed from the
                                // appended copy; read ones are left as appended.
                                if (!message_read_flag)
                                {
                                    global_var.backup_imap_client.RemoveMessageFlags(added_message_uri, ImapMessageFlags.IsRead);
                                }
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                // Children use backup_imap_delim as the separator, not a backslash.
                convert_to_imap(subFolder, directory_path + login_folder_info.DisplayName + global_var.backup_imap_delim, initial_path, mainForm);
            }

        }

        /// <summary>
        /// For each checked mail folder, renders every accepted message to a temporary HTML file,
        /// turns it into PDF through html_to_pdf_obj, handles its attachments by option, then
        /// recurses into all children. saving_pdf_option 0 makes one PDF per message; 1 appends
        /// every message to a single PDF per folder. attachments_option 0 embeds the attachment
        /// files in the PDF, 2 passes them to helpers.convert_attachments_to_pdf, and 3 does that
        /// and then merges each file into the PDF. Any other value leaves them in the Attachments
        /// directory.
        /// </summary>
        public static void convert_to_pdf(TreeNode treeNode, string directory_path, string file_extension, frmMain mainForm)
        {

            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            string folder_path = global_var.destination_path + "\\" + directory_path + login_folder_info.DisplayName;

            // The temp directory and its three fixed file names are reused for every message and
            // every folder, so each step overwrites the previous intermediate files. They are set
            // up on every call, even for unchecked or typed nodes.
            string temp_folder = System.IO.Path.GetTempPath() + global_var.product_folder_name;
            System.IO.Directory.CreateDirectory(temp_folder);
            string temp_folder_conversion = temp_folder + "\\" + "Conversion";
            System.IO.Directory.CreateDirectory(temp_folder_conversion);
            string message_html_path = temp_folder_conversion + "\\" + "message_html.html";
            string message_pdf_path = temp_folder_conversion + "\\" + "message_pdf.pdf";
            string conversion_pdf_path = temp_folder_conversion + "\\" + "single_file_pdf.pdf";
            char[] invalidFileCharacters = Path.GetInvalidFileNameChars();

            // As in the other file exports, contact, calendar and task folders are skipped here
            // but their children are still visited.
            if (treeNode.Checked && login_folder_info.FolderType != ExchangeFolderType.Contact && login_folder_info.FolderType != ExchangeFolderType.Appointment && login_folder_info.FolderType != ExchangeFolderType.Task)
            {

                System.IO.Directory.CreateDirectory(folder_path);
                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);

                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        if (message_info.MessageInfoType == MessageInfoType.Message)
                        {
                            MailMessage message = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message))
                            {
                                // Whatever the PDF mode, the message is first rendered into the
                                // single temp HTML file, which is the input of every PDF
                                // generation below.
                                using (FileStream fs_html_message = new FileStream(message_html_path, FileMode.Create))
                                {
                                    HtmlSaveOptions html_options = SaveOptions.DefaultHtml;
                                    html_options.HtmlFormatOptions = HtmlFormatOptions.WriteHeader | HtmlFormatOptions.WriteCompleteEmailAddress;
                                    message.Save(fs_html_message, html_options);
                                }

                                if (global_var.saving_pdf_option == 0)
                                {
                                    // In per-message mode the PDF is generated straight at the
                                    // path the file-name helper builds.
                                    string message_pdf_file_path = helpers.get_email_file_path_using_message(message, message_num, file_extension, folder_path);
                                    global_var.html_to_pdf_obj.GeneratePdfFromFile(message_html_path, null, message_pdf_file_path);

                                    if (message.Attachments != null && message.Attachments.Count > 0)
                                    {
                                        string message_attachments = folder_path + "\\" + "Attachments";
                                        System.IO.Directory.CreateDirectory(message_attachments);
                                        // Unlike the HTML export, numbering starts at 1 here, so
                                        // the first attachment of message 3 gets the prefix
                                        // [3][1].
                                        int num = 1;
                                        foreach (Attachment attachment in message.Attachments)
                                        {
                                            // As in the HTML export, a null name becomes empty.
                                            string attachmentFileName = attachment.Name ?? string.Empty;
                                            foreach (char c in invalidFileCharacters)
                                            {
                                                attachmentFileName = attachmentFileName.Replace(c, '_');
                                            }
                                            attachmentFileName = message_attachments + "\\" + string.Format("[{0}][{1}]{2}", message_num, num, attachmentFileName);
                                            attachment.Save(attachmentFileName);
                                            num++;
                                        }
                                    }

                                    // Option 0 embeds every file found in the shared Attachments
                                    // directory and then deletes the directory, so in per-message
                                    // mode only the current message's files are there.
                                    if (global_var.attachments_option == 0)
                                    {
                                        string message_attachments = folder_path + "\\" + "Attachments";
                                        string[] attachments;
                                        if (Directory.Exists(message_attachments))
                                        {
                                            attachments = Directory.GetFiles(message_attachments);
                                            if(attachments.Length>0)
                                            {
                                                // The finished PDF is first copied to the temp path,
                                                // because the reader works on that copy while the
                                                // stamper's FileMode.Create stream truncates and
                                                // rewrites the file at the output path.
                                                System.IO.File.Copy(message_pdf_file_path, message_pdf_path, true);
                                                PdfReader reader = new PdfReader(message_pdf_path);
                                                PdfStamper stamper = new PdfStamper(reader, new FileStream(message_pdf_file_path, FileMode.Create));
                                                foreach (string attachment_path in attachments)
                                                {
                                                    // embed file
                                                    string attachment_name = attachment_path.Split('\\').Last();
                                                    // The embedded file keeps the saved name, the last
                                                    // backslash-separated part of its path, including
                                                    // its [message][index] prefix, and each file is
                                                    // added under the description Attachment.
                                                    var spec = PdfFileSpecification.FileEmbedded(stamper.Writer, attachment_path, attachment_name, null);      
                                                    stamper.AddFileAttachment("Attachment", spec);
                                                    spec.Clear();
                                                }
                                                //Close PDFWriter
                                                stamper.Close();
                                                reader.Close();
                                                // Deleting the directory after embedding keeps the
                                                // next message's pass from embedding these files
                                                // again.
                                                Directory.Delete(message_attachments, true);
                                            }
                                            
                                        }
                                    }
                                    else if(global_var.attachments_option==2)
                                    {
                                        string message_attachments = folder_path + "\\" + "Attachments";
                                        string[] attachments;
                                        if (Directory.Exists(message_attachments))
                                        {
                                            attachments = Directory.GetFiles(message_attachments);
                                            if (attachments.Length > 0)                                              
                                            {
                                                string attachment_conversion_path = folder_path + "\\"+"Not_Converted_Attachments";
                                                // Option 2 hands the saved files to the helper
                                                // together with a Not_Converted_Attachments path
                                                // under the folder, and it leaves the Attachments
                                                // directory in place.
                                                helpers.convert_attachments_to_pdf(attachments, attachment_conversion_path);
                                            }
                                        }
                                    }
                                    else if (global_var.attachments_option == 3)
                                    {
                                        string message_attachments = folder_path + "\\" + "Attachments";
                                        string[] attachments;
                                        if (Directory.Exists(message_attachments))
                                        {
                                            attachments = Directory.GetFiles(message_attachments);
                                            if (attachments.Length>0)
                                            {
                                                string attachment_conversion_path = folder_path + "\\"+"Not_Converted_Attachments";                                              
                                                helpers.convert_attachments_to_pdf(attachments, attachment_conversion_path);
                                                // The directory is listed again after the helper has
                                                // run. Each file found is appended to the message's
                                                // PDF one at a time: the current PDF is copied to
                                                // the temp path and merged with the file back into
                                                // the output path. With two files the PDF ends up as
                                                // the message followed by both files.
                                                foreach (string attachment_path in Directory.GetFiles(message_attachments))
                                                {
                                                    System.IO.File.Copy(message_pdf_file_path, message_pdf_path, true);
                                                    global_var.pdf_vision_obj.MergePDFFileArrayToPDFFile(new string[] { message_pdf_path, attachment_path }, message_pdf_file_path);
                                                }
                                                // The directory is removed so that the next message
                                                // starts with none.
                                                Directory.Delete(message_attachments,true);  
                                            }
                                        }
                                    }

                                }
                                else if (global_var.saving_pdf_option == 1)
                                {

                                    // In per-folder mode the single PDF is named after the last
                                    // part of folder_path and placed inside it. For D:\Out\Inbox
                                    // and .pdf that is D:\Out\Inbox\Inbox.pdf.
                                    string folder_pdf_file_name = Path.GetFileName(folder_path) + file_extension;
                                    string folder_pdf_file_path = folder_path + "\\" + folder_pdf_file_name;

                                    // A message_num above 1 means an earlier accepted message of
                                    // this run has already produced the folder PDF. That PDF is
                                    // copied to the temp single-file path, the new message is
                                    // rendered to the temp message PDF, and both are merged back
                                    // in that order. The first accepted message generates the
                                    // folder PDF directly.
                                    if (message_num > 1)
                                    {
                                        System.IO.File.Copy(folder_pdf_file_path, conversion_pdf_path, true);
                                        global_var.html_to_pdf_obj.GeneratePdfFromFile(message_html_path, null, message_pdf_path);
                                        global_var.pdf_vision_obj.MergePDFFileArrayToPDFFile(new string[] { conversion_pdf_path, message_pdf_path }, folder_pdf_file_path);
                                    }
                                    else
                                    {
                                        global_var.html_to_pdf_obj.GeneratePdfFromFile(message_html_path, null, folder_pdf_file_path);
                                    }

                                    // Every message's attachments are saved into the one shared
                                    // Attachments directory. With options 0 and 2 they build up
                                    // over the whole folder and are handled once after the loop,
                                    // and the [message][index] prefixes keep them apart.
                                    if (message.Attachments != null && message.Attachments.Count > 0)
                                    {
                                        string message_attachments = folder_path + "\\" + "Attachments";
                                        System.IO.Directory.CreateDirectory(message_attachments);
                                        int num = 1;
                                        foreach (Attachment attachment in message.Attachments)
                                        {
                                            string attachmentFileName = attachment.Name ?? string.Empty;
                                            foreach (char c in invalidFileCharacters)
                                            {
                                                attachmentFileName = attachmentFileName.Replace(c, '_');
                                            }
                                            attachmentFileName = message_attachments + "\\" + string.Format("[{0}][{1}]{2}", message_num, num, attachmentFileName);
                                            attachment.Save(attachmentFileName);
                                            num++;
                                        }
                                    }

                                    // Option 3 is handled per message even in this mode: the files
                                    // are converted, merged onto the end of the folder PDF and
                                    // then deleted, so they follow the message they came with.
                                    if (global_var.attachments_option == 3)
                                    {
                                        string message_attachments = folder_path + "\\" + "Attachments";
                                        string[] attachments;
                                        if (Directory.Exists(message_attachments))
                                        {
                                            attachments = Directory.GetFiles(message_attachments);
                                            if (attachments.Length > 0)
                                            {
                                               
                                                string attachment_conversion_path = folder_path + "\\" + "Not_Converted_Attachments";
                                                helpers.convert_attachments_to_pdf(attachments, attachment_conversion_path);

                                                foreach (string attachment_path in Directory.GetFiles(message_attachments))
                                                {
                                                    System.IO.File.Copy(folder_pdf_file_path, message_pdf_path, true);
                                                    global_var.pdf_vision_obj.MergePDFFileArrayToPDFFile(new string[] { message_pdf_path, attachment_path }, folder_pdf_file_path);
                                                }
                                                Directory.Delete(message_attachments, true);
                                            }
                                        }
                                    }
                                }

                                // The count shown is the number of accepted messages so far, not a
                                // page count.
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", directory_path + login_folder_info.DisplayName, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + directory_path + login_folder_info.DisplayName + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
                // After the loop, in per-folder mode, options 0 and 2 deal with all attachments
                // gathered for the folder at once. Option 3 has already removed them, and any
                // other value leaves them on disk.
                if (global_var.saving_pdf_option == 1)
                {
                    if (global_var.attachments_option == 0)
                    {
                        string message_attachments = folder_path + "\\" + "Attachments";
                        string[] attachments;
                        if (Directory.Exists(message_attachments))
                        {
                            attachments = Directory.GetFiles(message_attachments);
                            if (attachments.Length>0)
                            {

                                string folder_pdf_file_name = Path.GetFileName(folder_path) + file_extension;
                                string folder_pdf_file_path = folder_path + "\\" + folder_pdf_file_name;
                                // As in per-message mode, the folder PDF is copied to the temp
                                // path so the reader works on the copy while the stamper rewrites
                                // the original file.
                                System.IO.File.Copy(folder_pdf_file_path, message_pdf_path, true);
                                PdfReader reader = new PdfReader(message_pdf_path);
                                PdfStamper stamper = new PdfStamper(reader, new FileStream(folder_pdf_file_path, FileMode.Create));
                                foreach (string attachment_path in attachments)
                                {
                                    // embed file
                                    string attachment_name = attachment_path.Split('\\').Last();
                                    var spec = PdfFileSpecification.FileEmbedded(stamper.Writer, attachment_path, attachment_name, null);                                    
                                    stamper.AddFileAttachment("Attachment", spec);
                                    spec.Clear();
                                }
                                //Close PDFWriter
                                stamper.Close();
                                reader.Close();
                                // All embedded files are removed with their directory once the
                                // folder PDF has been rewritten.
                                Directory.Delete(message_attachments, true);
                            }
                        }
                    }
                    else if(global_var.attachments_option==2)
                    {
                        string message_attachments = folder_path + "\\" + "Attachments";
                        string[] attachments;
                        if (Directory.Exists(message_attachments))
                        {
                            attachments = Directory.GetFiles(message_attachments);
                            if (attachments.Length > 0)
                            {
                                string attachment_conversion_path = folder_path + "\\" + "Not_Converted_Attachments";
                                // The helper receives every attachment collected for the whole
                                // folder in one call.
                                helpers.convert_attachments_to_pdf(attachments, attachment_conversion_path);
                            }
                        }
                    }
                }
            }

            // Each child's relative path is this one's extended by the display name and a
            // backslash.
            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                convert_to_pdf(subFolder, directory_path + login_folder_info.DisplayName + "\\", file_extension, mainForm);
            }
        }

        /// <summary>
        /// Copies every checked folder, of any type, into the given PersonalStorage under a
        /// matching subfolder path of its root, then recurses into all children with the path
        /// extended by a backslash. Contacts, appointments and tasks are added as MAPI items. Mail
        /// is converted from the fetched MailMessage to a MapiMessage, with its read state carried
        /// over. The storage is passed in by the caller, and this method only adds folders and
        /// items to it.
        /// </summary>
        public static void convert_to_pst(TreeNode treeNode, string directory_path, PersonalStorage personalStorage, frmMain mainForm)
        {
            string folder_uri = treeNode.Name;
            ExchangeFolderInfo login_folder_info = global_var.login_ews_client.GetFolderInfo(folder_uri);
            // folder_path is relative to the PST root; with an empty directory_path, Inbox and its
            // child Sent give Inbox and Inbox\Sent.
            string folder_path = directory_path + login_folder_info.DisplayName;

            if (treeNode.Checked)
            {
                FolderInfo pst_destination_folder_info;

                if (login_folder_info.FolderType == ExchangeFolderType.Contact)
                {
                    // For typed folders, backslashes become forward slashes before AddSubFolder is
                    // called with true. The new folder's container class is then set to
                    // IPF.Contact, the MAPI class for contact folders.
                    string pst_folder_path = folder_path.Replace("\\", "/");
                    pst_destination_folder_info = personalStorage.RootFolder.AddSubFolder(pst_folder_path, true);
                    pst_destination_folder_info.ChangeContainerClass("IPF.Contact");
                }
                else if (login_folder_info.FolderType == ExchangeFolderType.Appointment)
                {
                    string pst_folder_path = folder_path.Replace("\\", "/");
                    pst_destination_folder_info = personalStorage.RootFolder.AddSubFolder(pst_folder_path, true);
                    pst_destination_folder_info.ChangeContainerClass("IPF.Appointment");
                }
                else if (login_folder_info.FolderType == ExchangeFolderType.Task)
                {
                    string pst_folder_path = folder_path.Replace("\\", "/");
                    pst_destination_folder_info = personalStorage.RootFolder.AddSubFolder(pst_folder_path, true);
                    pst_destination_folder_info.ChangeContainerClass("IPF.Task");
                }
                else
                {
                    // Mail folders pass folder_path with its backslashes unchanged and get no
                    // ChangeContainerClass call.
                    pst_destination_folder_info = personalStorage.RootFolder.AddSubFolder(folder_path, true);
                }

                int message_num = 1;
                int total_message_count;
                if (global_var.license_demo) { total_message_count = 20; } else { total_message_count = login_folder_info.TotalCount; }
                ExchangeMessageInfoCollection messageCollection = global_var.login_ews_client.ListMessages(folder_uri, total_message_count);
                foreach (ExchangeMessageInfo message_info in messageCollection)
                {
                    try
                    {
                        if (global_var.stop_conversion_flag) return;
                        string message_uri = message_info.UniqueUri;
                        // As in convert_to_exchange, typed items are taken only when the folder
                        // type and item type match, and other non-message items are skipped
                        // uncounted.
                        if (login_folder_info.FolderType == ExchangeFolderType.Contact && message_info.MessageInfoType == MessageInfoType.Contact)
                        {
                            MapiContact contact = (MapiContact)global_var.login_ews_client.GetContact(message_uri);
                            pst_destination_folder_info.AddMapiMessageItem(contact);
                            mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                            message_num++;
                        }
                        else if (login_folder_info.FolderType == ExchangeFolderType.Appointment && message_info.MessageInfoType == MessageInfoType.Appointment)
                        {
                            // Appointments and tasks are fetched as MapiMessage through FetchItem
                            // and added as generic MAPI items; contacts go through GetContact and
                            // a cast.
                            MapiMessage appointment = global_var.login_ews_client.FetchItem(message_uri);
                            pst_destination_folder_info.AddMapiMessageItem(appointment);
                            mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                            message_num++;
                        }
                        else if (login_folder_info.FolderType == ExchangeFolderType.Task && message_info.MessageInfoType == MessageInfoType.Task)
                        {
                            MapiMessage task = global_var.login_ews_client.FetchItem(message_uri);
                            pst_destination_folder_info.AddMapiMessageItem(task);
                            mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                            message_num++;
                        }
                        else if (message_info.MessageInfoType == MessageInfoType.Message)
                        {                            
                            // Read state comes from the listing entry, because the conversion
                            // below starts from the fetched MailMessage.
                            bool message_read_flag = message_info.IsRead;
                            MailMessage message_obj = global_var.login_ews_client.FetchMessage(message_uri);
                            if (helpers.get_message_should_be_added_flag_using_message(message_obj))
                            {
                                // The MailMessage is converted to a MapiMessage before AddMessage
                                // stores it.
                                MapiMessage message = MapiMessage.FromMailMessage(message_obj);
                                if (message_read_flag)
                                {
                                    // MSGFLAG_READ is ORed into the existing flags only for read
                                    // messages; unread ones keep the flags the conversion
                                    // produced.
                                    message.SetMessageFlags(message.Flags | MapiMessageFlags.MSGFLAG_READ);
                                }
                                pst_destination_folder_info.AddMessage(message);
                                
                                mainForm.statusLabel.Invoke(new Action(() => mainForm.statusLabel.Text = string.Format("{0}: {1} items converted.", folder_path, message_num.ToString())));
                                message_num++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.IO.File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    }
                }
                System.IO.File.AppendAllText(global_var.log_file_path, "Folder Path: " + folder_path + Environment.NewLine + "Items Converted: " + (message_num - 1).ToString() + "/" + login_folder_info.TotalCount + Environment.NewLine);
            }

            foreach (TreeNode subFolder in treeNode.Nodes)
            {
                // Children get this folder's relative path plus a backslash, so the PST hierarchy
                // mirrors the tree.
                convert_to_pst(subFolder, folder_path + "\\", personalStorage, mainForm);
            }
        }
    }
}
