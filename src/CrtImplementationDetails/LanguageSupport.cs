using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
	/// <summary>
	/// The load's state on the stack. Its first 8 bytes are the ErrorHandle that carries the
	/// message of the stage reached.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport
	{
	}
}
