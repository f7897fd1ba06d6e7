using VeltaLio.Configuration;
using VeltaLio.Diagnostics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace VeltaLio.Application.Localization
{
    /// <summary>
    /// Holds the texts of each culture and the active set in PropValues. Constructing it reads the
    /// bundled English file and may change the thread UI culture.
    /// </summary>
    public class InternationalizationManager
    {
        /// <summary>
        /// Instance of the Current Internationalization Manager
        /// </summary>
        static InternationalizationManager instance;

        public event EventHandler<CultureEventArgs> CultureChanged = null;

        /// <summary>
        /// Dictionary of the Language supported
        /// </summary>
        public Dictionary<CultureInfo, Dictionary<string, string>> CulturesToSupport { get; set; }

        /// <summary>
        /// List of the supported cultures
        /// </summary>
        public List<CultureInfo> SupportedCultures
        {
            get { return CulturesToSupport.Keys.ToList(); }
        }

        /// <summary>
        /// Instance of the localization to retrieve the internationalized values of the properties to display on the UI
        /// </summary>
        public static InternationalizationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InternationalizationManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// The dictionary to store the internationalized values of the properties
        /// </summary>
        public Dictionary<string, string> PropValues { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The dictionary to store the internationalized values of the property values in English
        /// </summary>
        Dictionary<string, object> values_English = new Dictionary<string, object>();

        /// <summary>
        /// Method to initialize a new instance of the Localization
        /// </summary>
        public InternationalizationManager()
        {
            CulturesToSupport = new Dictionary<CultureInfo, Dictionary<string, string>>();
            // This handler must be attached before LoadInternationalization runs, because setting
            // CurrentCulture there fills PropValues through this event.
            this.CultureChanged += LocalizationManager_CultureChanged;
            LoadInternationalization();
        }

        /// <summary>
        /// Method to execute everytime when the language changed to refresh the values on the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LocalizationManager_CultureChanged(object sender, CultureEventArgs e)
        {
            PropValues.Clear();
            if (e.Localization != null)
            {
                foreach (var localize in e.Localization)
                {
                    PropValues.Add(localize.Key, localize.Value);
                }
            }
        }


        /// <summary>
        /// Current Culture of the application
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get
            {
                return CultureInfo.CurrentUICulture;
            }
            set
            {
                // Only the calling thread's UI culture changes. The getter reads the UI culture of
                // whichever thread calls it.
                Thread.CurrentThread.CurrentUICulture = value;

                if (CultureChanged != null)
                {
                    // If the culture is not registered, the default pair gives a null Value. The
                    // handler then leaves PropValues empty, so every lookup falls back to English.
                    var values = CulturesToSupport.FirstOrDefault(sl => sl.Key.Equals(value)).Value;
                    CultureChanged(this, new CultureEventArgs(value, values));
                }
            }
        }
                
        public void SetEnglishPropertiesValue(Dictionary<string, string> list)
        {
            CulturesToSupport[new CultureInfo("en-US")] = list;
            // The English fallback is rebuilt from scratch, so keys that are only in the previous
            // English set no longer resolve.
            values_English = new Dictionary<string, object>();

            foreach (var obj in list)
            {
                values_English.Add(obj.Key, obj.Value);
            }
        }

        /// <summary>
        /// Method to get the internationalized value from the key passed in parameter
        /// </summary>
        /// <param name="Key"></param>
        /// <returns>Return the value of the key or the value in English if does not be found</returns>
        public string GetPropertyValue(string Key)
        {
            // An empty text counts as missing and falls through to English. When neither
            // dictionary has the key, the result is null.
            string result = PropValues.FirstOrDefault(p => p.Key == Key).Value;
            if (string.IsNullOrEmpty(result))
            {
                result = values_English.FirstOrDefault(p => p.Key == Key).Value as string;
            }

            // The entity is unescaped once, so "Save &amp; Exit" becomes "Save & Exit".
            return result?.Replace("&amp;", "&");
        }

        /// <summary>
        /// Method to Load the localization of the Agent
        /// </summary>
        private void LoadInternationalization()
        {
            string content = LocalizationFileHelper.GetFileContent("values_en-US.json");
            if (!string.IsNullOrEmpty(content))
            {
                LocaleJson list = JsonConvert.DeserializeObject<LocaleJson>(content);
                if (list != null)
                {
                    SetEnglishPropertiesValue(list.Strings);
                }
            }

            string locale_ui = string.Empty;
            string locale_agent = AppDataContainer.Local.GetValue<string>("Locale-Agent");

            // A fresh loader replaces any earlier one, dropping the policy locales it had parsed.
            InternationalizationUtils.Instance = new InternationalizationUtils();      

            locale_ui = CultureInfo.CurrentUICulture.Name;
            
            Logger.LogVerbose("InternationalizationManager", "LoadInternationalization", "Locale - Agent : " + locale_agent + ", UI : " + locale_ui);

            // fix arabic issue
            if (locale_ui == "ar-SA")
            {
                locale_ui = CultureInfo.CurrentCulture.Name;
                Logger.LogVerbose("InternationalizationManager", "LoadInternationalization", "Locale - Agent : " + locale_agent + ", UI arabic: " + locale_ui);
            }

            // The client policy is kept beside settings.json, in the settings store's folder
            // (C:\ProgramData\Assist\Data on Windows). Only the file's existence is checked here;
            // its contents are not read.
            var clientpolicyPath = Path.Combine(SettingsDataContainer.Local.Location, "clientpolicy.json");
            if (File.Exists(clientpolicyPath))
            {                                
                content = LocalizationFileHelper.GetFileContent(locale_ui + ".json");
                                                
                // A locale already known, from the bundled English file or an earlier policy load,
                // keeps its texts. The per-language file only adds a culture that is missing.
                if (!CulturesToSupport.Any(c => c.Key.Name == locale_ui) && !string.IsNullOrEmpty(content))
                {
                    LocaleJson list = JsonConvert.DeserializeObject<LocaleJson>(content);
                    CulturesToSupport.Add(new CultureInfo(locale_ui), list.Strings);
                }

                // If the UI locale has no texts, the first supported culture is used instead.
                // First throws when neither English nor a locale file was loaded.
                CultureInfo culture = SupportedCultures.FirstOrDefault(c => c.Name == locale_ui);
                if (culture == null)
                {
                    culture = SupportedCultures.First();
                }

                // Setting the property raises CultureChanged, which fills PropValues with this
                // culture's texts.
                CurrentCulture = culture;

                AppDataContainer.Local.SetValue<string>("Locale-Policy", CurrentCulture.Name);
                Logger.LogVerbose("InternationalizationManager", "LoadInternationalization", "Updated locale : " + CurrentCulture.Name);
            }
        }
    }

    /// <summary>
    /// Parses per-locale texts from policy XML and registers each new locale with the manager.
    /// </summary>
    public class InternationalizationUtils
    {
        /// <summary>
        /// Instance of the loader of the localization
        /// </summary>
        static InternationalizationUtils instance;

        /// <summary>
        /// Dictionary of all the languages with their respective internationalized value
        /// </summary>
        Dictionary<string, Dictionary<string, string>> list;

        /// <summary>
        /// The tag name of the language
        /// </summary>
        string locale;

        /// <summary>
        /// Dictionary of the internationalized values
        /// </summary>
        Dictionary<string, string> dic;

        /// <summary>
        /// Instance of the current internationalization loader
        /// </summary>
        public static InternationalizationUtils Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InternationalizationUtils();
                }
                return instance;
            }
            set { instance = value; }
        }

        /// <summary>
        /// Method to initialize a new instance of the InternationalizationUtils
        /// </summary>
        public InternationalizationUtils()
        {
            list = new Dictionary<string, Dictionary<string, string>>();
            dic = new Dictionary<string, string>();
        }

        /// <summary>
        /// Method to load all the cultures into the application and store the values of each language in English
        /// </summary>
        /// <param name="clientPolicyXml"></param>
        public void LoadDefaultEnglishValue(string clientPolicyXml)
        {
            var result = LoadLocaleValues(clientPolicyXml);
            if (result)
            {
                var en_US = GetValues(CultureInfo.GetCultureInfo("en-US").Name);
                if (en_US != null)
                {
                    // GetList registers an en-US block only when en-US is not yet known. If the
                    // bundled English texts were already there, this call replaces them with the
                    // policy's en-US texts.
                    if (InternationalizationManager.Instance.CulturesToSupport.Any(c => c.Key.Name == CultureInfo.GetCultureInfo("en-US").Name))
                    {
                        InternationalizationManager.Instance.SetEnglishPropertiesValue(en_US);
                    }
                }
            }
        }

        /// <summary>
        /// Method to load the cultures and their resources
        /// </summary>
        /// <param name="clientPolicyXml"></param>
        /// <returns>true if all load process are done</returns>
        public bool LoadLocaleValues(string clientPolicyXml)
        {
            if (!string.IsNullOrEmpty(clientPolicyXml))
            {
                // Malformed XML makes Parse throw. Any non-empty input that parses returns true.
                var xml = System.Xml.Linq.XElement.Parse(clientPolicyXml);
                xml = RemoveAllNamespaces(xml);
                GetList(xml, "user-interface-policy");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method to get all the values of one culture
        /// </summary>
        /// <param name="locale"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetValues(string locale)
        {
            // The locale string must match exactly, including case, for example "en-US".
            if (list != null && list.Count > 0 && list.Keys.Any(l => l == locale))
            {
                return list.FirstOrDefault(l => l.Key == locale).Value;
            }
            return null;
        }

        /// <summary>
        /// Method to add all the internationalized values of one culture
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elementName"></param>
        private void GetList(System.Xml.Linq.XElement element, string elementName = "")
        {
            foreach (System.Xml.Linq.XElement ele in element.Elements())
            {
                // Element names are lowered before comparison, so elementName must be passed in
                // lower case.
                if (ele.Name.LocalName.ToLower() == elementName)
                {
                    if (ele.Attributes().Any(a => a.Name.LocalName.ToLower() == "locale"))
                    {
                        dic = new Dictionary<string, string>();

                        locale = ele.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLower() == "locale").Value;

                        if (!list.Any(c => c.Key == locale))
                        {
                            // The same dictionary instance is stored here and in the manager, so
                            // strings added later show up in both.
                            list.Add(locale, dic);
                        }

                        if (!InternationalizationManager.Instance.CulturesToSupport.Any(c => c.Key.Name == locale))
                        {
                            InternationalizationManager.Instance.CulturesToSupport.Add(new CultureInfo(locale), dic);
                        }
                    }

                    // Strings go into the dictionary of the most recent locale block. That field
                    // survives the recursion, so an earlier element's locale decides where these
                    // texts land.
                    if (ele.Name.LocalName.ToLower() == "string-list")
                    {
                        foreach (System.Xml.Linq.XElement e in ele.Elements())
                        {
                            string key = e.Attribute("name").Value;
                            // If a key appears more than once in a list, the first value is kept.
                            if (!dic.Keys.Any(k => k == key))
                            {
                                dic.Add(e.Attribute("name").Value, e.Value);
                            }
                        }
                    }

                    // After a match, the search looks only for string-list below it. A nested
                    // user-interface-policy element is therefore not treated as a new locale
                    // block.
                    GetList(ele, "string-list");
                }
                else
                {
                    GetList(ele, elementName);
                }
            }
        }

        /// <summary>
        /// Method to remove all the namespaces in an XML
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private System.Xml.Linq.XElement RemoveAllNamespaces(System.Xml.Linq.XElement e)
        {
            // Elements and attributes are rebuilt with local names only and without xmlns
            // declarations. This lets plain-name lookups such as Attribute("name") match
            // namespaced input.
            return new System.Xml.Linq.XElement(e.Name.LocalName,
               (from n in e.Nodes()
                select ((n is System.Xml.Linq.XElement) ? RemoveAllNamespaces(n as System.Xml.Linq.XElement) : n)),
                   (e.HasAttributes) ? (from a in e.Attributes()
                                        where (!a.IsNamespaceDeclaration)
                                        select new System.Xml.Linq.XAttribute(a.Name.LocalName, a.Value)) : null);
        }
    }
}
