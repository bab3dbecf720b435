 /*
  * Translates Windows Forms UI text through one shared ResourceManager. SelectLanguage switches
  * the current thread's UI culture; UpdateControl walks a control tree, looking up keys built from
  * control and field names and assigning non-empty results. The Resource setter must run first,
  * since GetString and UpdateControlText dereference m_ResourceManager unchecked; ScannerManager's
  * constructor sets it, then selects a language.
  */
 using System;
 using System.Resources; 
 using System.Threading; 
 using System.Globalization; 
 using System.Windows.Forms; 
 using dwmGlassBar; 
 using IScanner; 
 using System.Diagnostics;
 using System.Reflection;
 
 namespace Scan2Docx
 {
	public static class LocalizationManager
	{
	    static	public ResourceManager m_ResourceManager;		
		static public ResourceManager Resource
		{		  
		  set
		  {  
			m_ResourceManager = value;
		  }		  
		}

		/// <summary>
		/// Only specific cultures are enumerated, so neutral tags like "de" never match; a culture
		/// counts when it has its own resource set and its IetfLanguageTag equals the argument
		/// exactly, case included.
		/// </summary>
		static public bool IsLanguageSupported(string LanguageString)
		{                      
			if(m_ResourceManager != null && LanguageString != null)
			{
				CultureInfo[] infos = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
				foreach(CultureInfo info in infos)
				{
					ResourceSet set = m_ResourceManager.GetResourceSet(info, true, false);
					if(set != null)
					{
						System.Diagnostics.Trace.WriteLine(info.NativeName);
						if(info.IetfLanguageTag == LanguageString)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Names the CultureInfo constructor rejects with ArgumentException, null included, reset
		/// the UI culture to en-US, show a message and return false; accepted names apply without
		/// checking IsLanguageSupported.
		/// </summary>
		static public bool SelectLanguage(string languageString)
		{
		  CultureInfo info = null;
		  try
		  {
		    info = new CultureInfo(languageString);
		  }
		  catch (ArgumentException)
		  {
		  }
		  
		  if(info != null )
		  {  
		    Thread.CurrentThread.CurrentUICulture = info;
		  }
		  else
		  {
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US"); 
		    MessageBox.Show("Language is not supported");
		    return false;
		  }
		  return true;
		}
		
		static public string SelectedLanguage
		{
			get
			{
				return Thread.CurrentThread.CurrentUICulture.Name;
			}
		}

		public static string GetString(string name)
		{
			return m_ResourceManager.GetString(name);
		}

		/// <summary>
		/// Matches the exact type or a derived class, not an implemented interface.
		/// </summary>
		private static bool EqualsTypeOrSubclassOf<TType>(Type t)
		{
			Type type = typeof(TType);
			return (t == type) || (t.IsSubclassOf(type));
		}

		public static void UpdateControl(Control ctrl)
		{
			UpdateControlText(ctrl);
			foreach (Control control in ctrl.Controls)
			{				
				UpdateControl(control);
			}
		}

		public static void UpdateControlText(Control ctrl)
		{			
			// A control's own text uses its name twice, e.g. key "okButton_okButton".
			string textValue = m_ResourceManager.GetString(ctrl.Name + "_" + ctrl.Name);
			if (!string.IsNullOrEmpty(textValue))
			{
				ctrl.Text = textValue;
			}
					
			// Non-public instance fields of the runtime type get keys ControlName_fieldName,
			// covering items outside Controls.
			Type type = ctrl.GetType();			
			FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Instance | 
				System.Reflection.BindingFlags.NonPublic); 
			foreach(FieldInfo f in fields)
			{
				textValue = m_ResourceManager.GetString(ctrl.Name + "_" + f.Name);
				if (!string.IsNullOrEmpty(textValue))
				{
					if (EqualsTypeOrSubclassOf<Control>(f.FieldType))
					{
						Control control = (Control)f.GetValue(ctrl);
						control.Text = textValue;
					}
					else if (EqualsTypeOrSubclassOf<ToolStripItem>(f.FieldType))
					{
						ToolStripItem item = (ToolStripItem)f.GetValue(ctrl);
						item.Text = textValue;
					}
					else if (EqualsTypeOrSubclassOf<MenuItem>(f.FieldType))
					{
						MenuItem item = (MenuItem)f.GetValue(ctrl);
						item.Text = textValue;
					}
                    else if (EqualsTypeOrSubclassOf<glassBarItem>(f.FieldType))
					{
						glassBarItem item = (glassBarItem)f.GetValue(ctrl);
						item.Text = textValue;   
                    }
                    else if (EqualsTypeOrSubclassOf<DataGridViewTextBoxColumn>(f.FieldType))
					{
						DataGridViewTextBoxColumn item = (DataGridViewTextBoxColumn)f.GetValue(ctrl);
						// Grid columns take the translation as HeaderText.
						item.HeaderText = textValue;   
					}
					
				}
			}			
		}
	}
 }
