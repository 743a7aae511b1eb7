namespace velneTo;

public static class Constants
{
    /// <summary>
    /// The name a printed document takes in the Print folder; it is the file that is sent.
    /// </summary>
    public const string DocumentName = "InProcess.tif";
}
