/*
 * Plain data classes that carry what a document is filled with. clsDocData holds a document id, a
 * list of clsDocValue entries, and further flags, strings and a number. clsDocValue carries name,
 * marker and value strings that default to empty, plus an int named used; clsdok has no members.
 */
using System.Collections.Generic;

namespace Model
{
    public class clsDocData
    {
        public string Dokumentid { get; set; }
        /// <summary>
        /// The list starts empty, so callers can Add entries without creating it first.
        /// </summary>
        public List<clsDocValue> DocValues { get; set; } = new List<clsDocValue>();
        public bool Barcode { get; set; }
        public string barcode_font { get; set; }
        public string barcode_zusatz { get; set; }
        public int VorlageNr { get; set; }
        public string Form_ohne_Unterschrift { get; set; }
        public string As_Faksimile { get; set; }
        public string Unterschrift_Links { get; set; }
        public string Unterschrift_Rechts { get; set; }
    }

    public class clsDocValue
    {
        public string TMBeginn { get; set; } = "";
        public string TMEnd { get; set; } = "";
        public string FieldName { get; set; } = "";
        public string Value { get; set; } = "";
        public int used { get; set; }
    }

    public class clsdok
    {
    }
}
