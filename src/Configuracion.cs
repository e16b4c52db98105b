namespace InterfaceWAdvanced
{
    public static class Configuracion
    {   
        private static string _host;

        public static string HostApi
        {
            // The getter reassigns the field on every read, so any other value put in _host is
            // overwritten.
            get
            {
                _host = "https://api.vendor.example/";
                return _host;
            }
        }
    }
}
