public enum GravityDirection
{
    None = 0,
    Left = 1,
    Right = 2,
    Top = 3,
    Bottom = 4,

    /// <summary>
    /// Values 5–9 are combined directions, separate from the single sides 1–4.
    /// </summary>
    LeftRight = 5,
    TopBottom = 6,
    HorizontalCenter = 7,
    VerticalCenter = 8,

    Center = 9,

}
