/*
 * Signed-byte codes 0 to 2; a default zero means CLIENT.
 */
namespace Protocol.Data
{
    public enum STATUS3 : sbyte { CLIENT = 0, IMPORT, DRIVER }
}
