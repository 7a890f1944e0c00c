/*
 * Holds the program's shared state as static fields of one class: fixed lists of mail services and
 * save formats, maps from a service name to its IMAP host and port, and the settings of the
 * current run. Any code can read or change any field. The helpers class reads the filter, naming,
 * IMAP delimiter and converter fields directly, so those must be set before its methods run. The
 * login_ and backup_ fields form two parallel sets, one per account, each with its own client,
 * credentials, host, port and folder URIs.
 */
using System;
using System.Collections.Generic;
using NReco.PdfGenerator;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Storage.Pst;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using SautinSoft;
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange.WebService;

namespace All_Mail_Backup_V2
{
    public class global_var
    {
        public static string product_name = "BelvoTo All-Mail Backup";
        public static string product_version = "v5.0";
        public static string product_folder_name = "BelvoToAllMailBackup";
        public static ImapClient login_imap_client;
        public static IEWSClient login_ews_client;
        /// <summary>
        /// create_imap_folder_hierarchy checks for and creates folders through this client, so it
        /// must be connected before that method is called.
        /// </summary>
        public static ImapClient backup_imap_client;
        public static IEWSClient backup_ews_client;
        /// <summary>
        /// These display strings also serve as keys. The same names appear in
        /// email_client_domain_url_map, email_client_imap_port_map, imap_clients and ews_clients,
        /// so a name must be spelled the same everywhere or the lookups miss it.
        /// </summary>
        public static List<string> email_source_options_client = new List<string>(new string[] { "Gmail", "G Suite", "Yahoo Mail", "Outlook.com", "Hotmail", "Zoho Mail", "Mail.com", "Mail.ru", "Mail2World", "Shaw Mail", "Smarter Mail", "Fastmail", "GoDaddy", "IceWarp Cloud", "AOL", "Rackspace", "Rogers", "Usa.com", "1&1 mail", "Yandex", "Windstream", "Comcast", "Cox Mail", "Charter Mail", "Century Link", "AT&T", "EarthLink", "Telstra" });
        public static List<string> email_source_options_client_server = new List<string>(new string[] { "Exchange Server", "Hosted Exchange Server" });
        public static string email_source_option_client_aws = "Amazon Workmail";
        public static string email_source_option_client_o365 = "Office 365";
        /// <summary>
        /// saving_option_clients_imap holds the same nine entries. "FTP Email Accounts" is also
        /// stored on its own in email_source_option_client_ftp.
        /// </summary>
        public static List<string> email_source_option_clients_imap = new List<string>(new string[] { "IMAP Server", "BlueHost", "DreamHost", "FTP Email Accounts", "Horde Webmail", "HostMonster", "MWeb Webmail", "RoundCube Webmail", "SquirrelMail Webmail" });
        public static string email_source_option_client_hostgator = "HostGator";
        public static string email_source_option_client_ftp = "FTP Email Accounts";
        public static List<string> saving_options_client = new List<string>(new string[] { "Gmail", "G Suite", "Yahoo Mail", "Outlook.com", "Hotmail" });
        public static List<string> saving_options_without_naming = new List<string>(new string[] { "PST (MS Outlook)", "MBOX" });
        public static List<string> saving_options_with_naming = new List<string>(new string[] { "MSG", "EML", "EMLX", "HTML", "MHTML", "PDF" });
        public static string saving_option_client_aws = "Amazon Workmail";
        public static string saving_option_client_o365 = "Office 365";
        public static List<string> saving_option_clients_imap = new List<string>(new string[] { "IMAP Server", "BlueHost", "DreamHost", "FTP Email Accounts", "Horde Webmail", "HostMonster", "MWeb Webmail", "RoundCube Webmail", "SquirrelMail Webmail" });
        public static List<string> saving_options_client_server = new List<string>(new string[] { "Exchange Server", "Hosted Exchange Server" });
        /// <summary>
        /// Covers just the two entries of saving_options_without_naming. These extensions have no
        /// leading dot, unlike the *_file_extension fields further down.
        /// </summary>
        public static Dictionary<string, string> saving_option_file_ext_map = new Dictionary<string, string>()
        {
            { "PST (MS Outlook)", "pst" },
            { "MBOX", "mbox" }
        };
        /// <summary>
        /// Decides the protocol: a name listed here is reached over IMAP and a name in ews_clients
        /// over EWS. The two lists share no entry.
        /// </summary>
        public static List<string> imap_clients = new List<string>(new string[] { "Gmail", "G Suite", "Yahoo Mail", "IMAP Server", "BlueHost", "DreamHost", "FTP Email Accounts", "Horde Webmail", "HostMonster", "MWeb Webmail", "RoundCube Webmail", "SquirrelMail Webmail", "Zoho Mail", "Mail.com", "Mail.ru", "Mail2World", "Shaw Mail", "Smarter Mail", "Fastmail", "HostGator", "GoDaddy", "IceWarp Cloud", "AOL", "Rackspace", "Rogers", "Usa.com", "1&1 mail", "Yandex", "Windstream", "Comcast", "Cox Mail", "Charter Mail", "Century Link", "AT&T", "EarthLink", "Telstra" });
        public static List<string> ews_clients = new List<string>(new string[] { "Office 365", "Outlook.com", "Exchange Server", "Hosted Exchange Server", "Hotmail", "Amazon Workmail" });
        /// <summary>
        /// Lists only services with a fixed host. Names such as "IMAP Server", "BlueHost" or
        /// "HostGator" have no key here, and indexing the dictionary with them throws
        /// KeyNotFoundException, so such lookups go through ContainsKey or TryGetValue.
        /// </summary>
        public static Dictionary<string, string> email_client_domain_url_map = new Dictionary<string, string>()
            {
                { "Gmail", "imap.gmail.com" },
                { "G Suite", "imap.gmail.com" },
                { "Yahoo Mail", "imap.mail.yahoo.com" },
                { "Outlook.com", "outlook.office365.com" },
                { "Hotmail", "outlook.office365.com" },
                { "Zoho Mail", "imap.zoho.com" },
                { "Fastmail", "imap.fastmail.com" },
                { "AOL", "imap.aol.com" },
                { "Mail.com", "imap.mail.com" },
                { "Mail.ru", "imap.mail.com" },
                { "Mail2World", "imap.mail.com" },
                { "Shaw Mail", "imap.shaw.ca" },
                { "Smarter Mail", "smart.securembox.com" },
                { "Rackspace", "secure.emailsrvr.com" },
                { "Rogers", "imap.mail.yahoo.com" },
                { "Usa.com", "imap.mail.com" },
                { "1&1 mail", "imap.1and1.com" },
                { "Yandex", "imap.yandex.ru" },
                { "Windstream", "imap.windstream.net" },
                { "Comcast", "imap.comcast.net" },
                { "Cox Mail", "imap.cox.net" },
                { "Charter Mail", "imap.charter.net" },
                { "Century Link", "mail.centurylink.net" },
                { "AT&T", "imap.mail.att.net" },
                { "EarthLink", "imap.earthlink.net" },
                { "Telstra", "imap.telstra.com" }
            };
        /// <summary>
        /// 993 is the standard port for IMAP over TLS and 143 the standard port for plain IMAP.
        /// Outlook.com and Hotmail have a host in the map above but no port here.
        /// </summary>
        public static Dictionary<string, int> email_client_imap_port_map = new Dictionary<string, int>()
        {
            { "Gmail", 993 },
            { "G Suite", 993 },
            { "Yahoo Mail", 993 },
            { "Zoho Mail", 993 },
            { "Fastmail", 993 },
            { "AOL", 993 },
            { "Mail.com", 993 },
            { "Mail.ru", 993 },
            { "Mail2World", 993 },
            { "Shaw Mail", 993 },
            { "Smarter Mail", 993 },
            { "Rackspace", 993 },
            { "Rogers", 993 },
            { "Usa.com", 993 },
            { "1&1 mail", 993 },
            { "Yandex", 993 },
            { "Windstream", 993 },
            { "Comcast", 993 },
            { "Cox Mail", 993 },
            { "Charter Mail", 143 },
            { "Century Link", 993 },
            { "AT&T", 993 },
            { "EarthLink", 143 },
            { "Telstra", 993 }
        };
        /// <summary>
        /// A subset of save targets: four per-message formats, the two single-file formats and
        /// three mail services.
        /// </summary>
        public static List<string> personal_saving_options = new List<string>(new string[] { "MSG", "EML", "HTML", "MHTML", "PST (MS Outlook)", "MBOX", "Outlook.com", "Gmail", "Yahoo Mail" });
        public static string login_email_client;
        public static string login_imap_delim;
        public static string error_log_file_path;
        public static string log_file_path;
        public static bool login_admin;

