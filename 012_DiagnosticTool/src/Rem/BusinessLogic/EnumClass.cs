namespace Rem.BusinessLogic
{
    public static class EnumClass
    {
        /// <summary>
        /// NOT_STARTED before any trace; IN_PROGRESS while a trace runs or its package is unsaved; SAVED once saved.
        /// </summary>
        public enum TraceStatusEnum
        {
            NOT_STARTED,
            IN_PROGRESS,
            SAVED
        }
    }
}
