namespace OutdoorPlus.Metrics.PET_Hoeppe
{
    /// <summary>
    /// Body sex selects per-sex physiology; Average is a separate member, not derived here.
    /// </summary>
    public enum Sex
    {
        Male,
        Female,
        Average
    }

    public enum BodyPosition
    {
        Standing,
        Sitting,
        Crouching
    }

    public enum Climate
    {
        Temperate,
        Humid
    }
}
