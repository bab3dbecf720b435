/*
 * Keeps one shared ResourceManager, which must be assigned through Resource before any lookup, and
 * uses it to check cultures, switch the calling thread's UI culture and relabel Windows Forms
 * controls. UpdateControl walks a control tree and hands each control to UpdateControlText. That
 * method looks up strings keyed by the control's name joined with either its own name or a private
 * field name, and writes each non-empty result into the matching control, tool strip item, menu
 * item, glass bar item or grid column header.
 */
using System.Threading;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System;
using System.Reflection;
using System.Xml.Serialization;

using System.Resources;
using System.Globalization;

using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using Forms = System.Windows.Forms;

namespace Scan2Docx
{
    /// <summary>
    /// General helper class for supporting localization
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// Starts null; GetString and the control updates read it without checking, so it must be
        /// set first.
        /// </summary>
        public static ResourceManager m_ResourceManager;

        static LocalizationManager()
        {
        }

        public static ResourceManager Resource
        {
            // Write-only; the manager can be set here but not read back.
            set
            {
                m_ResourceManager = value;
            }
        }

        /// <summary>
        /// Check that the language is supported (a translation is availble)
        /// </summary>
        /// <param name="LanguageString"></param>
        /// <returns></returns>
        public static Boolean IsLanguageSupported(String LanguageString)
        {
            // A missing manager or a null tag gives false without scanning.
            if ((m_ResourceManager != null) && (LanguageString != null))
            {
                foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    // With tryParents false, only a culture that has its own resource set counts;
                    // fallback to a parent culture is not used.
                    ResourceSet resourceSet = m_ResourceManager.GetResourceSet(ci, true, false);

                    if (resourceSet != null)
                    {
                        Trace.WriteLine(ci.NativeName);

                        // Only specific cultures are scanned and the comparison is exact, so "de"
                        // or "en-us" never matches "en-US".
                        if (ci.IetfLanguageTag == LanguageString)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static Boolean SelectLanguage(String languageString)
        {
            // An unknown culture name leaves ci null.
            CultureInfo ci = null;
            try
            {
                // Unknown names throw CultureNotFoundException and a null name throws
                // ArgumentNullException; both derive from ArgumentException, so either leaves ci
                // null.
                ci = new CultureInfo(languageString);
            }
            catch (ArgumentException)
            {
            }
            if (ci != null)
            {
                Thread.CurrentThread.CurrentUICulture = ci;
            }
            else
            {
                // On failure the UI culture is reset to en-US before the user is told.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                MessageBox.Show("Language is not supported");
                return false;
            }
            return true;
        }

        public static String SelectedLanguage
        {
            get { return Thread.CurrentThread.CurrentUICulture.Name; }
        }

        public static String GetString(String name)
        {
            return m_ResourceManager.GetString(name);
        }

        private static bool EqualsTypeOrSubclassOf<TType>(Type t)
        {
            var type = typeof(TType);
            // Accepts the exact type or any type derived from it.
            return (t == type) || (t.IsSubclassOf(type));
        }

        public static void UpdateControl(Control ctrl)
        {
            UpdateControlText(ctrl);
            // Parent text is set before its children's, recursing depth-first.
            foreach (Control child in ctrl.Controls)
            {
                UpdateControl(child);
            }
        }

        public static void UpdateControlText(Control ctrl)
        {
            // A control named "btnOk" is looked up under the key "btnOk_btnOk".
            String s = m_ResourceManager.GetString(ctrl.Name + "_" + ctrl.Name);

            if (!String.IsNullOrEmpty(s))
            {
                ctrl.Text = s;
            }

            Type type = ctrl.GetType();
            // Returns the private fields declared by the control's runtime type, which includes
            // designer-generated component fields.
            FieldInfo[] fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (FieldInfo fi in fields)
            {
                // Field "saveButton" on form "MainForm" is looked up as "MainForm_saveButton".
                s = m_ResourceManager.GetString(ctrl.Name + "_" + fi.Name);
                if (!String.IsNullOrEmpty(s))
                {
                    // Control is tested first, so a field typed as a Control subclass is handled
                    // by this branch.
                    if (EqualsTypeOrSubclassOf<Control>(fi.FieldType))
                    {
                        Control c = (Control)fi.GetValue(ctrl);
                        c.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<ToolStripItem>(fi.FieldType))
                    {
                        ToolStripItem t = (ToolStripItem)fi.GetValue(ctrl);
                        t.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<MenuItem>(fi.FieldType))
                    {
                        var menuItem = (MenuItem)fi.GetValue(ctrl);
                        menuItem.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<dwmGlassBar.glassBarItem>(fi.FieldType))
                    {
                        var menuItem = (dwmGlassBar.glassBarItem)fi.GetValue(ctrl);
                        menuItem.Text = s;
                    }
                    else if (EqualsTypeOrSubclassOf<DataGridViewTextBoxColumn>(fi.FieldType))
                    {
                        var dgvColumn = (DataGridViewTextBoxColumn)fi.GetValue(ctrl);
                        // Grid columns have no caption Text, so the header text is set instead.
                        dgvColumn.HeaderText = s;
                    }
                }
            }
        }
    }
}
