/*
 * Logs in to a source mailbox over IMAP or Exchange Web Services with Aspose.Email, shows its
 * folders as a checkable tree, and on Start copies them to files or to a second account. The
 * constructor fills the lists from global_var. login stores the source connection and settings in
 * global_var. Start runs get_start_mistake, then prepare_backup, which copies the screen's
 * choices, filters, backup connection, log paths and converters into global_var, and then
 * run_backup on a background thread. run_backup passes each top node to a Convertion_Imap or
 * Convertion_Ews method. All these steps share state only through the static global_var, so Login
 * has to run before Start, and prepare_backup before run_backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Storage.Pst;
using NReco.PdfGenerator;
using SautinSoft;

namespace All_Mail_Backup_V2
{
    /// <summary>
    /// The main window: the source account's login and folder tree, the saving option, the
    /// selective backup filters, and Start and Stop.
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// The naming patterns that helpers.get_email_file_name knows.
        /// </summary>
        private static readonly string[] file_naming_options = { "Subject", "Subject + Date(DD-MM-YYYY)", "From + Subject +Date(YYYY-MM-DD)", "Date(DD-MM-YYYY) + From + Subject", "Date(YYYY-MM-DD) + From + Subject", "Date(MM-DD-YYYY) + From + Subject", "Date(YYYY-MM-DD) + Subject" };

        /// <summary>
        /// The list texts added here are later compared as exact strings with
        /// global_var.imap_clients, global_var.ews_clients, saving_options_with_naming and the
        /// literal cases in run_backup, so an entry's wording decides how it is handled.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
            Text = global_var.product_name + " " + global_var.product_version;

            List<string> source_clients = new List<string>(global_var.email_source_options_client);
            source_clients.AddRange(global_var.email_source_options_client_server);
            source_clients.Add(global_var.email_source_option_client_o365);
            source_clients.Add(global_var.email_source_option_client_aws);
            source_clients.AddRange(global_var.email_source_option_clients_imap);
            source_clients.Add(global_var.email_source_option_client_hostgator);
            cmbSourceClient.Items.AddRange(source_clients.ToArray());

            List<string> saving_options = new List<string>(global_var.saving_options_without_naming);
            saving_options.AddRange(global_var.saving_options_with_naming);
            saving_options.AddRange(global_var.saving_options_client);
            saving_options.Add(global_var.saving_option_client_o365);
            saving_options.Add(global_var.saving_option_client_aws);
            saving_options.AddRange(global_var.saving_options_client_server);
            saving_options.AddRange(global_var.saving_option_clients_imap);
            cmbSavingOption.Items.AddRange(saving_options.ToArray());

            cmbFileNaming.Items.AddRange(file_naming_options);
            cmbFileNaming.SelectedIndex = 0;
            cmbPdfOption.SelectedIndex = 0;
            cmbAttachmentsOption.SelectedIndex = 0;
            // Moving SelectedIndex from -1 to 0 raises SelectedIndexChanged. The source and saving
            // handlers therefore run once at startup, prefilling the source server and setting
            // which saving controls are enabled. For that reason these lines come after the
            // Items.AddRange calls.
            cmbSourceClient.SelectedIndex = 0;
            cmbSavingOption.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the server and port from the maps where the client has an entry; IMAP kinds
        /// without one get the usual port 993.
        /// </summary>
        private static void prefill_server(string client, TextBox server, TextBox port)
        {
            // Both boxes are always overwritten. A client with no URL entry clears the server box,
            // so changing the selection discards anything typed for the previous one.
            string url;
            int imap_port;
            server.Text = global_var.email_client_domain_url_map.TryGetValue(client, out url) ? url : "";
            if (global_var.email_client_imap_port_map.TryGetValue(client, out imap_port))
            {
                port.Text = imap_port.ToString();
            }
            else
            {
                // For example, an IMAP kind that has a URL entry but no port entry gets "993". A
                // kind that is in neither map and is not IMAP gets empty server and port boxes.
                port.Text = global_var.imap_clients.Contains(client) ? "993" : "";
            }
        }

        private static int get_port(TextBox port)
        {
            // When TryParse fails, value is left at 0. A blank or non-numeric port such as "" or
            // "abc" becomes 0, while " 143 " becomes 143 after Trim. The 0 is passed on to the
            // connection as it is.
            int value;
            int.TryParse(port.Text.Trim(), out value);
            return value;
        }

        private static ImapClient create_imap_client(string server, int port, string email, string password)
        {
            // Only port 993 selects implicit SSL. Every other port, including 0 from an unreadable
            // box, uses SecurityOptions.Auto.
            return new ImapClient(server, port, email, password, port == 993 ? SecurityOptions.SSLImplicit : SecurityOptions.Auto);
        }

        private void cmbSourceClient_SelectedIndexChanged(object sender, EventArgs e)
        {
            prefill_server(cmbSourceClient.Text, txtSourceServer, txtSourcePort);
        }

        private void cmbSavingOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            // to_account is true for IMAP or Exchange kinds. Those write to a second mailbox, so
            // the destination folder is disabled and the backup login fields are enabled instead.
            // The PDF choices are enabled only when the text is exactly "PDF".
            string option = cmbSavingOption.Text;
            bool to_account = global_var.imap_clients.Contains(option) || global_var.ews_clients.Contains(option);
            txtDestination.Enabled = btnBrowse.Enabled = !to_account;
            cmbFileNaming.Enabled = global_var.saving_options_with_naming.Contains(option);
            cmbPdfOption.Enabled = cmbAttachmentsOption.Enabled = option == "PDF";
            txtBackupEmail.Enabled = txtBackupPassword.Enabled = txtBackupServer.Enabled = txtBackupPort.Enabled = chkSaveDefFolder.Enabled = to_account;
            // Prefilling happens only for account kinds, so choosing a file format keeps whatever
            // the backup boxes held before.
            if (to_account)
            {
                prefill_server(option, txtBackupServer, txtBackupPort);
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtDestination.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The mistake that keeps Login from running, or null.
        /// </summary>
        public string get_login_mistake()
        {
            // The address is trimmed and the password is not, so a password made only of spaces
            // passes this check.
            if (txtSourceEmail.Text.Trim() == "" || txtSourcePassword.Text == "")
            {
                return "Please enter the email address and the password.";
            }
            return null;
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            string mistake = get_login_mistake();
            if (mistake != null)
            {
                MessageBox.Show(mistake, global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Any exception from login, such as a connection, authentication or listing failure,
            // is shown and ends the handler. The status line changes only on success.
            try
            {
                login();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Login failed: " + ex.Message, global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            statusLabel.Text = "Logged in as " + global_var.login_email_addr + ". Check the folders to back up.";
        }

        /// <summary>
        /// Logs in to the source account of the screen and fills the folder tree: IMAP folders
        /// nested by the server's delimiter with the full path as node Name, Exchange folders
        /// under the mailbox root with the folder's uri as node Name.
        /// </summary>
        public void login()
        {
            string client = cmbSourceClient.Text;
            string email = txtSourceEmail.Text.Trim();
            string password = txtSourcePassword.Text;
            string server = txtSourceServer.Text.Trim();
            int port = get_port(txtSourcePort);

            // The tree is cleared before connecting. If the connection then throws, the tree stays
            // empty while global_var still holds the previous login's values.
            tvFolders.Nodes.Clear();
            // Any client that is not in imap_clients takes the Exchange branch.
            if (global_var.imap_clients.Contains(client))
            {
                ImapClient imap_client = create_imap_client(server, port, email, password);
                // Folders are listed before the client is stored, so a throw here leaves
                // global_var.login_imap_client as it was.
                ImapFolderInfoCollection folders = imap_client.ListFolders();
                global_var.login_imap_client = imap_client;
                // An empty delimiter is stored as null, which makes add_imap_node put every listed
                // path at the top level as one node.
                global_var.login_imap_delim = imap_client.Delimiter == "" ? null : imap_client.Delimiter;
                foreach (ImapFolderInfo folder in folders)
                {
                    add_imap_node(folder.Name);
                }
            }
            else
            {
                IEWSClient ews_client = EWSClient.GetEWSClient(server, email, password);
                global_var.login_ews_client = ews_client;
                global_var.login_root_uri = ews_client.MailboxInfo.RootUri;
                global_var.login_contacts_uri = ews_client.MailboxInfo.ContactsUri;
                global_var.login_calendar_uri = ews_client.MailboxInfo.CalendarUri;
                global_var.login_tasks_uri = ews_client.MailboxInfo.TasksUri;
                add_ews_nodes(ews_client, global_var.login_root_uri, tvFolders.Nodes);
            }
            // These are set only after the connection and folder listing succeeded. run_backup
            // reads login_email_client to choose the Exchange or IMAP conversion methods, and
            // login_email_addr to name the PST file and the backup top folder.
            global_var.login_email_client = client;
            global_var.login_email_addr = email;
            global_var.login_passwd = password;
            global_var.login_domain_url = server;
            global_var.login_imap_port = port;
        }

        /// <summary>
        /// Builds one node per path segment, keyed by the path so far and labelled with the
        /// segment. For example, with delimiter "/" the path "INBOX/Work/Old" gives nodes keyed
        /// "INBOX", "INBOX/Work" and "INBOX/Work/Old", labelled "INBOX", "Work" and "Old".
        /// </summary>
        private void add_imap_node(string imap_path)
        {
            TreeNodeCollection nodes = tvFolders.Nodes;
            string[] parts = global_var.login_imap_delim == null ? new string[] { imap_path } : imap_path.Split(global_var.login_imap_delim[0]);
            string path = "";
            foreach (string part in parts)
            {
                path = path == "" ? part : path + global_var.login_imap_delim + part;
                // ContainsKey searches only the current level. A parent created earlier, whether
                // listed or made from a child's path, is reused instead of added twice.
                TreeNode node = nodes.ContainsKey(path) ? nodes[path] : nodes.Add(path, part);
                nodes = node.Nodes;
            }
        }

        /// <summary>
        /// Recurses depth-first with one ListSubFolders call per folder. Each node is keyed by the
        /// folder's Uri and shows its DisplayName, so sibling folders with the same name still get
        /// distinct keys.
        /// </summary>
        private static void add_ews_nodes(IEWSClient client, string folder_uri, TreeNodeCollection nodes)
        {
            foreach (ExchangeFolderInfo folder in client.ListSubFolders(folder_uri))
            {
                add_ews_nodes(client, folder.Uri, nodes.Add(folder.Uri, folder.DisplayName).Nodes);
            }
        }

        private static bool any_node_checked(TreeNodeCollection nodes)
        {
            // Searches every depth and stops at the first checked node. A checked child under an
            // unchecked parent counts, and an empty tree gives false.
            return nodes.Cast<TreeNode>().Any(node => node.Checked || any_node_checked(node.Nodes));
        }

        /// <summary>
        /// The mistake that keeps Start from running, or null.
        /// </summary>
        public string get_start_mistake()
        {
            string option = cmbSavingOption.Text;
            // The folder check comes first, so with nothing checked this message wins over any
            // missing field. Account kinds then require only the backup address and password, not
            // the server or port. File kinds require a non-blank destination, but whether that
            // folder exists is not checked.
            if (!any_node_checked(tvFolders.Nodes))
            {
                return "Please check at least one folder to back up.";
            }
            if (global_var.imap_clients.Contains(option) || global_var.ews_clients.Contains(option))
            {
                if (txtBackupEmail.Text.Trim() == "" || txtBackupPassword.Text == "")
                {
                    return "Please enter the backup account's email address and password.";
                }
            }
            else if (txtDestination.Text.Trim() == "")
            {
                return "Please choose a destination folder.";
            }
            return null;
        }

        /// <summary>
        /// Stores the screen's choices and filters in global_var, logs in to the backup account
        /// for an IMAP or Exchange kind, and prepares the logs and the PDF converters.
        /// </summary>
        public void prepare_backup()
        {
            string option = cmbSavingOption.Text;
            global_var.selected_saving_option = option;
            global_var.selected_file_naming_option = cmbFileNaming.Text;
            global_var.destination_path = txtDestination.Text.Trim();
            // The PDF and attachment choices are stored as indexes, 0 to 1 and 0 to 3, in the
            // order the designer listed their texts.
            global_var.saving_pdf_option = cmbPdfOption.SelectedIndex;
            global_var.attachments_option = cmbAttachmentsOption.SelectedIndex;
            global_var.save_msgs_def_folder = chkSaveDefFolder.Checked;

            // Each filter's value is stored whether or not its box is checked. The flags decide
            // whether the values are used.
            global_var.date_selective_backup_filter = chkDateFilter.Checked;
            // .Date drops the time of day, so both bounds are midnight of the chosen days.
            global_var.from_date_value = dtpFromDate.Value.Date;
            global_var.to_date_value = dtpToDate.Value.Date;
            global_var.from_selective_backup_filter = chkFromFilter.Checked;
            // The From and To texts are trimmed and lowercased. The subject is lowercased but not
            // trimmed, so leading or trailing spaces stay part of it.
            global_var.from_value = txtFromFilter.Text.Trim().ToLower();
            global_var.to_selective_backup_filter = chkToFilter.Checked;
            global_var.to_value = txtToFilter.Text.Trim().ToLower();
            global_var.subject_selective_backup_filter = chkSubjectFilter.Checked;
            global_var.subject_value = txtSubjectFilter.Text.ToLower();

            string server = txtBackupServer.Text.Trim();
            int port = get_port(txtBackupPort);
            if (global_var.imap_clients.Contains(option))
            {
                ImapClient imap_client = create_imap_client(server, port, txtBackupEmail.Text.Trim(), txtBackupPassword.Text);
                // The login side turns an empty delimiter into null. Here the delimiter stays a
                // string, and emptiness is recorded in backup_imap_flat instead.
                global_var.backup_imap_delim = imap_client.Delimiter;
                global_var.backup_imap_flat = global_var.backup_imap_delim == "";
                global_var.backup_imap_client = imap_client;
            }
            else if (global_var.ews_clients.Contains(option))
            {
                IEWSClient ews_client = EWSClient.GetEWSClient(server, txtBackupEmail.Text.Trim(), txtBackupPassword.Text);
                global_var.backup_ews_client = ews_client;
                global_var.backup_root_uri = ews_client.MailboxInfo.RootUri;
                global_var.backup_contacts_uri = ews_client.MailboxInfo.ContactsUri;
                global_var.backup_calendar_uri = ews_client.MailboxInfo.CalendarUri;
                global_var.backup_tasks_uri = ews_client.MailboxInfo.TasksUri;
            }
            global_var.backup_email = txtBackupEmail.Text.Trim();
            global_var.backup_passwd = txtBackupPassword.Text;
            global_var.backup_domain_url = server;
            global_var.backup_imap_port = port;

            // CreateDirectory does nothing if the folder already exists. The stamp has one-second
            // resolution, and the files are written with AppendAllText, so two Starts in the same
            // second append to the same pair of files.
            string log_folder_path = Path.GetTempPath() + global_var.product_folder_name;
            Directory.CreateDirectory(log_folder_path);
            string stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            global_var.log_file_path = log_folder_path + Path.DirectorySeparatorChar + "log_" + stamp + ".txt";
            global_var.error_log_file_path = log_folder_path + Path.DirectorySeparatorChar + "error_log_" + stamp + ".txt";
            File.AppendAllText(global_var.log_file_path, global_var.product_name + ": " + global_var.login_email_addr + " to " + option + Environment.NewLine);

            // Fresh converter objects are made on every Start. The stop flag is reset last, so a
            // Stop clicked before this point is forgotten.
            global_var.html_to_pdf_obj = new HtmlToPdfConverter();
            global_var.pdf_vision_obj = new PdfVision();
            global_var.use_office_obj = new UseOffice();
            global_var.stop_conversion_flag = false;
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            string mistake = get_start_mistake();
            if (mistake != null)
            {
                MessageBox.Show(mistake, global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Any exception from prepare_backup is reported as a backup login failure. That
            // includes a failure creating the log folder or file.
            try
            {
                prepare_backup();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Login to the backup account failed: " + ex.Message, global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Only Start is disabled while the worker runs. Stop stays usable and only sets the
            // flag.
            btnStart.Enabled = false;
            statusLabel.Text = "Backup started.";
            Thread worker = new Thread(() =>
            {
                string end_message;
                try
                {
                    run_backup();
                    // The flag decides the wording. A run that Stop broke off still counts as
                    // ending without an error.
                    end_message = global_var.stop_conversion_flag ? "Backup stopped." : "Backup finished.";
                }
                catch (Exception ex)
                {
                    // The exception text goes to the error log, and the user sees only that file's
                    // path.
                    File.AppendAllText(global_var.error_log_file_path, "Backup Worker-" + Environment.NewLine + DateTime.Now.ToString("dd-MM-yyyy_hh-mm") + Environment.NewLine + ex + Environment.NewLine);
                    end_message = "Backup ended with an error, see " + global_var.error_log_file_path + ".";
                }
                end_message = end_message + " Log: " + global_var.log_file_path;
                // BeginInvoke moves the status update, the button re-enable and the message box
                // onto the form's UI thread. IsBackground means closing the form does not wait for
                // the worker.
                BeginInvoke((Action)(() =>
                {
                    statusLabel.Text = end_message;
                    btnStart.Enabled = true;
                    MessageBox.Show(end_message, global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }));
            });
            worker.IsBackground = true;
            worker.Start();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // run_backup checks this flag before each top node, so the node being converted when
            // Stop is clicked is still passed to its conversion method.
            global_var.stop_conversion_flag = true;
        }

        /// <summary>
        /// Backs up the checked folders of the tree as prepare_backup set it up, calling for each
        /// top node the Convertion_Imap or Convertion_Ews method of the saving option.
        /// </summary>
        public void run_backup()
        {
            string option = global_var.selected_saving_option;
            bool ews_source = global_var.ews_clients.Contains(global_var.login_email_client);
            // Only these six formats have a fixed extension. Other options are looked up in
            // saving_option_file_ext_map, with a dot added in front. An option found in neither
            // map, such as an account kind, leaves file_extension null.
            Dictionary<string, string> file_extension_map = new Dictionary<string, string>()
            {
                { "MSG", global_var.msg_file_extension },
                { "EML", global_var.eml_file_extension },
                { "EMLX", global_var.emlx_file_extension },
                { "HTML", global_var.html_file_extension },
                { "MHTML", global_var.mhtml_file_extension },
                { "PDF", global_var.pdf_file_extension }
            };
            string file_extension;
            if (!file_extension_map.TryGetValue(option, out file_extension) && global_var.saving_option_file_ext_map.ContainsKey(option))
            {
                file_extension = "." + global_var.saving_option_file_ext_map[option];
            }

            PersonalStorage personal_storage = null;
            // One PST file is made per run, in the destination folder, named after the login
            // address with the looked-up extension. Every top node writes into it, and it is
            // disposed only after the loop.
            if (option == "PST (MS Outlook)")
            {
                personal_storage = PersonalStorage.Create(global_var.destination_path + Path.DirectorySeparatorChar + global_var.login_email_addr + file_extension);
            }
            string imap_initial_path = global_var.save_msgs_def_folder ? "" : global_var.login_email_addr + global_var.backup_imap_delim;
            string ews_directory_path = global_var.save_msgs_def_folder ? "" : global_var.login_email_addr + global_var.ews_folder_separator;

            // Only top-level nodes are iterated, and every one is passed whether or not it is
            // checked. Each call receives the whole node.
            foreach (TreeNode node in tvFolders.Nodes)
            {
                if (global_var.stop_conversion_flag)
                {
                    break;
                }
                // The source kind is decided by whether the login client is in ews_clients. Every
                // other client takes the IMAP branch.
                if (ews_source)
                {
                    switch (option)
                    {
                        case "MSG": Convertion_Ews.convert_to_msg(node, "", file_extension, this); break;
                        case "EML": Convertion_Ews.convert_to_eml(node, "", file_extension, this); break;
                        case "EMLX": Convertion_Ews.convert_to_emlx(node, "", file_extension, this); break;
                        case "HTML": Convertion_Ews.convert_to_html(node, "", file_extension, this); break;
                        case "MHTML": Convertion_Ews.convert_to_mhtml(node, "", file_extension, this); break;
                        case "MBOX": Convertion_Ews.convert_to_mbox(node, "", file_extension, this); break;
                        case "PDF": Convertion_Ews.convert_to_pdf(node, "", file_extension, this); break;
                        case "PST (MS Outlook)": Convertion_Ews.convert_to_pst(node, "", personal_storage, this); break;
                        // An option that is not a file format goes to the IMAP copy if it is an
                        // IMAP kind. Every other option is handled as an Exchange target.
                        default:
                            if (global_var.imap_clients.Contains(option))
                            {
                                Convertion_Ews.convert_to_imap(node, "", imap_initial_path, this);
                            }
                            else
                            {
                                Convertion_Ews.convert_to_exchange(node, ews_directory_path, global_var.login_email_addr, this);
                            }
                            break;
                    }
                }
                else
                {
                    switch (option)
                    {
                        case "MSG": Convertion_Imap.convert_to_msg(node, file_extension, this); break;
                        case "EML": Convertion_Imap.convert_to_eml(node, file_extension, this); break;
                        case "EMLX": Convertion_Imap.convert_to_emlx(node, file_extension, this); break;
                        case "HTML": Convertion_Imap.convert_to_html(node, file_extension, this); break;
                        case "MHTML": Convertion_Imap.convert_to_mhtml(node, file_extension, this); break;
                        case "MBOX": Convertion_Imap.convert_to_mbox(node, file_extension, this); break;
                        case "PDF": Convertion_Imap.convert_to_pdf(node, file_extension, this); break;
                        case "PST (MS Outlook)": Convertion_Imap.convert_to_pst(node, personal_storage, this); break;
                        default:
                            if (global_var.imap_clients.Contains(option))
                            {
                                Convertion_Imap.convert_to_imap(node, imap_initial_path, this);
                            }
                            else
                            {
                                Convertion_Imap.convert_to_exchange(node, this);
                            }
                            break;
                    }
                }
            }

            // personal_storage is non-null only for the PST option. It is disposed after the loop
            // ends, either normally or through Stop's break.
            if (personal_storage != null)
            {
                personal_storage.Dispose();
            }
        }
    }
}
