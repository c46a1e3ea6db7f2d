/*
 * Defines three optimisation method choices, with no explicit numeric values assigned.
 */
namespace ViewModels.RouteShipments;

public enum OPTIMISATION_METHOD
{
    FURTHEST,
    CIRCULAR,
    TO_END_POINT
}
