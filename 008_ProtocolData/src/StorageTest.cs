/*
 * One storage test request and its outcome: which action on which storage kind, a name, metadata
 * and data, with Ok and ErrorMessage reporting the result; readable properties are JSON-ignored
 * aliases over the short serialized ones.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Protocol.Data
{
    public class StorageTest
    {
        /// <summary>
        /// Unless a string enum converter is configured, Newtonsoft writes these enums as numbers,
        /// so reordering or inserting members changes the values on the wire.
        /// </summary>
        public enum ACTION : int
        {
            NONE,
            PUT,
            GET,
            LIST,
            DELETE,
            DELETE_BLOB,
            DELETE_CONTAINER,
            PUT_METADATA,
            GET_METADATA
        }
        public enum STORAGE : int
        {
            BLOB,
            APPEND_BLOB,
            QUEUE,
            TABLE,
            SYSTEM_LOG
        }
        [JsonIgnore]
        public ACTION Action { get => A; set => A = value; }
        [JsonIgnore]
        public STORAGE Storage { get => S; set => S = value; }
        [JsonIgnore]
        public Dictionary<string, string> MetaData { get => M; set => M = value; }
        [JsonIgnore]
        public string Name { get => N; set => N = value; }
        [JsonIgnore]
        public List<string> Data { get => D; set => D = value; }
        public bool O { get; set; }
        [JsonIgnore]
        public bool Ok { get => O; set => O = value; }
        [JsonIgnore]
        public string ErrorMessage { get => E; set => E = value; }

        /// <summary>
        /// Each enum defaults to its first member and the collections start empty.
        /// </summary>
        public ACTION A { get; set; } = ACTION.NONE;
        public STORAGE S { get; set; } = STORAGE.BLOB;
        public Dictionary<string, string> M { get; set; } = new Dictionary<string, string>();
        public string N { get; set; } = "";
        public List<string> D { get; set; } = new List<string>();
        public string E { get; set; } = "";
    }
}