        public static string login_email_addr;
        public static string login_passwd;
        public static string login_domain_url;
        public static int login_imap_port;

        public static List<string> ews_admin_users;

        public static bool ews_save_mails;
        public static bool ews_save_contacts;
        public static bool ews_save_calendars;
        public static bool ews_save_tasks;

        /// <summary>
        /// Each filter flag enables one check in helpers.get_message_should_be_added_flag. A
        /// message is kept only if it passes every enabled check, and with all four flags false
        /// every message passes.
        /// </summary>
        public static bool date_selective_backup_filter;
        public static bool from_selective_backup_filter;
        public static bool to_selective_backup_filter;
        public static bool subject_selective_backup_filter;
        /// <summary>
        /// Both bounds are inclusive and are compared with the message date truncated to midnight.
        /// A from_date_value that carries a time of day therefore excludes messages sent on that
        /// same day.
        /// </summary>
        public static DateTime from_date_value;
        public static DateTime to_date_value;
        /// <summary>
        /// Compared for exact equality with lower-cased sender and recipient addresses, so a value
        /// containing an upper-case letter never matches.
        /// </summary>
        public static string from_value;
        public static string to_value;
        /// <summary>
        /// Tested as a case-sensitive substring of the lower-cased subject, so it matches only when
        /// written in lower case.
        /// </summary>
        public static string subject_value;
        public static bool license_demo;
        public static string key_license_type;
        public static string allowed_email_client;
        public static bool stop_conversion_flag;
        public static bool any_node_checked;

