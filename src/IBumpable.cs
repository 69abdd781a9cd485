/// <summary>
/// An obstacle that reacts when the player bumps into it from the front or from behind.
/// </summary>
public interface IBumpable
{
	void BumpFront();
	void BumpBack();
}
