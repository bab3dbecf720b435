/*
 * Finds add-on assemblies with the .icp extension in the Plugins folder beside the executable,
 * creates a factory for each one and drives the lifecycle of their instances. Loading is lazy: the
 * first read of Plugins or of the factory list scans the folder once and caches the results in
 * _plugins and _factoryDict for all later calls. Init should run first, because the stored
 * language is handed to each factory as it is created. OnLoad, UpdatePlugins and SetLanguage then
 * pass the context or the language to the cached factories or their instances, and
 * DestroyInstances closes and destroys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace PluginInterface
{
    //IPlugin的创建工厂模式，IPlugin插件的管理类
    public static class PluginManager
    {
        /// <summary>
        /// Keyed by the file name up to its first dot; null means the folder has not been scanned
        /// yet.
        /// </summary>
        private static Dictionary<string, IPluginFactory> _factoryDict;
        private static volatile bool _initialized = false;
        private static List<string> _plugins;
        static string _lang;
        private static PlugInAPIContext _pluginContext;

        /// <summary>
        /// Only stores the language and raises the flag; no scan happens until Plugins or the
        /// factory list is first read.
        /// </summary>
        public static void Init(string lang)
        {
            _lang = lang;
            _initialized = true;
        }

        public static void DestroyInstances()
        {
            // GetInstance is used to reach each instance so that its OnClose runs before its
            // factory's DestroyInstance.
            PluginFactories.ToList()
                .ForEach(p =>
                {
                    p.GetInstance().OnClose();
                    p.DestroyInstance();
                });
        }

        public static bool Initialized
        {
            get { return _initialized; }
        }

        #region Plugin Control
        public static List<string> Plugins
        {
            get
            {
                InitPlugins();
                return _plugins;
            }
        }

        private static IEnumerable<IPluginFactory> PluginFactories
        {
            get
            {
                InitPlugins();
                return _factoryDict.Values;
            }
        }

        private static void InitPlugins()
        {
            // The scan runs only once: a non-null dictionary counts as scanned even when it found
            // nothing.
            if (_factoryDict == null)
            {
                _plugins = new List<string>();
                _factoryDict = new Dictionary<string, IPluginFactory>();
                // The Plugins folder must exist. GetFiles throws when it is missing, and this call
                // is outside the per-file try, so the exception reaches the caller while the
                // dictionary is left empty but non-null.
                var files = Directory.GetFiles(Path.Combine(Application.StartupPath, "Plugins"), "*.icp");
                foreach (var file in files)
                {
                    // Any failure while loading one file skips that file; a name that is already
                    // in the dictionary makes Dictionary.Add throw, and the catch absorbs that
                    // too.
                    try
                    {
                        var name = Path.GetFileName(file);
                        // The name is the text before the first dot, so "Scan.Tools.icp" gives
                        // "Scan".
                        name = name.Substring(0, name.IndexOf("."));
                        var factory = CreateFactory(file);
                        if (factory != null)
                        {
                            _plugins.Add(name);
                            _factoryDict.Add(name, factory);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Matching types are resolved as the file-name prefix plus a dot plus the simple type
        /// name, so the factory class must sit in a namespace with that prefix: "Scan.icp" with
        /// class Factory resolves "Scan.Factory". If several types match, each one is created and
        /// given the language, and only the last is returned.
        /// </summary>
        private static IPluginFactory CreateFactory(string file)
        {
            IPluginFactory factory = null;
            var assembly = Assembly.LoadFile(file);
            if (assembly != null)
            {
                var typeNames = FindDerivedTypesFromAssembly(assembly, typeof(IPluginFactory), true);
                if (typeNames != null)
                {
                    foreach (var typeName in typeNames)
                    {
                        var name = new FileInfo(file).Name;
                        string fileName = name.Substring(0, name.IndexOf("."));
                        var type = assembly.GetType(fileName + "." + typeName);
                        if (type != null)
                        {
                            factory = (IPluginFactory)Activator.CreateInstance(type);
                            if (factory != null)
                            {
                                factory.SelectLanguage(_lang);
                            }
                        }
                    }
                }
            }
            return factory;
        }

        /// <summary>
        /// Only simple type names are collected, without namespaces, which is why CreateFactory
        /// rebuilds the full name. Interface bases are matched with GetInterface and class bases
        /// with IsSubclassOf.
        /// </summary>
        private static List<string> FindDerivedTypesFromAssembly(Assembly assembly, Type baseType, bool classOnly)
        {
            List<string> list = new List<string>();
            Type[] types = assembly.GetTypes();
            foreach (Type type in types)
            {
                if (!classOnly || type.IsClass)
                {
                    if (baseType.IsInterface)
                    {
                        var it = type.GetInterface(baseType.FullName);
                        if (it != null)
                        {
                            list.Add(type.Name);
                        }
                    }
                    else if (type.IsSubclassOf(baseType))
                        list.Add(type.Name);
                }
            }
            return list;
        }
        /// <summary>
        /// Returns the file name with its extension, or null when the file does not exist.
        /// </summary>
        private static string CheckPlugin(string file)
        {
            if (!File.Exists(file)) return null;
            var fileInfo = new FileInfo(file);

            return fileInfo.Name;
        }
        #endregion

        /// <summary>
        /// The static _pluginContext field stays unset. Only Automatic
        /// factories are loaded; if OnLoad throws, OnClose is called on that add-on and the
        /// exception is swallowed, and an exception from OnClose itself is not caught.
        /// </summary>
        public static void OnLoad(PlugInAPIContext pluginContext)
        {
            // ToList creates every Automatic instance before any OnLoad runs, so a failing add-on
            // does not stop the later ones.
            PluginFactories
                .Where(pf => pf.LoadStyle == PluginLoadStyle.Automatic)
                .Select(pf => pf.GetInstance())
                .ToList()
                .ForEach(p =>
                {
                    try
                    {
                        p.OnLoad(pluginContext);
                    }
                    catch (Exception)
                    {
                        p.OnClose();
                    }
                });
        }


        /// <summary>
        /// Every factory's instance receives the context, whatever its LoadStyle.
        /// </summary>
        public static void UpdatePlugins(PlugInAPIContext pluginContext)
        {
            PluginFactories.ToList()
                .ForEach(p =>
                {
                    p.GetInstance().UpdateContext(pluginContext);
                });
        }

        /// <summary>
        /// Because _lang is stored first, a call that triggers the first scan creates the factories
        /// with the new language, and the ForEach then sends it to them again.
        /// </summary>
        public static void SetLanguage(String lang)
        {
            _lang = lang;
            PluginFactories.ToList()
                .ForEach(p => p.SelectLanguage(lang));
        }

    }
}
