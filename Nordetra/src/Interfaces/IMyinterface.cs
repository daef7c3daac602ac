namespace NordetraInterfaces
{
    /// <summary>What an external program may call on the client: hand it a command line.</summary>
    public interface IMyinterface
    {
        void HandleCommandLineParameters(string commandLine);
    }
}
