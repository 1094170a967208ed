/*
 * Lets the user pick a file through a Windows open or save dialog and moves objects between that
 * file and memory as JSON using Newtonsoft.Json. The ImportExportFileType overloads wrap the
 * object in a (type, object) tuple and check that tag on import. The name-and-extension overloads
 * write and read the bare object. Every method returns false or null both when the user cancels
 * and after an error, which it reports in a message box rather than throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Obvivel.Gui.Utilities;
using Newtonsoft.Json;

namespace Obvivel.Gui.Services
{
    public class FileService : IFileService
    {
        public const string DefaultExtension = ".BIM";

        /// <summary>
        /// The tuple is written as JSON with Item1 and Item2 properties. Item1 holds the file type
        /// so that ImportFromTextFile can reject a file exported for a different type.
        /// </summary>
        public bool ExportToTextFile<T>(T obj, ImportExportFileType type) where T: class
        {
            // For type X the suggested name is "X.BIM". Path.GetExtension(".BIM") yields ".BIM",
            // which the dialog adds when the user types a name without one.
            SaveFileDialog sfd = new SaveFileDialog()
            {
                FileName = type.ToString() + DefaultExtension,
                DefaultExt = Path.GetExtension(DefaultExtension)
            };

            if (sfd.ShowDialog() != DialogResult.OK)
                return false;

            try
            {
                var json = JsonConvert.SerializeObject(new Tuple<ImportExportFileType, T>(type, obj));
                File.WriteAllText(sfd.FileName, json);

                return true;
            }
            catch
            {
                MessageBox.Show("Could not write file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
        }

        public bool ExportToTextFile<T>(T obj, string fileName, string fileExtension) where T : class
        {
            SaveFileDialog sfd = new SaveFileDialog()
            {
                FileName = fileName + fileExtension,
                DefaultExt = Path.GetExtension(fileExtension)
            };

            if (sfd.ShowDialog() != DialogResult.OK)
                return false;

            try
            {
                var json = JsonConvert.SerializeObject(obj);
                File.WriteAllText(sfd.FileName, json);

                return true;
            }
            catch
            {
                MessageBox.Show("Could not write file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
        }

        /// <summary>
        /// Returns null in four cases the caller cannot tell apart: cancel, an unreadable file,
        /// JSON that fails to parse, and a parsed file whose tag is missing or differs from type.
        /// </summary>
        public T ImportFromTextFile<T>(ImportExportFileType type) where T : class
        {
            OpenFileDialog ofd = new OpenFileDialog()
            {
                FileName = type.ToString() + DefaultExtension,
                DefaultExt = Path.GetExtension(DefaultExtension)
            };

            if (ofd.ShowDialog() != DialogResult.OK)
                return null;

            string json;

            try
            {
                json = File.ReadAllText(ofd.FileName);
            }
            catch
            {
                MessageBox.Show("Could not read file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            Tuple<ImportExportFileType, T> data;

            try
            {
                data = JsonConvert.DeserializeObject<Tuple<ImportExportFileType, T>>(json);
            }
            catch
            {
                MessageBox.Show("Invalid file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // An empty file deserializes to null. A file exported under another
            // ImportExportFileType parses but carries a different Item1. Both cases end here.
            if (data == null || data.Item1 != type)
            {
                MessageBox.Show("Invalid file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            return data.Item2;
        }

        public T ImportFromTextFile<T>(string fileExtensionToFilterBy = null) where T : class
        {
            var ofd = new OpenFileDialog();
            // Without a usable extension the dialog keeps its defaults. This overload checks no
            // tag, so any JSON that maps onto T is accepted.
            if (!string.IsNullOrWhiteSpace(fileExtensionToFilterBy))
            {
                ofd.DefaultExt = Path.GetExtension(fileExtensionToFilterBy);
            }

            if (ofd.ShowDialog() != DialogResult.OK)
                return null;

            string json;

            try
            {
                json = File.ReadAllText(ofd.FileName);
            }
            catch
            {
                MessageBox.Show("Could not read file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            T data;

            try
            {
                data = JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                MessageBox.Show("Invalid file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            return data;
        }
    }
}
