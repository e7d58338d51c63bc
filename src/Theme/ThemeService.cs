/*
 * Looks up theme resources and switches the application's colour theme. Theme names come from the
 * .xaml files in the theme folder, read once when the class is first used; ChangeThemeType swaps
 * one merged resource dictionary for the chosen file, raises ThemeChanged and records the choice
 * in the config file through AppCfgService.
 */
namespace SolteZo.Theme
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media;
    using System.Windows;
    using System;
    using SolteZo.Language;
    using SolteZo.Model;
    internal class ThemeService
    {
        public static SolidColorBrush GetBrush(string str)
        {
            // FindResource throws when the key is missing; the as cast gives null when the
            // resource is not a SolidColorBrush.
            return Application.Current.FindResource(str) as SolidColorBrush;
        }
        public static string GetString(string str)
        {
            return Application.Current.FindResource(str) as string;
        }
        private static List<string> LoadThemeList()
        {
            try
            {
                // The folder path is relative to the current directory; any failure shows a
                // message and yields an empty list.
                string[] themeArray = Directory.GetFiles("theme", "*.xaml");
                List<string> list = new List<string>();
                foreach (string str in themeArray)
                {
                    list.Add(System.IO.Path.GetFileNameWithoutExtension(str));
                }
                return list;
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show(LanguageService.GetString("Please confirm whether the Language folder exists in the running directory!"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            return new List<string>();
        }
        public static void ChangeThemeType(string themename)
        {
            if (!string.IsNullOrEmpty(themename))
            {
                try
                {
                    // Slot 2 of the merged dictionaries is taken to hold the theme; if fewer than
                    // three are merged, or the file fails to load, the exception is shown and
                    // nothing is raised or saved.
                    Application.Current.Resources.MergedDictionaries[2] = new ResourceDictionary() 
                    { Source = new Uri("pack://siteOfOrigin:,,,/Theme/" + themename + ".xaml", UriKind.RelativeOrAbsolute) };
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
            else
            {
                MessageBox.Show(LanguageService.GetString("Please choose a theme!"));//请选择一个主题
                return;
            }
            // Raised, and the choice saved, only when the theme loaded.
            if (ThemeChanged != null)
            {
                ThemeChanged();
            }
            // The choice is saved to Laser.config, as the language is.
            AppCfgService.GetSecondNode(AppCfgService.GetNode("Theme"), "SelectedTheme").SetAttribute("Value", themename);
            // GetNode reloaded the file into CfgXmlDoc and the edited element belongs to that
            // document, so this writes the new value; a missing Theme or SelectedTheme entry
            // throws instead, after ThemeChanged has already run.
            AppCfgService.SaveCfg();
        }
        public static event Action ThemeChanged;
        public static List<string> ThemeList = ThemeService.LoadThemeList();
        
    }
}
