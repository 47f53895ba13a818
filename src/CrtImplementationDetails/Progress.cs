namespace CrtImplementationDetails
{
	/// <summary>
	/// How far one stage of the module's load has come.
	/// </summary>
	internal enum Progress
	{
		NotStarted,
		Started,
		Finished
	}
}
