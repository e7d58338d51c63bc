/*
 * Lists and switches the WPF application's UI languages, each one a XAML resource dictionary in a
 * Language folder. LanguageList is built once from the file names in that folder.
 * ChangeLanuageType loads the chosen file into the first merged dictionary, raises LanguageChanged
 * and stores the name in the config through AppCfgService. GetString reads a key from the
 * application resources, so its result follows whichever dictionary is loaded.
 */
using System.Collections.Generic;
using System.Windows;
using System;
using SolteZo.Model;
using System.IO;

namespace SolteZo.Language
{
    class LanguageService
    {
        public static event Action LanguageChanged;
        //获取多语言对应的字符串，zh-CN
        public static string GetString(string str)
        {
            // Returns null when the key exists but its resource is not a string; FindResource
            // throws when the key is missing altogether.
            return Application.Current.FindResource(str) as string;
        }
        /// <summary>
        /// A static initializer, so the folder is scanned once, on first use of the class; files
        /// added later are not listed.
        /// </summary>
        public static System.Collections.Generic.List<string> LanguageList = LoadLanuageList();

        static List<string> LoadLanuageList()
        {
            try
            {
                // The path is relative, so it resolves against the process's current directory;
                // for example Language/en-US.xaml is listed as en-US.
                string[] stringArray = Directory.GetFiles("Language", "*.xaml");
                List<string> languageList = new List<string>();
                foreach (string item in stringArray)
                {
                    languageList.Add(Path.GetFileNameWithoutExtension(item));
                }
                return languageList;
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show(GetString("Please confirm whether the Language folder exists in the running directory!"));
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
            }

            // On any failure the list is empty, so callers see no languages rather than an
            // exception.
            return new List<string>();
        }
        //语言类型切换
        public static void ChangeLanuageType(string languagename)
        {
            if (!string.IsNullOrEmpty(languagename))
            {
                try
                {
                    // Slot 0 is replaced, so the language dictionary must be the first merged
                    // dictionary; if there is none, the indexer throws and the message is shown.
                    // siteOfOrigin resolves against the folder the application was launched from.
                    Application.Current.Resources.MergedDictionaries[0] = new ResourceDictionary() { Source = new Uri("pack://siteOfOrigin:,,,/Language/" + languagename + ".xaml", UriKind.RelativeOrAbsolute) };
                }

                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    return;
                }
            }
            else
            {
                MessageBox.Show(GetString("Please choose a language"));
                return;
            }
            // Subscribers are notified, and the choice is saved, only when the language loaded.
            if (LanguageChanged != null)
            {
                LanguageChanged();
            }
            AppCfgService.GetSecondNode(AppCfgService.GetNode("Language"), "SelectedLanguage").SetAttribute("Value", languagename);
            AppCfgService.SaveCfg();
        }

    }
}
