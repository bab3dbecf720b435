/*
 * Drives the main window's language switch and the two localisation managers through reflection.
 * Choose starts a WinForms timer before invoking the private menu handler, so the timer's ticks
 * fill in the settings dialog and press Apply while the handler runs. The test then reads private
 * menu items, a bar item and a field for the new texts, and reads config.xml to see that the
 * choice was saved. XDG_CONFIG_HOME points the settings at a temp folder, and the thread's UI
 * culture is put back at the end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using IScanner;
using Xunit;

namespace Scan2Docx.Tests
{
    /// <summary>
    /// English and German: the language choice retranslates the main window at once and is kept in
    /// config.xml; the German satellite resources are found beside the program.
    /// </summary>
    public class LanguageTests
    {
        /// <summary>
        /// Static is included so the same flags also find static members; they are used for the
        /// private fields and for the private methods InitProgramPath and menuItem_Language_Click.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;

        private static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, Flags).GetValue(o);
        }

        private static string Text(ICScannerApplication app, string menuItem)
        {
            // Ampersands mark menu access keys, so they are removed before comparing with plain
            // words such as "Datei".
            return Get<MenuItem>(app, menuItem).Text.Replace("&", "");
        }

        /// <summary>
        /// File > Language: the dialog is answered with the given language and Apply.
        /// </summary>
        private static void Choose(ICScannerApplication app, string language)
        {
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the open forms first, because pressing Apply may close the
                    // dialog and change Application.OpenForms while the loop runs.
                    foreach (ApplicationSettings dialog in Application.OpenForms.OfType<ApplicationSettings>().ToList())
                    {
                        ComboBox languages = (ComboBox)dialog.Controls["cboLanguage"];
                        // Single throws if the list holds the language zero times or more than
                        // once, which fails the test instead of choosing a wrong entry.
                        languages.SelectedItem = languages.Items.Cast<CultureInfo>().Single(ci => ci.Name == language);
                        ((Button)dialog.Controls["cmdApply"]).PerformClick();
                    }
                };
                timer.Start();
                // The handler gets the window as its sender; the timer is disposed, and so stops,
                // only after this call returns.
                typeof(ICScannerApplication).GetMethod("menuItem_Language_Click", Flags).Invoke(app, new object[] { app, EventArgs.Empty });
            }
        }

        [Fact]
        public void ChoosingGermanRetranslatesMenusAndBarAtOnceAndIsKept()
        {
            string config = Path.Combine(Path.GetTempPath(), "language-tests-config");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            // The UI culture is saved because the finally block puts it back, so a language chosen
            // here does not carry into later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // No plug-in folder beside the test host: the first look fails, as in ProgramTests.
            try { var plugins = PluginInterface.PluginManager.Plugins; } catch (DirectoryNotFoundException) { }
            ICScannerApplication app = new ICScannerApplication();
            try
            {
                // The window is never shown, so this private setup step is invoked directly before
                // any language is chosen.
                typeof(ICScannerApplication).GetMethod("InitProgramPath", Flags).Invoke(app, null);
                Choose(app, "de-DE");
                Assert.Equal(new[] { "Datei", "Sprache...", "Hilfe" }, new[] { Text(app, "menuItem1"), Text(app, "menuItemLanguage"), Text(app, "menuItem2") });
                Assert.Equal("Drucken", Get<dwmGlassBar.glassBarItem>(app, "glassBarItem_print").Text);
                // The check covers a plain string field as well as controls: the name used for new
                // pages also follows the language.
                Assert.Equal("Seite", Get<string>(app, "_newPageName"));
                Assert.Contains("<language>de-DE</language>", File.ReadAllText(Path.Combine(config, "Scan2Docx", "config.xml")));

                // Switching back to English shows that the change works in both directions, not
                // only away from the startup language.
                Choose(app, "en-US");
                Assert.Equal("File", Text(app, "menuItem1"));
                Assert.Equal("Print", Get<dwmGlassBar.glassBarItem>(app, "glassBarItem_print").Text);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                app.Dispose();
            }
        }

        [Fact]
        public void GermanIsSupportedByBothResourceSetsAndFrenchIsNot()
        {
            // Two classes Scan2Docx.LocalizationManager: the program's and the scanner contract's.
            foreach (Assembly assembly in new[] { typeof(ICScannerApplication).Assembly, typeof(ScannerManager).Assembly })
            {
                Type manager = assembly.GetType("Scan2Docx.LocalizationManager");
                // Each manager gets a ResourceManager over its own assembly's Localization
                // resources, named from the assembly's simple name, so each check reads that
                // assembly's satellites.
                manager.GetProperty("Resource").SetValue(null, new ResourceManager(assembly.GetName().Name + ".Localization", assembly));
                MethodInfo supported = manager.GetMethod("IsLanguageSupported");
                Assert.True((bool)supported.Invoke(null, new object[] { "de-DE" }));
                // French must be refused, so IsLanguageSupported cannot simply accept every
                // culture.
                Assert.False((bool)supported.Invoke(null, new object[] { "fr-FR" }));
            }
        }
    }
}
