using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;

namespace Shared.Utils
{
    /// <summary>
    /// Reads and writes objects of type T as XML through XmlSerializer, so T needs a public
    /// parameterless constructor and public members to round-trip.
    /// </summary>
    public class GenericIO<T>
    {
        /// <summary>
        /// Loads an object from a file in a storage container
        /// </summary>
        public static T Load(StorageContainer container, string filename)
        {
            // Stays default(T) when the root element does not match T, so a wrong-type file
            // returns default rather than throwing.
            T theObject = default(T);
            Stream fileStream = null;
            try
            {
                // Open the file from the container for reading
                fileStream = container.OpenFile(filename, FileMode.Open, FileAccess.Read);

                // translate the stream into an XML stream
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                xmlSettings.IgnoreComments = true;
                XmlReader xmlInStream = XmlReader.Create(fileStream, xmlSettings);

                // Create and initialize an XmlSerializer for the generic
                XmlSerializer deserializer = new XmlSerializer(typeof(T));

                // CanDeserialize checks only the root element, so a file with the right root but a
                // bad body still throws and is caught below.
                if (deserializer.CanDeserialize(xmlInStream))
                {
                    theObject = (T)deserializer.Deserialize(xmlInStream);
                }
            }
            catch (System.Exception e)
            {
                // Every failure, including a missing file, is logged and turned into default(T);
                // callers must check for null or default rather than catch.
                Log.WriteLine("Error loading object of type " + typeof(T).ToString() + " from file: " + filename);

                Log.WriteLine(e.ToString());

                theObject = default(T);
            }

            // Closed outside the try so the stream is released on both success and failure, which
            // keeps the container file from staying open.
            if (fileStream != null)
                fileStream.Close();

            return theObject;
        }

        /// <summary>
        /// Loads an object from a file in the system's filesystem
        /// </summary>
        public static T Load(string filename)
        {
            T theObject = default(T);
            StreamReader fileStream = null;
            try
            {
                // The StreamReader detects the encoding from the byte order mark, so files written
                // by Save below read back without extra settings.
                fileStream = new StreamReader(filename);

                // translate the stream into an XML stream
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                xmlSettings.IgnoreComments = true;
                XmlReader xmlInStream = XmlReader.Create(fileStream, xmlSettings);

                // Create and initialize an XmlSerializer for the generic
                XmlSerializer deserializer = new XmlSerializer(typeof(T));

                // Same root-element check as the container overload: a mismatched root yields
                // default(T) without an exception.
                if (deserializer.CanDeserialize(xmlInStream))
                {
                    theObject = (T)deserializer.Deserialize(xmlInStream);
                }
            }
            catch (System.Exception e)
            {
                Log.WriteLine("Error loading object of type " + typeof(T).ToString() + " from file: " + filename);

                Log.WriteLine(e.ToString());

                // On any exception the result is default(T), even if deserialization partly ran.
                theObject = default(T);
            }

            if (fileStream != null)
                fileStream.Close();

            return theObject;
        }

        /// <summary>
        /// Serializes the given object to a storage container
        /// </summary>
        public static bool Save(T obj, StorageContainer container, string filename)
        {
            // Starts true and only flips on an exception, so a false return always means something
            // was logged.
            bool success = true;

            Stream fileStream = null;
            try
            {
                // open a stream from the storage container to write to
                fileStream = container.OpenFile(filename, FileMode.Create, FileAccess.Write);

                // Convert the object to XML object
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                // Serialize the object
                serializer.Serialize(fileStream, obj);
            }
            catch (System.Exception e)
            {
                // obj.GetType() throws if obj is null, and that throw escapes this catch block.
                Log.WriteLine("Error serializing object of type " + obj.GetType() + " to file: " + filename);
                Log.WriteLine(e.ToString());
                success = false;
            }

            if (fileStream != null)
                fileStream.Close();

            return success;
        }

        /// <summary>
        /// Serializes the given object to a file in the filesystem
        /// </summary>
        public static bool Save(T obj, string filename)
        {
            bool success = true;

            StreamWriter fileStream = null;
            try
            {
                // open a stream to the file to write to
                fileStream = new StreamWriter(filename);

                // Convert the object to XML object
                XmlSerializer serializer = new XmlSerializer(typeof(T));

                // Serialize the object
                serializer.Serialize(fileStream, obj);
            }
            catch (System.Exception e)
            {
                Log.WriteLine("Error serializing object of type " + obj.GetType() + " to file: " + filename);
                Log.WriteLine(e.ToString());
                success = false;
            }

            // Closing flushes the writer's buffer; skipping it would leave the file truncated.
            if (fileStream != null)
                fileStream.Close();

            return success;
        }


        /// <summary>
        /// Dumps a stream one byte per character to the log, splitting on CR or LF; multibyte
        /// characters come out as separate bytes.
        /// </summary>
        private static void LogFileContents(Stream reader)
        {
            if (reader != null && reader.CanRead)
            {
                Log.WriteLine("File Contents");
                Log.WriteLine("");

                // read everything, one character at a time
                reader.Seek(0, SeekOrigin.Begin);
                string lineContents = "";
                int charRead = 0;
                while (charRead >= 0)
                {
                    charRead = reader.ReadByte();
                    if (charRead == '\n' || charRead == '\r')
                    {
                        // Consecutive CR and LF give an empty line, which is skipped rather than
                        // logged.
                        if (lineContents.Length > 0)
                            Log.Write(lineContents);
                        lineContents = "";
                    }
                    else if (charRead >= 0)
                    {
                        lineContents += (char)charRead;
                    }
                    
                }
                // Flushes the last line when the data does not end with a newline.
                if (lineContents.Length > 0)
                    Log.Write(lineContents);
            }
        }
    }
}
