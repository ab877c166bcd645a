using System.Runtime.CompilerServices;

/// <summary>
/// Holds the value under validation and the results of three separate checks.
/// </summary>
internal sealed class ValidationState
{
    public string Value;
    public bool FirstCheck;
    public bool SecondCheck;
    public bool ThirdCheck;
}
