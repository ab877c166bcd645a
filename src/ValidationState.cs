/// <summary>
/// Holds the serial under validation, the results of its empty and validity checks, and whether
/// it was accepted.
/// </summary>
internal sealed class ValidationState
{
    public string Value;
    public bool SerialEmpty;
    public bool SerialValid;
    public bool Accepted;
}
