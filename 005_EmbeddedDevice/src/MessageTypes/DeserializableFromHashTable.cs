/*
 * Fills the public fields of the derived type through reflection, from a Hashtable whose keys are
 * field names. A key that is missing or holds null leaves its field at the default value. DateTime
 * text is parsed, and array and ArrayList fields are skipped, so the caller must fill them. Any
 * other value is assigned as it is.
 */
using System;
using System.Collections;
using Microsoft.SPOT;
using System.Reflection;
using MessageTypes;

namespace MessageTypes
{
    [Serializable]
    public class DeserializableFromHashTable:DeserializableFromFile
    {

        public DeserializableFromHashTable() { }

        /// <summary>
        /// Forwards to the base loader. The DeviceTable and DeviceProgramTable constructors that
        /// take a path call this to read a saved table.
        /// </summary>
        public void DeserializableFromFile(string fullPathFileName)
        {
            DeserializeFromFile(fullPathFileName);
        }


        public DeserializableFromHashTable(Hashtable table)
        {
            FieldInfo[] fields = this.GetType().GetFields();

            foreach (FieldInfo fi in fields)
            {
                DateTime tmpdate = new DateTime(0);
                try
                {
                    if (table[fi.Name] != null)
                    {
                        // The Name of an array type ends in brackets, so every array is mapped to
                        // the single label Array.
                        switch (fi.FieldType.IsArray ? "Array" : fi.FieldType.Name)
                        {
                            case @"DateTime":
                                string dt = (string)table[fi.Name];
                                // DateTime values are expected as text such as
                                // "2014-12-01T08:30:00". Splitting on - T : . gives year, month,
                                // day, hour, minute and second in that order, then the fraction of
                                // a second, whose first three digits are the milliseconds.
                                string[] dtt = dt.Split('-', 'T', ':', '.');
                                // Example: a fraction of 5 becomes 500 ms, and 1234567 becomes
                                // 123. With no fraction part the milliseconds are 0.
                                string dtms = (dtt.Length > 6) ? (dtt[6] + "00").Substring(0, 3) : "0";
                                tmpdate = new DateTime(
                                    Int32.Parse(dtt[0]),    // Year
                                    Int32.Parse(dtt[1]),    // Month
                                    Int32.Parse(dtt[2]),    // Day
                                    Int32.Parse(dtt[3]),    // Hour
                                    Int32.Parse(dtt[4]),    // Min
                                    Int32.Parse(dtt[5]),    // Sec
                                    Int32.Parse(dtms)    // Msec
                                );
                                fi.SetValue(this, tmpdate);
                                break;
                            case @"Array":
                            case @"ArrayList":
                                break;
                            default:
                                // The raw value must match the field type, or SetValue throws.
                                fi.SetValue(this, table[fi.Name]);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.Print("Warning: Problem with deserializing HashTable. " + e.Message);
                    // The exception is rethrown, so one bad value stops construction of the whole
                    // object.
                    throw e;
                }
            }
        }
    }
}
