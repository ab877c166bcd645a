using System.Runtime.CompilerServices;

/// <summary>
/// Shared state for parsing input into parts and numbers, with flags recording each check's
/// outcome.
/// </summary>
internal sealed class ParseContext
{
    public string input;
    public string[] Parts;
    public int[] Numbers;
    public bool FirstCheck;
    public bool SecondCheck;
    public bool ThirdCheck;
    public int Position;
    public bool FourthCheck;
    public bool FifthCheck;
    public bool SixthCheck;
    public bool SeventhCheck;
    public bool EighthCheck;
    public bool NinthCheck;
}
