namespace ExcelGrid
{
    /// <summary>The palettes of ColorSchemeManager.</summary>
    public enum ColorScheme
    {
        Blue,
        Silver,
        Black
    }
}
