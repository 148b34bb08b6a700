/// <summary>
/// Declared for MenuManager.agController, which nothing reads.
/// </summary>
public class AgnosticController
{
}
