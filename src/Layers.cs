/// <summary>
/// Layer numbers the code sets on objects.
/// </summary>
public static class Layers
{
	public const int UI = 5;
}
