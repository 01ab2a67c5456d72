/*
 * Saves an ExternalUsersModel as XML in a file named from the local time, and reads such a file
 * back with the same serializer type.
 */
using ADToBelterenSync.Domain.Entities.Sync;
using System.Xml.Serialization;
using System.IO;
using System;

namespace ADToBelterenSync.API.Logging
{
    public static class ReplayFileGenerator
    {
        public static void GenerateFile(ExternalUsersModel model)
        {
            string now = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");

            XmlSerializer serializer = new XmlSerializer(typeof(ExternalUsersModel));
            // The path is relative, so the file lands in the current working directory.
            // FileMode.Create overwrites a file made within the same second.
            using (FileStream stream = new FileStream(now + "_replayFile.xml", FileMode.Create))
            {
                serializer.Serialize(stream, model);
            }
        }

        public static ExternalUsersModel ReadFile(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ExternalUsersModel));
            using (FileStream stream = new FileStream(filename, FileMode.Open))
            {
                return (ExternalUsersModel)serializer.Deserialize(stream);
            }
        }
    }
}
