/*
 * Object shapes for a ThingWorx key response: a dataShape describing one KeyID field, and rows
 * that each carry a KeyID string.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace IIoTEnablement
{
    /// <summary>
    /// Has no members, so anything under aspects is skipped when deserialized with default
    /// Newtonsoft.Json settings.
    /// </summary>
    public class Aspects
    {
    }

    public class KeyID
    {
        public string name { get; set; }
        public string description { get; set; }
        public string baseType { get; set; }
        public int ordinal { get; set; }
        public Aspects aspects { get; set; }
    }

    public class FieldDefinitions
    {
        public KeyID KeyID { get; set; }
    }

    public class DataShape
    {
        public FieldDefinitions fieldDefinitions { get; set; }
    }

    public class Row
    {
        public string KeyID { get; set; }
    }

    public class ThingWorxKeyResponse
    {
        public DataShape dataShape { get; set; }
        public List<Row> rows { get; set; }
    }
}
