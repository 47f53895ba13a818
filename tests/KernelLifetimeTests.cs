using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ABB.Robotics.RobotStudio;
using NativeLayouts;
using RobotStudio.API.Internal;
using RobotStudio.Services.Geometry;
using Xunit;

public unsafe class KernelLifetimeTests
{
    /// <summary>
    /// This callback does nothing, because the handle test only needs an object whose identity it
    /// can check.
    /// </summary>
    private sealed class Progress : IProgressCallback
    {
        public bool SupportsCancel { set { } }

        public bool CancelRequested => false;

        public void SetProgress(double progress)
        {
        }
    }

    [Fact]
    public void TheKernelRunsWhileAServiceLivesAndStopsAtTheLastShutdown()
    {
        // Shutting down until the kernel reports stopped removes starts made by Host's shared
        // service or by other tests, so the assertions below see only the starts made here.
        while (Kernel.IsRunning)
        {
            AcisInit.ShutdownAcis();
        }

        ConverterService converter = new ConverterService();
        Assert.True(Kernel.IsRunning && Kernel.IsDefeaturingStarted);
        converter.Dispose();
        // The converter's single start is undone by its own Dispose.
        Assert.False(Kernel.IsRunning);

        // A geometry service starts the kernel twice: once itself, once through its converter.
        GeometryService geometry = new GeometryService();
        geometry.Dispose();
        // Two starts and one Dispose still leave the kernel stopped, so disposing the service
        // undoes both starts.
        Assert.False(Kernel.IsRunning);
        // The loop at the top also stopped the start held by Host's shared service, which later
        // tests rely on, so the kernel is started again here.
        AcisInit.InitializeAcis();
    }

    [Fact]
    public void InitializeThreadStartsTheKernelOnThatThreadOnly()
    {
        HISTORY_STREAM* started = null, stopped = null;
        Thread worker = new Thread(() =>
        {
            // This runs on a new thread so the test thread's own stream is untouched. The stream
            // it sees afterwards is expected to be the kernel's default one.
            Host.Geometry.Threading.InitializeThread();
            started = Kernel.ThreadStream;
            Host.Geometry.Threading.ShutdownThread();
            stopped = Kernel.ThreadStream;
        });
        worker.Start();
        worker.Join();

        Assert.True(started == Kernel.DefaultStream && started != null);
        // Kernel.ThreadStream is thread-static, so the test thread never sees a stream, even while
        // the worker has one.
        Assert.True(stopped == null && Kernel.ThreadStream == null);
    }

    [Fact]
    public void FacetBodyGivesEachFaceTwoTriangles()
    {
        ENTITY* block = (ENTITY*)Kernel.MakeBlock(0, 0, 0, 1, 2, 3);
        // A zeroed faceter on the stack is enough, because only its address is passed to
        // FacetBody.
        CBodyFaceter faceter = default;

        Module1.FacetBody(&faceter, block, null, null);

        ENTITY_LIST* faces = Kernel.List(block, EntityKind.Face);
        for (ENTITY* face = Kernel.Next(faces); face != null; face = Kernel.Next(faces))
        {
            // Each face of a block is a rectangle, and the test expects it to be cut into exactly
            // two triangles.
            Assert.Equal(2, Kernel.FacetCount((FACE*)face));
        }
    }

