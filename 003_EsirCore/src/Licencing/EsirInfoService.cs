namespace Esir.Core.Licencing
{
    using System.Reflection;
    using Esir.Core.Info;

    public class EsirInfoService : IEsirInfoService
    {
        public EsirInfo GetInfo()
        {
            EsirInfo info = GetEsirVersion();
            return info;
        }

        private EsirInfo GetEsirVersion()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;
            string sdk = $"{version.Major}.{version.Minor}";
            string build = $"{version.Build}";

            return new EsirInfo(sdk, build);
        }
    }
}
