/*
 * Row of the diagram table, keyed by diagram_id in the context, with the diagram itself held as
 * raw bytes.
 */
namespace com.selvenex.services.mppa.datamodel
{
    using System;
    
    public partial class sysdiagram
    {
        public string name { get; set; }
        public int principal_id { get; set; }
        public int diagram_id { get; set; }
        public Nullable<int> version { get; set; }
        public byte[] definition { get; set; }
    }
}