    [Fact]
    public void ColourAttributesAnswerTheirTypeChainsAndSizes()
    {
        ATTRIB_COLOR_ADESK* colour = stackalloc ATTRIB_COLOR_ADESK[1];
        ATTRIB_TRUECOLOR_ADESK* trueColour = stackalloc ATTRIB_TRUECOLOR_ADESK[1];
        int adesk = Module1.ATTRIB_ADESK_TYPE, attrib = Kernel.AttribTypeId;

        // The expected list pairs each level from -1 to 4 with its answer: level 0 gives the
        // colour type, 1 gives the kernel's ATTRIB type, -1 and 2 give the adesk type, 3 gives the
        // colour type again, and 4 gives -1.
        Assert.Equal(new[] { adesk, Module1.ATTRIB_COLOR_ADESK_TYPE, attrib, adesk, Module1.ATTRIB_COLOR_ADESK_TYPE, -1 },
                     new[] { -1, 0, 1, 2, 3, 4 }.Select(level => Module1.GetColorAttribType(colour, level)));
        Assert.Equal(new[] { adesk, Module1.ATTRIB_TRUECOLOR_ADESK_TYPE, attrib, adesk, Module1.ATTRIB_TRUECOLOR_ADESK_TYPE, -1 },
                     new[] { -1, 0, 1, 2, 3, 4 }.Select(level => Module1.GetTrueColorAttribType(trueColour, level)));
        // Level -2 on the base adesk type reaches ENTITY's id, which is the answer the kernel's
        // own AttribType gives for level -1.
        Assert.Equal(Kernel.EntityTypeId, Module1.GetAttribType((ATTRIB_ADESK*)colour, -2));
        // Six distinct values show that the registry gave every type its own id and that no id
        // equals -1.
        Assert.Equal(6, new[] { adesk, attrib, Kernel.EntityTypeId, Module1.ATTRIB_COLOR_ADESK_TYPE, Module1.ATTRIB_TRUECOLOR_ADESK_TYPE, -1 }.Distinct().Count());
        // The colour attribute's reported size matches its sizeof on the next line, and the
        // true-colour attribute reports the same size.
        Assert.Equal((80u, 88u, 88u), (Module1.GetAttribSize((ATTRIB_ADESK*)colour), Module1.GetColorAttribSize(colour), Module1.GetTrueColorAttribSize(trueColour)));
        Assert.Equal(88, sizeof(ATTRIB_COLOR_ADESK));
    }

    [Fact]
    public void ReleaseZeroesTheBlockAndRangeCopiesReturnTheEnd()
    {
        NativeBlock24Bytes08 block = default;
        // Filling the block with a non-zero byte first makes it visible that the release zeroes
        // every byte, not just the pointer field.
        NativeMemory.Fill(&block, 24, 0xAB);
        *(void**)&block = NativeMemory.Alloc(32);

        Module1.DestroyStateA(&block);

        Assert.All(new ReadOnlySpan<byte>(&block, 24).ToArray(), b => Assert.Equal(0, b));

        float* source = stackalloc float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
        float* target = stackalloc float[9];
        // Three Vec3f cover all nine floats. The returned pointer is the target just past the last
        // copied vector, so three vectors give target + 3.
        Vec3f* end = Module1.CopyRangeVec3((Vec3f*)source, (Vec3f*)source + 3, (Vec3f*)target, null);
        Assert.True(end == (Vec3f*)target + 3);
        Assert.Equal(new ReadOnlySpan<float>(source, 9).ToArray(), new ReadOnlySpan<float>(target, 9).ToArray());
    }

    [Fact]
    public void HandlesGiveBackWhatWasSetAndFailAfterFree()
    {
        ProgressHandle* progress = stackalloc ProgressHandle[1];
        ActionHandle* action = stackalloc ActionHandle[1];
        StreamHandle* stream = stackalloc StreamHandle[1];
        ByteArrayHandle* bytes = stackalloc ByteArrayHandle[1];
        Action<long> callback = _ => { };
        MemoryStream memory = new MemoryStream();
        byte[] data = { 1, 2 };

        IProgressCallback callbackObject = new Progress();

        // Each line allocates a handle, stores the object and reads it back, with Set's result fed
        // straight into Get. Assert.Same checks that the very object comes back, not a copy.
        Assert.Same(callbackObject, Module1.GetProgressCallback(Module1.SetProgressCallback(Module1.AllocProgressCallback(progress), callbackObject)));
        Assert.Same(callback, Module1.GetActionCallback(Module1.SetActionCallback(Module1.AllocActionCallback(action), callback)));
        Assert.Same(memory, Module1.GetStream(Module1.SetStream(Module1.AllocStream(stream), memory)));
        Assert.Same(data, Module1.GetByteArray(Module1.SetByteArray(Module1.AllocByteArray(bytes), data)));

        Module1.FreeProgressCallback(progress);
        Module1.FreeActionCallback(action);
        Module1.FreeStream(stream);
        Module1.FreeByteArray(bytes);
        // After Free, every Get throws InvalidOperationException instead of returning a stale or
        // null object.
        Assert.Throws<InvalidOperationException>(() => Module1.GetProgressCallback(progress));
        Assert.Throws<InvalidOperationException>(() => Module1.GetActionCallback(action));
        Assert.Throws<InvalidOperationException>(() => Module1.GetStream(stream));
        Assert.Throws<InvalidOperationException>(() => Module1.GetByteArray(bytes));
    }
}
