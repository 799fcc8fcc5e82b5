/*
 * Persists the ArrayList held in the table field to a file and reads it back, using the platform's
 * binary Reflection serializer. DeserializeFromFile remembers its path, so a later SerializeData
 * call with no argument writes back to the same file. File and serialization errors are only
 * printed, never thrown.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;

namespace MessageTypes
{
    [Serializable]
    public class DeserializableFromFile
    {
        internal ArrayList table;
        private string fullPathFileName = @""; // ukládám si cestu kvůli uložení tabulky zpět do souboru
            
        public DeserializableFromFile() { }

        public void DeserializeFromFile(string fullPathFileName)
        {
            // An empty path leaves both the stored path and the table untouched.
            if (fullPathFileName != @"")
            {
                this.fullPathFileName = fullPathFileName;
                try
                {
                    if (this.table == null) this.table = new ArrayList();

                    lock (this.table.SyncRoot)
                    {
                        // If reading or deserializing throws, this assignment is skipped and table
                        // keeps its earlier list, or the empty one created above.
                        table = (ArrayList)Microsoft.SPOT.Reflection.Deserialize(File.ReadAllBytes(fullPathFileName), typeof(ArrayList));
                    }                    
                }
                catch (Exception e)
                {
                    Debug.Print("Warning: FileAccess problem " + fullPathFileName + ". " + e.Message);
                }

            }
        }

        public void SerializeData(string fullPathFileName = @"")
        {
            // An empty argument reuses the path stored by the last load or save.
            if (fullPathFileName != @"") this.fullPathFileName = fullPathFileName;
            try
            {
                byte[] byteArray = Microsoft.SPOT.Reflection.Serialize(this.table, typeof(ArrayList));
                File.WriteAllBytes(this.fullPathFileName, byteArray);
            }
            catch (Exception e)
            {
                Debug.Print("Warning:  SerializeData(" + this.fullPathFileName + ") was unsuccessful. " + e.Message);
            }
        }
    }
}
