/*
 * Forwards each of the module's kernel operations to one Kernel or CRuntime call, passing
 * arguments and results through unchanged and adding no checks of its own. Null pointers therefore
 * reach the kernel as given, and its results come back exactly as it returns them. Other code uses
 * these names rather than Kernel: ModelerService, for one, walks entity lists with
 * InitEntityIteration and NextEntity. The three attribute type numbers come from
 * Kernel.RegisterType as Module1's static fields initialise.
 */
using System;

/// <summary>
/// The module's calls into the geometry kernel, each under the name the module's code uses.
/// </summary>
internal partial class Module1 {
    /// <summary>
    /// Within this file the three registrations run in the order written, so each attribute type
    /// gets its number from a separate RegisterType call.
    /// </summary>
    internal static int ATTRIB_ADESK_TYPE = Kernel.RegisterType();
    internal static int ATTRIB_COLOR_ADESK_TYPE = Kernel.RegisterType();
    internal static int ATTRIB_TRUECOLOR_ADESK_TYPE = Kernel.RegisterType();

    internal unsafe static int GetBaseAttribType(ATTRIB* self, int level) {
        return Kernel.AttribType(self, level);
    }

    /// <summary>
    /// entities is a pointer to an ENTITY pointer, handed on unchanged together with the scan
    /// reason.
    /// </summary>
    internal unsafe static void ScanBaseEntities(ATTRIB* self, ENTITY* *entities, SCAN_TYPE reason) {
        Kernel.ScanAttrib(self, entities, reason);
    }

    internal unsafe static void CopyBaseAttrib(ATTRIB* self, ATTRIB* source) {
        Kernel.CopyAttrib(self, source);
    }

    internal unsafe static void ReleaseBaseAttrib(ATTRIB* self) {
        Kernel.ReleaseAttrib(self);
    }

    internal unsafe static void WriteBaseAttrib(ATTRIB* self, _iobuf* file) {
        Kernel.WriteAttrib(self, file);
    }

    internal unsafe static void InitBaseAttrib(ATTRIB* self) {
        Kernel.InitAttrib(self);
    }

    internal unsafe static int GetBaseAttribFlags(ATTRIB* self) {
        return Kernel.AttribFlags(self);
    }

    /// <summary>
    /// Arguments keep their order in the forward: dpcpy_skip comes before reason here but after it
    /// in ScanBaseEntityList below.
    /// </summary>
    internal unsafe static void CopyBaseAttribWithMap(ATTRIB* self, ENTITY_LIST* list, ATTRIB* copy, pointer_map* pm, int dpcpy_skip, SCAN_TYPE reason) {
        Kernel.CopyAttribWithMap(self, list, copy, pm, dpcpy_skip, reason);
    }

    internal unsafe static void ScanBaseEntityList(ATTRIB* self, ENTITY_LIST* list, SCAN_TYPE reason, int dpcpy_skip) {
        Kernel.ScanAttribList(self, list, reason, dpcpy_skip);
    }

    /// <summary>
    /// Returns the address as void*, so the caller picks the type to cast it to.
    /// </summary>
    internal unsafe static void* GetSafeBaseAddress(safe_base* self) {
        return Kernel.SafeBaseAddress(self);
    }

    internal unsafe static int GetEntityCount(ENTITY_LIST* el) {
        return Kernel.Count(el);
    }

    /// <summary>
    /// ModelerService calls this on each list right before its NextEntity loop.
    /// </summary>
    internal unsafe static void InitEntityIteration(ENTITY_LIST* el) {
        Kernel.Rewind(el);
    }

    /// <summary>
    /// ModelerService's loops stop at the first null this returns.
    /// </summary>
    internal unsafe static ENTITY* NextEntity(ENTITY_LIST* el) {
        return Kernel.Next(el);
    }

    internal unsafe static long GetRestoreTotal(restore_progress_data* rpd) {
        return Kernel.RestoreTotal(rpd);
    }

    internal unsafe static long GetRestoreDone(restore_progress_data* rpd) {
        return Kernel.RestoreDone(rpd);
    }

    internal static void _cexit() {
        CRuntime._cexit();
    }

    /// <summary>
    /// The graph calls below pass the kernel's int results back as ints, with no conversion to bool
    /// here.
    /// </summary>
    internal unsafe static void bgq(generic_graph* graph) {
        Kernel.DeleteGraph(graph);
    }

    internal unsafe static int bgp(generic_graph* graph) {
        return Kernel.IsConnected(graph);
    }

    internal unsafe static int bgo(generic_graph* graph) {
        return Kernel.IsLinear(graph);
    }

    internal unsafe static int bgn(generic_graph* graph) {
        return Kernel.IsCyclic(graph);
    }

    internal unsafe static int bgm(generic_graph* graph) {
        return Kernel.IsTree(graph);
    }

    internal unsafe static gvertex* bgj(generic_graph* graph, ENTITY* vertex) {
        return Kernel.FindVertex(graph, vertex);
    }

    /// <summary>
    /// weighted is an int passed straight through, and the result is a generic_graph pointer of its
    /// own.
    /// </summary>
    internal unsafe static generic_graph* bgi(generic_graph* graph, gvertex* start, gvertex* end, int weighted) {
        return Kernel.ShortestPath(graph, start, end, weighted);
    }

    internal unsafe static void bgh(generic_graph* path, gvertex* start) {
        Kernel.OrderFrom(path, start);
    }

    internal unsafe static EDGE* bhe(COEDGE* coedge) {
        return Kernel.CoedgeEdge(coedge);
    }

    internal unsafe static VERTEX* bhd(COEDGE* coedge) {
        return Kernel.CoedgeEnd(coedge);
    }

    internal unsafe static VERTEX* bhc(COEDGE* coedge) {
        return Kernel.CoedgeStart(coedge);
    }

    internal unsafe static COEDGE* bha(COEDGE* coedge) {
        return Kernel.CoedgeNext(coedge);
    }

    internal unsafe static COEDGE* bgz(COEDGE* coedge) {
        return Kernel.CoedgePrevious(coedge);
    }

    internal unsafe static VERTEX* bcr(EDGE* edge) {
        return Kernel.EdgeStart(edge);
    }

    internal unsafe static VERTEX* bcq(EDGE* edge) {
        return Kernel.EdgeEnd(edge);
    }

    internal unsafe static int blu(EDGE* edge) {
        return Kernel.EdgeSense(edge);
    }

    internal static void blh() {
        Kernel.StopDataExchange();
    }

    internal static void clear_all_free_lists() {
        Kernel.ClearFreeLists();
    }

    /// <summary>
    /// Passes the given history stream to Kernel.StartThread, while its counterpart below takes no
    /// argument.
    /// </summary>
    internal unsafe static void StartAcisThread(HISTORY_STREAM* stream) {
        Kernel.StartThread(stream);
    }

    internal static void StopAcisThread() {
        Kernel.StopThread();
    }
}
