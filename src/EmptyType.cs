/// <summary>
/// Internal class with no members beyond a public parameterless constructor.
/// </summary>
internal class EmptyType
{
	public EmptyType()
	{
	}
}
