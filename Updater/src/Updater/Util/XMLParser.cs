using System;
using System.Xml;

namespace Updater.Util
{
    /// <summary>
    /// Provides functions for handling an XML file with update data
    /// </summary>
    static class XMLParser
    {
        /// <summary>
        /// Writes contents of the XML file into Info object
        /// </summary>
        /// <param name="path">Path to the XML file</param>
        /// <returns></returns>
        public static Info LoadXMLToInfo(string path)
        {
            var dummy = new Info();
            XmlTextReader reader = null;
            try
            {
                // XML Object
                reader = new XmlTextReader(path);
                reader.XmlResolver = null;
                
                
#if DEBUG
                Console.WriteLine("Writing xml to dummy Info object ...");
#endif
                while (reader.Read())
                {
#if DEBUG
                    Console.WriteLine("Name:" + reader.Name);
                    Console.WriteLine("Text:" + reader.Value);
#endif
                    reader.MoveToElement(); // optional
                    if (reader.Name == "version")
                    {
                        dummy.LatestVersion = new Version(reader.ReadElementContentAsString());
                    }
                    else if (reader.Name == "changelog")
                    {
                        dummy.Changelog = (reader.ReadElementContentAsString());
                    }
                    else if (reader.Name == "download")
                    {
                        XmlReader dlsub = reader.ReadSubtree();
                        while (dlsub.Read())
                        {
                            if (dlsub.Name == "url")
                            {
                                dummy.DownloadURL = (dlsub.ReadElementContentAsString());
                            }
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                Logger.WriteLine(Environment.ExpandEnvironmentVariables(@"%TEMP%\TISUpdate"), string.Format("Error in XMLParser: {0}{1}", Environment.NewLine, e.Message));
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

#if DEBUG
            Console.WriteLine("ChangeLogText: {0}", dummy.Changelog);
            Console.WriteLine("Latest Version: {0}", dummy.LatestVersion);
            Console.WriteLine("Downloads Link: {0}", dummy.DownloadURL);
#endif
            
           return dummy;
        }
    }
}
