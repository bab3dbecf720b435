 using System;
 using System.Collections.Generic;
 using System.Windows.Forms;
 using System.IO;
 using System.Resources;
 using System.Reflection;
 using Scan2Docx;
using Util;
 
 namespace IScanner
 {
 	/// <summary>
 	/// Finds scanner plug-in assemblies in the program folder and maps each device name to the
 	/// factory that reported it.
 	/// </summary>
 	public class ScannerManager
 	{
 		private Dictionary<string, IScannerFactory> _factoryDict;
 		private List<IScannerFactory> _factoryList;
 		/// <summary>
 		/// Runs the folder scan only once; later calls return at once because the factory list is
 		/// no longer null.
 		/// </summary>
 		public void InitFactoryDict()
 		{
 			if (_factoryList == null)
 			{
 				_factoryList = new List<IScannerFactory>();					
 				_factoryDict = new Dictionary<string, IScannerFactory>();
                string path = Application.StartupPath;                                      
                // The files end in ".dll"; hosts with case-sensitive names match only that spelling.
                string[] files = Directory.GetFiles(path,"*.dll");
                foreach(string file in files)
                {
                    try
                    {                                                
                        string name = CheckPlugin(file);
                        if(name == null)
                            continue;
                        // Keeps the file name up to its first dot, so "FooScanner.Dll" gives the
                        // assembly and namespace name "FooScanner".
                        name = name.Substring(0,name.IndexOf("."));
                        IScannerFactory factory = CreateFactory(name);
                        if (factory != null)
                        {
                            _factoryList.Add(factory);  
                        }                      
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        foreach (Exception ex in e.LoaderExceptions)
                             Log.WriteException(ex);
                        
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException(ex);
                    }
                }                                                               
			}
		}
 
        public ScannerManager(string lang)
        {
			Scan2Docx.LocalizationManager.Resource = new ResourceManager("IScanner.Localization", Assembly.GetExecutingAssembly());
			Scan2Docx.LocalizationManager.SelectLanguage(lang);						
        }

		public string SelectedLanguage
		{
			get { return Scan2Docx.LocalizationManager.SelectedLanguage; }
		}

		/// <summary>
		/// Asks every factory for its devices on each read and registers each device name; a name
		/// reported by two factories stays with the first one.
		/// </summary>
		public List<String> Devices
		{
			get
			{
				InitFactoryDict();
				List<string> names = new List<string>();
				foreach(IScannerFactory f in _factoryList)
				{
					List<string> devices = f.Devices;
					foreach(string d in devices)
					{
						names.Add(d);
						if(!_factoryDict.ContainsKey(d))
							_factoryDict.Add(d, f);
					}
				}												
				return names;
			}
		}

		public IScanner CreateScanner(string name)
		{
			// Reading Devices fills the lookup, so a caller may create a scanner without listing
			// devices first (also after InitFactoryDict, which leaves the lookup empty).
			if(_factoryDict == null || !_factoryDict.ContainsKey(name))
			{
				List<String> devices = Devices;
			}

			// Names are matched exactly, case included; an unknown name throws.
			if(_factoryDict.ContainsKey(name))
			{
				return _factoryDict[name].CreateScanner(name);
			}					
			throw new Exception("Device does not Exist.");
		}

        /// <summary>
        /// The factory type must live in a namespace equal to the file name; if several classes
        /// match, the last one that resolves is used.
        /// </summary>
        private IScannerFactory CreateFactory(string name)
        {
            IScannerFactory factory = null;
			string managerLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
			// Loads from the folder of this assembly, not from the path that was scanned, so both
			// folders must be the same.
			string file = Path.Combine(Path.GetDirectoryName(managerLocation), name + ".dll");
			Assembly asm = Assembly.LoadFile(file);
            if(asm != null)
            {
                List<String> classes = FindDerivedTypesFromAssembly(asm,typeof(IScannerFactory), true);
                if(classes != null)
                {
                    foreach(string c in classes)
					{
						Type t = asm.GetType(name + "." + c);
						if (t != null)
						{
							factory = (IScannerFactory)Activator.CreateInstance(t);                                    
						}
					}
                }
            }          			
            return factory;
        }

		/// <summary>
		/// Returns all types from the given assembly, which are derived from
		/// another type.
		/// </summary>
		/// <param name="baseType">Type that is used as the base type. This type can be
		/// a class or interface.</param>
		/// <param name="classOnly">When true only types which are a class are included
		/// in the results; this excludes interfaces, enumerations, and value types.</param>
		/// <returns>A list of types from the assemlby derived from the specified
		/// base type.</returns>
		private List<string> FindDerivedTypesFromAssembly(Assembly assembly, Type baseType, bool classOnly)
		{
			// prepare to search
			List<string> types = new List<string>();

			// search all types in this assembly
			Type[] assemblyTypes = assembly.GetTypes();
			foreach (Type type in assemblyTypes)
			{
				// should we even try?
				if ((!classOnly) || (type.IsClass))
				{
					// is this type derived from the base type
					if (baseType.IsInterface)
					{
						Type foundInterface = type.GetInterface(baseType.FullName);
						if (foundInterface != null)
						{
							types.Add(type.Name);
						}
					}
					else if (type.IsSubclassOf(baseType))
					{
						types.Add(type.Name);
					}									
				}
			}

			// return whatever we found
			return types;
		}

        private string CheckPlugin(string file)
        {
            // Skips the interface assembly itself and any file whose name lacks "Scanner"; both
            // checks are case-sensitive.
            if(! File.Exists(file) || file.Contains("IScanner.dll"))
                return null;
            System.IO.FileInfo fInfo = new System.IO.FileInfo(file);
            string name = fInfo.Name;
            if(!name.Contains("Scanner"))
                return null;
            return name;
        }       
 	}
}
