/*
 * Extends the module-load exception with a second, nested exception, keeps that nested exception
 * through serialization, and puts both the primary inner exception and the nested one into its
 * text form.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace CrtImplementationDetails
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		private Exception _nestedException;

		/// <summary>
		/// ToString fills the placeholders in order: the runtime type, the message, the inner
		/// exception text, then the nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads the same key and type that GetObjectData writes, so renaming either side
			// breaks the round trip.
			this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		}

		public override string ToString()
		{
			string innerText;
			if (this.InnerException != null)
			{
				innerText = this.InnerException.ToString();
			}
			else
			{
				innerText = string.Empty;
			}
			string nestedText;
			if (this.NestedException != null)
			{
				nestedText = this.NestedException.ToString();
			}
			else
			{
				nestedText = string.Empty;
			}
			// Any null part becomes an empty string, so a missing inner or nested exception leaves
			// its section blank but still prints its start and end markers.
			return string.Format(formatString, new object[]
			{
				base.GetType(),
				(this.Message != null) ? this.Message : string.Empty,
				(innerText != null) ? innerText : string.Empty,
				(nestedText != null) ? nestedText : string.Empty
			});
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
		}

		public Exception NestedException
		{
			get
			{
				return this._nestedException;
			}
			set
			{
				this._nestedException = value;
			}
		}
	}
}
