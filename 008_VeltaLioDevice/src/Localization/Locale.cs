/*
 * Keeps one shared table of localized strings, keyed by module and key joined with a space, where
 * saving the same pair again replaces the earlier value.
 */
using System.Collections.Generic;

namespace VeltaLio.Device.Localization
{
    public class Locale
    {
        /// <summary>
        /// Created on the first read of Instance; the private constructor stops any other code from
        /// making a second table.
        /// </summary>
        private static Locale instance;

        /// <summary>
        /// 语言词典
        /// </summary>
        public Dictionary<string, string> languageDictionary = new Dictionary<string, string>();

        private Locale()
        {

        }

        /// <summary>
        /// 单例模式，获得Locale实例
        /// </summary>
        public static Locale Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Locale();
                }
                return instance;
            }
        }

        /// <summary>
        /// 存储语言资源
        /// </summary>
        /// <param name="module">语言资源模块</param>
        /// <param name="key">语言资源键</param>
        /// <param name="value">语言资源值</param>
        public void SaveLanguageRecord(string module, string key, string value)
        {
            // Only an empty key is skipped; a null key passes and is stored as the module followed
            // by a space.
            if("" == key)
            {
                return;
            }
            // For example, module "Main" and key "Title" are stored under "Main Title".
            key = module + " " + key;
            // Dictionary.Add throws on a duplicate key, so an existing entry is overwritten here
            // instead.
            if (this.languageDictionary.ContainsKey(key))
            {
                this.languageDictionary[key] = value;
                return;
            }
            this.languageDictionary.Add(key, value);
        }
    }
}
