/*
 * Checks ModuleLoadExceptionHandlerException, which carries a nested exception beside the usual
 * inner one. The tests cover its ToString layout and the round trip of both exceptions through
 * SerializationInfo.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using CrtImplementationDetails;
using Xunit;

#pragma warning disable SYSLIB0050, SYSLIB0051 // the exception's own serialization members are what is tested

public class ModuleLoadExceptionTests
{
    [Fact]
    public void ToStringShowsTypeMessagePrimaryAndNestedInOrder()
    {
        Exception primary = new InvalidOperationException("primary");
        Exception nested = new ArgumentException("nested");
        // The expected text is a leading newline, the type and message, then the primary and the
        // nested exception, each between start and end marker lines. A blank line separates the
        // two sections.
        string expected = "\n" + typeof(ModuleLoadExceptionHandlerException) + ": load failed\n--- Start of primary exception ---\n" + primary
                        + "\n--- End of primary exception ---\n\n--- Start of nested exception ---\n" + nested + "\n--- End of nested exception ---\n";

        Assert.Equal(expected, new ModuleLoadExceptionHandlerException("load failed", primary, nested).ToString());
        // With a null nested exception, the nested section is still written, but it is empty.
        Assert.Contains("--- Start of nested exception ---\n\n--- End of nested exception ---",
                        new ModuleLoadExceptionHandlerException("load failed", primary, null).ToString());
    }

    [Fact]
    public void SerializationCarriesTheNestedException()
    {
        ModuleLoadExceptionHandlerException original = new ModuleLoadExceptionHandlerException("load failed", new InvalidOperationException("primary"), new ArgumentException("nested"));
        SerializationInfo info = new SerializationInfo(typeof(ModuleLoadExceptionHandlerException), new FormatterConverter());
        // SerializationInfo is filled directly instead of through a formatter, so only the
        // exception's own GetObjectData and serialization constructor are exercised.
        original.GetObjectData(info, new StreamingContext());

        // The serialization constructor is not public, so it is reached through Activator with
        // NonPublic binding.
        ModuleLoadExceptionHandlerException copy = (ModuleLoadExceptionHandlerException)Activator.CreateInstance(typeof(ModuleLoadExceptionHandlerException),
            BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info, new StreamingContext() }, null);

        Assert.Equal("load failed", copy.Message);
        Assert.Equal("primary", copy.InnerException.Message);
        Assert.IsType<ArgumentException>(copy.NestedException);
        Assert.Equal("nested", copy.NestedException.Message);
    }
}
