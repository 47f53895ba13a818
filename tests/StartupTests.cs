/*
 * Tests the module's load and unload: the startup state that loading the assembly leaves, unload
 * running the app-domain and process exit lists once each, the lock object living until the last
 * init scope closes, and a metadata token resolving to a callable function pointer. The exit lists
 * hold encoded pointers, so Place decodes the end slot, writes an encoded function there and
 * stores the advanced end encoded again. A test that tears the module down reloads it afterwards.
 */
using System;
using System.Reflection;
using CrtImplementationDetails;
using Xunit;

public unsafe class StartupTests
{
    private static int _appExitCalls;
    private static int _processExitCalls;

    private static void CountAppExit()
    {
        _appExitCalls++;
    }

    private static void CountProcessExit()
    {
        _processExitCalls++;
    }

    /// <summary>Registers a function at the end of an exit list, as the C runtime's atexit does.</summary>
    private static void Place(ref delegate*<void>* end, delegate*<void> function)
    {
        // The end of the list is stored encoded, so it must be decoded before it can be written
        // through.
        delegate*<void>* slot = (delegate*<void>*)Module1.DecodePointer(end);
        *slot = (delegate*<void>)Module1.EncodePointer(function);
        // The advanced end is stored encoded again, keeping the list in the form the unload walk
        // decodes.
        end = (delegate*<void>*)Module1.EncodePointer(slot + 1);
    }

    private static void Reload()
    {
        LanguageSupport languageSupport = default;
        // The error handle in LanguageSupport is created before LoadModule and destroyed after it.
        Module1.CreateErrorHandle(&languageSupport);
        Module1.LoadModule(&languageSupport);
        Module1.DestroyErrorHandle(&languageSupport);
    }

    [Fact]
    public void LoadingTheAssemblyStartsTheModule()
    {
        Assert.True(Module1.IsModuleReady());
        Assert.True(Module1.IsManagedStartup() && Module1.IsNativeStartup());
        Assert.Equal(__scrt_native_startup_state.initialized, Module1.__scrt_current_native_startup_state);
        Assert.True(Module1.ahz != null && Module1.__onexitbegin_app_domain != null);
        // The test expects aia and __exit_list_size_app_domain to be 32 after loading.
        Assert.Equal(32ul, Module1.aia);
        Assert.Equal(32ul, Module1.__exit_list_size_app_domain);
        Assert.True(Module1.HasLockObject());
        Assert.Equal(1, Module1.moduleRefCount);
    }

    [Fact]
    public void UnloadRunsEachExitListOnceAndASecondUnloadDoesNothing()
    {
        _appExitCalls = _processExitCalls = 0;
        Place(ref Module1.__onexitend_app_domain, &CountAppExit);
        Place(ref Module1.aid, &CountProcessExit);
        try
        {
            Module1.OnModuleUnload(null, EventArgs.Empty);
            // The second call must change nothing, which the counts of 1 below confirm.
            Module1.OnModuleUnload(null, EventArgs.Empty);

            Assert.Equal(1, _appExitCalls);
            Assert.Equal(1, _processExitCalls);
            Assert.Equal(0, Module1.moduleRefCount);
            Assert.True(Module1.ahz == null && Module1.__onexitbegin_app_domain == null);
            Assert.False(Module1.HasLockObject());
            Assert.False(Module1.crtInitialized);
        }
        finally
        {
            // Reloading in finally runs even when an assertion fails, so a torn-down module cannot
            // break later tests.
            Reload();
        }
        Assert.Equal(1, Module1.moduleRefCount);
        Assert.True(Module1.HasLockObject());
    }

    [Fact]
    public void TheLockGoesOnlyWhenTheLastInitScopeCloses()
    {
        // A balanced enter and exit keeps the lock, because the scopes opened at load are still
        // open.
        Module1.EnterInitScope();
        Module1.ExitInitScope();
        Assert.True(Module1.HasLockObject());

        // Each exit list closes the scope that set it up.
        Module1._app_exit_callback();
        Assert.True(Module1.HasLockObject());
        // The lock goes only when the process exit callback closes the last scope.
        Module1._exit_callback();
        Assert.False(Module1.HasLockObject());

        // Running both exit-list initialisers again, each returning 1, brings the lock back for
        // later tests.
        Assert.Equal(1, Module1._initatexit_m());
        Assert.Equal(1, Module1._initatexit_app_domain());
        Assert.True(Module1.HasLockObject());
    }

    [Fact]
    public void ResolveFunctionPointerRunsTheMethodOfAToken()
    {
        // The method is private static, so it is looked up with NonPublic binding, and its
        // metadata token is passed where a function pointer goes.
        int token = typeof(Module1).GetMethod(nameof(Module1.IsModuleReady), BindingFlags.Static | BindingFlags.NonPublic).MetadataToken;

        delegate*<void*> pointer = Module1.ResolveFunctionPointer((delegate*<void*>)(nint)token);

        Assert.True(((delegate*<bool>)pointer)());
    }
}
