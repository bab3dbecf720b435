using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Updater.Util;
using SharpBits.Base;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Net;

namespace Updater
{
    /// <summary>
    /// The Program.
    /// Reads the XML with Update info, compares it with current version
    /// and calls the installation Window depending on if there is a new version 
    /// </summary>
    static class Program
    {

        /// <summary>
        /// The one and only main entry.
        /// </summary>
        /// <param name="args">Called with arguments: language, path to assembly, product name</param>
         [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Dummy for current version
            var currentVersion = new Version(0, 0, 0, 0);
            string language = string.Empty;
            //get path of .exe
            string path = string.Empty;
            // product name for download link
            string product = string.Empty;
            // temp path for logging and download
            string tempPath = Environment.ExpandEnvironmentVariables(@"%TEMP%\TISUpdate");

            // Create temp folder if not exsits, before the first line of the log goes there
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            
            // Icon to extract from application to set for BITS and form
            Icon img = null; 

            // Handle arguments
            if (args.Length == 3)
            {

                // [0] = language
                language = args[0];
                // [1] = full path to assembly 
                path = args[1];
                // [2] = productname for download link
                product = args[2];
            }
            else
            {
                Logger.WriteLine(tempPath, "Wrong number of arguments! Closing...");
                return;
            }

            Logger.WriteLine(tempPath, Environment.NewLine + Environment.NewLine);
            Logger.WriteLine(tempPath, string.Format("---{0} Updater Launched!---{1}", product, Environment.NewLine));

            // Extract application icon to use for BITS download and form description
            try
            {
                img = Icon.ExtractAssociatedIcon(path);
            }
            catch
            {
                Logger.WriteLine(tempPath, "No icon found in assembly, using default.");
            }

            // Download the XML File to save latest version info into Info object
            DownloadXml(tempPath, Properties.Settings.Default.DownloadLink, language, product);

            // Set info for latest versions.
            Info latestVersionInfo = XMLParser.LoadXMLToInfo(
                                        Environment.ExpandEnvironmentVariables(
                                            string.Format(@"%TEMP%\TISUpdate\{0}Changes.xml", product)
                                        )
                                     );

            Logger.WriteLine(tempPath, "Latest Version: " + latestVersionInfo.LatestVersion);

            string culture = language.Replace("_", "-");

            switch (culture)
            {
                case "de-DE":
                    break;
                case "en-US":
                    break;
                default:
                    culture = "en-US";
                    break;
            }
            
            // Set language for current thread
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);

            // Set language for resources
            Properties.Resources.Culture = new CultureInfo(culture);

            // Get the current installed version.
            try
            {
                currentVersion = AssemblyName.GetAssemblyName(path).Version;
                Logger.WriteLine(tempPath, "Currently installed Version: " + currentVersion);
            }
            catch (Exception e)
            {
                Logger.WriteLine(tempPath, e.Message);
            }

            // Check if current installed version is lower than latest
            if (currentVersion < latestVersionInfo.LatestVersion)
            {
                // updated version is available
                Logger.WriteLine(tempPath, "Update available.");
                // Check the temp folder for setup updater.
                // This prevents the application from downloading and installing again.
                // This can happen to many https calls of the XML.
                Logger.WriteLine(tempPath, "Local Setup Version: "+ GetLocalSetupVersion( tempPath, product));

                bool jobFound = false;
                if (GetLocalSetupVersion(tempPath, product) < latestVersionInfo.LatestVersion)
                {
                    // fetch list of current jobs, check if update job exists
                    BitsManager bitsManager = new BitsManager();

                    // Fetch all Jobs
                    bitsManager.EnumJobs(JobOwner.CurrentUser);

                    // Search Dictionary with dummy guid for UpdateJob 
                    foreach (BitsJob bitsJob in bitsManager.Jobs.Values)
                    {
                        //If the display Name is the Update Job, restart it.

                        if (bitsJob.DisplayName == string.Format("TISUpdate{0}",product))
                        {
                            switch (bitsJob.State)
                            {
                                case JobState.Transferring:
                                case JobState.Suspended:
                                case JobState.Transferred:
                                case JobState.Acknowledged:
                                    // set to true if a job was found
                                    jobFound = true;
                                    //call installation/download window with existing job
                                    Application.Run(
                                        new Install(
                                            latestVersionInfo,
                                            product,
                                            bitsJob,
                                            img,
                                            tempPath));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // Install with a new job when no existing job was found
                    if (!jobFound)
                    {
                        //call installation/download window
                        Application.Run(
                            new Install(
                                latestVersionInfo,
                                product,
                                null,
                                img,
                                tempPath));
                    }
                }
                else
                {
                    Application.Run(
                            new Install(
                                latestVersionInfo, product,
                                img, tempPath));
                }
            }
            else
            {
                // no newer version available

                Logger.WriteLine(tempPath, "No new version available.");
            }
        }

        /// <summary>
        /// finds the local version number of a setup in temp folder.
        /// </summary>
        /// <returns>The local setup version.</returns>
        static Version GetLocalSetupVersion(string tempPath, string product)
        {
            Version setupVersion = new Version(0, 0, 0, 0);
            try
            {
                string setupPath = Environment.ExpandEnvironmentVariables(
                    string.Format(@"{0}\{1}UpdateSetup.exe", tempPath, product));
                setupVersion = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(setupPath).FileVersion);
            }
            catch (Exception e)
            {
                Logger.WriteLine(tempPath, e.Message);
            }
            return setupVersion;
        }

        /// <summary>
        /// Downloads the xml.
        /// </summary>
        /// <param name="tempPath">Temp folder path.</param>
        /// <param name="language">Language from the executables arguments list.</param>
        static void DownloadXml(string tempPath, string url, string language, string product)
        {
            string xmlLink = string.Format(url,
                                 language,
                                 product);

            Logger.WriteLine(tempPath, string.Format("Fetching xml from {0} ...", xmlLink));

            WebClient client = new WebClient();

            try
            {
                string targetPath = Environment.ExpandEnvironmentVariables(
                        string.Format(@"{0}\{1}Changes.xml",tempPath, product));
                
                client.DownloadFile(xmlLink, targetPath);
            }
            catch (Exception e)
            {
                Logger.WriteLine(tempPath, e.Message);
            }
        }
    }
}
