using System;
using System.Runtime.CompilerServices;
using CrtImplementationDetails;

/// <summary>
/// The state of the module's own start-up and shut-down, and the stages its load runs.
/// </summary>
internal partial class Module1 {
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;
    // .NET loads the module without a DllMain call, so no DllMain reason is in progress.
    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
    internal static int moduleRefCount;
    internal static int domainInitialized;
    internal static int exitStarted;
    internal static bool crtInitialized;
    internal static bool moduleLoaded;
    internal static bool moduleReady;
    internal static bool primaryExitFlag;
    internal static bool nativeExitFlag;
    internal static Progress primaryProgress;
    internal static Progress progressC;
    internal static Progress progressO;
    internal static Progress progressE;

    /// <summary>
    /// The module's start, run when the assembly loads: what the image's module constructor does.
    /// </summary>
    [ModuleInitializer]
    internal unsafe static void StartModule() {
        LanguageSupport languageSupport = default;
        Module1.CreateErrorHandle(&languageSupport);
        try {
            Module1.LoadModule(&languageSupport);
        } finally {
            Module1.DestroyErrorHandle(&languageSupport);
        }
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsManagedStartup() {
        return Module1.primaryProgress != Progress.NotStarted;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsNativeStartup() {
        return Module1.progressC != Progress.NotStarted;
    }

    /// <summary>
    /// Runs the load's stages in order: the native side, the two exit lists, the app-domain state,
    /// the unload registration. The app-domain state initialisers set every stage's Progress back
    /// to NotStarted, so they run before the first stage is marked; a second load starts clean.
    /// </summary>
    internal unsafe static void InitializeModule(LanguageSupport* self) {
        Module1.ResetRefCount();
        Module1.ResetExitFlag();
        Module1.ClearLoadedFlag();
        Module1.ResetPrimaryProgress();
        Module1.ResetProgressC();
        Module1.ResetProgressO();
        Module1.ResetProgressE();
        Module1.primaryProgress = Progress.Started;

        Module1.progressC = Progress.Started;
        Module1.InitDefaultAppDomain(self);
        Module1.progressC = Progress.Finished;

        Module1.progressO = Progress.Started;
        Module1._initatexit_m();
        Module1._initatexit_app_domain();
        Module1.progressO = Progress.Finished;

        Module1.progressE = Progress.Started;
        Module1.domainInitialized = 1;
        Module1.moduleLoaded = true;
        Module1.progressE = Progress.Finished;

        Module1.RegisterUnloadEvents(self);
        Module1.moduleReady = true;
        Module1.primaryProgress = Progress.Finished;
    }

    /// <summary>
    /// .NET has one app domain, the default one, so its callback runs here directly. Then the
    /// native side counts as started.
    /// </summary>
    internal unsafe static void InitializeDefaultDomain() {
        Module1.KeepAliveSentinel(null);
        Module1.crtInitialized = true;
        Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
    }

    /// <summary>
    /// Runs the exit callbacks of the default domain, the only one there is.
    /// </summary>
    internal unsafe static void RunProcessExitCallbacks() {
        Module1.RunExitCallbacks(null);
    }
}
