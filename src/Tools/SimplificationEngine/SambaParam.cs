/*
 * Adds no members and reuses every MergingParam setting unchanged.
 */
namespace LANNOLOR.Amelia.Tools.SimplificationEngine
{
    public class SambaParam : MergingParam
    {
    }
}