        public static string selected_saving_option;
        /// <summary>
        /// Must equal one of the seven option strings in helpers.get_email_file_name character for
        /// character. Any other value yields an empty name, and the saved file is then called just
        /// "[n]" plus its extension.
        /// </summary>
        public static string selected_file_naming_option;
        public static string destination_path;

        public static string backup_email;
        public static string backup_passwd;
        public static bool save_msgs_def_folder;
        public static bool backup_admin;
        public static string backup_domain_url;
        public static int backup_imap_port;
        /// <summary>
        /// Only the first character is used to split folder paths in create_imap_folder_hierarchy,
        /// but the whole string is used when joining them again.
        /// </summary>
        public static string backup_imap_delim;
        /// <summary>
        /// When true, create_imap_folder_hierarchy creates the full path as a single folder name
        /// and does not build parent folders.
        /// </summary>
        public static bool backup_imap_flat;

        public static List<TreeNodeCollection> login_folder_node_colls;
        public static List<string> login_folder_names;

        public static bool separate_pst_per_user;
        public static bool conversion_status;
        public static string conversion_destination_folder;
        /// <summary>
        /// A const, so the value 20 is compiled into each place that uses it.
        /// </summary>
        public const int demo_item_count = 20;

        //Objects to convert data to pdf format
        public static HtmlToPdfConverter html_to_pdf_obj;
        /// <summary>
        /// Used for image attachments in convert_attachments_to_pdf. It must be assigned before
        /// that runs, and a return of 0 counts as success.
        /// </summary>
        public static PdfVision pdf_vision_obj;
        /// <summary>
        /// Used for Word, Excel and PowerPoint attachments. An Init* call returning 1 is treated as
        /// a load failure and a ConvertFile return of 0 as success.
        /// </summary>
        public static UseOffice use_office_obj;

        public static string ews_folder_separator = "/";
        /// <summary>
        /// get_email_file_name adds 10 to this value to get the 259-character budget it trims names
        /// against.
        /// </summary>
        public const int ews_folder_length = 249;

        //Saving Extension
        public static string msg_file_extension = ".msg";
        /// <summary>
        /// Unlike saving_option_file_ext_map, these extensions include the leading dot, so they can
        /// be appended to a name directly.
        /// </summary>
        public static string eml_file_extension = ".eml";
        public static string emlx_file_extension = ".emlx";
        public static string html_file_extension = ".html";
        public static string mhtml_file_extension = ".mhtml";
        public static string mbox_file_extension = ".mbox";
        public static string pst_file_extension = ".pst";
        public static string pdf_file_extension = ".pdf";

        public static string backup_root_uri;
        public static string backup_contacts_uri;
        public static string backup_calendar_uri;
        public static string backup_tasks_uri;

        public static string login_root_uri;
        public static string login_contacts_uri;
        public static string login_calendar_uri;
        public static string login_tasks_uri;

        public static int saving_pdf_option;

        public static int attachments_option;

        public static string login_backup_users_map_csv_path;
    }
}
