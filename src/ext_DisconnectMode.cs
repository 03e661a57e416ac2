namespace AdlamOffice
{
    // Why the host disconnects the add-in.
    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1
    }
}
