/*
 * Exposes four appSettings keys as static read-only properties. Each getter reads
 * ConfigurationManager.AppSettings when accessed, so a missing key yields null.
 */
using System.Configuration;

namespace InterfaceWAdvanced
{
    public static class Configuracion
    {   
        public static string HostApi
        {
            // The getter reads the HostApi setting of the .config on every read.
            get
            {
                return ConfigurationManager.AppSettings["HostApi"];
            }
        }

        public static string HostAuth
        {
            get { return ConfigurationManager.AppSettings["HostAuth"]; }
        }

        public static string HostMongo
        {
            get { return ConfigurationManager.AppSettings["HostMongo"]; }
        }

        public static string HostS4
        {
            get { return ConfigurationManager.AppSettings["HostS4"]; }
        }
    }
}
