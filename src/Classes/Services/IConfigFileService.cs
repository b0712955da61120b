/*
 * Declares get, set and clear operations on a ConfigFile model; storage and behavior belong to
 * implementations.
 */
using Newtonsoft.Json;
using AIOTV2.Models;
using Microsoft.Extensions.Hosting;
using log4net;
using System.Runtime.CompilerServices;

namespace AIOTV2.Classes.Services
{
    public interface IConfigFileService
    {
        ConfigFile GetConfigFileData();
        void SetConfigFileData(ConfigFile configFile);
        void ClearConfigFileData();
    }
}
