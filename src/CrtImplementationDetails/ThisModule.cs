namespace CrtImplementationDetails
{
	/// <summary>
	/// Names this module: its type's Module is the module the load code resolves tokens against.
	/// </summary>
	internal class ThisModule
	{
	}
}
