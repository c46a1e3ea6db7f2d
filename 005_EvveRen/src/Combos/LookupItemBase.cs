/*
 * Base for rows in a lookup list. The parity of Index drives the even and odd row flags, so Index
 * 3 is odd.
 */
namespace EvveRen.Combos;

public abstract class LookupItemBase
{
    public uint Index { get; set; }

    public bool   IsEvenRow => (this.Index & 1) == 0;
    public bool   IsOddRow  => (this.Index & 1) != 0;
    
    public abstract bool Selected { get; set; }

    public abstract object GetItem();
}
