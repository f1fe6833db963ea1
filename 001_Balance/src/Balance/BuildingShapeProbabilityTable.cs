/*
 * Probability table of building shape templates, from which a building template draws its shape,
 * and its entry: a shape template with its weight.
 */
namespace Balance
{
    public class BuildingShapeProbabilityTable : ProbabilityTable<BaseBuildingShapeTemplate>
    {
    }

    public class BuildingShapeProbability : ObjectProbability<BaseBuildingShapeTemplate>
    {
    }
}
