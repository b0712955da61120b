/*
 * Holds one ConfigFile in memory; the getter returns null until a file is set and again after
 * clearing.
 */
using AIOTV2.Models;

namespace AIOTV2.Classes.Services
{
    public class ConfigFileService : IConfigFileService
    {
        private ConfigFile _configFile;

        public ConfigFile GetConfigFileData() => _configFile;

        public void SetConfigFileData(ConfigFile configFile) => _configFile = configFile;

        public void ClearConfigFileData() => _configFile = null;
    }
}
