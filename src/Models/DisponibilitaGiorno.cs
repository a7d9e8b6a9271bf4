/*
 * Holds one availability entry; DataOra keeps its UTC offset and labels the entry in the debugger.
 */
using System;

namespace ObneLin.Models
{
    [System.Diagnostics.DebuggerDisplay("{DataOra, nq}")]
    public class DisponibilitaGiorno
    {
        public int ID { get; set; }
        public DateTimeOffset DataOra { get; set; }
        public int ID_Postazione { get; set; }
    }
}
