/// <summary>
/// Declared for MenuManager.balance, which nothing reads.
/// </summary>
public class Balance
{
}
