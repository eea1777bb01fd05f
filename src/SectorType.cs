    /// <summary>
    /// Sector sizes and kinds: small and medium cities, plus three large-city variants.
    /// </summary>
    public enum SectorType
    {
        Small_City,
        Medium_City,
        Large_City_HQ,
        Large_City_Military_Base,
        Large_City_Research_Complex
    }
