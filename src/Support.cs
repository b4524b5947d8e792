namespace FreeCamBuildAndTerrainTweaks
{
    // The values of the Display settings that shape the support read-out.
    internal enum SupportFormat { Number, Percentage, Both }

    internal enum SupportPosition { Below, Above, Left, Right }

    internal enum SupportDirection { Horizontal, Vertical1, Vertical2 }
}
