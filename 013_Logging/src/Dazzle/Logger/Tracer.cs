/*
 * Holds one shared TraceModule per area of the program, created when the class is first used;
 * callers write through these fields. Each name string is what the tracing configuration must name
 * to enable that area, ignoring case, and it is also written in every line of that module.
 */
namespace Dazzle.Logger
{
    /// <summary>
    /// The trace modules of the program, one per area.
    /// </summary>
    public static class Tracer
    {
        /// <summary>
        /// Init writes its start-up line as Misc, and WriteLine below writes as Misc too, so
        /// enabling Misc or global shows both.
        /// </summary>
        public static readonly TraceModule Misc = new TraceModule("Misc");
        public static readonly TraceModule Web = new TraceModule("Web");
        public static readonly TraceModule Launch = new TraceModule("Launch");
        public static readonly TraceModule DServices = new TraceModule("DServices");
        public static readonly TraceModule Controller = new TraceModule("Controller");
        public static readonly TraceModule ConnectionLeasing = new TraceModule("ConnectionLeasing");
        public static readonly TraceModule UI = new TraceModule("UI");
        public static readonly TraceModule Receiver = new TraceModule("Receiver");
        public static readonly TraceModule AML = new TraceModule("AML");
        public static readonly TraceModule AMLJS = new TraceModule("AMLJS");
        public static readonly TraceModule Browsers = new TraceModule("Browsers");
        public static readonly TraceModule FTA = new TraceModule("FTA");
        public static readonly TraceModule BG = new TraceModule("BG");
        public static readonly TraceModule DragDrop = new TraceModule("DragDrop");
        public static readonly TraceModule Install = new TraceModule("Install");
        public static readonly TraceModule Jumplist = new TraceModule("Jumplist");
        public static readonly TraceModule IWS = new TraceModule("IWS");
        public static readonly TraceModule VTP = new TraceModule("VTP");
        public static readonly TraceModule Icon = new TraceModule("Icon");
        public static readonly TraceModule StoreBrowse = new TraceModule("StoreBrowse");
        public static readonly TraceModule Cloud = new TraceModule("Cloud");
        public static readonly TraceModule OnPrem = new TraceModule("OnPrem");
        public static readonly TraceModule CLSyncWeb = new TraceModule("CLSyncWeb");
        public static readonly TraceModule CleanUp = new TraceModule("CleanUp");
        public static readonly TraceModule StartmenuActions = new TraceModule("StartmenuActions");
        public static readonly TraceModule Sync = new TraceModule("Sync");
        public static readonly TraceModule WebModules = new TraceModule("WebModules");
        public static readonly TraceModule Rade = new TraceModule("Rade");
        public static readonly TraceModule JS = new TraceModule("JS");
        public static readonly TraceModule AccountConfig = new TraceModule("AccountConfig");
        public static readonly TraceModule CustomPortal = new TraceModule("CustomPortal");
        public static readonly TraceModule AuthMan = new TraceModule("AuthMan");
        /// <summary>
        /// A module that the configuration does not name still writes whatever the global line
        /// enables.
        /// </summary>
        public static readonly TraceModule G2M = new TraceModule("G2M");

        /// <summary>
        /// Writes a plain line as the Misc module.
        /// </summary>
        public static void WriteLine(string line)
        {
            // Goes straight to the static writer with the Trace kind and no formatting, so braces
            // are written as they are. The line appears only when Misc or global enables Trace.
            TraceModule.WriteLine("Misc", TraceKind.Trace, line);
        }
    }
}
