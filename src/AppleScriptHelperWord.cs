/// <summary>
/// Declares a plain class with an empty body, holding no members.
/// </summary>
public class AppleScriptHelperWord
{
}
