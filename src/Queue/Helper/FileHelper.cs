namespace Queue.Helper
{
    using System.IO;
    using System.Reflection;

    public static class FileHelper
    {
        /// <summary>
        /// The folder that holds the program.
        /// </summary>
        public static string AssemblyFolder
        {
            get { return Path.GetDirectoryName(typeof(FileHelper).Assembly.Location); }
        }
    }
}
