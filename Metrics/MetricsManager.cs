/*
 * Collects metrics records in memory during play and writes them to a timestamped text file in a
 * storage container. One instance lives in the static Instance from Create until Destroy, and
 * Instance is null outside that span. Update samples go to a capped list of their own and all
 * other events to an unbounded list. Writing the file empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Shared.Utils;

namespace Metrics
{
    public class MetricsManager
    {
        /// <summary>
        /// Cap on stored update samples. AddUpdatePlayerLog silently drops any sample past this
        /// count, and the list is presized to it.
        /// </summary>
        public const int MAX_UPDATE_LOGS = 23040;

        private static MetricsManager instance;
        public static MetricsManager Instance
        {
            get { return instance; }
        }

        private List<UpdatePlayerLog> updateLogs;
        private List<IEventLog> otherLogs;

        public bool DumpUpdateLogs
        {
            get;
            set;
        }
        public bool DumpOtherLogs
        {
            get;
            set;
        }

        public MetricsManager()
        {
            this.updateLogs = new List<UpdatePlayerLog>(MetricsManager.MAX_UPDATE_LOGS);
            this.otherLogs = new List<IEventLog>();

            // By default only event logs reach the file. Update samples are still collected but
            // are discarded on write.
            this.DumpOtherLogs = true;
            this.DumpUpdateLogs = false;
        }
         
        /// <summary>
        /// Calling Create again keeps the existing instance along with any logs it has not yet
        /// written.
        /// </summary>
        public static void Create()
        {
            if (instance == null)
            {
                instance = new MetricsManager();
            }
        }
        public static void Destroy()
        {
            instance = null;
        }

        public void WriteLogToFile(StorageContainer container)
        {
            // A null container returns before anything is cleared, so the logs stay in memory for
            // a later call.
            if (container == null)
            {
                return;
            }
            
            if (!container.DirectoryExists("Metrics"))
            {
                container.CreateDirectory("Metrics");
            }

            // Create save data file
            DateTime timeStamp = DateTime.Now;
            // Fields are not zero-padded, so 9:05:07 gives "..._9_5_7.txt". Two writes in the same
            // second produce the same name, and FileMode.Create overwrites the first file.
            string fileName = "Metrics\\Metrics_" + 
                timeStamp.Year + "_" + timeStamp.Month + "_" + timeStamp.Day + "_" +
                timeStamp.Hour + "_" + timeStamp.Minute + "_" + timeStamp.Second + ".txt";
            try
            {
                System.IO.Stream stream = container.OpenFile(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);                

                //write file header
                this.WriteText(stream, ASCIIFileIOHelper.WriteFileFirstLine());

                // write out the other logs
                if (this.DumpOtherLogs)
                {
                    foreach (IEventLog log in otherLogs)
                    {
                        this.WriteText(stream, log.WriteToLine());
                    }
                }

                // write out the update logs
                if (this.DumpUpdateLogs)
                {
                    foreach (UpdatePlayerLog log in updateLogs)
                    {
                        this.WriteText(stream, log.WriteToLine());
                    }
                }
                
                stream.Close();
            }
            catch (Exception e)
            {
                Log.WriteLine("Error creating metrics file!");
                Log.WriteLine(e.Message);
                Log.Write(e.StackTrace);
            }

            // clear the logs
            this.updateLogs.Clear();
            // Clearing follows the try/catch, so logs are dropped even when writing failed. Update
            // logs are also dropped when DumpUpdateLogs was false.
            this.otherLogs.Clear();
        }

        public void AddUpdatePlayerLog(UpdatePlayerLog log)
        {
            if (updateLogs.Count < MAX_UPDATE_LOGS)
            {
                updateLogs.Add(log);
            }
        }
        public void AddEventLog(IEventLog log)
        {
            otherLogs.Add(log);
        }

        private void WriteText(System.IO.Stream stream, string text)
        {
            // GetBytes emits no byte order mark, so each call writes plain UTF-8 bytes directly
            // after the previous text.
            byte[] data = new System.Text.UTF8Encoding(true).GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}
