/*
 * Loads test input from the Data folder beside the test assembly, not the working directory, so
 * those files must be copied to the build output.
 */
using System.IO;
using Brarovo.Framework.Common.XmlSerialization;
using Brarovo.Licensing.Core;

namespace Brarovo.Tests
{
    internal static class TestData
    {
        public static string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TestData).Assembly.Location), "Data", name));
        }

        public static License ReadLicense()
        {
            return Serializer.Deserialize<License>(Read("license.xml"), true);
        }
    }
}
