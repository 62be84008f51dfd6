/// <summary>
/// Holds the Layers enum, which gives Water the number 4 and WaterCompanion 13.
/// </summary>
public static class MapExtras
{
    public enum Layers
    {
        Water = 4,
        WaterCompanion = 13
    }
}
