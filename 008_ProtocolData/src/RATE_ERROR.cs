/*
 * Result codes where OK is 1, so a default zero means UNKNOWN.
 */
namespace Protocol.Data
{
    public enum RATE_ERROR { UNKNOWN = 0, OK, INVALID_SERVICE_LEVEL, DAY_NOT_VALID, TIME_NOT_VALID, INVALID_PACKAGE_TYPE, NO_RATES, INVALID_FROM_ZONE, INVALID_TO_ZONE, CYCLIC_CUTOFF, INVALID_CUTOFF_TYPE }
}
