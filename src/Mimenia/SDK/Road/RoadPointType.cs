namespace Mimenia.SDK.Road
{
    /// <summary>
    /// Shape of a road tile. Values 0-15 are the sum of the neighbour bits (right 1, left 2,
    /// down 4, up 8); the crossings follow.
    /// </summary>
    public enum RoadPointType
    {
        None = 0,
        LineLR = 1 + 2,
        LineUD = 4 + 8,
        CrossLR = 16,
        CrossTB,
        CrossLeft,
        CrossRight,
        CrossTop,
        CrossBottom,
    }
}
