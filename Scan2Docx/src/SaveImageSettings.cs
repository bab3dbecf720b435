/*
 * Holds image-export options: the constructor sets defaults, LoadConfig overwrites them from XML
 * paths under //config/image, and SaveConfig writes them back to the "image" section under the
 * same key names. UseCustomFilename is neither loaded nor saved, so it keeps its constructor
 * value.
 */
using System;
using System.Linq;
using System.Text;

namespace Scan2Docx
{
    public class SaveImageSettings
    {
        // Image settings
        public string DefaultTargetDirectory { get; set; }
        public DocumentExport.eImageFormat ImageFileType { get; set; }
        public Int64 JPGQuality { get; set; }

        public bool UseCustomFilename { get; set; }
        public string FilenamePrefix { get; set; }
        public int Index { get; set; }

        public SaveImageSettings()
        {
            DefaultTargetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            ImageFileType = DocumentExport.eImageFormat.JPEG;
            // A product name of "FSDS" makes PNG the default format; any other name keeps JPEG.
            if (System.Windows.Forms.Application.ProductName == "FSDS")
            {
                ImageFileType = DocumentExport.eImageFormat.PNG;
            }
            JPGQuality = 50;
            UseCustomFilename = true;
            FilenamePrefix = LocalizationManager.GetString("String_Page");
            Index = 0;
        }

        public void LoadConfig(string filename)
        {
            Util.XmlConfig Config = new Util.XmlConfig(filename);

            DefaultTargetDirectory = Config.GetValue("//config/image/TargetDirectory", DefaultTargetDirectory).ToString();
            // Compares the stored text with each enum member's name; if nothing matches,
            // FirstOrDefault returns the enum's zero value rather than the previous ImageFileType.
            ImageFileType = Enum.GetValues(typeof(DocumentExport.eImageFormat)).OfType<DocumentExport.eImageFormat>().FirstOrDefault(u => u.ToString() == Config.GetValue("//config/image/FileType", ImageFileType).ToString());
            // The Int64 quality is read and defaulted as an int.
            JPGQuality = Config.GetValueInt("//config/image/JpgQuality", (int)JPGQuality);
            FilenamePrefix = Config.GetValue("//config/image/FilenamePrefix", FilenamePrefix).ToString();
            Index = Config.GetValueInt("//config/image/Index", Index);
        }

        public void SaveConfig(string filename)
        {
            Util.XmlConfig Config = new Util.XmlConfig(filename);

            Config.SetValue("image", "TargetDirectory", DefaultTargetDirectory);
            // LoadConfig matches this entry by enum name, so what is stored must equal the
            // ToString text.
            Config.SetValue("image", "FileType", ImageFileType);
            Config.SetValue("image", "JpgQuality", JPGQuality);
            Config.SetValue("image", "FilenamePrefix", FilenamePrefix);
            Config.SetValue("image", "Index", Index);
        }
    }
}
