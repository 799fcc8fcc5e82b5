/*
 * Stores files on a Gadgeteer SD card. The constructor mounts the card if needed and takes the
 * root directory of the first listed volume. Every write funnels into the byte-array overload,
 * which checks fs_ready: objects are serialized with Microsoft.SPOT.Reflection and strings are
 * encoded as UTF-8. Reads build the same rootDirectory + "\" + filename path but do not check
 * fs_ready.
 */
using System;
using System.IO;
using Microsoft.SPOT;
using Microsoft.SPOT.IO;

namespace EmbeddedDevice
{
    class SDcardStorage
    {
        Gadgeteer.Modules.GHIElectronics.SDCard card;
        string rootDirectory;
        bool fs_ready = false;

        public SDcardStorage(Gadgeteer.Modules.GHIElectronics.SDCard card)
        {
            // Construction fails when no card is inserted; a failed mount, or one that lists no
            // volume yet, leaves fs_ready false so writes throw later.
            if (!card.IsCardInserted)
                throw new Exception("Paměťová karta není vložena. Vložte paměťovou kartu!");

            if (card.IsCardMounted)
            {
                fs_ready = true;
            }

            else
            {
                fs_ready = card.Mount();
            }

            Microsoft.SPOT.IO.VolumeInfo[] volumes = Microsoft.SPOT.IO.VolumeInfo.GetVolumes();
            // The root comes from volumes[0]; with no volume listed, rootDirectory stays null and
            // writes are refused.
            if (volumes.Length > 0) rootDirectory = volumes[0].RootDirectory; else fs_ready = false;

            this.card = card;
        }

        public void Write(string filename, object dataObject)
        {
            // The runtime type of dataObject is used, so ReadObject must later be given that same
            // type to deserialize the bytes.
            byte[] dataBinary = Microsoft.SPOT.Reflection.Serialize(dataObject, dataObject.GetType());
            Write(filename, dataBinary);
        }

        public void Write(string filename, byte[] dataBinary)
        {
            if (!fs_ready)
                throw new Exception("Pameťová karta není připravena");

            // File.WriteAllBytes replaces any existing file of that name.
            File.WriteAllBytes(rootDirectory + @"\" + filename, dataBinary);
        }

        public void Write(string filename, string data)
        {
            byte[] dataBinary = System.Text.Encoding.UTF8.GetBytes(data);
            Write(filename, dataBinary);
        }
        
        /// <summary>
        /// Reverses Write(string, object): the stored bytes are deserialized as typ.
        /// </summary>
        public object ReadObject(string filename, Type typ)
        {
            byte[] dataBinary = ReadBinaryData(filename); 
            object dataObject =   Microsoft.SPOT.Reflection.Deserialize(dataBinary, typ);
            return dataObject;
        }


        public string ReadString(string filename)
        {
            // Reads the whole file as text; the stream is closed again after the reader's using
            // block.
            FileStream fs = new FileStream(rootDirectory + @"\" + filename, FileMode.Open, FileAccess.Read);
            string data = "";
            using (StreamReader sr = new StreamReader(fs))
            {
                data = sr.ReadToEnd();
            }

            fs.Close();
            Debug.Print("Data from file: " + data); 
            return data;
        }

        /// <summary>
        /// Without an fs_ready check, a card that is not ready surfaces as a file exception from
        /// File.ReadAllBytes.
        /// </summary>
        public byte[] ReadBinaryData(string filename)
        {
            return File.ReadAllBytes(rootDirectory + @"\" + filename);
        }

    }
}
