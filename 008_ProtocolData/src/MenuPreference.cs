/*
 * Holds four menu-related on/off flags, each stored in a short serialized property (A, P, Pr, I)
 * with a readable [JsonIgnore] alias, and all default to false.
 */
using Newtonsoft.Json;

namespace Protocol.Data
{
  // ----------------------------------------------------------------------------------------
  public class MenuPreference
  // ----------------------------------------------------------------------------------------
  {
    public bool A { get; set; } = false;
    [JsonIgnore]
    public bool AutoOpenMenuTab { get { return A; } set { A = value; } }
    /// <summary>
    /// IsLanvaria is an alias; its serialized name is P.
    /// </summary>
    public bool P { get; set; } = false;
    [JsonIgnore]
    public bool IsLanvaria { get { return P; } set { P = value; } }
    /// <summary>
    /// Pr and P are separate JSON keys, so IsPriority and IsLanvaria never affect each other.
    /// </summary>
    public bool Pr { get; set; } = false;
    [JsonIgnore]
    public bool IsPriority { get { return Pr; } set { Pr = value; } }
    public bool I { get; set; } = false;
    [JsonIgnore]
    public bool HasInventory { get { return I; } set { I = value; } }

    public MenuPreference() { }
  }
}
