/*
 * Numbers days from Sunday 0 to Saturday 6; ALL_DAYS uses -1, outside that range.
 */
namespace Protocol.Data
{
    public enum DAY_OF_WEEK : short
    {
        ALL_DAYS       = -1,
        SUNDAY         = 0,
        MONDAY         = 1,
        TUESDAY        = 2,
        WEDNESDAY      = 3,
        THURSDAY       = 4,
        FRIDAY         = 5,
        SATURDAY       = 6,
    };
}
