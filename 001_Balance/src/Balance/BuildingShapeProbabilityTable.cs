/*
 * Probability table of building shape templates, from which a building template draws its shape.
 */
namespace Balance
{
    public class BuildingShapeProbabilityTable : ProbabilityTable<BaseBuildingShapeTemplate>
    {
    }
}
