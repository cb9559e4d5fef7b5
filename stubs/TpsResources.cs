// Stand-in for the pendant SDK's resource manager (DRAVEVIO.Robotics.Tps.Resources). GetString
// reads the English string table that ships with src/ (TpsStrings.resources, embedded in the
// library); an unknown key gives the key itself. GetImage gives a blank placeholder image.
using System;
using System.Drawing;
using System.Resources;

namespace DRAVEVIO.Robotics.Tps.Resources
{
    public class TpsResourceManager
    {
        private const string TableName = "TpsStrings";
        private static ResourceManager _table;

        public string GetString(string key)
        {
            string text = Table == null ? null : Table.GetString(key);
            return text ?? key;
        }

        public Image GetImage(string name)
        {
            return new Bitmap(24, 24);
        }

        private static ResourceManager Table
        {
            get
            {
                if (_table == null)
                {
                    foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (!assembly.IsDynamic && assembly.GetManifestResourceInfo(TableName + ".resources") != null)
                        {
                            _table = new ResourceManager(TableName, assembly);
                            break;
                        }
                    }
                }
                return _table;
            }
        }
    }
}
