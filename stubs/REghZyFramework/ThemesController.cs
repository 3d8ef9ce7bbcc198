// Stands in for the outside library REghZyFramework, which no registry serves: its theme switch,
// which puts a light or a dark resource dictionary into the application's resources.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace REghZyFramework.Themes
{
    public static class ThemesController
    {
        public enum ThemeTypes
        {
            Light,
            Dark
        }

        private static ResourceDictionary _current;

        /// <summary>
        /// Replaces the previous theme's dictionary with the chosen one.
        /// </summary>
        public static void SetTheme(ThemeTypes theme)
        {
            Brush background = theme == ThemeTypes.Dark ? Brushes.DimGray : Brushes.White;
            Brush foreground = theme == ThemeTypes.Dark ? Brushes.WhiteSmoke : Brushes.Black;
            ResourceDictionary dictionary = new ResourceDictionary();
            foreach (Type type in new Type[] { typeof(TreeView), typeof(ListView), typeof(TextBox), typeof(Menu), typeof(ToolBar), typeof(StatusBar), typeof(TabControl) })
            {
                Style style = new Style(type);
                style.Setters.Add(new Setter(Control.BackgroundProperty, background));
                style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
                dictionary.Add(type, style);
            }
            if (_current != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(_current);
            }
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
            _current = dictionary;
        }
    }
}
