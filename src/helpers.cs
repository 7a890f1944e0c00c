/*
 * Shared static routines for the backup run: converting saved attachment files to PDF, creating
 * IMAP folder paths on the backup account, deciding whether a message passes the user's filters,
 * and building a length-limited file path for each message. The methods take their settings from
 * global_var rather than from parameters, so the converter objects, filter values, naming option,
 * backup IMAP client and delimiter must all be set first. The path builders form a chain:
 * get_email_file_path_using_message measures the suffix, asks get_email_file_name for a name that
 * fits, then replaces characters the file system rejects. In the same way, the message filter
 * extracts and lower-cases fields before passing them to the field-based check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NReco.PdfGenerator;
using System.IO;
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
    public class helpers
    {
        /// <summary>
        /// Retries every second for as long as File.Delete throws IOException, for example while
        /// another process still holds the file open. It has no retry limit. Other exceptions, such
        /// as UnauthorizedAccessException, escape to the caller, and a file that doesn't exist ends
        /// the loop at once.
        /// </summary>
        private static void file_delete(string file_path)
        {
            while (true)
            {
                try
                {
                    if (File.Exists(file_path))
                    {
                        File.Delete(file_path);
                    }
                    break;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
            }
        }

        /// <summary>
        /// Moves the file by copying then deleting, and creates the target folder first if it is
        /// missing.
        /// </summary>
        private static void move_attachment_to_not_convert_folder(string not_converted_attachments_path, string attach_file_path, string attach_name)
        {
            Directory.CreateDirectory(not_converted_attachments_path);
            // File.Copy without an overwrite flag throws IOException if the target name already
            // exists. In that case the original stays in place and the exception reaches the
            // caller.
            File.Copy(attach_file_path, not_converted_attachments_path + "\\" + attach_name);
            file_delete(attach_file_path);
        }

        /// <summary>
        /// For each file, either replaces it with a PDF next to it (same path with a .pdf
        /// extension) and deletes the original, or moves it into not_converted_attachments_path. An
        /// existing .pdf is left as it is.
        /// </summary>
        public static void convert_attachments_to_pdf(string[] attach_files, string not_converted_attachments_path)
        {
            List<string> image_extensions = new List<string>(new string[] { ".jpg", ".bmp", ".gif", ".tiff", ".tif", ".png", ".ico", ".emf", ".exif", ".jpeg", ".jpe", ".jfif", ".photocd", ".flashpix" });
            foreach(string file_loc in attach_files)
            {
                string ext = Path.GetExtension(file_loc);
                // Takes the text after the last directory separator as the name that is kept when
                // the file is moved.
                string file_name = file_loc.Split(Path.DirectorySeparatorChar).Last();
                if (ext == ".doc")
                {
                    // The Office engine is initialised and closed again for every file. If it
                    // fails to load, a modal message box is shown and the loop waits until it is
                    // dismissed, once for each such file.
                    if (global_var.use_office_obj.InitWord() == 1)
                    {
                        move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                        MessageBox.Show("Error! Can't load MS Word library in memory\nCannot convert .doc to .pdf", global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        int result = global_var.use_office_obj.ConvertFile(file_loc, Path.ChangeExtension(file_loc, ".pdf"), SautinSoft.UseOffice.eDirection.DOC_to_PDF);
                        global_var.use_office_obj.CloseWord();
                        // ConvertFile returning 0 means the PDF was written, so only the source is
                        // removed. Any other code keeps the source by moving it out.
                        if (result == 0) file_delete(file_loc); else move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                    }
                }
                else if (ext == ".xls")
                {
                    if (global_var.use_office_obj.InitExcel() == 1)
                    {
                        move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                        MessageBox.Show("Error! Can't load MS Excel library in memoryCannot convert .xls to .pdf", global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        int result = global_var.use_office_obj.ConvertFile(file_loc, Path.ChangeExtension(file_loc, ".pdf"), SautinSoft.UseOffice.eDirection.XLS_to_PDF);
                        global_var.use_office_obj.CloseExcel();
                        if (result == 0) file_delete(file_loc); else move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                    }
                }
                else if (ext == ".xlsx")
                {
                    if (global_var.use_office_obj.InitExcel() == 1)
                    {
                        move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                        MessageBox.Show("Error! Can't load MS Excel library in memoryCannot convert .xlsx to .pdf", global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        int result = global_var.use_office_obj.ConvertFile(file_loc, Path.ChangeExtension(file_loc, ".pdf"), SautinSoft.UseOffice.eDirection.XLSX_to_PDF);
                        global_var.use_office_obj.CloseExcel();
                        if (result == 0) file_delete(file_loc); else move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                    }
                }
                else if (ext == ".docx")
                {
                    if (global_var.use_office_obj.InitWord() == 1)
                    {
                        move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                        MessageBox.Show("Error! Can't load MS Word library in memoryCannot convert .docx to .pdf", global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        int result = global_var.use_office_obj.ConvertFile(file_loc, Path.ChangeExtension(file_loc, ".pdf"), SautinSoft.UseOffice.eDirection.DOCX_to_PDF);
                        global_var.use_office_obj.CloseWord();
                        if (result == 0) file_delete(file_loc); else move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                    }
                }
                else if (ext == ".rtf")
                {
                    if (global_var.use_office_obj.InitWord() == 1)
                    {
                        move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                        MessageBox.Show("Error! Can't load MS Word library in memoryCannot convert .rtf to .pdf", global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        int result = global_var.use_office_obj.ConvertFile(file_loc, Path.ChangeExtension(file_loc, ".pdf"), SautinSoft.UseOffice.eDirection.RTF_to_PDF);
                        global_var.use_office_obj.CloseWord();
                        if (result == 0) file_delete(file_loc); else move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                    }
                }
                else if (ext == ".ppt")
                {
                    if (global_var.use_office_obj.InitPowerPoint() == 1)
                    {
                        move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                        MessageBox.Show("Error! Can't load MS PowerPoint library in memoryCannot convert .ppt to .pdf", global_var.product_name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        int result = global_var.use_office_obj.ConvertFile(file_loc, Path.ChangeExtension(file_loc, ".pdf"), SautinSoft.UseOffice.eDirection.PPT_to_PDF);
                        global_var.use_office_obj.ClosePowerPoint();
                        if (result == 0) file_delete(file_loc); else move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                    }
                }
                else if (image_extensions.Contains(ext))
                {
                    // Image types share one branch. A result of 0 deletes the image and any other
                    // result moves it out.
                    if (global_var.pdf_vision_obj.ConvertImageFileToPDFFile(file_loc, Path.ChangeExtension(file_loc, ".pdf")) == 0) file_delete(file_loc);
                    else move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                }
                else if (ext != ".pdf")
                {
                    // Every other extension is moved out unconverted. The comparisons are
                    // case-sensitive, so a file ending in ".DOC" or ".PDF" also lands here.
                    move_attachment_to_not_convert_folder(not_converted_attachments_path, file_loc, file_name);
                }
            }
        }

        /// <summary>
        /// Splits off the first segment of a path. For example "Inbox/Work/2020" with "/" gives
        /// ("Inbox", "Work/2020"), and a path with no separator gives (path, "").
        /// </summary>
        public static Tuple<string, string> get_parent_rest_path_separated(string path, string separator)
        {
            string parent = "";
            string rest = "";

            // Only the first character of separator is used for splitting, while the full string
            // is used for joining. An empty separator throws IndexOutOfRangeException.
            string[] tokens = path.Split(separator[0]);
            parent = tokens[0];
            for(int i = 1; i < tokens.Length; i++)
            {
                // An empty rest restarts the join, so empty segments right after the parent
                // disappear: "a//b" gives ("a", "b").
                if(rest == "")
                {
                    rest = tokens[i];
                }
                else
                {
                    rest = rest + separator + tokens[i];
                }
            }

            return new Tuple<string, string>(parent, rest);
        }

        /// <summary>
        /// Creates each ancestor before its child so that servers which need existing parents
        /// accept the path.
        /// </summary>
        public static void create_imap_folder_hierarchy(string folder_path)
        {
            if (!global_var.backup_imap_flat)
            {
                // With delimiter "/", "Archive/2020/Jan" is checked and created as "Archive", then
                // "Archive/2020", then "Archive/2020/Jan". Folders that already exist are skipped.
                string[] tokens = folder_path.Split(global_var.backup_imap_delim[0]);
                string cur_path = "";
                foreach (string token in tokens)
                {
                    if (cur_path == "")
                    {
                        cur_path = token;
                    }
                    else
                    {
                        cur_path = cur_path + global_var.backup_imap_delim + token;
                    }
                    if (!global_var.backup_imap_client.ExistFolder(cur_path))
                    {
                        global_var.backup_imap_client.CreateFolder(cur_path);
                    }
                }
            }
            else
            {
                // The flat case calls CreateFolder without an existence check first.
                global_var.backup_imap_client.CreateFolder(folder_path);
            }
        }

        /// <summary>
        /// Applies each enabled filter in turn and returns false at the first one that fails.
        /// Callers must pass the sender, subject and recipients already lower-cased to match the
        /// stored values.
        /// </summary>
        public static bool get_message_should_be_added_flag(string msg_from_id, string msg_subject, DateTime msg_date, List<string> msg_to_ids)
        {
            if(global_var.date_selective_backup_filter)
            {
                // Both bounds are inclusive. A message dated exactly from_date_value or
                // to_date_value is kept.
                if(msg_date < global_var.from_date_value || msg_date > global_var.to_date_value)
                {
                    return false;
                }
            }

            if (global_var.from_selective_backup_filter)
            {
                // Exact equality, not a substring test: an address with a display name or extra
                // spaces fails.
                if (msg_from_id != global_var.from_value)
                {
                    return false;
                }
            }

            if (global_var.to_selective_backup_filter)
            {
                // Passes if any one recipient equals to_value. An empty recipient list always
                // fails while this filter is on.
                bool is_present_to_id = false;
                foreach(string to_id in msg_to_ids)
                {
                    if(to_id == global_var.to_value)
                    {
                        is_present_to_id = true;
                        break;
                    }
                }
                if (!is_present_to_id)
                {
                    return false;
                }
            }

            if (global_var.subject_selective_backup_filter)
            {
                // Substring test, so "invoice" matches "re: invoice 42".
                if (!msg_subject.Contains(global_var.subject_value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adapts a message for the field-based filter. A missing sender or subject becomes "" and
        /// a missing To list becomes empty, so those cases fail the matching filter but never
        /// throw.
        /// </summary>
        public static bool get_message_should_be_added_flag_using_message(MailMessage msg)
        {
            string msg_from_id = "";
            string msg_subject = "";
            DateTime msg_date;
            List<string> msg_to_ids = new List<string>();
            
            if(msg.From != null)
            {
                // Lower-casing here is what lets the stored filter values be compared with plain
                // ==.
                msg_from_id = msg.From.Address.ToLower();
            }
            if(msg.Subject != null)
            {
                msg_subject = msg.Subject.ToLower();
            }
            // Cuts the time to midnight so the date range compares whole days.
            msg_date = msg.Date.Date;
            if(msg.To != null)
            {
                foreach(MailAddress mail_addr in msg.To)
                {
                    msg_to_ids.Add(mail_addr.Address.ToLower());
                }
            }
            return get_message_should_be_added_flag(msg_from_id, msg_subject, msg_date, msg_to_ids);
        }


        /// <summary>
        /// Shortens only the subject so that folder + pad + name fits in 259 characters. delta is
        /// the overflow. For example a folder of 200, pad of 9 and subject of 60 under "Subject"
        /// gives delta 10, keeping 50 characters. When delta exceeds the subject, the whole subject
        /// is dropped. An unrecognised option returns "".
        /// </summary>
        public static string get_email_file_name(string msg_from, string msg_subject, DateTime msg_date, string file_naming_option, int folder_name_len, int pad_len)
        {
            string file_name = "";

            int msg_subject_len = msg_subject.Length;
            int date_len = 10;
            int delta;
            // 249 + 10 = 259 characters for the whole path.
            int folder_name_file_name_size = global_var.ews_folder_length + 10;

            if (file_naming_option == "Subject")
            {
                delta = folder_name_len + pad_len + msg_subject_len - folder_name_file_name_size;
                if (delta > 0)
                {
                    file_name = msg_subject.Substring(0, Math.Max(0, msg_subject_len - delta));
                }
                else
                {
                    file_name = msg_subject;
                }
            }
            else if (file_naming_option == "Subject + Date(DD-MM-YYYY)")
            {
                // Adds 1 for the underscore before the date. With folder 200, pad 9 and subject
                // 60, delta is 200+9+60+10+1−259 = 21, keeping 39 subject characters.
                delta = folder_name_len + pad_len + msg_subject_len + date_len + 1 - folder_name_file_name_size;
                string dd_mm_yyyy = msg_date.ToString("dd-MM-yyyy");

                if (delta > 0)
                {
                    file_name = msg_subject.Substring(0, Math.Max(0, msg_subject_len - delta)) + "_" + dd_mm_yyyy;
                }
                else
                {
                    file_name = msg_subject + "_" + dd_mm_yyyy;
                }
            }
            else if (file_naming_option == "From + Subject +Date(YYYY-MM-DD)")
            {
                // Adds 2 for the two underscores. The sender is counted in delta but kept in full,
                // so a long sender shortens the subject further.
                delta = folder_name_len + pad_len + msg_from.Length + msg_subject_len + date_len + 2 - folder_name_file_name_size;
                string yyyy_mm_dd = msg_date.ToString("yyyy-MM-dd");

                if (delta > 0)
                {
                    file_name = msg_from + "_" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - delta)) + "_" + yyyy_mm_dd;
                }
                else
                {
                    file_name = msg_from + "_" + msg_subject + "_" + yyyy_mm_dd;
                }
            }
            else if (file_naming_option == "Date(DD-MM-YYYY) + From + Subject")
            {
                delta = folder_name_len + pad_len + msg_from.Length + msg_subject_len + date_len + 2 - folder_name_file_name_size;
                string dd_mm_yyyy = msg_date.ToString("dd-MM-yyyy");

                if (delta > 0)
                {
                    file_name = dd_mm_yyyy + "_" + msg_from + "_" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - delta));
                }
                else
                {
                    file_name = dd_mm_yyyy + "_" + msg_from + "_" + msg_subject;
                }
            }
            else if (file_naming_option == "Date(YYYY-MM-DD) + From + Subject")
            {
                delta = folder_name_len + pad_len + msg_from.Length + msg_subject_len + date_len + 2 - folder_name_file_name_size;
                string yyyy_mm_dd = msg_date.ToString("yyyy-MM-dd");

                if (delta > 0)
                {
                    file_name = yyyy_mm_dd + "_" + msg_from + "_" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - delta));
                }
                else
                {
                    file_name = yyyy_mm_dd + "_" + msg_from + "_" + msg_subject;
                }
            }
            else if (file_naming_option == "Date(MM-DD-YYYY) + From + Subject")
            {
                delta = folder_name_len + pad_len + msg_from.Length + msg_subject_len + date_len + 2 - folder_name_file_name_size;
                string mm_dd_yyyy = msg_date.ToString("MM-dd-yyyy");

                if (delta > 0)
                {
                    file_name = mm_dd_yyyy + "_" + msg_from + "_" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - delta));
                }
                else
                {
                    file_name = mm_dd_yyyy + "_" + msg_from + "_" + msg_subject;
                }
            }
            else if (file_naming_option == "Date(YYYY-MM-DD) + Subject")
            {
                // Same budget as the "Subject + Date(DD-MM-YYYY)" option, with the date placed
                // first and written year-first.
                delta = folder_name_len + pad_len + msg_subject_len + date_len + 1 - folder_name_file_name_size;
                string yyyy_mm_dd = msg_date.ToString("yyyy-MM-dd");

                if (delta > 0)
                {
                    file_name = yyyy_mm_dd + "_" + msg_subject.Substring(0, Math.Max(0, msg_subject_len - delta));
                }
                else
                {
                    file_name = yyyy_mm_dd + "_" + msg_subject;
                }
            }
            // Stays "" if file_naming_option matched none of the seven strings above.
            return file_name;
        }

        /// <summary>
        /// Builds "folder\name[n].ext", with the name sized by get_email_file_name. Unlike the
        /// filter path, the sender is not lower-cased here.
        /// </summary>
        public static string get_email_file_path_using_message(MailMessage msg, int message_num, string file_extension, string folder_name)
        {
            char[] invalid_chars = Path.GetInvalidFileNameChars();
            // The bracketed message number keeps two messages with the same name apart. For
            // example, message 7 as ".eml" gives "[7].eml".
            string message_num_file_ext_str = "[" + message_num.ToString() + "]" + file_extension;
            string msg_from = "";
            string msg_subject = "";

            if(msg.From != null)
            {
                msg_from = msg.From.Address;
            }

            if(msg.Subject != null)
            {
                msg_subject = msg.Subject;
            }

            DateTime msg_date = msg.Date;
            int folder_name_len = folder_name.Length;
            // Adds 1 for the directory separator. "[7].eml" is 7 characters, so pad_len is 8.
            int pad_len = message_num_file_ext_str.Length + 1;
            string file_name = get_email_file_name(msg_from, msg_subject, msg_date, global_var.selected_file_naming_option, folder_name_len, pad_len);
            // Each invalid character is replaced by exactly one underscore, so the length budget
            // computed above still holds.
            foreach(char invalid_char in invalid_chars)
            {
                file_name = file_name.Replace(invalid_char.ToString(), "_");
            }
            // folder_name is used as passed, so a trailing separator on it would produce a doubled
            // separator.
            return folder_name + Path.DirectorySeparatorChar + file_name + message_num_file_ext_str;
        }
    }
}
