/// <summary>
/// Groups one input string with string parts, integer values, a position index and nine boolean
/// flags for a caller's parsing checks to fill in.
/// </summary>
internal sealed class ParseContext
{
    public string input;
    public string[] Parts;
    public int[] Numbers;
    public bool WrongLength;
    public bool Valid;
    public bool WrongGroupCount;
    public int Position;
    public bool WrongGroupLength;
    public bool ParseFailed;
    public bool PositionInRange;
    public bool FirstGroupMismatch;
    public bool SecondGroupMismatch;
    public bool ThirdGroupMismatch;
}
