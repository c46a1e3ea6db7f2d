/*
 * Declares request and reply types in Protocol.Data that have no members of their own.
 */
namespace Protocol.Data
{
    public class ChargeTokens
    {
    }

    public class GetChargeTokens
    {
    }

    public class Email
    {
    }

    public class ExportArgs
    {
    }

    public class LocationDeliveries
    {
    }
}
