namespace MultihopConfigurationTool
{
    /// <summary>
    /// The side of a row of check boxes that shows the most significant bit.
    /// </summary>
    public enum LargestBit
    {
        left,
        right,
    }
}
