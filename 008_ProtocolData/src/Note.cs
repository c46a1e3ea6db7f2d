/*
 * Defines a note as an id and a text, both serialized under one-letter keys (N, T) and empty by
 * default, plus a named list type for holding several notes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Protocol.Data
{
  //------------------------------------------------------------------------------------
  public class Note
  //------------------------------------------------------------------------------------
  {
    [JsonIgnore]
    public string NoteId { get { return N; } set { N = value; } }
    public string N { get; set; } = "";

    [JsonIgnore]
    public string Text { get { return T; } set { T = value; } }
    public string T { get; set; } = "";
  } // Note

  //------------------------------------------------------------------------------------
  public class Notes : List<Note>
  //------------------------------------------------------------------------------------
  {
  } // Notes

} // Protocol.Data
