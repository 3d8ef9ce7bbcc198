/*
 * Holds process-wide markdown state in static fields and hands out one lazily created instance
 * through GetInstance. Creating that instance copies MainWindow._MarkDownsFolder into
 * _MarkDownsInfoFolderPath, so the path is the main window's value at the first GetInstance call.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Windows;

namespace SelteRex.DesktopClient.WPF
{
    public class AllMarkDownsFacade
    {
        public static string _MarkDownsInfoFolderPath = "";
        public static AllMarkDownsFoldersInfo _allMarkDownsFoldersInfo = null;
        public static AllMarkDownsFoldersNode _allMarkDownsFolderNode = null;

        public static List<MarkDownsFolder> _listMarkDownsFolder = new List<MarkDownsFolder>();
        public static AllMarkDownsFacade _MarkDownsFacade = null;
        public static MarkDownsFolder _currentMarkDownFolder = null;
        public static string _MarkDownRootFolderPath = "";
    
        private AllMarkDownsFacade()
        {
          
            _MarkDownsInfoFolderPath = MainWindow._MarkDownsFolder;
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static AllMarkDownsFacade GetInstance()
        {
            if (_MarkDownsFacade == null)
            {
                _MarkDownsFacade = new AllMarkDownsFacade();
            }
            return _MarkDownsFacade;
        }
    }
}
