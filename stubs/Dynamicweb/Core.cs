// Stand-in for Dynamicweb's core (Dynamicweb.Core, Dynamicweb.Content.Files, Dynamicweb.Logging): not the real platform.
using System;
using System.IO;

namespace Dynamicweb.Core
{
    public static class Consts
    {
        public static readonly DateTime MinDate = new DateTime(1900, 1, 1);
    }

    public static class SystemInformation
    {
        public static string MapPath(string path)
        {
            return Path.Combine(Directory.GetCurrentDirectory(), path.TrimStart('/'));
        }
    }
}

namespace Dynamicweb.Core.Json
{
    public class JsonConverter
    {
        public static JsonConverter Current { get; } = new JsonConverter();

        public T Deserialize<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace Dynamicweb.Content.Files
{
    public static class FilesAndFolders
    {
        public static string GetFilesFolderName()
        {
            return "Files";
        }
    }
}

namespace Dynamicweb.Logging
{
    public interface ILogger
    {
        void Error(string message, Exception exception);
        void Warn(string message);
    }

    public class LogManager
    {
        public static LogManager System { get; } = new LogManager();

        public ILogger GetLogger(string category, string name)
        {
            return new Logger(category + "/" + name);
        }

        private class Logger : ILogger
        {
            private readonly string source;

            internal Logger(string source)
            {
                this.source = source;
            }

            public void Error(string message, Exception exception)
            {
                // Here messages only go to standard error, while Dynamicweb's logger writes them
                // to its log files.
                Console.Error.WriteLine("ERROR " + source + ": " + message + " " + exception);
            }

            public void Warn(string message)
            {
                Console.Error.WriteLine("WARN " + source + ": " + message);
            }
        }
    }
}
