/*
 * Holds a shared const whose value is compiled into each caller.
 */
namespace Protocol.Data
{
    public class Constants
    {
        public const int DEFAULT_REPLY_MAX = 20;
    }
}
