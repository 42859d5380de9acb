namespace FastConnectAPISupport
{
    /// <summary>
    /// State the fast-connect API reports: how many sessions the running reconnect covers.
    /// </summary>
    public static class FastConnectSupport
    {
        public static int ReconnectInProgressSessionCount { get; private set; }

        public static void InitialiseFcIsReconnectInProgressSessionSupport(int sessionCount)
        {
            ReconnectInProgressSessionCount = sessionCount;
            Dazzle.Logger.Tracer.Launch.Trace("Fast connect: reconnect in progress for {0} sessions", sessionCount);
        }
    }
}
